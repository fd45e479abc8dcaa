using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class TwistmasTreeTests
{
    public TwistmasTreeTests()
    {
        GameHost.FreshStart();
    }

    private class EventLog : IEventListener
    {
        public readonly List<IEvent> events = new List<IEvent>();
        public EventLog(params string[] names)
        {
            foreach (string name in names) Singleton<EventManager>.Instance.AddListener(this, name);
        }
        public bool HandleEvent(IEvent evt) { events.Add(evt); return false; }
    }

    private class TreeScene
    {
        public BallLauncher launcher;
        public Transform camera, minigame, ballContainer, spring;
        public ScrollRect scroll;
        public Collider2D[] targets;
        public Collider2D ground;
    }

    /// <summary>The tree game's launcher as its scene holds it: the tree scrolled in a ScrollRect, the spring, the
    /// hidden bauble the launcher copies, the targets on the tree and the ground.</summary>
    private static TreeScene BuildTreeScene()
    {
        TreeScene scene = new TreeScene();
        GameObject cameraRoot = Root("Main Camera");
        cameraRoot.tag = "MainCamera";
        cameraRoot.AddComponent<Camera>();
        cameraRoot.transform.position = new Vector3(0f, 0f, -10f);
        scene.camera = cameraRoot.transform;

        GameObject canvas = Root("Canvas", true);
        canvas.AddComponent<Canvas>();
        scene.scroll = Child(canvas, "Scroll").AddComponent<ScrollRect>();
        scene.scroll.content = (RectTransform)Child(scene.scroll.gameObject, "Content").transform;
        GameObject minigame = Child(scene.scroll.content.gameObject, "TwistmasTree", false);
        scene.minigame = minigame.transform;

        GameObject targets = Child(minigame, "Targets", false);
        scene.targets = new Collider2D[3];
        for (int i = 0; i < scene.targets.Length; i++)
        {
            GameObject target = Child(targets, "Target" + i, false);
            target.tag = "target";
            scene.targets[i] = target.AddComponent<BoxCollider2D>();
            scene.targets[i].isTrigger = true;
        }
        GameObject ground = Child(minigame, "Ground", false);
        ground.tag = "ground";
        scene.ground = ground.AddComponent<BoxCollider2D>();

        scene.ballContainer = Child(minigame, "TreeBalls", false).transform;
        GameObject ball = Child(scene.ballContainer.gameObject, "Ball", false);
        TwistmasTreeBall ballView = ball.AddComponent<TwistmasTreeBall>();
        Set(ballView, "_renderer", ball.AddComponent<SpriteRenderer>());
        Set(ballView, "_rigidbody", ball.AddComponent<Rigidbody2D>());
        ball.SetActive(false);

        GameObject spring = Child(minigame, "Spring", false);
        scene.spring = spring.transform;
        scene.launcher = minigame.AddComponent<BallLauncher>();
        Set(scene.launcher, "_minigameTransform", minigame.transform);
        Set(scene.launcher, "_scrollRect", scene.scroll);
        Set(scene.launcher, "_spring", spring.AddComponent<SpriteRenderer>());
        Set(scene.launcher, "_springCollider", spring.AddComponent<BoxCollider2D>());
        Set(scene.launcher, "_ballPrefab", ballView);
        Set(scene.launcher, "_treeBallContainer", scene.ballContainer.gameObject);
        Activate(cameraRoot, canvas);
        scene.launcher.Setup(7500f, 9500f);
        return scene;
    }

    private static void Press(float y, bool pressed)
    {
        Input.mousePosition = new Vector3(300f, y, 0f);
        Input.SetMouseButton(0, pressed);
        Engine.Step();
    }

    // The launch speed, less what gravity took in the frames since the launch.
    private static void AssertLaunchedAt(float launchSpeed, Rigidbody2D ball)
    {
        Assert.InRange(ball.velocity.y, launchSpeed - 4f * -Physics2D.gravity.y * Engine.FrameStep, launchSpeed);
    }

    private static Rigidbody2D LoadedBall(TreeScene scene)
    {
        return scene.ballContainer.GetChild(scene.ballContainer.childCount - 1).GetComponent<Rigidbody2D>();
    }

    [Fact]
    public void ABaublePulledBackIsShotWithThePullsPowerAndLandsOnTheTargetItHits()
    {
        TreeScene scene = BuildTreeScene();
        EventLog log = new EventLog(BallLandedEvent.NAME, TutorialEvent.NAME);
        Sprite bauble = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        bauble.name = "bauble_star";

        scene.launcher.LoadBallIntoLauncher(bauble);
        Rigidbody2D ball = LoadedBall(scene);
        Assert.True(ball.gameObject.activeSelf);
        Assert.Equal(bauble, ball.GetComponent<SpriteRenderer>().sprite);
        Assert.Null(scene.minigame.parent);
        Assert.False(scene.scroll.enabled);

        Press(500f, true);
        Press(350f, true);
        Assert.Equal(0.55f, scene.spring.localScale.y, 3);
        Press(350f, false);
        AssertLaunchedAt((7500f + 2000f * 150f / 300f) * Time.fixedDeltaTime, ball);

        Assert.True(Engine.RunUntil(() => ball.transform.localPosition.y > 0f, 400));
        Engine.Step();
        Assert.Equal(ball.transform.localPosition.y, scene.camera.localPosition.y, 3);

        ball.SendMessage("OnTriggerEnter2D", scene.targets[2]);
        BallLandedEvent landed = (BallLandedEvent)log.events.Find(e => e is BallLandedEvent);
        Assert.True(landed.success);
        Assert.Equal(2, landed.targetIndex);
        Assert.False(ball.simulated);
        Assert.Equal(new[] { "tutorial_tree_game_item_placed", "tutorial_tree_game_item_fired" },
            log.events.FindAll(e => e is TutorialEvent).ConvertAll(e => ((TutorialEvent)e).Request.TutorialID));

        scene.launcher.DestroyBall();
        scene.launcher.ResetCamera();
        Engine.Step();
        Assert.Equal(0f, scene.camera.position.y);
        Assert.Equal(scene.scroll.content, scene.minigame.parent);
        Assert.True(scene.scroll.enabled);
        Assert.Equal(1, scene.ballContainer.childCount);
    }

    [Fact]
    public void ABaubleLandsOnlyOnceShotAndOnTheGroundItMisses()
    {
        TreeScene scene = BuildTreeScene();
        EventLog log = new EventLog(BallLandedEvent.NAME);
        scene.launcher.LoadBallIntoLauncher(Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero));
        Rigidbody2D ball = LoadedBall(scene);

        ball.SendMessage("OnTriggerEnter2D", scene.targets[0]);
        Assert.Empty(log.events);

        Press(500f, true);
        Press(500f, false);
        AssertLaunchedAt(7500f * Time.fixedDeltaTime, ball);
        ball.SendMessage("OnTriggerEnter2D", scene.ground);
        BallLandedEvent landed = Assert.IsType<BallLandedEvent>(Assert.Single(log.events));
        Assert.False(landed.success);
        Assert.True(ball.simulated);
    }

    [Fact]
    public void DecorationsOnTheTreeAreSavedByTargetAndSurviveARestart()
    {
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        Assert.Empty(TwistmasTreePersistance.DecorationsAsDictionary());

        TwistmasTreePersistance.SaveItemAdded(3, 204);
        TwistmasTreePersistance.SaveItemAdded(0, 211);
        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        Dictionary<string, string> decorations = TwistmasTreePersistance.DecorationsAsDictionary();
        Assert.Equal(new Dictionary<string, string> { { "3", "204" }, { "0", "211" } }, decorations);

        decorations.Remove("3");
        decorations.Remove("0");
        TwistmasTreePersistance.Save(decorations);
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.TWISTMAS_TREE));
        Assert.Empty(TwistmasTreePersistance.DecorationsAsDictionary());
    }
}
