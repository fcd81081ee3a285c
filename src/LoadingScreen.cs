using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept across scenes: every scene change goes through LoadLevel. Its AudioSource plays the
/// game's sounds.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    public static LoadingScreen instance;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void LoadLevel(int index)
    {
        SceneManager.LoadScene(index);
    }
}
