// Twistmas tree: the minigame's own controller loaded from the Game scene, a bauble tapped out of the
// inventory, pulled back on the spring and shot onto the tree, rewarded through the game's events (rox to the player,
// the bauble kept on the tree and saved), ended by the back button and disposed.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class TwistmasTreeTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this constructor gives every test a fresh game
    /// before it opens the tree.
    /// </summary>
    public TwistmasTreeTests()
    {
        GameHost.FreshStart();
    }

    /// <summary>The TwistmasTree scene: TwistmasTreeGameController with its back button and the inventory panel on a
    /// camera canvas; the tree (TwistmasTreeMiniGame, the BallLauncher with its spring and hidden bauble, three targets
    /// with their baubles, the ground) scrolled in a ScrollRect of its own canvas; the config.</summary>
    private static void RegisterScene()
    {
        // The scene is built only when the game loads "TwistmasTree" by name in Open, after the
        // player model has been set up.
        Engine.RegisterScene("TwistmasTree", () =>
        {
            GameObject root = Root("TwistmasTree");
            TwistmasTreeGameController game = root.AddComponent<TwistmasTreeGameController>();
            GameObject ui = InventoryScene.Canvas("TreeUi");
            // The back button is found by its name "Back". The tests use its presence to tell
            // whether the game is waiting for input or has a ball in flight.
            Set(game, "_backButton", Add<Button>(ui, "Back"));
            GameObject canvas = Root("TreeCanvas", true);
            canvas.AddComponent<Canvas>();
            ScrollRect scroll = Child(canvas, "Scroll").AddComponent<ScrollRect>();
            scroll.content = (RectTransform)Child(scroll.gameObject, "Content").transform;
            GameObject tree = Child(scroll.content.gameObject, "Tree", false);
            TwistmasTreeMiniGame minigame = tree.AddComponent<TwistmasTreeMiniGame>();
            Set(game, "_minigame", minigame);
            Set(minigame, "_inventoryView", InventoryScene.Inventory(ui));
            Set(minigame, "_roomItemContainer", Child(tree, "RoomItems"));
            TwistmasTreeConfig config = ScriptableObject.CreateInstance<TwistmasTreeConfig>();
            // One reward per target, by index. A ball landing on Target2 is expected to pay the
            // third entry, 15 rox.
            config.roxRewards = new[] { 5, 10, 15 };
            Set(minigame, "_config", config);

            TwistmasTreeGameSoundController sounds = tree.AddComponent<TwistmasTreeGameSoundController>();
            Set(sounds, "_hitLightSound", new[] { new AudioClip { name = "HitLight" } });
            Set(sounds, "_hitBaubleSound", new[] { new AudioClip { name = "HitBauble" } });
            GameObject targets = Child(tree, "Targets", false);
            TwistmasTreeTarget[] targetViews = new TwistmasTreeTarget[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject target = Child(targets, "Target" + i, false);
                target.tag = "target";
                // Target0 sits at x -200, Target1 at x 200, and Target2 at x 0, all at y 100. That
                // puts Target2 straight above the spring at x 0, y -40, which is where an upward
                // shot meets it.
                target.transform.localPosition = new Vector3(i == 2 ? 0f : i == 0 ? -200f : 200f, 100f, 0f);
                BoxCollider2D box = target.AddComponent<BoxCollider2D>();
                box.size = new Vector2(40f, 40f);
                // Targets and ground are triggers, so the ball enters them instead of bouncing off
                // in the physics step.
                box.isTrigger = true;
                targetViews[i] = target.AddComponent<TwistmasTreeTarget>();
                GameObject bauble = Child(target, "Bauble", false);
                // This is the only SpriteRenderer under a target. The second test reads it through
                // GetComponentInChildren to see whether the target is decorated.
                Set(bauble.AddComponent<BaubleOnTree>(), "_spriteRenderer", bauble.AddComponent<SpriteRenderer>());
                Set(targetViews[i], "_baubleOnTree", bauble.GetComponent<BaubleOnTree>());
                Set(targetViews[i], "_collider", box);
                Set(targetViews[i], "_twistmasTreeGameSoundController", sounds);
            }
            // The array order fixes each target's index, and that index is the key the persistence
            // stores, such as "2" for Target2.
            Set(minigame, "_targets", targetViews);
            GameObject ground = Child(tree, "Ground", false);
            ground.tag = "ground";
            // The ground lies at y -80, below the spring, and is 1000 wide. A ball that misses or
            // bounces off ends there whatever its sideways drift.
            ground.transform.localPosition = new Vector3(0f, -80f, 0f);
            BoxCollider2D groundBox = ground.AddComponent<BoxCollider2D>();
            groundBox.size = new Vector2(1000f, 20f);
            groundBox.isTrigger = true;

            GameObject balls = Child(tree, "TreeBalls", false);
            GameObject ball = Child(balls, "Ball", false);
            TwistmasTreeBall ballView = ball.AddComponent<TwistmasTreeBall>();
            Set(ballView, "_renderer", ball.AddComponent<SpriteRenderer>());
            Set(ballView, "_rigidbody", ball.AddComponent<Rigidbody2D>());
            ball.AddComponent<CircleCollider2D>().radius = 10f;
            // The ball is kept inactive as the launcher's template. Shoot treats the last child of
            // TreeBalls as the ball in play.
            ball.SetActive(false);
            GameObject spring = Child(tree, "Spring", false);
            spring.transform.localPosition = new Vector3(0f, -40f, 0f);
            BallLauncher launcher = tree.AddComponent<BallLauncher>();
            Set(launcher, "_minigameTransform", tree.transform);
            Set(launcher, "_scrollRect", scroll);
            Set(launcher, "_spring", spring.AddComponent<SpriteRenderer>());
            Set(launcher, "_springCollider", spring.AddComponent<BoxCollider2D>());
            Set(launcher, "_ballPrefab", ballView);
            Set(launcher, "_treeBallContainer", balls);
            Set(minigame, "_launcher", launcher);
            Activate(root, ui, canvas);
        });
    }

    /// <summary>A player holding baubles 201 and 205 and an armchair (and what before adds) opens the tree.</summary>
    private static GameModel Open(System.Action before = null)
    {
        RegisterScene();
        GameController game = GameScene.Start(() => TreehouseRoomScene.Regular(model =>
        {
            // Item 0 is the armchair. The tree's inventory is expected to list only the baubles
            // 201 and 205 from these.
            foreach (int id in new[] { 0, 201, 205 }) model.InventoryModel.AddItem(ItemType.FURNITURE, id);
            // The extra setup runs here, before the tree scene exists. A decoration saved this way
            // is already in persistence when the targets load.
            if (before != null) before();
        }));
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // "Treehouse" is where the back button returns; the first test checks this through
        // GameScene.Loading.
        GameScene.LoadPlayArea<TwistmasTreeGameController>("TwistmasTree", null, "Treehouse");
        return game.GameModel;
    }

    private static int[] Shown()
    {
        // Gives the item ids of the inventory's icons in the order the view shows them.
        return InventoryScene.Icons().Select(i => i.itemModel.itemID).ToArray();
    }

    /// <summary>The bauble on the inventory's page tapped into the launcher, the spring pulled down and let go.</summary>
    private static Rigidbody2D Shoot(int bauble)
    {
        InventoryScene.Tap(InventoryScene.Icons().First(i => i.itemModel.itemID == bauble));
        // A few frames let the launcher take the tapped bauble and put its ball under TreeBalls.
        Engine.Run(5);
        Transform balls = GameObject.Find("TreeBalls").transform;
        Rigidbody2D ball = balls.GetChild(balls.childCount - 1).GetComponent<Rigidbody2D>();
        // The pointer is pressed at y 500, dragged down 150 to y 350 while held, then released
        // there. This pull-down is what launches the ball upward.
        foreach ((float y, bool pressed) in new[] { (500f, true), (350f, true), (350f, false) })
        {
            Input.mousePosition = new Vector3(300f, y, 0f);
            Input.SetMouseButton(0, pressed);
            Engine.Step();
        }
        Input.mousePosition = InventoryScene.Lifted;
        return ball;
    }

    [Fact]
    public void ABaubleFromTheInventoryShotOntoTheTreeStaysThereSavedAndEarnsItsTargetsRox()
    {
        GameModel model = Open();
        int rox = model.CurrencyModelRox.totalCurrency;
        Assert.Equal(new[] { 201, 205 }, Shown());

        Rigidbody2D ball = Shoot(201);
        // While a ball is in flight, the back button is absent.
        Assert.Null(GameObject.Find("Back"));
        Assert.True(ball.velocity.y > 0f);
        // The ball is destroyed once it settles. Up to 200 frames are allowed for it to reach
        // Target2.
        Assert.True(Engine.RunUntil(() => ball == null, 200));
        Assert.Equal(rox + 15, model.CurrencyModelRox.totalCurrency);
        // A single entry is expected: the target index "2" mapped to the bauble id "201".
        Assert.Equal("2", TwistmasTreePersistance.DecorationsAsDictionary().Keys.Single());
        Assert.Equal("201", TwistmasTreePersistance.DecorationsAsDictionary()["2"]);
        // The shot bauble leaves the inventory model at once. The view only drops its icon after
        // the 30 further frames.
        Assert.Equal(0, model.InventoryModel.ItemQuantity(model.InventoryModel.GetItemModel(ItemType.FURNITURE, 201)));
        Engine.Run(30);
        Assert.Equal(new[] { 205 }, Shown());

        GameObject.Find("Back").GetComponent<Button>().onClick.Invoke();
        // Back ends the minigame; the controller has to be destroyed within 100 frames.
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<TwistmasTreeGameController>() == null, 100));
        Assert.Equal("Treehouse", GameScene.Loading());
    }

    [Fact]
    public void ABaubleBouncingOffADecoratedTargetReturnsToTheInventoryAndATappedDecorationFallsBackToIt()
    {
        // Target2 starts already holding a 205. The player still owns one 205 from Open, plus the
        // 201 that is shot.
        GameModel model = Open(() => TwistmasTreePersistance.SaveItemAdded(2, 205));
        int rox = model.CurrencyModelRox.totalCurrency;
        SpriteRenderer decoration = GameObject.Find("Target2").GetComponentInChildren<SpriteRenderer>();
        Assert.NotNull(decoration.sprite);

        Rigidbody2D ball = Shoot(201);
        // A ball bouncing off an occupied target falls to the ground, so more frames are allowed
        // than for a direct hit.
        Assert.True(Engine.RunUntil(() => ball == null, 400));
        // A bounce earns nothing.
        Assert.Equal(rox, model.CurrencyModelRox.totalCurrency);
        Engine.Run(30);
        // The returned 201 may be listed before or after 205, so the ids are sorted before
        // comparing.
        Assert.Equal(new[] { 201, 205 }, Shown().OrderBy(i => i));
        Assert.NotNull(GameObject.Find("Back"));

        // A tap on the decoration is simulated by sending OnMouseUp to its object.
        decoration.SendMessage("OnMouseUp");
        Engine.Run(30);
        Assert.Null(decoration.sprite);
        Assert.Empty(TwistmasTreePersistance.DecorationsAsDictionary());
        // The fallen decoration adds to the 205 already held: 1 + 1 = 2.
        Assert.Equal(2, model.InventoryModel.ItemQuantity(model.InventoryModel.GetItemModel(ItemType.FURNITURE, 205)));
    }
}
