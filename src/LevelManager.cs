using UnityEngine;

/// <summary>
/// The layouts of a stage's 20 levels, indexed by GameSystem.currentLevel (and by the challenge
/// number in a challenge).
/// </summary>
public class LevelManager : MonoBehaviour
{
    public Level[] levels;
}

/// <summary>
/// Where the ball spawns, where the end stands and its z rotation, and per obstacle its position,
/// its prefab (an index into GameSystem.obstaclesPrefabs), scale and z rotation.
/// </summary>
[System.Serializable]
public class Level
{
    public Vector3 spawnBall;
    public Vector3 end;
    public float endRotate;
    public Vector3[] obstaclesPos;
    public int[] obstacleType;
    public Vector3[] obstacleScale;
    public float[] obstacleRotations;
}
