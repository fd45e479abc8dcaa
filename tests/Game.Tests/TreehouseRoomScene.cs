// The host's part of a treehouse room: the room container of the Treehouse scene (TreehouseRoomController with its
// inventory panel, floor, ceiling and inventory button, on the scene's camera canvas) and the prefabs the room loads
// from its bundles (shared_treehouse's TreehouseRoom, TreehouseMoshlings with the wandering moshling, Dirt;
// shared_miscellaneous's emoshiview), with the bundles the Treehouse play area downloads before a room opens.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneHost;

public static class TreehouseRoomScene
{
    /// <summary>
    /// The prefab names served in the "glumps" bundle; ServeGlumps registers each one with a
    /// "_baked" suffix, for example "ned_baked".
    /// </summary>
    private static readonly string[] Glumps = { "blackjack", "bloopy", "fabio", "mustachio", "ned", "piratepong", "podge", "rocko", "squiff" };

    /// <summary>
    /// As GameScene.Start's beforeGame: a returning player who has been in the treehouse rooms before (the sanctuary
    /// and room intros seen, moshling cleaning and potions unlocked, so no first-visit tutorial or grant), and what
    /// more adds to the save.
    /// </summary>
    public static void Regular(System.Action<GameModel> more = null)
    {
        // The order matters. The save starts as a returning player's. Tutorials and unlocks are
        // then written, and more is run on the same model. Only after that do the restart and
        // LoadAllData read the save back into a new game.
        GameScene.ReturningPlayer();
        GameModel model = new GameModel();
        // The tutorials seen are stored as one comma-separated string under TUTORIALS_SEEN.
        PersistanceSystem.PersistData(PersistanceKey.TUTORIALS_SEEN, "tutorial_sanctuary_intro,tutorial_treehouse_room_intro");
        model.LockedContentManager.UnlockContent(LockedContentType.MoshlingCleaning);
        model.LockedContentManager.UnlockContent(LockedContentType.Potions);
        if (more != null) more(model);
        GameHost.Restart();
        PersistanceSystem.LoadAllData();
    }

    /// <summary>The room container with its serialized fields, active, and the bundles it loads from ready.</summary>
    public static TreehouseRoomController Build(GameModel model)
    {
        // The prefabs and the glumps bundle are set up before either bundle group is requested.
        RegisterPrefabs();
        ServeGlumps();
        // LoadBundleGroup reports completion through its callback, so frames run until the flag
        // flips; 400 is the limit passed to RunUntil.
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES,
            new List<string> { "shared_treehouse", "shared_miscellaneous" }, () => loaded = true);
        Engine.RunUntil(() => loaded, 400);
        // Every moshling the room can show needs its bundle: "glumps", the favourite and every
        // moshling in every room. For example, a favourite plus two room moshlings gives four
        // names, and a favourite that also lives in a room is listed twice.
        List<string> moshlings = new List<string> { "glumps", model.TreehouseModel.FavouriteMoshling.moshlingInfo.filename };
        foreach (List<int> inRoom in model.TreehouseModel.moshlingsInRooms.Values)
            foreach (int id in inRoom) moshlings.Add(model.MoshlingLibrary.GetMoshlingInfo(id).filename);
        // The flag is reset before reuse; left true, the second RunUntil would return at once,
        // before the moshling bundles had loaded.
        loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.MOSHLING, moshlings, () => loaded = true);
        Engine.RunUntil(() => loaded, 400);

        GameObject canvas = InventoryScene.Canvas("TreehouseCanvas");
        GameObject container = Child(canvas, "TreehouseRoomContainer");
        ((RectTransform)container.transform).sizeDelta = new Vector2(1024f, 450f);
        TreehouseRoomController room = container.AddComponent<TreehouseRoomController>();
        Set(room, "_rectTransform", container.transform);
        Set(room, "_inventoryView", InventoryScene.Inventory(canvas));
        // The floor sits 260 units below the container's anchor and the ceiling 400 above it, both
        // placed through anchoredPosition.
        Set(room, "_treehouseFloor", Wall(container, "Floor", -260f));
        Set(room, "_treehouseCeiling", Wall(container, "Ceiling", 400f));
        Set(room, "_friendliesBannerContainer", Child(canvas, "FriendliesBanner"));
        GameObject popup = Child(canvas, "FurnitureLimitReached");
        // The furniture-limit popup starts hidden; its Close button is wired in below.
        popup.SetActive(false);
        Set(room, "_furnitureLimitReachedPopup", popup);
        Set(room, "_closeWarningButton", Add<Button>(popup, "Close"));
        // Two placeholder sprites stand for the poo images that _pooSprites holds.
        Set(room, "_pooSprites", new[] { Placeholder("poo_0"), Placeholder("poo_1") });

        // The chest button gets its AudioButton, its Image and both sprites before it is handed to
        // the room as _openInventoryButton.
        GameObject inventoryButton = Child(canvas, "InventoryButton");
        ChestInventoryButton chest = inventoryButton.AddComponent<ChestInventoryButton>();
        Set(chest, "_button", inventoryButton.AddComponent<AudioButton>());
        Set(chest, "_buttonImage", inventoryButton.AddComponent<Image>());
        Set(chest, "_openSprite", Placeholder("chest_open"));
        Set(chest, "_closeSprite", Placeholder("chest_closed"));
        Set(room, "_openInventoryButton", chest);
        // The canvas is activated only after every serialized field has been set.
        Activate(canvas);
        return room;
    }

    /// <summary>The Treehouse play area's start of a room: the controller set up from the game model as the area
    /// opens, then the room loaded when the player enters it.</summary>
    public static TreehouseRoomController Open(GameModel model, int roomIndex = 0)
    {
        TreehouseRoomController room = Build(model);
        // Setup gets the game model and its sub-models; the 10 frames let it settle before
        // LoadRoom is called.
        room.Setup(model, model.TreehouseModel, model.MoshlingLibrary, model.InventoryModel, model.LockedContentManager, model.HappinessModel);
        Engine.Run(10);
        room.LoadRoom(roomIndex);
        // A room index with no entry in moshlingsInRooms counts as empty (0) instead of throwing.
        int inRoom = model.TreehouseModel.moshlingsInRooms.ContainsKey(roomIndex) ? model.TreehouseModel.moshlingsInRooms[roomIndex].Count : 0;
        // Only wandering moshlings that already have a MoshlingView child are counted, and the
        // wait is for one more than the room lists. For example, a room with 2 moshlings waits
        // until 3 are shown. The 20 extra frames follow once that count is reached.
        Engine.RunUntil(() => System.Array.FindAll(Object.FindObjectsOfType<WanderingMoshlingController>(),
            m => m.GetComponentInChildren<MoshlingView>() != null).Length == inRoom + 1, 400);
        Engine.Run(20);
        return room;
    }

    /// <summary>The room's floor or ceiling: a collider across the room, in the canvas' units as the room lays it out.</summary>
    private static BoxCollider2D Wall(GameObject parent, string name, float y)
    {
        GameObject go = Child(parent, name);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(0f, y);
        BoxCollider2D wall = go.AddComponent<BoxCollider2D>();
        wall.size = new Vector2(2048f, 40f);
        wall.sharedMaterial = new PhysicsMaterial2D { bounciness = 0.2f, friction = 0.4f };
        return wall;
    }

    private static void ServeGlumps()
    {
        // The bundle is served before its prefabs are registered. Each baked prefab carries a GAF
        // baked clip and an 80 x 80 collider for taps.
        GameScene.ServeBundle("glumps");
        foreach (string glump in Glumps)
            Prefab("glumps", glump + "_baked", prefab =>
            {
                prefab.AddComponent<GAF.Core.GAFBakedMovieClip>();
                prefab.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
            });
    }

    private static void RegisterPrefabs()
    {
        // The room view's images are children named after their fields. The furniture group is
        // lowered by 75 units, and the two sounds are bare named AudioClips.
        Prefab("shared_treehouse", "TreehouseRoom", prefab =>
        {
            TreehouseRoomView view = prefab.AddComponent<TreehouseRoomView>();
            Set(view, "_background", Add<Image>(prefab, "Background"));
            Set(view, "_floor", Add<Image>(prefab, "Floor"));
            Set(view, "_window", Add<Image>(prefab, "Window"));
            Set(view, "_windowFullHeight", Add<Image>(prefab, "WindowFullHeight"));
            Set(view, "_door", Add<Image>(prefab, "Door"));
            GameObject furniture = Child(prefab, "Furniture");
            ((RectTransform)furniture.transform).anchoredPosition = new Vector2(0f, -75f);
            Set(view, "_furnitureGroup", furniture.transform);
            Set(view, "_dirtGroup", Child(prefab, "Dirt").transform);
            Set(view, "_itemPlacedSound", new AudioClip { name = "ItemPlaced" });
            Set(view, "_decoChangedSound", new AudioClip { name = "DecoChanged" });
        });
        // Hearts and Cleaned are built with autoDestroy false, while the smoke lives on its own
        // prefab with autoDestroy true.
        Prefab("shared_treehouse", "TreehouseMoshlings", prefab =>
        {
            TreehouseMoshlingsView view = prefab.AddComponent<TreehouseMoshlingsView>();
            Set(view, "_heartAnimation", Anim(prefab, "Hearts", false));
            Set(view, "_cleanedEffect", Anim(prefab, "Cleaned", false));
            Set(view, "_smokePrefab", Anim(Engine.CreatePrefab("SmokePrefab"), "Smoke", true));
            Set(view, "_flyingAnimation", new RuntimeAnimatorController { name = "Flying" });
            Set(view, "_itemPlacedSound", new AudioClip { name = "ItemPlaced" });
            Set(view, "_wanderingMoshlingPrefab", WanderingMoshlingPrefab());
        });
        Prefab("shared_treehouse", "Dirt", prefab =>
        {
            TreehouseDirt dirt = prefab.AddComponent<TreehouseDirt>();
            Set(dirt, "_dirt", prefab.AddComponent<Image>());
            Set(dirt, "_smokePuff", Anim(prefab, "Smoke", false));
            Set(dirt, "_dirtRemovedSound", new AudioClip { name = "DirtRemoved" });
        });
        // The emoshi meter: a container holding the marker, two animators, the event receiver, the
        // points Text, the sun's baked animation and the two sound lists, with one clip each.
        Prefab("shared_miscellaneous", "emoshiview", prefab =>
        {
            EmoshiView emoshi = prefab.AddComponent<EmoshiView>();
            GameObject container = Child(prefab, "Container", false);
            Set(emoshi, "_emoshiContainer", container);
            Set(emoshi, "_emoshiMarker", Child(container, "Marker", false));
            Set(emoshi, "_animatorMeterView", container.AddComponent<Animator>());
            Set(emoshi, "_animatorMeterCounter", Child(container, "Counter", false).AddComponent<Animator>());
            Set(emoshi, "_eventReciever", container.AddComponent<AnimationEventReciever>());
            Set(emoshi, "_pointsAmount", Add<Text>(container, "Points"));
            GameObject sun = Child(container, "Sun", false);
            EmoshiSunBakedAnim sunAnim = sun.AddComponent<EmoshiSunBakedAnim>();
            Set(sunAnim, "_animator", sun.AddComponent<Animator>());
            Set(sunAnim, "_sprites", new[] { sun.AddComponent<SpriteRenderer>() });
            Set(emoshi, "_sun", sunAnim);
            Set(emoshi, "_changedToHappy", new[] { new AudioClip { name = "Happy" } });
            Set(emoshi, "_changedToSad", new[] { new AudioClip { name = "Sad" } });
            Set(emoshi, "_happinessMarkerSprite", Child(container, "MarkerSprite", false).AddComponent<SpriteRenderer>());
            Set(emoshi, "_happinessMeterSprite", Child(container, "MeterSprite", false).AddComponent<SpriteRenderer>());
        });
    }

    /// <summary>
    /// The spinner starts inactive. The feed bubble gets its emoshi and food renderers, and the
    /// clean bubble has only its view.
    /// </summary>
    private static WanderingMoshlingController WanderingMoshlingPrefab()
    {
        GameObject prefab = Engine.CreatePrefab("WanderingMoshling");
        WanderingMoshlingController wandering = prefab.AddComponent<WanderingMoshlingController>();
        GameObject spinner = Child(prefab, "LoadingSpinner");
        spinner.SetActive(false);
        MoshlingLoadingSpinner loading = spinner.AddComponent<MoshlingLoadingSpinner>();
        Set(loading, "_loadingImage", spinner.AddComponent<Image>());
        Set(wandering, "_loadingSpinner", loading);
        Set(wandering, "_toughtBubbleAudio", new AudioClip { name = "ThoughtBubble" });
        GameObject feedBubble = Engine.CreatePrefab("FeedBubble");
        FeedBubbleView feed = feedBubble.AddComponent<FeedBubbleView>();
        Set(feed, "_emoshiImage", Child(feedBubble, "Emoshi", false).AddComponent<SpriteRenderer>());
        Set(feed, "_foodImage", Child(feedBubble, "Food", false).AddComponent<SpriteRenderer>());
        Set(wandering, "_feedBubblePrefab", feedBubble);
        GameObject cleanBubble = Engine.CreatePrefab("CleanBubble");
        cleanBubble.AddComponent<CleanBubbleView>();
        Set(wandering, "_cleanBubblePrefab", cleanBubble);
        return wandering;
    }

    /// <summary>
    /// The effect object is deactivated before its components are added. The autoDestroy flag is
    /// written into the BakedAnim's _autoDestoyOnEnd field.
    /// </summary>
    private static BakedAnim Anim(GameObject parent, string name, bool autoDestroy)
    {
        GameObject go = Child(parent, name, false);
        go.SetActive(false);
        BakedAnim anim = go.AddComponent<BakedAnim>();
        Set(anim, "_animator", go.AddComponent<Animator>());
        Set(anim, "_autoDestoyOnEnd", autoDestroy);
        return anim;
    }

    /// <summary>
    /// A 1 x 1 sprite with its pivot at the bottom-left (Vector2.zero). TreehouseScene's private
    /// Sprite helper centres its pivot instead.
    /// </summary>
    public static Sprite Placeholder(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
