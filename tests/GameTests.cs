/*
 * Plays the game end to end by sending text commands to Host.Run, which answers with a one-line
 * screen summary that the tests match. The tests also check scene objects, PlayerPrefs, GlobalData
 * and the logged analytics events directly. Before each test the constructor puts the static
 * fields captured at class load back to their load-time state. Tests run one at a time because
 * they all share those statics and the one scene. Run, Miss and HitEnd chain commands, Ball and
 * Heart look up scene objects, and each test is an ordered script of play, drag, wait, press and
 * hit commands.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs, played through the host's game scene and commands. Each test starts as a new run of
/// the program would: every static of the game, the engine and the host as it was at load.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Built once, when GameTests is first used. It maps each non-const static field declared in
    /// the closed types of the assemblies holding GameSystem, UnityEngine.Object and Host to the
    /// value it had then. Open generic types are skipped because their static fields have no value
    /// to read.
    /// </summary>
    static readonly Dictionary<FieldInfo, object> atLoad = new[] { typeof(GameSystem), typeof(Object), typeof(Host) }
        .SelectMany(t => t.Assembly.GetTypes()).Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));

    /// <summary>
    /// xUnit makes a new instance for each test, so this reset runs before every test in the class.
    /// </summary>
    public GameTests()
    {
        foreach (KeyValuePair<FieldInfo, object> field in atLoad)
        {
            // For a reference type, the stored value is the same object the game kept using.
            // Writing that reference back would leave a collection as full as the last test left
            // it. So any value with a public parameterless Clear is emptied in place instead, and
            // a null value goes to the branch below.
            MethodInfo clear = field.Value?.GetType().GetMethod("Clear", System.Type.EmptyTypes);
            if (clear != null)
            {
                clear.Invoke(field.Value, null);
            }
            else if (!field.Key.IsInitOnly)
            {
                // Writes the load-time value back, undoing assignments such as a test setting the
                // current level or the lives.
                field.Key.SetValue(null, field.Value);
            }
        }
        // The host starts only after the reset, so whatever it builds begins from load-time
        // statics and not from the previous test's state.
        Host.Start();
    }

    static GameSystem Game => Host.game;

    /// <summary>
    /// Returns only the screen from the last command; earlier screens are dropped. With no commands
    /// it returns null.
    /// </summary>
    static string Run(params string[] commands)
    {
        string screen = null;
        foreach (string command in commands)
        {
            screen = Host.Run(command);
        }
        return screen;
    }

    /// <summary>
    /// Each miss is a drag followed by a tap, and only the final screen is returned. For times 5
    /// the loop makes four misses and the return line the fifth; for 0 or 1 the loop is skipped and
    /// one miss still happens.
    /// </summary>
    static string Miss(int times)
    {
        for (int i = 1; i < times; i++)
        {
            Run("drag 0 150 10", "tap");
        }
        return Run("drag 0 150 10", "tap");
    }

    /// <summary>
    /// Needs a launched ball in the scene; when there is none, Find yields null and GetComponent
    /// fails.
    /// </summary>
    static Rigidbody2D Ball => GameObject.Find("Ball(Clone)").GetComponent<Rigidbody2D>();

    /// <summary>
    /// Index i is the i-th child of the lives row; the retry test checks Heart(4) when lives drop
    /// from 5 to 4.
    /// </summary>
    static Animation Heart(int i) => Game.lifesContent.GetChild(i).GetComponent<Animation>();

    [Fact]
    public void PlayingStartsARunBuildsTheLevelAndCountsComboCoins()
    {
        // Set before play so the run starts with it. Tests that leave it alone show hearts 5, and
        // here the expected hearts 7 is those five plus the 2.
        GlobalData.instance.upgrades[0] = 2;
        PlayerPrefs.SetFloat("sounds", 0.5f);
        // A saved Best keeps the run out of the tutorial; without it the screen shows Level 1/5
        // and the finger, as the next test expects.
        Assert.Equal("Level 1 | Combo X0 | coins 0 | skill 1 (off) | hearts 7 | ball (0.0, 0.0)", Run("pref Best 10", "play"));
        Assert.Equal(Game.lm.levels[0].obstaclesPos[3], GameObject.Find("Cristal(Clone)").transform.position);
        Assert.Equal(Game.lm.levels[0].end, GameObject.Find("Finish").transform.parent.position);
        Assert.Equal(0.5f, Game.coinSound.volume);
        // Completing the level and waiting raises the combo to X2 and pays 5 coins, which are also
        // saved to PlayerPrefs.
        Assert.Equal("Level 2 | Combo X2 | coins 5 | skill 1 (off) | hearts 7 | ball (0.0, 0.0)", Run("wait 3", "press LevelCompleted", "wait 3"));
        Assert.Equal(5, GlobalData.instance.sesionCoins);
        Assert.Equal(5, PlayerPrefs.GetInt("Coins"));
        // Compared as an exact ordered list, which holds only because the constructor emptied the
        // event log.
        Assert.Equal(new[] { "Level_Started Level=0", "Level_Done Level=0", "Level_Started Level=1" }, FirebaseAnalytics.events);
    }

    [Fact]
    public void ATutorialRunHasFiveLivesNoHeartsOrSkillAndGoesHomeOutOfLives()
    {
        Assert.Equal("Level 1 | Level 1/5 | Combo X0 | coins 0 | tutorialFinger | ball (0.0, 0.0)", Run("play"));
        Assert.DoesNotContain("tutorialFinger", Run("pref Best 2", "press RetryButton"));
        PlayerPrefs.SetInt("Best", 5);
        Run("press LevelCompleted");
        // After one completed level, each miss costs a life: 5 − 4 = 1. The next miss is the last
        // life and leads home.
        Miss(4);
        Assert.Equal(1, GameSystem.lives);
        Assert.Equal("home", Run("drag 0 150 10", "tap"));
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialPhase"));
    }

    [Fact]
    public void OnlyAQuickLongEnoughDragLaunchesAndForceFallsWithHoldTime()
    {
        // A short drag and a long slow drag, neither of which may launch.
        Run("pref Best 10", "play", "drag 0 50 5", "drag 0 150 45");
        Assert.False(Game.controlScript.hasShotBall);
        Run("drag 0 150 10");
        Assert.True(Game.controlScript.hasShotBall);
        float quick = Ball.velocity.y;
        // The retry prompt appears between three and four seconds after the shot.
        Assert.DoesNotContain("retryText", Run("wait 3"));
        Assert.Contains("retryText", Run("wait 1"));
        Run("tap", "drag 0 150 30");
        // The slower hold of 30 must give at least one unit less upward speed than the hold of 10.
        Assert.InRange(Ball.velocity.y, 1, quick - 1);
    }

    [Fact]
    public void NoDragReachesTheControlZoneInFlight()
    {
        Run("pref Best 10", "play", "drag 0 150 10");
        // A second drag made while the ball is in flight.
        Run("drag 0 300 10");
        Assert.False(Game.controlScript.draggedWhileReset);
    }

    [Fact]
    public void ARetryAfterAMissCostsALifeAndResetsTheCombo()
    {
        Run("pref Best 10", "play", "wait 3", "press LevelCompleted", "wait 3", "drag 0 150 10");
        GameObject missed = GameObject.Find("Ball(Clone)");
        // The screen still shows hearts 5 right after the retry while lives are already 4. The
        // displayed count catches up one second later.
        Assert.Equal("Level 2 | Combo X2 | coins 5 | skill 1 | hearts 5 | ball (0.0, 0.0)", Run("tap"));
        Assert.False(missed);
        Assert.Equal(4, GameSystem.lives);
        Assert.Equal(1, GameSystem.maxCombo);
        Assert.True(Heart(4).isPlaying);
        Assert.Contains("Level_Retry Level=1", FirebaseAnalytics.events);
        Assert.Contains("hearts 4", Run("wait 1"));
    }

    [Fact]
    public void TheFirstLevelOfARunCostsNoLife()
    {
        Run("pref Best 10", "play");
        Miss(2);
        Assert.Equal(5, GameSystem.lives);
    }

    [Fact]
    public void OutOfLivesContinuesCostMoreEachTimeAndTheCountdownEndsTheGame()
    {
        // Expected coins: 150 start + 5 earned on level 1 − 100 for the first continue = 55.
        PlayerPrefs.SetInt("Coins", 150);
        Run("pref Best 10", "play", "wait 3", "press LevelCompleted", "wait 3");
        // Five misses on level 2 take lives from 5 to 0, which opens the continue window with a 9
        // countdown and a price of 100.
        Assert.Contains("continueWindow | OneLifeOffer | Continue..9 for 100", Miss(5));
        Run("press ContinueWindowSelectCoins");
        Assert.Equal(55, PlayerPrefs.GetInt("Coins"));
        Assert.Equal(1, GameSystem.lives);
        Assert.False(Game.continueWindow.activeSelf);
        // The second continue is priced at 200.
        Assert.Contains("Continue..9 for 200", Miss(1));
        // Waiting out the 9 countdown ends the game and closes the continue window with its out
        // animation.
        string gameOver = Run("wait 9");
        Assert.Contains("gameOverWindow", gameOver);
        Assert.Contains("earned 5", gameOver);
        Assert.True(Game.continueWindow.GetComponent<Animation>().IsPlaying("BasicWindowOut"));
    }

    [Fact]
    public void TooFewCoinsForAContinueOpenTheNoCoinsWindow()
    {
        // No coins are set, so the continue can't be paid for.
        Run("pref Best 10", "play", "press LevelCompleted");
        Miss(5);
        Assert.Contains("noCoinsWindow", Run("press ContinueWindowSelectCoins"));
        Assert.Equal(0, GameSystem.lives);
    }

    [Fact]
    public void ReachingTheEndMarksTheEarlierLevelsAndAnimatesTheCurrentOne()
    {
        // Two completions put the run on the third level (index 2) before the shot reaches Finish.
        Run("pref Best 10", "play", "press LevelCompleted", "press LevelCompleted", "drag 0 150 10");
        Assert.Contains("levelDoneWindow", Run("hit Finish"));
        Assert.True(GameObject.Find("Effect").activeSelf);
        Image Marker(int i) => Game.levelsParent.GetChild(i).GetChild(0).GetComponent<Image>();
        Assert.Same(Game.doneLevel, Marker(1).sprite);
        // The current level's marker gets the done sprite only after the three-second wait, not
        // when Finish is hit.
        Assert.Null(Marker(2).sprite);
        Run("wait 3");
        Assert.Same(Game.doneLevel, Marker(2).sprite);
        Assert.Equal(Game.levelsParent.GetChild(3).position, Game.levelsParent.GetChild(20).position);
    }

    [Fact]
    public void CompletingLevelsRaisesTheComboToItsCapAndBestAfterTheLast()
    {
        GlobalData.instance.upgrades[1] = 1;
        Run("pref Best 10", "play", "wait 3", "press LevelCompleted", "wait 3");
        Assert.Contains("Level 3 | Combo X2", Run("press LevelCompleted", "wait 3"));
        Assert.Contains("Level 4 | Combo X2", Run("press LevelCompleted", "wait 3"));
        Assert.StartsWith("Level 5 |", Run("press ContinueButton"));
        Assert.StartsWith("Level 1 |", Run("press RetryButton"));
        // Completing index 19 ends the run: it goes home and saves Best as 19 + 1 = 20.
        GameSystem.currentLevel = 19;
        Assert.Equal("home", Run("press LevelCompleted"));
        Assert.Equal(20, PlayerPrefs.GetInt("Best"));
        Assert.StartsWith("Level 1 |", Run("play"));
        Assert.Equal("home", Run("press LoadHomeButton"));
    }

    [Fact]
    public void TheInterstitialShowsAfterLevelIndexSevenAndFourteen()
    {
        // Console output is captured so that ad messages can be counted, and it is restored before
        // the assert.
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter output = new System.IO.StringWriter();
        System.Console.SetOut(output);
        Run("pref Best 30", "play");
        // Of indexes 6, 7 and 14, only 7 and 14 may show the interstitial, so two shows are
        // expected.
        foreach (int level in new[] { 6, 7, 14 })
        {
            GameSystem.currentLevel = level;
            Run("press LevelCompleted");
        }
        System.Console.SetOut(console);
        // Splitting on the message gives one more piece than there are occurrences.
        Assert.Equal(2, output.ToString().Split("Ad: interstitial shown").Length - 1);
    }

    [Fact]
    public void LevelStartedIsLoggedOnceALevelIndex()
    {
        // A retry followed by a confirm logs Level_Restart without a second Level_Started for
        // index 0.
        Run("pref Best 10", "play", "press RetryButton", "press ConfirmButton", "press LevelCompleted");
        Assert.Equal(new[] { "Level_Started Level=0", "Level_Restart Level=0", "Level_Done Level=0", "Level_Started Level=1" }, FirebaseAnalytics.events);
    }

    [Fact]
    public void SkillsJumpSplitAndGhostEachUseACharge()
    {
        Run("pref Best 10", "play 0", "drag 0 150 10");
        // The second press finds no charge left, so the count stays at 0.
        Assert.Contains("skill 0 |", Run("press UseSkillButton", "press UseSkillButton"));
        Assert.InRange(Ball.velocity.y, 7, 8);
        Assert.Contains("skill 0 (off)", Run("tap", "drag 0 150 10"));

        Run("pref Skill 1", "press RetryButton", "drag 0 150 10");
        // The split skill leaves two balls, at x −0.5 and x 0.5.
        Assert.Matches(@"skill 0 \| hearts 5 \| ball \(-0\.5, [\d.]+\) \(0\.5, [\d.]+\)$", Run("press UseSkillButton"));

        Run("pref Skill 2", "press RetryButton");
        Assert.Contains("skill 0 (off)", Run("press UseSkillButton", "drag 0 150 10"));
        // Under the ghost skill the ball is on layer 9 while in flight and returns to layer 0
        // after the tap.
        Assert.Equal(9, GameObject.Find("Ball(Clone)").layer);
        Assert.True(Game.obstacleParent.GetComponent<Animation>().isPlaying);
        Assert.Contains("skill 0 |", Run("tap"));
        Assert.False(Game.obstacleParent.GetComponent<Animation>().isPlaying);
        Assert.Equal(0, GameObject.Find("Ball(Clone)").layer);
    }

    [Fact]
    public void TheLeverOpensTheTrapdoorOnceABallAndTheNextShotRestoresBoth()
    {
        Run("pref Best 10", "play", "drag 0 150 10", "hit Palanca");
        GameObject trapdoor = GameObject.Find("Trampilla(Clone)");
        Assert.True(trapdoor.GetComponent<Animation>().isPlaying && Game.slideSound.isPlaying);
        // Stopping the animation makes it visible whether the second Palanca hit starts it again.
        trapdoor.GetComponent<Animation>().Stop();
        Run("hit Palanca");
        Assert.False(trapdoor.GetComponent<Animation>().isPlaying);
        // Moving child 1 away makes the restore to its start position observable after the next
        // shot.
        trapdoor.transform.GetChild(1).localPosition = Vector3.one;
        Run("tap", "drag 0 150 10", "hit Palanca");
        Assert.Equal(new Vector3(-0.85f, -0.099f, 0), trapdoor.transform.GetChild(1).localPosition);
        Assert.True(trapdoor.GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void AHitCrystalBreaksAndTheNextShotRestoresIt()
    {
        Run("pref Best 10", "play", "drag 0 150 10");
        GameObject crystal = GameObject.Find("Cristal(Clone)");
        Run("hit Cristal");
        Assert.False(crystal.activeSelf);
        Run("tap");
        Assert.True(crystal.activeSelf);
    }

    [Fact]
    public void ABounceSoundsByTheBallsSpeedAndTheSavedSoundSetting()
    {
        Run("pref Best 10", "play", "slide sounds 1", "press SaveSettings", "drag 0 150 10", "tap", "drag 0 150 30", "hit Wall");
        float slow = Game.boingSound.volume;
        // Bounce volume is the ball's speed times 0.02; a speed of 10 gives 0.2.
        Assert.Equal(Ball.velocity.magnitude * 0.02f, slow, 0.01f);
        Run("tap", "drag 0 150 10", "hit Wall");
        Assert.True(Game.boingSound.isPlaying);
        // The faster shot must sound at least 0.05 louder than the slow one.
        Assert.InRange(slow, 0.05f, Game.boingSound.volume - 0.05f);
    }

    [Fact]
    public void TheCameraFollowsTheBallFromSevenUp()
    {
        Run("pref Best 10", "play", "drag 0 150 10");
        Assert.Equal(0, Game.camara.transform.eulerAngles.x);
        Run("wait 1");
        float y = Ball.transform.position.y;
        Assert.InRange(y, 7, 20);
        // The expected pitch is −atan2(y − 7, 10) in degrees. For y = 17 that is −atan2(10, 10) =
        // −45.
        Assert.Equal(-System.MathF.Atan2(y - 7, 10) * 180 / System.MathF.PI, Game.camara.transform.eulerAngles.x, 0.01f);
    }

    /// <summary>
    /// Each round is a shot, a Finish hit and a tap; only the last screen is returned.
    /// </summary>
    static string HitEnd(int times)
    {
        for (int i = 1; i < times; i++)
        {
            Run("drag 0 150 10", "hit Finish", "tap");
        }
        return Run("drag 0 150 10", "hit Finish", "tap");
    }

    [Fact]
    public void ThreeEndHitsCompleteAChallengeForItsReward()
    {
        // A challenge shows stars instead of a coin count and starts at Combo X1.
        Assert.Contains("Challenge 1 | Combo X1 | coins  | stars 0 |", Run("challenge 1"));
        Assert.Contains("stars 2", HitEnd(2));
        // The third Finish hit completes the challenge.
        Assert.Contains("challengeCompleted", HitEnd(1));
        Run("wait 2");
        // The 50-coin reward and the saved challenge keys appear after the two-second wait.
        Assert.Equal(50, PlayerPrefs.GetInt("Coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("ch00"));
        Assert.Equal(1, PlayerPrefs.GetInt("ChStage0"));
        Assert.StartsWith("Challenge 2 |", Run("press NextChallengeButton"));
        // There is no challenge after challenge 20, so Next leads home.
        Assert.Equal("home", Run("challenge 20", "press NextChallengeButton"));
    }

    [Fact]
    public void AMissWipesAChallengesStars()
    {
        Run("challenge 1");
        HitEnd(2);
        // A miss drops the stars from 2 to 0 and plays StarOut, so one more Finish hit can't
        // complete the challenge.
        Assert.Contains("stars 0", Run("drag 0 150 10", "tap", "wait 0.5"));
        Assert.True(Game.starsZone.transform.GetChild(4).GetComponent<Animation>().IsPlaying("StarOut"));
        Assert.DoesNotContain("challengeCompleted", HitEnd(1));
    }

    [Fact]
    public void TheNextButtonHidesWhenTheNextChallengeIsDone()
    {
        // Marks the second challenge done in advance, so the Next button hides once challenge 1 is
        // won.
        PlayerPrefs.SetInt("ch01", 1);
        Run("challenge 1");
        HitEnd(3);
        Assert.False(Game.challengeNextButton.activeSelf);
    }

    [Fact]
    public void ARewardedVideoGivesALifeAndHidesTheOffer()
    {
        Run("pref Best 10", "play", "press LevelCompleted");
        Miss(2);
        // Two misses on level 2 take lives from 5 to 3, and the video brings them back to 4.
        Assert.Contains("hearts 3 | OneLifeOffer", Run("wait 1"));
        Assert.EndsWith("hearts 4 | ball (0.0, 0.0)", Run("press WatchOneLife"));
    }

    [Fact]
    public void ThePlaneOffersFreeLivesForAVideo()
    {
        Run("pref Best 10", "play");
        // Seeded after play, so the plane offer appearing within six seconds is repeatable.
        Random.InitState(79);
        Assert.Contains("planeVideo", Run("wait 6"));
        Assert.Contains("3 Lives", Game.freeLivesText.text);
        // The offer's 3 lives take the 5 hearts to 8.
        Assert.Contains("hearts 8", Run("press WatchVideo"));
        Assert.False(Game.planeVideo.activeSelf);
    }

    [Fact]
    public void SlidersSetTheVolumesAndSavedSettingsHoldForTheNextLevel()
    {
        Run("pref Best 10", "play", "slide music 0.5", "slide sounds 0.5");
        // Music volume is 0.8 of the slider: 0.5 gives 0.4 on both music sources.
        Assert.Equal(0.4f, GlobalData.instance.GetComponent<AudioSource>().volume, 0.001f);
        Assert.Equal(0.4f, LoadingScreen.instance.GetComponent<AudioSource>().volume, 0.001f);
        Run("press SaveSettings", "press LevelCompleted");
        Assert.Equal(0.5f, Game.musicSlider.value);
        // The saved sounds value of 0.5 reaches the bounce sound as 0.35.
        Assert.Equal(0.35f, Game.boingSound.volume, 0.001f);
    }

    [Fact]
    public void TheConfirmWindowRestartsOrQuits()
    {
        // The false argument opens the restart version of the window; true, below, opens the quit
        // version.
        Run("pref Best 10", "play", "press LevelCompleted", "press OpenConfirmWindow false");
        Assert.Equal("Are you sure you want to RESTART?", Game.confirmationWindowDescr.text);
        Assert.StartsWith("Level 1 |", Run("press ConfirmButton"));
        Run("press OpenConfirmWindow true");
        Assert.Equal("Quit", Game.confirmationWindowText.text);
        Assert.Equal("home", Run("press ConfirmButton"));
        // The filter keeps only the Restart and Exit events, and checks their order.
        Assert.Equal(new[] { "Level_Restart Level=1", "Level_Exit Level=0" }, FirebaseAnalytics.events.Where(e => e.Contains("_Re") || e.Contains("_Ex")));
    }

    [Fact]
    public void TheShopOpensAndCloses()
    {
        Assert.Contains("ShopWindow", Run("pref Best 10", "play", "press ShopOpen"));
        Assert.DoesNotContain("ShopWindow", Run("press ShopClose"));
    }

    [Fact]
    public void ParticleEndPlaysTheEndsParticles()
    {
        Run("pref Best 10", "play", "press ParticleEnd");
        Assert.True(GameObject.Find("Finish").transform.parent.GetChild(5).GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void TheVRCursorFollowsTheMouseAndClicksTheButtonItIsOn()
    {
        Run("pref Best 10", "play", "drag 0 150 10", "mouse 100 300");
        Assert.Equal(2, VRInputModule.cursorPosition.y, 0.001f);
        Assert.Equal(Host.cursor.transform.position, VRInputModule.cursorPosition);
        // Clicking after the cursor has left the button uses no charge.
        Assert.Contains("skill 1 |", Run("cursor SkillButton", "cursor none", "click"));
        // Clicking while the cursor is on the button uses the charge.
        Assert.Contains("skill 0 |", Run("cursor SkillButton", "click"));
    }
}
