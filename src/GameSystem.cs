/*
 * Runs one level of a ball-launching game in a Unity scene. It builds the level from lm.levels
 * data, spawns the ball, turns drag input into a launch force, and reacts when the ball reaches
 * the end or is reset. Static fields carry lives, level index, combo and skill counts across the
 * scene reloads that LoadingScreen performs on progress, retry or quit, and isFirstTime tells
 * Start whether to reinitialise them. In normal levels a reset can cost a life, and zero lives
 * opens a timed continue window. In challenge mode each end hit is a star instead, and three stars
 * pay a reward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Analytics;


public class GameSystem : MonoBehaviour {

    /// <summary>
    /// Remaining lives for the run, kept static so it survives reloading the scene between levels.
    /// Heart i under lifesContent is shown while lives is greater than i.
    /// </summary>
    public static int lives;
    /// <summary>
    /// Index into lm.levels, 0 to 19 within a stage; in challenge mode it holds the challenge
    /// number. Analytics report currentLevel + stage * 20, so stage 2, level 3 is sent as 43.
    /// </summary>
    public static int currentLevel;
    public int jumpForce;
    public int totalCoins;
    /// <summary>
    /// Coin multiplier: CoinsCheking pays 5 * maxCombo at each level start and then raises it.
    /// ResetBall puts it back to 1 when a non-starter player resets.
    /// </summary>
    public static int maxCombo = 1;
    public static int skillAmount = 1;
    /// <summary>
    /// Coin balance captured when the run starts; continue purchases are checked against this
    /// figure, not the live saved balance.
    /// </summary>
    public static int startingCoins;
    /// <summary>
    /// Multiplier that ContinueCoroutine applies to continueCost and then increments; it is 1 at
    /// the start of a run.
    /// </summary>
    public static int currentContinues = 1;
    /// <summary>
    /// Remembers the last level reported as started, so Level_Started is logged only when the level
    /// index differs; -1 means nothing has been reported yet.
    /// </summary>
    public static int lastLevelPlayed = -1;
    /// <summary>
    /// Selected skill from GlobalData: 0 is the upward boost, 1 splits the ball in two, and 2
    /// animates the obstacles and moves the ball to layer 9 (see UseSkillButton).
    /// </summary>
    int currSkill;
    /// <summary>
    /// Number of end hits (stars) in the current challenge attempt; a reset before reaching the end
    /// clears it.
    /// </summary>
    int challengeProgress;
    /// <summary>
    /// Combo upgrade level read from upgrades[1]; maxCombo is capped at this value plus one.
    /// </summary>
    int maxPossibleCombo;
    [HideInInspector]
    public bool hasHitEnd;
    /// <summary>
    /// 1 to 3 lives offered by the plane video in FreeLiveVideo and added by WatchVideo.
    /// </summary>
    int videoLives;
    public int coinsPerLevel = 5;
    /// <summary>
    /// Instance field, so it returns to 100 on every scene load, while currentContinues is static.
    /// The first window costs 100 * 1 = 100. A second window in the same scene costs 100 * 2 = 200,
    /// and a third costs 200 * 3 = 600.
    /// </summary>
    int continueCost = 100;
    /// <summary>
    /// True while the obstacle animation from skill 2 is running, so ResetBall knows to stop it and
    /// restore obstacleParent.
    /// </summary>
    bool usedGhostSkill;
    /// <summary>
    /// Allows one skill use per launch; LaunchBall clears it and each skill branch sets it.
    /// </summary>
    bool playerUsedSkill;
    /// <summary>
    /// Set in Start when Best is below 5; such players lose no lives on reset and get no skill
    /// button.
    /// </summary>
    bool starterPlayer;
    /// <summary>
    /// True means quit and false means restart. OpenConfirmWindow sets it and ConfirmButton acts on
    /// it.
    /// </summary>
    bool quitOrRestart;
    /// <summary>
    /// Makes LevelCompleted act only once per scene, so a repeated tap cannot skip a level.
    /// </summary>
    bool levelDoneClicked;
    /// <summary>
    /// Set whenever Start sees Best below 5 and cleared only in ResetBall. While it is set, running
    /// out of lives sends the player home with TutorialPhase 1 instead of offering a continue.
    /// </summary>
    public static bool isFirstTimeInGame;
    /// <summary>
    /// When true, the next Start begins a fresh run: level 0, full lives, upgrades reapplied. Quit,
    /// retry and finishing all 20 levels set it.
    /// </summary>
    public static bool isFirstTime = true;
    /// <summary>
    /// True for the first level of a run, during which resets cost no life; LevelCompleted clears
    /// it.
    /// </summary>
    public static bool isFirstLevel;
    /// <summary>
    /// Once a rewarded video has granted a life, the extra-life offer (the last child of
    /// lifesContent) stays hidden for the run.
    /// </summary>
    public static bool watchedLifeVideo;
    /// <summary>
    /// Retry-prompt timer from the latest launch; it is stopped when the ball resets or hits the
    /// end, so the prompt cannot appear afterwards.
    /// </summary>
    Coroutine coroutineToStop;
    /// <summary>
    /// Continue-window countdown; buying a continue or reaching game over stops it.
    /// </summary>
    Coroutine continueTimerCo;
    [HideInInspector]
    public List<GameObject> cristales;
    public LevelManager lm;
    public Controls controlScript;
    public GameObject playerPrefab;
    public GameObject endPrefab;
    /// <summary>
    /// Instance of endPrefab for this level; ParticleEnd plays the particle system on its child 5.
    /// </summary>
    GameObject levelEnd;
    public GameObject camara;
    public GameObject levelTextOneToFive;
    public GameObject tutorialFinger;
    public GameObject noCoinsWindow;
    public GameObject continueWindow;
    public GameObject gameOverWindow;
    public GameObject levelDoneWindow;
    public GameObject challengeCompleted;
    public GameObject challengeHomeButton;
    public GameObject challengeNextButton;
    public GameObject skillButton;
    public GameObject starsZone;
    GameObject player;
    /// <summary>
    /// Second ball created by skill 1; InstantiatePlayer destroys it along with the main ball.
    /// </summary>
    GameObject playerClone;
    public GameObject planeVideo;
    public GameObject planeVideoTapZone;
    public GameObject retryText;
    public GameObject parentAnims;
    public Transform obstacleParent;
    public Transform controlerPos;
    public Transform levelsParent;
    public Transform lifesContent;
    public AudioSource coinSound;
    public AudioSource boingSound;
    public AudioSource launchBallSound;
    public AudioSource winSound;
    public AudioSource lifeLose;
    public AudioSource loseSound;
    public AudioSource planeSound;
    public AudioSource tiktakSound;
    public AudioSource slideSound;
    public Slider musicSlider;
    public Slider soundsSlider;
    public Scrollbar continueSlider;
    public Text comboText;
    public Text coinsTextInGame;
    public Text coinsTextChallengeEnd;
    public Text coinsTextGameOver;
    public Text challengeNumberText;
    public Text amountSkillsText;
    public Text freeLivesText;
    public Text continueCostText;
    public Text continueTextAndCounter;
    public Text confirmationWindowText;
    public Text confirmationWindowDescr;
    public TextMesh levelTextMesh;
    public Sprite doneLevel;
    public GameObject[] obstaclesPrefabs;
    public GameObject[] livesPlaneVideo;
    public Sprite[] skillSprites;

    /// <summary>
    /// Respawns the ball and settles the outcome of the last throw. In normal mode, if the end was
    /// not reached, it clears the ghost skill, logs a retry and, for non-starter players, resets
    /// the combo and may take a life. In challenge mode a miss wipes the stars, while a hit keeps
    /// them and, at three, completes the challenge. Both modes then hide the retry prompt and
    /// restore the trapdoor.
    /// </summary>
    public void ResetBall()
    {

        if (!GlobalData.instance.isChallenge)
        {

            if (!hasHitEnd)
            {

                InstantiatePlayer();
                // Layer 0 undoes the layer 9 that skill 2 puts on the ball.
                player.layer = 0;

                if (usedGhostSkill)
                {
                    usedGhostSkill = false;
                    // The animation moves obstacleParent, so stopping it alone would leave
                    // obstacles displaced; its position is reset to the origin as well.
                    obstacleParent.GetComponent<Animation>().Stop();
                    obstacleParent.transform.position = Vector3.zero;
                }

                FirebaseAnalytics.LogEvent("Level_Retry", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));

                if (!starterPlayer)
                {
                    if (PlayerPrefs.GetInt("Best") < 5)
                    {
                        skillButton.SetActive(false);
                    }

                    // Skill 2 must be used before launching, because LaunchBall disables it, so
                    // the button is turned back on for the next throw.
                    if (currSkill == 2)
                    {
                        skillButton.GetComponent<Button>().interactable = true;
                        playerUsedSkill = false;
                    }

                    maxCombo = 1;

                    if (!isFirstLevel)
                    {
                        // lives is decremented first, so GetChild(lives) is the heart just lost.
                        // For example, 3 lives becomes 2, and child 2 (the third heart) plays its
                        // animation and is hidden a second later by DisableHeart.
                        lives -= 1;
                        lifesContent.GetChild(lives).gameObject.GetComponent<Animation>().Play();
                        StartCoroutine(DisableHeart(lives));
                        lifeLose.Play();
                    }

                    if (lives <= 0)
                    {
                        if (!isFirstTimeInGame)
                        {
                            // The continue window's countdown calls GameOverScreen unless the
                            // player buys a continue first.
                            continueWindow.SetActive(true);
                            continueTimerCo = StartCoroutine(ContinueCoroutine());
                            loseSound.Play();

                            if (PlayerPrefs.GetInt("TutorialPhase") == 2)
                            {
                                PlayerPrefs.SetInt("TutorialPhase", 3);
                            }

                        }
                        else
                        {
                            // Ends a beginner's run straight away. The flags make the next Start
                            // begin a fresh run and put the tutorial back to phase 1.
                            isFirstTime = true;
                            PlayerPrefs.SetInt("TutorialPhase", 1);
                            isFirstTimeInGame = false;
                            LoadHomeButton();
                        }

                    }
                }
            }
        }
        else
        {
            InstantiatePlayer();

// Challenge reset without reaching the end: stars earned so far are animated out and the count
// restarts.
if (!hasHitEnd)
{

                if (challengeProgress > 0)
                {
                    // ResetChallengesStars reads challengeProgress before its first yield, which
                    // happens inside this call, so it still sees the old count before the next
                    // line zeroes it.
                    StartCoroutine(ResetChallengesStars());
                }

                
                challengeProgress = 0;
            }
            else
            {
                // The end was reached; three stars complete the challenge, and fewer just let the
                // ball go again for the next star.
                if (challengeProgress >= 3)
                {
                    challengeCompleted.SetActive(true);
                    StartCoroutine(GiveChallengeCoins());
                    challengeNumberText.text = (currentLevel + 1).ToString();
                    Debug.Log("HEREEEE");
                    winSound.Play();
                    // Keys join the stage and challenge numbers as text, e.g. stage 1, challenge 4
                    // gives "ch14". The ChStage counter grows only the first time a challenge is
                    // marked done.
                    if (PlayerPrefs.GetInt("ch" + GlobalData.instance.GetCurrentStage() + GlobalData.instance.challengeNumber) == 0)
                        PlayerPrefs.SetInt("ChStage" + GlobalData.instance.GetCurrentStage(), PlayerPrefs.GetInt("ChStage" + GlobalData.instance.GetCurrentStage()) + 1);
                    PlayerPrefs.SetInt("ch" + GlobalData.instance.GetCurrentStage() + GlobalData.instance.challengeNumber, 1);
                    // If the next challenge is already done, the Next button is hidden and Home is
                    // moved to the centre.
                    if (PlayerPrefs.GetInt("ch" + GlobalData.instance.GetCurrentStage() + (GlobalData.instance.challengeNumber+1)) == 1)
                    {
                        challengeNextButton.SetActive(false);
                        challengeHomeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,62);
                    }
}
                // Cleared so the respawned ball can score another star.
                hasHitEnd = false;
            }
        }


        retryText.SetActive(false);
        if (coroutineToStop != null)
            StopCoroutine(coroutineToStop);

        ResetTrampilla();

    }
    /// <summary>
    /// Loads coins and the combo cap, then configures the scene for challenge or normal mode. In
    /// normal mode it starts a fresh run when isFirstTime is set, applies beginner settings, sets
    /// up the skill button and hearts, and logs the level start. Finally it builds the level and,
    /// in normal mode, starts the coin-award and free-life coroutines.
    /// </summary>
    void Start()
    {
        totalCoins = PlayerPrefs.GetInt("Coins");
        maxPossibleCombo = GlobalData.instance.upgrades[1];

        if (GlobalData.instance.isChallenge)
        {

            starsZone.SetActive(true);
            lifesContent.gameObject.SetActive(false);
            skillButton.gameObject.SetActive(false);

            currentLevel = GlobalData.instance.GetChallengeNumber();
            isFirstTime = false;
            levelTextMesh.text = "Challenge " + (currentLevel + 1);
        }
        else
        {
            #region FIRST TIME IN CURRENT LEVEL CHECK

            currSkill = GlobalData.instance.GetCurrentSkill();

            if (isFirstTime)
            {
                currentLevel = 0;
                GlobalData.instance.sesionCoins = 0;
                isFirstTime = false;
                // Base of 5 lives plus the lives upgrade; an upgrade level of 2 gives 7.
                lives = 5 + GlobalData.instance.upgrades[0];
                // Skill charges come from upgrades[currSkill + 2], so skill 1 reads upgrades[3].
                skillAmount = GlobalData.instance.upgrades[currSkill + 2];
                currentContinues = 1;
                // Starting at 0 means the first level pays 5 * 0 = 0 coins in CoinsCheking, which
                // then raises the combo to 1.
                maxCombo = 0;
                startingCoins = PlayerPrefs.GetInt("Coins");
                isFirstLevel = true;
                watchedLifeVideo = false;
                AdinCube.Rewarded.Fetch();
            }

            // The last child of lifesContent is the watch-a-video offer; it appears at 3 lives or
            // fewer until a video life has been granted.
            if (lives <= 3 && !watchedLifeVideo)
            {
                lifesContent.GetChild(lifesContent.childCount - 1).gameObject.SetActive(true);
            }

            // Players whose Best is below 5 get a fixed 5 lives, a "Level n/5" label instead of
            // hearts and no skill button; Best below 2 also shows the finger hint.
            if (PlayerPrefs.GetInt("Best") < 5)
            {


                if (PlayerPrefs.GetInt("Best") < 2)
                {
                    tutorialFinger.SetActive(true);
                }

                isFirstTimeInGame = true;
                starterPlayer = true;
                lives = 5;
                lifesContent.gameObject.SetActive(false);
                levelTextOneToFive.transform.parent.gameObject.SetActive(true);
                levelTextOneToFive.GetComponent<Text>().text = "Level " + (currentLevel + 1).ToString() + "/5";
                skillButton.SetActive(false);

            }

            // Skills 0 and 1 are used mid-flight, so they stay disabled until LaunchBall enables
            // them. Skill 2 is used before the throw, so it starts enabled.
            if (skillAmount > 0)
            {
                if (currSkill == 0)
                {
                    skillButton.GetComponent<Image>().sprite = skillSprites[0];
                    skillButton.GetComponent<Button>().interactable = false;
                }
                if (currSkill == 1)
                {
                    skillButton.GetComponent<Image>().sprite = skillSprites[1];
                    skillButton.GetComponent<Button>().interactable = false;
                }
                if (currSkill == 2)
                {
                    skillButton.GetComponent<Image>().sprite = skillSprites[2];
                    skillButton.GetComponent<Button>().interactable = true;
                }
            }
            #endregion
            // Needs at least 15 children under lifesContent; with 7 lives, children 0 to 6 are
            // shown and 7 to 14 hidden.
            for (int i = 0; i < 15; i++)
            {
                if (lives >= i + 1)
                {
                    lifesContent.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    lifesContent.GetChild(i).gameObject.SetActive(false);
                }
            }


            levelTextMesh.text = "Level " + (currentLevel + 1);

            if (lastLevelPlayed != currentLevel)
            {
                lastLevelPlayed = currentLevel;
                FirebaseAnalytics.LogEvent("Level_Started", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));
            }

        }

        amountSkillsText.text = skillAmount.ToString();
        GenerateLevel();
        if (!GlobalData.instance.isChallenge)
        {
            StartCoroutine(CoinsCheking());
            StartCoroutine(FreeLiveVideo());
        }
        hasHitEnd = false;
        SetupSounds();

    }

    /// <summary>
    /// Tilts the camera to follow the ball once it rises to y 7 or above, aiming 6 units below it.
    /// At y 10 it looks at (0, 4, 0); at y 7 the target is y 1, the same as the resting target, so
    /// the view does not jump.
    /// </summary>
    void LateUpdate()
    {
        if (player.transform.position.y >= 7)
        {
            camara.transform.LookAt(new Vector3(0, player.transform.position.y - 6, 0));
        }
        else
        {
            camara.transform.LookAt(new Vector3(0, 1, 0));
        }
    }

    /// <summary>
    /// If a trapdoor instance exists, puts its two halves and the lever child back at fixed local
    /// positions and scales, then re-enables and forgets every object listed in cristales.
    /// ResetBall calls this on every reset.
    /// </summary>
    void ResetTrampilla()
	{
        if(GameObject.Find("Trampilla(Clone)") != null)
		{

            Transform trampilla;
            Transform palanca;
            trampilla = GameObject.Find("Trampilla(Clone)").transform;
            palanca = GameObject.Find("Palanca(Clone)").transform;
            palanca.GetChild(1).transform.localPosition = new Vector3(0, 0.27f, 0);
            trampilla.GetChild(0).localPosition = new Vector2(0.85f, -0.099f);
            trampilla.GetChild(1).localPosition = new Vector2(-0.85f, -0.099f);
            trampilla.GetChild(0).localScale = new Vector3(1.9f, 1.71f, 3.16f);
            trampilla.GetChild(1).localScale = new Vector3(1.9f, 1.71f, 3.16f);

		}


        //Cristales

        for (int j = 0; j < cristales.Count; j++)
        {
            cristales[j].SetActive(true);
        }

        cristales.Clear();
    }

    /// <summary>
    /// Loads saved music and sound levels into the sliders and sets each effect's volume to a fixed
    /// factor times the sound level; a sound level of 0.5 gives boingSound 0.35.
    /// </summary>
    void SetupSounds()
    {
        musicSlider.value = PlayerPrefs.GetFloat("music");
        float soundVolume = PlayerPrefs.GetFloat("sounds");
        soundsSlider.value = soundVolume;

        coinSound.volume = 1 * soundVolume;
        boingSound.volume = 0.7f * soundVolume;
        launchBallSound.volume = 9 * soundVolume;
        winSound.volume = 0.6f * soundVolume;
        lifeLose.volume = 0.67f * soundVolume;
        loseSound.volume = 0.6f * soundVolume;
        planeSound.volume = 0.65f * soundVolume;
        tiktakSound.volume = 1 * soundVolume;
    }

    /// <summary>
    /// Stops the countdown and tries to buy a continue. If startingCoins covers the cost, it
    /// revives with one life and saves the reduced balance; otherwise it opens the no-coins window.
    /// </summary>
    public void ContinueWindowSelectCoins()
    {
        StopCoroutine(continueTimerCo);
        tiktakSound.Stop();
        if (startingCoins >= continueCost)
        {
            FirebaseAnalytics.LogEvent("Level_Continued", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));
            // The saved balance and startingCoins both drop by the cost, so a later continue is
            // checked against the reduced figure. For example, 250 minus 100 leaves 150.
            totalCoins = PlayerPrefs.GetInt("Coins") - continueCost;
            startingCoins -= continueCost;
            lives = 1;
            lifesContent.GetChild(0).gameObject.SetActive(true);
            lifesContent.GetChild(0).gameObject.GetComponent<Animation>().Play("ReviveLifeAnim");
            continueWindow.SetActive(false);
            PlayerPrefs.SetInt("Coins", totalCoins);
        }
        else
        {
            noCoinsWindow.SetActive(true);
        }
    }

    /// <summary>
    /// Marks every level before the current one as done on the level map, then animates the current
    /// one.
    /// </summary>
    void LevelDoneScreenConfig()
    {
        for (int i = 0; i < currentLevel; i++)
        {
            GetLevelImage(i).sprite = doneLevel;
        }

        StartCoroutine(CompleteCurrentLevelAnim());
    }

    /// <summary>
    /// Runs once per scene. It logs the level, shows an interstitial after levels 7 and 14,
    /// advances the level and raises Best to the global index if higher. It then reloads this scene
    /// for levels up to 19, or goes home and flags a fresh run after the 20th (currentLevel 19
    /// becomes 20).
    /// </summary>
    public void LevelCompleted()
    {

        if (!levelDoneClicked)
        {
            FirebaseAnalytics.LogEvent("Level_Done", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));

            if (currentLevel % 7 == 0 && currentLevel != 0)
            {
                AdinCube.Interstitial.Show();
            }

            currentLevel++;
            
            if (currentLevel + (GlobalData.instance.GetCurrentStage() * 20) > PlayerPrefs.GetInt("Best"))
            {
                PlayerPrefs.SetInt("Best", currentLevel + (GlobalData.instance.GetCurrentStage() * 20));
            }

            if (currentLevel <= 19)
            {
                LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
            else
            {
                LoadScene(0);
                isFirstTime = true;
            }

            isFirstLevel = false;
            levelDoneClicked = true;


        }
    }


    /// <summary>
    /// Spawns the ball and the level end, then one obstacle per entry of obstaclesPos.
    /// obstacleType, obstacleScale and obstacleRotations are read with the same index, so they must
    /// be at least as long.
    /// </summary>
    public void GenerateLevel()
    {
        InstantiatePlayer();

        var end = Instantiate(endPrefab);
        levelEnd = end;
        end.transform.position = lm.levels[currentLevel].end;
        end.transform.eulerAngles = new Vector3(0, 0, lm.levels[currentLevel].endRotate);

        for (int i = 0; i < lm.levels[currentLevel].obstaclesPos.Length; i++)
        {
            var obstacle = Instantiate(obstaclesPrefabs[lm.levels[currentLevel].obstacleType[i]], obstacleParent);
            obstacle.transform.position = lm.levels[currentLevel].obstaclesPos[i];
            obstacle.transform.localScale = lm.levels[currentLevel].obstacleScale[i];
            obstacle.transform.eulerAngles = new Vector3(0, 0, lm.levels[currentLevel].obstacleRotations[i]);
        }
    }

    /// <summary>
    /// Refreshes the combo label, destroys the current ball and any split clone, spawns a new ball
    /// at the level's spawn point and gives its Collisions component this GameSystem and the bounce
    /// sound.
    /// </summary>
    public void InstantiatePlayer()
    {
        comboText.text = "Combo X" + maxCombo;
        Destroy(player);
        if (playerClone != null)
        {
            Destroy(playerClone);
        }

        player = Instantiate(playerPrefab, lm.levels[currentLevel].spawnBall, Quaternion.identity);
        player.GetComponent<Collisions>().gameSys = GetComponent<GameSystem>();
        player.GetComponent<Collisions>().boingSound = boingSound;
        StartCoroutine(SetupControllerPos());
    }

    /// <summary>
    /// Waits for the end of the frame, then re-enables drag input and moves the control area to the
    /// spawn point.
    /// </summary>
    IEnumerator SetupControllerPos()
    {
        yield return new WaitForEndOfFrame();
        controlerPos.GetComponent<Image>().raycastTarget = true;
        controlerPos.transform.position = lm.levels[currentLevel].spawnBall;
    }

    /// <summary>
    /// After a launch, skills 0 and 1 become usable if charges remain, while skill 2, which is
    /// meant for before the throw, is locked.
    /// </summary>
    public void LaunchBall(Vector2 deltaValue, float dragTime)
    {
        if (skillAmount > 0)
        {
            if (currSkill != 2)
            {
                skillButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                skillButton.GetComponent<Button>().interactable = false;
            }
        }
        else
        {
            skillButton.GetComponent<Button>().interactable = false;
        }

        controlerPos.GetComponent<Image>().raycastTarget = false;
        playerUsedSkill = false;
        // The force shrinks with drag time: the multiplier is 1.5 - 1.5 * dragTime, so 0.2 s gives
        // 1.2 times the drag vector and 1 s gives zero.
        player.GetComponent<Rigidbody2D>().AddForce(deltaValue * (1.5f - dragTime * 1.5f));
        launchBallSound.Play();
        // Delay before the retry prompt scales with drag size; a magnitude of 3000 gives 3
        // seconds.
        coroutineToStop = StartCoroutine(TapToContinueCounter(deltaValue.magnitude * 0.001f));
    }

    IEnumerator TapToContinueCounter(float time)
    {
        yield return new WaitForSeconds(time);
        retryText.SetActive(true);
    }

    /// <summary>
    /// Handles only the first end hit of a throw. In challenge mode it lights star child 3, 4 or 5
    /// for stars one to three; in normal mode it shows the level-done window.
    /// </summary>
    public void OnHitEndCollider()
    {
        if (!hasHitEnd)
        {
            if (GlobalData.instance.isChallenge)
            {
                challengeProgress++;
                starsZone.transform.GetChild(3 + challengeProgress - 1).GetComponent<Animation>().Play();
            }
            else
            {
                levelDoneWindow.SetActive(true);
                LevelDoneScreenConfig();
                winSound.Play();
            }

            retryText.SetActive(false);
            if (coroutineToStop != null)
                StopCoroutine(coroutineToStop);

            hasHitEnd = true;
        }
    }

    /// <summary>
    /// Plays the particle system on child 5 of the spawned end object.
    /// </summary>
    public void ParticleEnd()
    {
        levelEnd.transform.GetChild(5).GetComponent<ParticleSystem>().Play();
        Debug.Log("enddddddd");
    }

    /// <summary>
    /// Children 0 to 19 of levelsParent are the level nodes; the image on each node's first child
    /// is its icon.
    /// </summary>
    Image GetLevelImage(int lvl)
    {
        return levelsParent.GetChild(lvl).GetChild(0).GetComponent<Image>();
    }

    /// <summary>
    /// Child 20 of levelsParent is the marker ball that travels between level nodes.
    /// </summary>
    Transform GetBallCurrLvl()
    {
        return levelsParent.GetChild(20).transform;
    }

    Vector3 GetLevelPos(int lvl)
    {
        return levelsParent.GetChild(lvl).position;
    }

    /// <summary>
    /// Places the marker on the current node, waits 1.6 s, then over about 0.83 s (t rises 1.2 per
    /// second) slides it to the next node. Meanwhile the node icon shrinks to zero by t 0.5, takes
    /// the done sprite and grows back; at t 0.25 and 0.75 the scale is 0.5.
    /// </summary>
    IEnumerator CompleteCurrentLevelAnim()
    {
        #region COMPLETE CURRENT LEVEL ANIMATION

        // Captured at the start because LevelCompleted later increments currentLevel.
        int currLvl = currentLevel;
        Transform ball = GetBallCurrLvl();
        Transform levelToTransform = GetLevelImage(currLvl).transform;

        bool spriteSwitched = false;
        float currScale = 1;

        

        ball.position = GetLevelPos(currLvl);
        yield return new WaitForSeconds(1.6f);

        float t = 0;
        Vector3 finalPos = GetLevelPos(currLvl + 1);
        Vector3 startPos = GetLevelPos(currLvl);

        while (t < 1)
        {

            t += Time.deltaTime * 1.2f;

            if (t >= 1)
            {
                t = 1;
            }

            if (t < 0.5f)
            {
                currScale = 1 - t * 2;
            }
            else
            {
                if (!spriteSwitched)
                {
                    GetLevelImage(currLvl).sprite = doneLevel;
                }
                currScale = (t - 0.5f) * 2;
            }

            levelToTransform.localScale = new Vector2(currScale, currScale);
            ball.position = Vector3.Lerp(startPos, finalPos, t);

            yield return null;
        }

        #endregion

    }

    /// <summary>
    /// Logs the failure, stops the continue countdown if one is running, closes the continue window
    /// and counts up the run's coins on the game-over screen.
    /// </summary>
    public void GameOverScreen()
    {
        FirebaseAnalytics.LogEvent("Level_Failed", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));

        if (continueTimerCo != null)
            StopCoroutine(continueTimerCo);
        continueWindow.GetComponent<Animation>().Play("BasicWindowOut");
        gameOverWindow.SetActive(true);
        StartCoroutine(CoinsGameOver());
    }

    /// <summary>
    /// Level-start coin award. It counts the label from the run's session coins up by 5 * maxCombo
    /// over about a second, saves the difference, and then raises maxCombo, capped at
    /// maxPossibleCombo + 1. For example, 20 session coins with combo 3 counts to 35, saves 15 and
    /// makes the combo 4.
    /// </summary>
    IEnumerator CoinsCheking()
    {
        int startSesionCoins = GlobalData.instance.sesionCoins;
        int endSesionCoins = startSesionCoins + (5 * maxCombo);
        int currCoins = startSesionCoins;
        coinsTextInGame.text = currCoins.ToString();
        float t = 0;
        yield return new WaitForSeconds(0.5f);
        parentAnims.GetComponent<Animation>().Play();
        yield return new WaitForSeconds(0.5f);
        // The coin icon only animates when the run has any coins.
        if (endSesionCoins != 0)
        {
            parentAnims.transform.GetChild(0).GetChild(0).GetComponent<Animation>().Play();
        }
        StartCoroutine(CoinsSound(5 * maxCombo));
        while (t < 1)
        {
            t += Time.deltaTime;
            if (t >= 1)
            {
                t = 1;
            }
            currCoins = Mathf.RoundToInt(Mathf.Lerp(startSesionCoins, endSesionCoins, t));
            coinsTextInGame.text = currCoins.ToString();
            yield return new WaitForEndOfFrame();
        }

        PlayerPrefs.SetInt("Coins", PlayerPrefs.GetInt("Coins") + endSesionCoins - startSesionCoins);
        parentAnims.transform.GetChild(0).GetChild(0).GetComponent<Animation>().Stop();
        GlobalData.instance.sesionCoins = endSesionCoins;
        yield return new WaitForSeconds(0.5f);
        maxCombo += 1;
        if (maxCombo > maxPossibleCombo + 1)
        {
            maxCombo = maxPossibleCombo + 1;
        }
        if (maxCombo == 0)
        {
            maxCombo = 1;
        }
        comboText.text = "Combo X" + maxCombo;
        parentAnims.transform.GetChild(1).GetChild(0).GetComponent<Animation>().Play();
    }

    /// <summary>
    /// After a one-second pause, counts the game-over coin label from 0 up to the run's session
    /// coins over about a second.
    /// </summary>
    IEnumerator CoinsGameOver()
    {
        yield return new WaitForSeconds(1);
        coinsTextGameOver.text = "0";
        int currCoins = GlobalData.instance.sesionCoins;
        float t = 0;
        StartCoroutine(CoinsSound(currCoins));
        while (t < 1)
        {
            t += Time.deltaTime;
            if (t >= 1)
            {
                t = 1;
            }
            coinsTextGameOver.text = Mathf.RoundToInt(Mathf.Lerp(0, currCoins, t)).ToString();
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Plays at most 10 coin clicks spread over about a second; 4 plays one every 0.25 s. A
    /// fractional count such as 2.5 gives 3 clicks 0.4 s apart, and 0 plays none.
    /// </summary>
    IEnumerator CoinsSound(float times)
    {
        if (times > 10)
        {
            times = 10;
        }
        for(int i = 0; i < times; i++)
        {
            yield return new WaitForSeconds(1f/times);
            coinSound.Play();
        }
    }

    /// <summary>
    /// Plays StarOut on earned stars from last to first, 0.5 s apart; with 2 stars it animates
    /// child 4, then child 3.
    /// </summary>
    IEnumerator ResetChallengesStars()
    {
        int chToReset = challengeProgress;
        for (int i = 3 + chToReset; i > 3; i--)
        {
            starsZone.transform.GetChild(i - 1).GetComponent<Animation>().Play("StarOut");
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Saves the challenge reward and adds it to the session total at once, then, after a second,
    /// animates a label counting up from 0 to the reward.
    /// </summary>
    IEnumerator GiveChallengeCoins()
    {
        int coinsToGive = GlobalData.instance.GetChallengeReward();
        PlayerPrefs.SetInt("Coins", PlayerPrefs.GetInt("Coins") + coinsToGive);
        GlobalData.instance.sesionCoins = GlobalData.instance.sesionCoins + coinsToGive;
        yield return new WaitForSeconds(1f);
        coinsTextChallengeEnd.GetComponent<Animation>().Play();
        StartCoroutine(CoinsSound(coinsToGive));
        int currCoins = 0;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime;
            if (t >= 1)
            {
                t = 1;
            }
            currCoins = Mathf.RoundToInt(Mathf.Lerp(0, coinsToGive, t));
            coinsTextChallengeEnd.text = currCoins.ToString();
            yield return new WaitForEndOfFrame();
        }

        coinsTextChallengeEnd.GetComponent<Animation>().Stop();
        coinsTextChallengeEnd.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Goes to the next level without flagging a fresh run, so lives, combo and coins carry over.
    /// </summary>
    public void ContinueButton()
    {
        currentLevel++;
        LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Resets per-level coins, flags a fresh run and returns to the home scene.
    /// </summary>
    public void LoadHomeButton()
    {
        coinsPerLevel = 0;
        isFirstTime = true;
        LoadScene(0);
    }

    /// <summary>
    /// Uses the selected skill once per launch if any charges remain; each branch consumes one
    /// charge and updates the counter.
    /// </summary>
    public void UseSkillButton()
    {
        Debug.Log("HAHA");
        if (playerUsedSkill)
        {
            return;
        }
        Debug.Log("HAHA");
        if (skillAmount <= 0)
        {
            return;
        }
        Debug.Log("HAHA");
        if (currSkill == 0)
        {
            Debug.Log("Jump");
            // Clearing vertical speed first makes the boost the same whether the ball is rising or
            // falling.
            player.GetComponent<Rigidbody2D>().velocity = new Vector2(player.GetComponent<Rigidbody2D>().velocity.x, 0);
            player.GetComponent<Rigidbody2D>().AddForce(Vector2.up * jumpForce);
            playerUsedSkill = true;
            skillAmount -= 1;
            amountSkillsText.text = skillAmount.ToString();
        }

        if (currSkill == 1)
        {
            Vector2 currVelocity = player.GetComponent<Rigidbody2D>().velocity;
            Vector2 currPos = player.transform.position;
            float currSize = player.transform.localScale.x;
            Destroy(player);
            // Replaces the ball with two balls half a ball-width to each side. Both move upward at
            // the old vertical speed, and the clone's horizontal speed is mirrored.
            player = Instantiate(playerPrefab);
            player.transform.position = new Vector2(currPos.x - currSize / 2, currPos.y);
            player.GetComponent<Rigidbody2D>().velocity = new Vector2(currVelocity.x, Mathf.Abs(currVelocity.y));
            player.GetComponent<Collisions>().gameSys = GetComponent<GameSystem>();
            player.GetComponent<Collisions>().boingSound = boingSound;
            playerClone = Instantiate(playerPrefab);
            playerClone.transform.position = new Vector2(currPos.x + currSize / 2, currPos.y);
            playerClone.GetComponent<Rigidbody2D>().velocity = new Vector2(-currVelocity.x, Mathf.Abs(currVelocity.y));
            playerClone.GetComponent<Collisions>().gameSys = GetComponent<GameSystem>();
            playerClone.GetComponent<Collisions>().boingSound = boingSound;
            playerUsedSkill = true;
            skillAmount -= 1;
            amountSkillsText.text = skillAmount.ToString();
        }

        if (currSkill == 2)
        {
            Debug.Log("HAHA");
            // ResetBall reverses this by stopping the animation, resetting obstacleParent and
            // putting the ball back on layer 0.
            usedGhostSkill = true;
            obstacleParent.GetComponent<Animation>().Play();
            player.layer = 9;
            playerUsedSkill = true;
            skillAmount -= 1;
            amountSkillsText.text = skillAmount.ToString();
        }
    }

    /// <summary>
    /// Restarts the run from level 0 in the same scene.
    /// </summary>
    public void RetryButton()
    {
        coinsPerLevel = 0;
        isFirstTime = true;
        LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Moves to the next challenge and stores it in GlobalData; after challenge 20 it returns home
    /// instead.
    /// </summary>
    public void NextChallengeButton()
    {
        currentLevel += 1;
        GlobalData.instance.SetChallengeNumber(currentLevel);
        if (currentLevel == 20)
        {
            LoadScene(0);
        }
        else
        {
            LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }

    public void ShopOpen()
    {
        Purchaser.instance.OpenShop();
    }

    public void ShopClose()
    {
        Purchaser.instance.CloseShop();
    }

    /// <summary>
    /// Subscribes to rewarded-ad completion only while this object is enabled, and OnDisable
    /// removes it, so a GameSystem from an unloaded scene is not called.
    /// </summary>
    void OnEnable()
    {
        AdinCubeRewardedEventManager.OnAdCompleted += OnAdCompleted;
    }

    void OnDisable()
    {
        AdinCubeRewardedEventManager.OnAdCompleted -= OnAdCompleted;
    }

    /// <summary>
    /// Grants one life for a finished rewarded ad, redraws the 15 hearts and hides the video offer
    /// for the rest of the run.
    /// </summary>
    void OnAdCompleted()
    {
        lives += 1;

        for (int i = 0; i < 15; i++)
        {
            if (lives >= i + 1)
            {
                lifesContent.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                lifesContent.GetChild(i).gameObject.SetActive(false);
            }
        }
        watchedLifeVideo = true;
        lifesContent.GetChild(lifesContent.childCount - 1).gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds the plane offer's lives, redraws the hearts and hides the plane.
    /// </summary>
    public void WatchVideo()
    {
        Debug.Log("VideoWatched");
        lives += videoLives;
        for (int i = 0; i < 15; i++)
        {
            if (lives >= i + 1)
            {
                lifesContent.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                lifesContent.GetChild(i).gameObject.SetActive(false);
            }
        }
        planeVideo.SetActive(false);
        planeVideoTapZone.SetActive(false);
    }

    /// <summary>
    /// Six seconds into a level, Random.Range(0, 100) returns 0 to 99, so values 96 to 99 give a
    /// 4-in-100 chance of the plane offer. It offers 1 to 3 lives (livesPlaneVideo needs at least
    /// three entries) and disappears after 7 seconds.
    /// </summary>
    IEnumerator FreeLiveVideo()
    {
        yield return new WaitForSeconds(6f);
        if (Random.Range(0, 100) > 95)
        {
            planeVideo.SetActive(true);
            planeVideoTapZone.SetActive(true);
            planeSound.Play();
            planeVideo.GetComponent<Animation>().Play("FreeLife");
            videoLives = Random.Range(1, 4);
            for (int i = 0; i < videoLives; i++)
            {
                livesPlaneVideo[i].SetActive(true);
            }
            freeLivesText.text = "WATCH A VIDEO and recieve <color=yellow>" + videoLives + " Lives</color>?";
            yield return new WaitForSeconds(7f);
            planeVideo.SetActive(false);
            planeVideoTapZone.SetActive(false);
        }
        
    }

    public void WatchOneLife()
    {
        AdinCube.Rewarded.Show();
    }

    /// <summary>
    /// Music plays on GlobalData's AudioSource at 0.8 times the slider value.
    /// </summary>
    public void MusicSlider()
    {
        GlobalData.instance.GetComponent<AudioSource>().volume = 0.8f * musicSlider.value;
    }

    /// <summary>
    /// Applies the sound slider live to the effect sources; SaveSettings is what stores it.
    /// </summary>
    public void SoundsSlider()
    {
        float soundVolume = soundsSlider.value;
        LoadingScreen.instance.GetComponent<AudioSource>().volume = 0.8f * soundVolume;
        coinSound.volume = 1 * soundVolume;
        boingSound.volume = 0.7f * soundVolume;
        launchBallSound.volume = 9 * soundVolume;
        winSound.volume = 0.6f * soundVolume;
        lifeLose.volume = 0.67f * soundVolume;
        loseSound.volume = 0.6f * soundVolume;
        slideSound.volume = 1f * soundVolume;
    }

    public void SaveSettings()
    {
        //Audio
        PlayerPrefs.SetFloat("music", musicSlider.value);
        PlayerPrefs.SetFloat("sounds", soundsSlider.value);
    }

    /// <summary>
    /// Stores the choice and fills in the confirmation window's title and question.
    /// </summary>
    public void OpenConfirmWindow(bool quit)
    {
        //QUIT -> TRUE, RESTART -> FALSE
        quitOrRestart = quit;

        if (quit)
        {
            confirmationWindowText.text = "Quit";
            confirmationWindowDescr.text = "Are you sure you want to QUIT?";
        }
        else
        {
            confirmationWindowText.text = "Retry";
            confirmationWindowDescr.text = "Are you sure you want to RESTART?";
        }
    }

    /// <summary>
    /// Quit and restart both flag a fresh run; quit goes home and advances TutorialPhase from 2 to
    /// 3, while restart reloads this scene.
    /// </summary>
    public void ConfirmButton()
    {
        isFirstTime = true;
        if (quitOrRestart)
        {
            LoadScene(0);
            FirebaseAnalytics.LogEvent("Level_Exit", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));

            if (PlayerPrefs.GetInt("TutorialPhase") == 2)
            {
                PlayerPrefs.SetInt("TutorialPhase", 3);
            }
        }
        else
        {
            LoadScene(SceneManager.GetActiveScene().buildIndex);
            FirebaseAnalytics.LogEvent("Level_Restart", new Parameter("Level", currentLevel + (GlobalData.instance.GetCurrentStage() * 20)));
        }
    }

    /// <summary>
    /// Every scene change goes through LoadingScreen.
    /// </summary>
    public void LoadScene(int sceneIndex)
    {
        LoadingScreen.instance.LoadLevel(sceneIndex);
    }

    /// <summary>
    /// Waits out the one-second heart-loss animation before hiding the heart, then shows the video
    /// offer if lives fell to 3 or fewer.
    /// </summary>
    IEnumerator DisableHeart(int heartInt)
    {
        yield return new WaitForSeconds(1);
        lifesContent.GetChild(heartInt).gameObject.SetActive(false);
        if (lives <= 3 && !watchedLifeVideo)
        {
            lifesContent.GetChild(lifesContent.childCount - 1).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Scales the continue cost, then counts down 9 to 1, shrinking the slider from 0.9 to 0.1
    /// every 0.75 s (6.75 s in all). It ends in GameOverScreen unless ContinueWindowSelectCoins
    /// stops it first.
    /// </summary>
    IEnumerator ContinueCoroutine()
    {
        tiktakSound.Play();
        continueCost *= currentContinues;
        currentContinues += 1;
        continueCostText.text = continueCost.ToString();
        for (float i = 9; i > 0; i--)
        {
            continueTextAndCounter.text = "Continue.." + i;
            continueSlider.size = i / 10;
            continueSlider.GetComponent<Animation>().Play();
            yield return new WaitForSeconds(0.75f);
        }
        tiktakSound.Stop();
        GameOverScreen();
    }
}
