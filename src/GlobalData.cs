using UnityEngine;

/// <summary>
/// The one instance kept across scenes, made in the home scene: what the player chose there (a
/// normal run or a challenge, the stage and the skill), the run's session coins and the upgrades.
/// Its AudioSource plays the music.
/// </summary>
public class GlobalData : MonoBehaviour
{
    public static GlobalData instance;
    public bool isChallenge;
    public int challengeNumber;
    public int sesionCoins;
    // [0] adds lives, [1] caps the combo, and [2 + skill] gives the charges for skills 0–2.
    public int[] upgrades = new int[5];

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int GetChallengeNumber()
    {
        return challengeNumber;
    }

    public void SetChallengeNumber(int number)
    {
        challengeNumber = number;
    }

    public int GetCurrentStage()
    {
        return PlayerPrefs.GetInt("Stage");
    }

    public int GetCurrentSkill()
    {
        return PlayerPrefs.GetInt("Skill");
    }

    /// <summary>
    /// The coins for completing the current challenge: 50, and 10 more for each later challenge.
    /// </summary>
    public int GetChallengeReward()
    {
        return 50 + 10 * challengeNumber;
    }
}
