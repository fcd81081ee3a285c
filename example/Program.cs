/*
 * Drives the game's scripts from text commands in place of the engine. Start installs the two
 * scene builders and runs one frame so that the home scene loads, and Main then feeds each input
 * line to Run. Run turns a command into script calls, a drag, a reported contact or a stretch of
 * frames. It then runs one more frame, clears the click flag and returns Screen's one-line
 * summary. BuildHome and BuildGame fill each scene with objects wired to the fields the scripts
 * read, and BuildGame stores the new GameSystem and VRCursor in the static fields that Run and
 * Screen use.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Does what Unity does for the scripts: builds the home scene (build index 0) and the game scene
/// (build index 1), runs frames, and hands the player's commands to the scripts, one a line.
/// After each command it prints one line of what the screen shows.
/// </summary>
public static class Host
{
    /// <summary>
    /// Set by BuildGame each time the game scene loads. Leaving that scene destroys its root
    /// objects, so Screen's !game test then reads as the home screen.
    /// </summary>
    public static GameSystem game;
    public static VRCursor cursor;
    /// <summary>
    /// The object the last cursor command reported under the cursor, so the next cursor command can
    /// send it an exit before entering another.
    /// </summary>
    static GameObject cursorOn;

    public static void Main()
    {
        Start();
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            System.Console.WriteLine(Run(line));
        }
    }

    public static void Start()
    {
        SceneManager.builders = new System.Action[] { BuildHome, BuildGame };
        SceneManager.LoadScene(0);
        // LoadScene only marks the scene as pending, so it is this frame that builds the home
        // scene and calls Start on its scripts.
        Engine.Frame();
    }

    public static string Run(string command)
    {
        // Repeated spaces are ignored. An empty line gives no words, falls through the switch and
        // just runs one frame.
        string[] w = command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // Parses with the invariant culture so "0.5" reads the same under any locale. The int
        // casts below truncate, so "3.7" gives 3.
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w.Length == 0 ? "" : w[0])
        {
            case "play":
                // Without a number, the skill already stored in PlayerPrefs is kept.
                if (w.Length > 1)
                {
                    PlayerPrefs.SetInt("Skill", (int)F(1));
                }
                GlobalData.instance.isChallenge = false;
                LoadingScreen.instance.LoadLevel(1);
                break;
            case "challenge":
                GlobalData.instance.isChallenge = true;
                // Commands count challenges from 1 while GlobalData counts from 0. "challenge 3"
                // stores 2, for which GetChallengeReward gives 50 + 10 × 2 = 70.
                GlobalData.instance.SetChallengeNumber((int)F(1) - 1);
                LoadingScreen.instance.LoadLevel(1);
                break;
            case "pref":
                PlayerPrefs.SetInt(w[1], (int)F(2));
                break;
            case "drag":
                // With no step count, the whole offset goes in a single drag event.
                Drag(new Vector2(F(1), F(2)), w.Length > 3 ? (int)F(3) : 1);
                break;
            case "tap":
                game.controlScript.ResetBall();
                break;
            case "hit":
                // Tries the name as given, then the name Instantiate gives a copy, so "hit Wall"
                // also finds an instantiated Wall(Clone). Find only sees active objects.
                Hit(GameObject.Find(w[1]) ?? GameObject.Find(w[1] + "(Clone)"));
                break;
            case "press":
                MethodInfo method = typeof(GameSystem).GetMethod(w[1]);
                // Calls a public GameSystem method by name, such as "press UseSkillButton". An
                // optional third word is converted to the type of the method's first parameter.
                method.Invoke(game, w.Length > 2 ? new[] { System.Convert.ChangeType(w[2], method.GetParameters()[0].ParameterType) } : null);
                break;
            case "slide":
                // Any name other than music moves the sounds slider. Each branch sets the slider's
                // value before calling its handler, which reads it.
                if (w[1] == "music")
                {
                    game.musicSlider.value = F(2);
                    game.MusicSlider();
                }
                else
                {
                    game.soundsSlider.value = F(2);
                    game.SoundsSlider();
                }
                break;
            case "mouse":
                Input.mousePosition = new Vector3(F(1), F(2), 0);
                break;
            case "cursor":
                // The exit for the previous object goes first, so the cursor is never on two
                // objects at once. A name that Find cannot resolve leaves cursorOn empty, so only
                // the exit is sent.
                if (cursorOn)
                {
                    cursor.gameObject.SendMessage("OnTriggerExit", cursorOn.GetComponent<Collider>());
                }
                cursorOn = GameObject.Find(w[1]);
                if (cursorOn)
                {
                    cursor.gameObject.SendMessage("OnTriggerEnter", cursorOn.GetComponent<Collider>());
                }
                break;
            case "click":
                // Stays true only for the frame run at the end of Run, then is cleared, so
                // GetMouseButtonDown answers true for exactly one frame.
                Input.mouseButtonDown = true;
                break;
            case "wait":
                // The loop stops one short because the frame after the switch completes the count.
                // "wait 1" gives 1 / 0.02 = 50 frames: 49 here and 1 below, which is one second of
                // Time.time.
                for (int i = 1; i < Mathf.RoundToInt(F(1) / Time.deltaTime); i++)
                {
                    Engine.Frame();
                }
                break;
        }
        Engine.Frame();
        // Cleared after the frame so that a click never carries into the next command.
        Input.mouseButtonDown = false;
        return Screen();
    }

    /// <summary>A finger drag on the control zone, from where it stands, one frame a step.</summary>
    static void Drag(Vector2 by, int steps)
    {
        GameObject zone = game.controlerPos.gameObject;
        Vector2 at = game.controlerPos.position;
        // The drag starts at the control zone's own position and moves by equal steps. "drag 100 0
        // 4" sends four drags of delta (25, 0), ending 100 to the right.
        Vector2 step = by / steps;
        ExecuteEvents.Execute<IBeginDragHandler>(zone, h => h.OnBeginDrag(new PointerEventData { position = at }));
        for (int i = 0; i < steps; i++)
        {
            // A frame runs before each drag event and before the end event, so the scripts' Update
            // sees every partial position.
            Engine.Frame();
            at += step;
            ExecuteEvents.Execute<IDragHandler>(zone, h => h.OnDrag(new PointerEventData { position = at, delta = step }));
        }
        Engine.Frame();
        ExecuteEvents.Execute<IEndDragHandler>(zone, h => h.OnEndDrag(new PointerEventData { position = at }));
    }

    /// <summary>The ball touches the object: its trigger, or a collision with it.</summary>
    static void Hit(GameObject target)
    {
        // The ball in play is the instantiated copy of playerPrefab, so it carries the "(Clone)"
        // suffix. Find returns the first active one.
        GameObject ball = GameObject.Find("Ball(Clone)");
        Collider2D collider = target.GetComponent<Collider2D>();
        // The target's own collider decides which message is sent. Every component on the ball
        // receives it.
        if (collider.isTrigger)
        {
            ball.SendMessage("OnTriggerEnter2D", collider);
        }
        else
        {
            ball.SendMessage("OnCollisionEnter2D", new Collision2D(target));
        }
    }

    static string Screen()
    {
        // With no live GameSystem, only the home screen and, when it is open, the shop are
        // reported.
        if (!game)
        {
            return "home" + (Purchaser.instance.shopWindow.activeSelf ? " | shop" : "");
        }
        // The parts always come in this order, so each output line can be compared field by field.
        List<string> shown = new List<string> { game.levelTextMesh.text };
        if (game.levelTextOneToFive.activeInHierarchy)
        {
            shown.Add(game.levelTextOneToFive.GetComponent<Text>().text);
        }
        shown.Add(game.comboText.text);
        shown.Add("coins " + game.coinsTextInGame.text);
        if (game.skillButton.activeSelf)
        {
            shown.Add("skill " + game.amountSkillsText.text + (game.skillButton.GetComponent<Button>().interactable ? "" : " (off)"));
        }
        if (game.lifesContent.gameObject.activeSelf)
        {
            // Counts the active hearts among children 0–14 only. Child 15 is the life offer, which
            // is listed below as a window.
            shown.Add("hearts " + Enumerable.Range(0, 15).Count(i => game.lifesContent.GetChild(i).gameObject.activeSelf));
        }
        if (game.starsZone.activeSelf)
        {
            // Only stars 3–5 of the six are counted, each when its Animation is playing the
            // default clip "".
            shown.Add("stars " + Enumerable.Range(3, 3).Count(i => game.starsZone.transform.GetChild(i).GetComponent<Animation>().IsPlaying("")));
        }
        // Each window's name is listed when it is active in the hierarchy, so a window under an
        // inactive parent is left out.
        foreach (GameObject window in new[] { game.tutorialFinger, game.retryText, game.levelDoneWindow, game.continueWindow, game.noCoinsWindow, game.gameOverWindow, game.challengeCompleted, game.planeVideo, game.lifesContent.GetChild(15).gameObject, Purchaser.instance.shopWindow })
        {
            if (window.activeInHierarchy)
            {
                shown.Add(window.name);
            }
        }
        if (game.continueWindow.activeSelf)
        {
            shown.Add(game.continueTextAndCounter.text + " for " + game.continueCostText.text);
        }
        if (game.gameOverWindow.activeSelf)
        {
            shown.Add("earned " + game.coinsTextGameOver.text);
        }
        // Lists every active Collisions object's position with one decimal, such as "ball (0.0,
        // 3.5)". With none active, only "ball" remains.
        shown.Add("ball" + string.Concat(Object.FindObjectsOfType<Collisions>().Select(b => " " + (Vector2)b.transform.position)));
        return string.Join(" | ", shown);
    }

    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        // A new GameObject already holds a Transform, so Make<Transform> returns that one.
        // Make<RectTransform> adds a RectTransform, which replaces it as the object's transform.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>What the home scene keeps across scenes. It is otherwise empty.</summary>
    static void BuildHome()
    {
        // Its objects are kept across scene loads, so coming back to the home scene must not build
        // a second GlobalData, LoadingScreen and Purchaser. Their Awake, called inside
        // AddComponent, sets each instance.
        if (GlobalData.instance)
        {
            return;
        }
        GlobalData data = Make<GlobalData>("GlobalData");
        data.gameObject.AddComponent<AudioSource>();
        // In GlobalData's layout: no added lives, 2 for the combo entry and one charge for each of
        // skills 0–2.
        data.upgrades = new[] { 0, 2, 1, 1, 1 };
        Make<LoadingScreen>("LoadingScreen").gameObject.AddComponent<AudioSource>();
        Purchaser shop = Make<Purchaser>("Purchaser");
        shop.shopWindow = Make<Transform>("ShopWindow", shop.transform).gameObject;
        // The shop starts closed, so the first summary is just "home".
        shop.shopWindow.SetActive(false);
    }

    static void BuildGame()
    {
        // Stores the new GameSystem in the static field too, replacing the one destroyed with the
        // previous game scene.
        GameSystem gs = game = Make<GameSystem>("GameSystem");
        gs.jumpForce = 2000;

        GameObject ball = new GameObject("Ball");
        Collisions collisions = ball.AddComponent<Collisions>();
        collisions.currvel = ball.AddComponent<Rigidbody2D>();
        // If jumpForce is applied through AddForce to this body, the stub's AddForce gives a
        // velocity change of 2000 × 0.02 / 5 = 8.
        collisions.currvel.mass = 5;
        ball.AddComponent<Collider2D>();
        // Prefab takes the ball out of the scene, so only its copies take part in frames. Copy
        // re-points the copy's currvel to the copy's own Rigidbody2D.
        gs.playerPrefab = Engine.Prefab(ball);

        // The end: its effect at child 0, the Finish trigger, and its particle system at child 5.
        Transform end = Make<Transform>("End");
        for (int i = 0; i < 6; i++)
        {
            Make<Transform>(new[] { "Effect", "Finish", "Flag", "Base", "Glow", "Particles" }[i], end);
        }
        end.GetChild(0).gameObject.SetActive(false);
        end.GetChild(1).gameObject.AddComponent<Collider2D>().isTrigger = true;
        end.GetChild(1).gameObject.tag = "Finish";
        end.GetChild(5).gameObject.AddComponent<ParticleSystem>();
        gs.endPrefab = Engine.Prefab(end.gameObject);

        // Obstacles: a wall, the lever with its handle at child 1, the trapdoor's two doors, a crystal.
        gs.obstaclesPrefabs = new GameObject[4];
        string[] obstacles = { "Wall", "Palanca", "Trampilla", "Cristal" };
        for (int i = 0; i < 4; i++)
        {
            GameObject obstacle = new GameObject(obstacles[i]);
            // Only the lever is a trigger, so "hit" sends OnTriggerEnter2D for it and
            // OnCollisionEnter2D for the other three.
            obstacle.AddComponent<Collider2D>().isTrigger = i == 1;
            if (i == 1 || i == 2)
            {
                obstacle.AddComponent<Animation>();
                Make<Transform>("Part", obstacle.transform).gameObject.AddComponent<Collider2D>();
                Make<Transform>("Part", obstacle.transform).gameObject.AddComponent<Collider2D>();
            }
            gs.obstaclesPrefabs[i] = Engine.Prefab(obstacle);
        }

        gs.lm = Make<LevelManager>("LevelManager");
        // Level i puts the end on alternating sides, rising 0.2 and turning 5° per level, and
        // tilts the first obstacle by 10° per level. Level 5 has its end at (-3, 11, 0), turned
        // 25°.
        gs.lm.levels = new Level[20];
        for (int i = 0; i < 20; i++)
        {
            gs.lm.levels[i] = new Level
            {
                spawnBall = new Vector3(0, 0, 0),
                end = new Vector3(i % 2 == 0 ? 3 : -3, 10 + i * 0.2f, 0),
                endRotate = i * 5,
                obstaclesPos = new[] { new Vector3(-2, 4, 0), new Vector3(2, 3 + i * 0.1f, 0), new Vector3(0, 6, 0), new Vector3(1, 8, 0) },
                obstacleType = new[] { 0, 1, 2, 3 },
                obstacleScale = new[] { Vector3.one, Vector3.one, Vector3.one, Vector3.one },
                obstacleRotations = new[] { i * 10f, 0, 0, 0 }
            };
        }

        Controls controls = gs.controlScript = Make<Controls>("ControlZone");
        // The Image lets ExecuteEvents reach the zone's drag handlers, since raycastTarget starts
        // true.
        controls.gameObject.AddComponent<Image>();
        controls.ballDrag = Make<Transform>("BallDrag");
        controls.ballFx = Make<SpriteRenderer>("BallFx");
        controls.gameSys = gs;
        // Drag starts from this transform's position, which is (0, 0, 0) as nothing here moves it.
        gs.controlerPos = controls.transform;

        gs.camara = Make<Camera>("Main Camera").gameObject;
        // The tag is what Camera.main looks for.
        gs.camara.tag = "MainCamera";
        gs.camara.transform.position = new Vector3(0, 1, -10);

        gs.levelTextOneToFive = Make<Text>("LevelOneToFive", Make<Transform>("TutorialLevelPanel")).gameObject;
        // The text's parent panel starts inactive, so Screen's activeInHierarchy test leaves the
        // text out until the panel is shown.
        gs.levelTextOneToFive.transform.parent.gameObject.SetActive(false);

        gs.skillButton = Make<Image>("SkillButton").gameObject;
        // Button.OnSubmit calls UseSkillButton only while interactable is true. Screen reports the
        // button as "(off)" when it is false.
        gs.skillButton.AddComponent<Button>().onClick.AddListener(gs.UseSkillButton);
        gs.skillButton.AddComponent<Collider>();
        gs.skillSprites = new[] { new Sprite(), new Sprite(), new Sprite() };

        gs.starsZone = new GameObject("StarsZone");
        for (int i = 0; i < 6; i++)
        {
            Make<Animation>("Star", gs.starsZone.transform);
        }

        gs.parentAnims = Make<Animation>("CoinsAnims").gameObject;
        Make<Animation>("CoinIcon", Make<Transform>("Coins", gs.parentAnims.transform));
        Make<Animation>("ComboIcon", Make<Transform>("Combo", gs.parentAnims.transform));

        // 20 level markers, each with its image at child 0, and the ball marker at child 20.
        gs.levelsParent = Make<Transform>("Levels");
        for (int i = 0; i < 20; i++)
        {
            Make<Image>("LevelImage", Make<Transform>("Level" + (i + 1), gs.levelsParent)).transform.parent.localPosition = new Vector3(i, 0, 0);
        }
        // Added after the 20 markers so that it sits at child 20.
        Make<Transform>("LevelBall", gs.levelsParent);

        // 15 hearts, and the rewarded-life offer as the last child.
        gs.lifesContent = Make<Transform>("Lives");
        for (int i = 0; i < 15; i++)
        {
            Make<Animation>("Heart", gs.lifesContent);
        }
        // Added after the 15 hearts, so Screen finds it at child 15.
        Make<Transform>("OneLifeOffer", gs.lifesContent).gameObject.SetActive(false);

        gs.livesPlaneVideo = new[] { new GameObject("PlaneLife"), new GameObject("PlaneLife"), new GameObject("PlaneLife") };
        gs.challengeHomeButton = Make<RectTransform>("ChallengeHomeButton").gameObject;

        // Every other field gets a blank placeholder named after it.
        foreach (FieldInfo field in typeof(GameSystem).GetFields())
        {
            // Fills only instance fields still null after the wiring above. Sprite fields get a
            // new Sprite, GameObject and Transform fields get an object named after the field, and
            // any other type is added as a component to such an object. A null gameOverWindow
            // therefore shows up in Screen as "gameOverWindow".
            if (!field.IsStatic && field.GetValue(gs) == null)
            {
                GameObject placeholder = field.FieldType == typeof(Sprite) ? null : new GameObject(field.Name);
                field.SetValue(gs, placeholder == null ? new Sprite() : field.FieldType == typeof(GameObject) ? placeholder : field.FieldType == typeof(Transform) ? placeholder.transform : placeholder.AddComponent(field.FieldType));
            }
        }
        // These windows start hidden. Most are created by the placeholder loop, so this must come
        // after it.
        foreach (GameObject window in new[] { gs.tutorialFinger, gs.noCoinsWindow, gs.continueWindow, gs.gameOverWindow, gs.levelDoneWindow, gs.challengeCompleted, gs.starsZone, gs.planeVideo, gs.planeVideoTapZone, gs.retryText })
        {
            window.SetActive(false);
        }
        // continueSlider, coinsTextChallengeEnd and obstacleParent also come from the placeholder
        // loop, so each one's object gets an Animation only here.
        foreach (Component animated in new Component[] { gs.continueWindow.transform, gs.planeVideo.transform, gs.continueSlider, gs.coinsTextChallengeEnd, gs.obstacleParent })
        {
            animated.gameObject.AddComponent<Animation>();
        }

        cursor = Make<VRCursor>("VRCursor");
        cursor.xSens = 0.01f;
        cursor.ySens = 0.01f;
    }
}
