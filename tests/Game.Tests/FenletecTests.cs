// Fenletec: the minigame loaded in the Game scene by its name, as a mail's link loads it (LoadPlayAreaEvent),
// levels played by taps (press, drag to aim, release to fire), scored, rewarded into the game's model, ended and disposed.
using System.Collections.Generic;
using System.Linq;
using Fenletec;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

/// <summary>
/// Drives the Fenletec minigame end to end inside the hosted Game scene. Load registers the scene
/// builder, starts the game for a returning player, waits for the sanctuary, hooks rox and
/// happiness recorders into _events and loads Fenletec by name. Tap invokes a button's handlers and
/// then runs frames. Drag feeds one press and one release through Input. PlayUntil repeats aimed
/// drags until a condition holds. BuildScene assembles the controller, player, wall, grid, bounds,
/// prefabs and canvas, wiring private fields with Set. _game is assigned only in Load, so each test
/// calls Load before anything reads it.
/// </summary>
public class FenletecTests
{
    /// <summary>
    /// Filled by every Recorder registered against this list in Load and in the wall test; asserts
    /// read it filtered by type with OfType.
    /// </summary>
    private readonly List<IEvent> _events = new List<IEvent>();
    /// <summary>
    /// Controller returned by GameScene.LoadPlayArea in Load; null until Load runs.
    /// </summary>
    private FenletecGameController _game;

    public FenletecTests()
    {
        // xUnit builds a new instance for every test, so each test starts from a fresh host with
        // an empty _events list.
        GameHost.FreshStart();
    }

    [Fact]
    public void ALevelPlayedByTapsIsScoredRewardedAndTheNextLevelStartsWithTheChosenUpgrade()
    {
        GameModel model = Load().GameModel;
        // Rox is read before play so the award is checked as a delta (rox + 10), whatever the
        // returning player's balance was.
        int rox = model.CurrencyModelRox.totalCurrency;
        // TitlePlay is wired to ui.HideTitle in BuildScene; Tap then runs 8 frames.
        Tap("TitlePlay");
        // RunUntil's result is asserted, so a level that never reaches WaitingForInput within the
        // bound fails here instead of hanging.
        Assert.True(Engine.RunUntil(() => _game.gameState == GameState.WaitingForInput, 100));
        Assert.NotEmpty(Object.FindObjectsOfType<Fenletec.Tile>());
        Assert.True(GameObject.Find("Tutorial").activeSelf);
        // BuildScene leaves MoshlingTarget without a MoshlingView; the assert expects one under it
        // and disabled while the level plays.
        Assert.False(GameObject.Find("MoshlingTarget").GetComponentInChildren<MoshlingView>().enabled);

        // Default of 30 turns; Menu is the state the controller is in once the level is won.
        Assert.True(PlayUntil(() => _game.gameState == GameState.Menu));

        // Single fails on zero or on several awards, so exactly one AwardRoxEvent is expected for
        // one completed level.
        AwardRoxEvent award = _events.OfType<AwardRoxEvent>().Single();
        Assert.Equal(10, award.amount);
        Assert.Equal(rox + 10, model.CurrencyModelRox.totalCurrency);
        Assert.Single(_events.OfType<HappinessIncreasedEvent>());
        Assert.True(GameObject.Find("WellDone").activeSelf);
        // WellDoneLevelText is the label the loop in BuildScene names from "_wellDoneLevelText".
        Assert.Equal("Level 1 complete!", GameObject.Find("WellDoneLevelText").GetComponent<Text>().text);
        // The best combo is persisted as a decimal string; int.Parse throws if nothing numeric was
        // stored.
        Assert.True(int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.FENLETEC_COMBO)) > 0);
        Assert.Empty(Object.FindObjectsOfType<Fenletec.Tile>());

        // WellDoneNext leads to the upgrade screen. UpgradeFront sets a pending level of 1,
        // UpgradeCancel drops it back to 0, and only the wall upgrade is confirmed.
        Tap("WellDoneNext");
        Tap("UpgradeFront");
        Assert.Equal(1, _game.frontUpgradeLevel);
        Tap("UpgradeCancel");
        Assert.Equal(0, _game.frontUpgradeLevel);
        Tap("UpgradeWall");
        Tap("UpgradeConfirm");
        Engine.Run(2);
        // levelNum is zero-based here: 1 internally while the LevelNumber label shows "2".
        Assert.Equal(1, _game.levelNum);
        // One wall upgrade takes the starting health from 6 (as checked after a retry in the wall
        // test) to 9.
        Assert.Equal(9, _game.wall.startHealth);
        Assert.Equal("2", GameObject.Find("LevelNumber").GetComponent<Text>().text);

        _game.DisposeArea();
        // One frame runs before the null checks, so teardown started by DisposeArea can finish.
        Engine.Run(1);
        Assert.Null(Object.FindObjectOfType<FenletecGameController>());
        Assert.Null(Object.FindObjectOfType<MinigameSettingsView>());
    }

    [Fact]
    public void TheWallFallingEndsTheGameWithoutRoxAndRetryStartsTheFirstLevelAgain()
    {
        Load();
        Tap("TitlePlay");
        // At least two turns are played (turnNum reaches 3), so the later turnNum of 1 proves the
        // retry reset it.
        Assert.True(PlayUntil(() => _game.turnNum >= 3));
        // Hurting by the whole current health drains the wall; the Menu state is asserted with no
        // frames run, so the loss is handled inside Hurt's call.
        _game.wall.Hurt(_game.wall.health);

        Assert.Equal(GameState.Menu, _game.gameState);
        Assert.True(GameObject.Find("GameOver").activeSelf);
        Assert.Empty(_events.OfType<AwardRoxEvent>());
        Tap("GameOverRetry");
        Assert.True(Engine.RunUntil(() => _game.gameState == GameState.WaitingForInput, 100));
        Assert.Equal(1, _game.turnNum);
        // A fresh run restores the wall to 6; an upgraded wall would start at 9.
        Assert.Equal(6, _game.wall.health);
        // New tiles spawn right of x 6, near the right bound at 9.5 and far from the wall at -0.5.
        Assert.True(Object.FindObjectsOfType<Fenletec.Tile>().All(t => t.transform.position.x > 6f));

        // Registered only now, so the load in Load is not recorded and Single sees just the event
        // the exit button raises.
        Singleton<EventManager>.Instance.AddListener(new Recorder(_events), typeof(LoadPlayAreaEvent).ToString());
        Tap("GameOverExit");
        Assert.Equal("Arcade", _events.OfType<LoadPlayAreaEvent>().Single().sceneName);
    }

    [Fact]
    public void AReleaseOverTheInterfaceOrBehindTheAimLimitDoesNotFire()
    {
        Load();
        Tap("TitlePlay");
        // GameObject.Find returns only active objects, and a destroyed or missing one converts to
        // false, so this waits until the black overlay is gone.
        Assert.True(Engine.RunUntil(() => _game.gameState == GameState.WaitingForInput && !GameObject.Find("BlackBackground"), 100));

        Drag(GameObject.Find("BestCombo").transform.position);
        // x -0.3 lies left of MouseMin at the origin; Aim only returns points right of x 0.3 for
        // the same reason.
        Drag(Camera.main.WorldToScreenPoint(new Vector3(-0.3f, 5f, 0f)));
        Engine.Run(2);
        Assert.Equal(GameState.WaitingForInput, _game.gameState);
        Assert.Empty(Object.FindObjectsOfType<Fireball>());

        Drag(Camera.main.WorldToScreenPoint(new Vector3(3f, 5f, 0f)));
        // No frames beyond Drag's two steps are needed: a valid release switches to RunningTurn
        // within them.
        Assert.Equal(GameState.RunningTurn, _game.gameState);
    }

    /// <summary>The game started for a returning player, then Fenletec loaded by its name, as a mail's link loads it.</summary>
    private GameController Load()
    {
        // The builder is registered before the game starts, so loading the area by the name
        // "Fenletec" finds it.
        Engine.RegisterScene("Fenletec", BuildScene);
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // Listeners are keyed by the event type's full name string, the form EventManager is given
        // throughout.
        Singleton<EventManager>.Instance.AddListener(new Recorder(_events), typeof(AwardRoxEvent).ToString());
        Singleton<EventManager>.Instance.AddListener(new Recorder(_events), typeof(HappinessIncreasedEvent).ToString());
        _game = GameScene.LoadPlayArea<FenletecGameController>("Fenletec");
        return game;
    }

    private static void Tap(string buttonName)
    {
        // onClick is invoked directly, with no raycast, so buttons behind the aim limit or under
        // other panels still respond.
        GameObject.Find(buttonName).GetComponent<Button>().onClick.Invoke();
        // Eight frames let the panel and state changes started by the click settle before the next
        // assert.
        Engine.Run(8);
    }

    /// <summary>Turns until the condition: press, drag onto the nearest enemy (the boss first), release.</summary>
    private bool PlayUntil(System.Func<bool> done, int turns = 30)
    {
        for (int turn = 0; turn < turns && !done(); turn++)
        {
            // Waits for the condition or a playable turn (input awaited and overlay gone); a stall
            // of 400 makes PlayUntil return false.
            if (!Engine.RunUntil(() => done() || _game.gameState == GameState.WaitingForInput && !GameObject.Find("BlackBackground"), 400)) return false;
            // RunUntil can also return because done() became true, in which case no further shot
            // is taken.
            if (done()) break;
            // OrderByDescending on a bool puts bosses first, then ascending x picks the leftmost;
            // with plain tiles at x 7 and 5 the one at 5 is aimed at.
            Fenletec.Tile target = Object.FindObjectsOfType<Fenletec.Tile>().OrderByDescending(t => t.isBoss).ThenBy(t => t.transform.position.x).FirstOrDefault();
            // With no tiles left, the shot goes to (4, 2.5), the camera's centre.
            Vector3 aim = target != null ? Aim(target.transform.position) : new Vector3(4f, 2.5f, 0f);
            Drag(Camera.main.WorldToScreenPoint(aim));
        }
        // After the turn budget runs out, one last wait of up to 400 decides the result.
        return Engine.RunUntil(done, 400);
    }

    /// <summary>A point on the way to the target clear of the (moving) colliders: releasing over one does not fire.</summary>
    private Vector3 Aim(Vector3 target)
    {
        Vector3 from = GameObject.Find("Player").transform.position;
        // k falls from 0.9 in steps of 0.1, so points move from near the target back toward the
        // player.
        for (float k = 0.9f; k > 0.1f; k -= 0.1f)
        {
            Vector3 p = from + (target - from) * k;
            // A point is accepted only right of x 0.3 (in front of MouseMin) with no collider at
            // it or 0.5 to either side. From the player at (-1, 2.5) toward (7, 2.5), k 0.9 gives
            // (6.2, 2.5); if a tile covers that, k 0.8 tries (5.4, 2.5).
            if (p.x > 0.3f && new[] { -0.5f, 0f, 0.5f }.All(dx => Physics2D.OverlapPoint(p + new Vector3(dx, 0f, 0f)) == null)) return p;
        }
        // If every candidate was blocked, it aims just past the limit at the player's height.
        return new Vector3(0.5f, from.y, 0f);
    }

    private static void Drag(Vector3 screenPoint)
    {
        // Both the mouse and the touch list carry the point, so either input path sees the same
        // press.
        Input.mousePosition = screenPoint;
        Input.touches = new[] { new Touch { position = screenPoint, phase = TouchPhase.Began } };
        Input.SetMouseButton(0, true);
        // The press and the release each get their own step at the same screen point, so the aim
        // is taken from that point.
        Engine.Step();
        Input.touches = new[] { new Touch { position = screenPoint, phase = TouchPhase.Ended } };
        Input.SetMouseButton(0, false);
        Engine.Step();
        // Clearing touches keeps later frames from seeing a stale Ended touch.
        Input.touches = new Touch[0];
    }

    // ---- The host's part: the Fenletec scene and the prefabs it holds, made of the game's own components ----

    private static AudioClip Clip(string name) { return new AudioClip { name = name }; }
    private static Sprite Art(string name) { return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero); }

    private static GameObject Thing(GameObject parent, string name, Vector3 position)
    {
        // A null parent makes a scene root, so localPosition then equals the world position.
        GameObject go = parent == null ? Root(name) : Child(parent, name, false);
        go.transform.localPosition = position;
        return go;
    }

    private static void Box(GameObject go, float width, float height)
    {
        go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
    }

    private static HealthBar Bar(GameObject parent)
    {
        // HealthBar is given a "Bar" child carrying a SpriteRenderer for its fill.
        GameObject go = Child(parent, "HealthBar", false);
        HealthBar bar = go.AddComponent<HealthBar>();
        bar.bar = Child(go, "Bar", false);
        bar.barSpriteRenderer = bar.bar.AddComponent<SpriteRenderer>();
        return bar;
    }

    private static GameObject Effect(string name) { return Engine.CreatePrefab(name); }

    private static EnemyBullet BulletPrefab()
    {
        GameObject go = Engine.CreatePrefab("EnemyBullet");
        EnemyBullet bullet = go.AddComponent<EnemyBullet>();
        bullet.body = go.AddComponent<Rigidbody2D>();
        // With gravity off, a fired bullet moves only under fireForce and collisions.
        bullet.body.gravityScale = 0f;
        bullet.bulletCollider = go.AddComponent<CircleCollider2D>();
        bullet.fireForce = 150f;
        bullet.explosionPrefab = Effect("BulletExplosion");
        return bullet;
    }

    private static Fenletec.Tile TilePrefab(string name, EnemyBullet bullet, bool shooter = false, bool exploder = false, bool tough = false, bool boss = false)
    {
        GameObject go = Engine.CreatePrefab(name);
        // Bosses get a 2 by 2 box, other tiles 0.9, a little under the grid's 1-unit cell spacing.
        Box(go, boss ? 2f : 0.9f, boss ? 2f : 0.9f);
        Fenletec.Tile tile = go.AddComponent<Fenletec.Tile>();
        tile.isShooter = shooter;
        tile.isExploder = exploder;
        tile.isTough = tough;
        tile.isBoss = boss;
        tile.animator = go.AddComponent<Animator>();
        tile.healthBar = Bar(go);
        tile.bulletPrefab = bullet;
        tile.explosionPrefab = Effect("Explosion");
        tile.hitSound = Clip("hit");
        tile.crashSound = Clip("crash");
        tile.explodeSound = Clip("explode");
        tile.shootSounds = new[] { Clip("shoot1"), Clip("shoot2") };
        return tile;
    }

    private static Fireball FireballPrefab()
    {
        GameObject go = Engine.CreatePrefab("Fireball");
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 0f;
        CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
        collider.radius = 0.2f;
        // Bounciness 1 and friction 0 let the fireball rebound off the bounds without losing
        // speed.
        collider.sharedMaterial = new PhysicsMaterial2D { bounciness = 1f, friction = 0f };
        Fireball fireball = go.AddComponent<Fireball>();
        fireball.fireForce = 500f;
        // Set assigns fields by name, so each name must match the component's field exactly as
        // written.
        Set(fireball, "body", body);
        Set(fireball, "fireballCollider", collider);
        Set(fireball, "MissPrefab", Effect("Miss"));
        Set(fireball, "HitPrefab", Effect("Hit"));
        Set(fireball, "impactSound", Clip("impact"));
        Set(fireball, "_renderer", go.AddComponent<SpriteRenderer>());
        Set(fireball, "_levelSprites", new[] { Art("fireball1"), Art("fireball2"), Art("fireball3") });
        return fireball;
    }

    private static void BuildScene()
    {
        // _buttons is static and outlives a test, so it is reset for each build to stack buttons
        // from the bottom again.
        _buttons = 0;
        // the Game scene's camera, over the playfield
        Camera camera = Camera.main;
        camera.transform.position = new Vector3(4f, 2.5f, -10f);
        // Centred at (4, 2.5) with orthographic size 4, the view spans y -1.5 to 6.5, enclosing
        // the Top bound at 6 and Bottom at -1.
        camera.orthographicSize = 4f;

        GameObject root = Thing(null, "Fenletec", Vector3.zero);
        FenletecGameController game = root.AddComponent<FenletecGameController>();
        game.playerMin = 0.5f;
        game.playerMax = 4.5f;

        GameObject bounds = Thing(root, "Bounds", Vector3.zero);
        Box(Thing(bounds, "Top", new Vector3(4f, 6f, 0f)), 20f, 1f);
        Box(Thing(bounds, "Bottom", new Vector3(4f, -1f, 0f)), 20f, 1f);
        Box(Thing(bounds, "Right", new Vector3(9.5f, 2.5f, 0f)), 1f, 20f);
        // No wall closes the left side; this KillBoundry at x -2.5 sits behind the wall (-0.5) and
        // the player (-1).
        GameObject kill = Thing(bounds, "KillBoundry", new Vector3(-2.5f, 2.5f, 0f));
        Box(kill, 1f, 20f);
        kill.AddComponent<KillBoundry>();

        Wall wall = Thing(root, "Wall", new Vector3(-0.5f, 2.5f, 0f)).AddComponent<Wall>();
        wall.healthBar = Bar(wall.gameObject);
        game.wall = wall;
        Fenletec.Grid grid = Thing(root, "Grid", Vector3.zero).AddComponent<Fenletec.Grid>();
        // Six cells at x 0 to 5, pushed back to z 1.
        grid.cells = Enumerable.Range(0, 6).Select(i => Thing(grid.gameObject, "Cell" + i, new Vector3(i, 0f, 1f)).AddComponent<SpriteRenderer>()).ToArray();
        grid.cellSprites = new[] { Art("lava1"), Art("lava2"), Art("rock") };
        Set(game, "_grid", grid);

        // MouseMin at the origin marks the aim limit; releases left of it do not fire (the third
        // test's x -0.3).
        GameObject mouseMin = Thing(root, "MouseMin", new Vector3(0f, 0f, 0f));
        Set(game, "_mouseMin", mouseMin.transform);
        GameObject playerGo = Thing(root, "Player", new Vector3(-1f, 2.5f, 0f));
        Box(playerGo, 1f, 1f);
        FenletecPlayer player = playerGo.AddComponent<FenletecPlayer>();
        player.fireballPrefab = FireballPrefab();
        player.gameController = game;
        player.gameCamera = camera;
        player.fireSound = Clip("fire");
        player.aimArrow = Thing(playerGo, "AimArrow", new Vector3(0.6f, 0f, 0f)).AddComponent<AimArrow>();
        player.beam = Thing(player.aimArrow.gameObject, "Beam", Vector3.zero);
        player.beamSprite = player.beam.AddComponent<SpriteRenderer>();
        player.beamTipSprite = Thing(player.beam, "Tip", Vector3.zero).AddComponent<SpriteRenderer>();
        player.beamWidth = 0.2f;
        player.gunAnimator = playerGo.AddComponent<Animator>();
        player.mouseMin = mouseMin;
        player.playerTarget = Thing(playerGo, "MoshlingTarget", Vector3.zero).transform;
        Set(game, "_player", player);

        // A single bullet prefab is shared by all six tile prefabs.
        EnemyBullet bullet = BulletPrefab();
        Set(game, "_tilePrefab", TilePrefab("Tile", bullet));
        Set(game, "_shooterTilePrefab", TilePrefab("ShooterTile", bullet, shooter: true));
        Set(game, "_strongTilePrefab", TilePrefab("StrongTile", bullet, tough: true));
        Set(game, "_explodingTilePrefab", TilePrefab("ExplodingTile", bullet, exploder: true));
        Set(game, "_bossTilePrefab", TilePrefab("Boss", bullet, boss: true));
        // The field name is kept exactly as spelled, since Set matches names literally.
        Set(game, "_enhnancedBossPrefab", TilePrefab("EnhancedBoss", bullet, boss: true));
        foreach (string clip in new[] { "_bossMusic", "_enhancedBossMusic", "_moveEnemiesSound", "_gameMusic", "_winMusic", "_loseMusic" })
            Set(game, clip, Clip(clip.TrimStart('_')));

        GameObject canvas = Root("FenletecCanvas", true);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        FenletecUIManager ui = canvas.AddComponent<FenletecUIManager>();
        Set(ui, "_gameController", game);
        Set(game, "_uiManager", ui);
        // The same manager fills both of the controller's UI fields.
        Set(game, "_fenletecUIManager", ui);
        // Settings is the first button placed, at y -364; null adds no listener here.
        game.exitButton = UiButton(canvas, "Settings", null);
        Image black = Add<Image>(canvas, "BlackBackground");
        ((RectTransform)black.transform).sizeDelta = new Vector2(1024f, 768f);
        Set(ui, "_blackBackground", black);
        string[] labels = { "_levelNumber", "_comboNumber", "_bestCombo", "_roxAwardText", "_frontUpgradeText",
            "_backUpgradeText", "_wallUpgradeText", "_winRoxAwardText", "_wellDoneLevelText" };
        for (int i = 0; i < labels.Length; i++)
        {
            // The GameObject name is the field name without its underscore and with a capital,
            // e.g. "_bestCombo" gives "BestCombo", which the tests find.
            Text text = Add<Text>(canvas, char.ToUpper(labels[i][1]) + labels[i].Substring(2));
            // Labels run along the top at y 340, from x -400 to 400 for the ninth.
            text.transform.localPosition = new Vector3(-400f + 100f * i, 340f, 0f);
            Set(ui, labels[i], text);
        }
        Set(ui, "_titleScreenAnimator", Panel(canvas, "Title"));
        Set(ui, "_tutorialScreenAnimator", Panel(canvas, "Tutorial"));
        Set(ui, "_wellDoneAnimator", Panel(canvas, "WellDone"));
        Set(ui, "_upgradeScreenAnimator", Panel(canvas, "Upgrade"));
        Set(ui, "_youWinAnimator", Panel(canvas, "YouWin"));
        Set(ui, "_gameOverAnimator", Panel(canvas, "GameOver"));
        // The buttons are children of their panels, and their listeners are the UI manager's own
        // methods.
        UiButton(canvas.transform.Find("Title").gameObject, "TitlePlay", ui.HideTitle);
        UiButton(canvas.transform.Find("WellDone").gameObject, "WellDoneNext", ui.WellDoneNext);
        UiButton(canvas.transform.Find("YouWin").gameObject, "YouWinPlayAgain", ui.PlayAgainYouWin);
        UiButton(canvas.transform.Find("GameOver").gameObject, "GameOverRetry", ui.RetryGameOver);
        UiButton(canvas.transform.Find("GameOver").gameObject, "GameOverExit", ui.ExitGame);
        GameObject upgrade = canvas.transform.Find("Upgrade").gameObject;
        Set(ui, "_upgradeFrontButton", UiButton(upgrade, "UpgradeFront", ui.LevelUpFront));
        Set(ui, "_upgradeBackButton", UiButton(upgrade, "UpgradeBack", ui.LevelUpBack));
        Set(ui, "_upgradeWallButton", UiButton(upgrade, "UpgradeWall", ui.LevelUpWall));
        Set(ui, "_upgradeConfirmButton", UiButton(upgrade, "UpgradeConfirm", ui.ConfirmUpgrade));
        Set(ui, "_cancelButton", UiButton(upgrade, "UpgradeCancel", ui.CancelUpgrade));
        LocaleText help = Add<LocaleText>(upgrade, "UpgradeHelp");
        Set(help, "m_TextKey", "fenletec_upgrade_help");
        Set(ui, "_upgradeHelpText", help);
        Sprite[] fireballs = { Art("fireball1"), Art("fireball2"), Art("fireball3") };
        Set(ui, "FireballUpgradeSprites", fireballs);
        Set(ui, "FrontUpgradeImages", new[] { Add<Image>(upgrade, "Front1"), Add<Image>(upgrade, "Front2") });
        Set(ui, "BackUpgradeImages", new[] { Add<Image>(upgrade, "Back1"), Add<Image>(upgrade, "Back2") });
        Set(ui, "wallUpgradeImages", Enumerable.Range(1, 3).Select(i => Child(upgrade, "Wall" + i)).ToArray());
        // Only buttons and the black overlay stay raycast targets among the Images, so releases
        // elsewhere over Images do not count as hitting the interface.
        foreach (Image image in canvas.GetComponentsInChildren<Image>().Where(i => i.GetComponent<Button>() == null && i != black)) image.raycastTarget = false;

        // Activation comes last, once every reference is wired.
        Activate(root, canvas);
    }

    /// <summary>
    /// Count of buttons placed since the last BuildScene; fixes each new button's height.
    /// </summary>
    private static int _buttons;

    private static Animator Panel(GameObject canvas, string name)
    {
        return Child(canvas, name).AddComponent<Animator>();
    }

    /// <summary>A button along the screen's left edge, behind the aim limit; onClick wired as in the scene.</summary>
    private static Button UiButton(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        Image image = Add<Image>(parent, name);
        RectTransform rect = (RectTransform)image.transform;
        rect.sizeDelta = new Vector2(40f, 40f);
        // Buttons stack 45 apart from y -364 near the left edge; UpgradeCancel, the eleventh,
        // lands at -364 + 45 × 10 = 86.
        rect.localPosition = new Vector3(-492f, -364f + 45f * _buttons++, 0f);
        Button button = image.gameObject.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }
}
