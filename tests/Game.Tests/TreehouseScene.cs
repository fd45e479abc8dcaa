// The host's part of the Treehouse scene, shared by the areas whose jobs run in the treehouse (rooms, decorating,
// care, potions, the inventory).
//   TreehouseScene.Open(beforeGame)  the Game scene started for a returning player (beforeGame: what else the save
//                                 holds), then "Treehouse" loaded as the game loads it; returns its controller once
//                                 the house is set up and started.
//   TreehouseScene.EnterRoom(i)   the room preview of upper room i tapped; returns the room controller once loaded.
//   TreehouseScene.Press / Drag   a finger pressed and let go (or dragged) at a world point, a frame each step;
//                                 Standing(moshling) is where a moshling is once it stops walking.
//   TreehouseScene.Icon(type, id) the inventory icon of an item on the open tab.
// Register() provides the scene, its bundles on the bundle server (houses, item art, glumps), an empty MoshiMail feed
// (so that the online services are up) and the prefabs of the
// shared_treehouse bundles (and the visited friend's banner): the room (TreehouseRoom, TreehouseMoshlings with the wandering moshling, Dirt, RoomItem),
// the kitchen and the entrance hall; the recolourable house (house_colored) is served with it. The scene's canvas is a camera canvas
// (InventoryScene.Canvas: 1024 x 768 units, 76.8 to a world unit) holding the inventory panels as InventoryScene
// builds them; moshlings and the cleaning sponge live in world units.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static SceneHost;

public static class TreehouseScene
{
    /// <summary>
    /// The adopted moshling's code, passed unchanged as the first argument of
    /// GameScene.ReturningPlayer.
    /// </summary>
    public const string AdoptedCode = "20481632";
    /// <summary>
    /// Canvas units per world unit. The 768-unit canvas height is 768 / 76.8 = 10 world units.
    /// Objects scaled by this value place their children in world units while sitting on the
    /// canvas.
    /// </summary>
    private const float UnitsPerWorld = 76.8f;

    // The animation clips whose last frame raises an event the AnimationEventReciever beside the animator gets.
    private static readonly Dictionary<string, string> ClipEvents = new Dictionary<string, string> { { "pop", "Popped" } };

    /// <summary>
    /// Everything the Treehouse scene and its rooms load: the scene builder under "Treehouse", the
    /// served bundles and the prefabs. Open calls this itself, so direct callers are only those who
    /// start the game another way.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("Treehouse", Build);
        GameScene.ServeBundle("house_colored");
        // The floor and wall item bundles, each in a thumbnail and a placed version.
        foreach (string items in new[] { "items-floorthumbnails", "items-wallthumbnails", "items-floorplaced", "items-wallplaced" }) GameScene.ServeBundle(items);
        GameScene.ServeBundle("glumps");
        // the MoshiMail feed (empty): with it the online services are up and the treehouse counts itself online
        GameScene.ServeMail();
        RegisterHouse("house_colored", "House_Colored");
        RegisterRoomPrefabs();
        RegisterKitchen();
        RegisterEntranceHall();
        // The emoshi meter here comes from ShopMapTests.BuildEmoshiView, not from
        // TreehouseRoomScene's own builder.
        Prefab("shared_miscellaneous", "emoshiview", ShopMapTests.BuildEmoshiView);
        Prefab("shared_miscellaneous", "FriendliesBanner", prefab =>
        {
            MoshlingFriendBanner banner = prefab.AddComponent<MoshlingFriendBanner>();
            Set(banner, "_moshlingThumbnail", Add<Image>(prefab, "Thumbnail"));
            Set(banner, "_moshlingName", Add<Text>(prefab, "Name"));
        });
    }

    /// <summary>A player past the intro: the adopted moshling (a digit code, as the server gives), Flumpy the
    /// favourite, and Cutie Pie, Pookie and Honey in the collection.</summary>
    public static void ReturningPlayer()
    {
        GameScene.ReturningPlayer(AdoptedCode, 2, 3, 4);
    }

    public static TreehousePlayAreaController Open(System.Action beforeGame = null)
    {
        Register();
        // beforeGame runs after ReturningPlayer inside the game's setup, so it adds to a save that
        // is already a returning player's.
        GameScene.Start(() =>
        {
            ReturningPlayer();
            if (beforeGame != null) beforeGame();
        });
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // The sanctuary must be up before the Treehouse loads, and the Treehouse is loaded with no
        // scene parameters.
        TreehousePlayAreaController treehouse = GameScene.LoadPlayArea<TreehousePlayAreaController>("Treehouse", null);
        WaitForTutorials();
        return treehouse;
    }

    /// <summary>Runs until no tutorial text is on screen (the player reads it to its end).</summary>
    public static void WaitForTutorials()
    {
        // A tutorial shows as a Text named "MessageText". With no such Text on screen, All is true
        // and the wait ends on the first check.
        Engine.RunUntil(() => Object.FindObjectsOfType<Text>().All(t => t.name != "MessageText"), 400);
    }

    public static TreehouseRoomController EnterRoom(int roomIndex)
    {
        // The preview is matched on its private _roomNumber. First throws if no preview has that
        // number, and the button's onClick is invoked directly rather than through a tap.
        RoomPreview preview = Object.FindObjectsOfType<RoomPreview>().First(r => (int)Field(r, "_roomNumber") == roomIndex);
        ((Button)Field(preview, "_button")).onClick.Invoke();
        // The room controller is taken right after the click; the scene builds a single one, under
        // the Room container.
        TreehouseRoomController room = Object.FindObjectOfType<TreehouseRoomController>();
        // The spinner object is fetched once, so the wait below checks the same GameObject every
        // frame.
        GameObject spinner = (GameObject)Field(Object.FindObjectOfType<TreehousePlayAreaController>(), "_loadingSpinner");
        // The room counts as loaded once the moshlings view exists and the spinner is hidden
        // again. The 30 frames and the tutorial wait follow.
        Engine.RunUntil(() => Object.FindObjectOfType<TreehouseMoshlingsView>() != null && !spinner.activeSelf, 400);
        Engine.Run(30);
        WaitForTutorials();
        return room;
    }

    public static object Field(object target, string name)
    {
        // Walks from the runtime type up through its base types. DeclaredOnly makes each step look
        // only at that type's own fields, which is how private fields of a base class are found.
        // The most derived match wins.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        // Reached only when no type in the chain declares the field; the exception names the
        // runtime type.
        throw new System.MissingFieldException(target.GetType().Name, name);
    }

    // Fingers

    public static Vector3 Screen(Vector3 world)
    {
        // Uses Camera.main, so a main camera must exist whenever a finger helper runs.
        return Camera.main.WorldToScreenPoint(world);
    }

    /// <summary>Where a moshling stands once it stands still (not walking off to one side), for a finger to land on it.</summary>
    public static Vector3 Standing(WanderingMoshlingController moshling)
    {
        MoshlingView view = moshling.GetMoshlingTransform().GetComponent<MoshlingView>();
        // Frames run until the view's animation is IDLE, with 400 as the limit. The position is
        // read only after that, so it is where the moshling stands and not a point on its walk.
        Engine.RunUntil(() => view.GetCurrentAnimation() == MoshlingAnimation.IDLE, 400);
        return view.transform.position;
    }

    /// <summary>A finger pressed on a world point and lifted the next frame.</summary>
    public static void Press(Vector3 world)
    {
        // PlayAnimations follows the tap, so any trigger the press set has its clip event raised
        // before the caller checks anything.
        InventoryScene.TapAt(Screen(world));
        PlayAnimations();
    }

    /// <summary>A finger pressed on a world point, moved to another in a few frames, and lifted there.</summary>
    public static void Drag(Vector3 from, Vector3 to, int steps = 6)
    {
        // The press lands at from and takes a frame before the finger moves.
        Input.mousePosition = Screen(from);
        Input.SetMouseButton(0, true);
        Engine.Step();
        // Each step moves the finger i/steps of the way. With steps = 6 the points are 1/6, 2/6 …
        // 6/6, so the last one is exactly at to. With steps = 0 the loop is skipped and the finger
        // lifts where it pressed.
        for (int i = 1; i <= steps; i++)
        {
            Input.mousePosition = Screen(Vector3.Lerp(from, to, i / (float)steps));
            Engine.Step();
        }
        // The lift takes its own frame, then 2 more frames run before animations are played.
        Input.SetMouseButton(0, false);
        Engine.Step();
        Engine.Run(2);
        PlayAnimations();
    }

    /// <summary>The animation clips play: a trigger set on an animator raises its clip's event.</summary>
    public static void PlayAnimations()
    {
        // For each animator, the set triggers are read through ToList so the loop works on a
        // snapshot while ResetTrigger clears them. Every trigger is cleared, but an event is
        // raised only where a receiver sits on the same object and ClipEvents lists the trigger.
        // For example, "pop" on a bubble calls OnAnimationEvent("Popped").
        foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            foreach (string trigger in animator.SetTriggers.ToList())
            {
                animator.ResetTrigger(trigger);
                AnimationEventReciever reciever = animator.GetComponent<AnimationEventReciever>();
                string clipEvent;
                if (reciever != null && ClipEvents.TryGetValue(trigger, out clipEvent)) reciever.OnAnimationEvent(clipEvent);
            }
    }

    /// <summary>The icon of an item on the inventory's open tab (the first copy of it, not a dragged one).</summary>
    public static InventoryItemIconView Icon(InventoryView inventory, int itemID)
    {
        // First throws when no matching, tappable icon exists; the canBeTapped check skips copies
        // that cannot be tapped.
        return inventory.GetComponentsInChildren<InventoryItemIconView>()
            .First(i => i.itemModel != null && i.itemModel.itemID == itemID && i.canBeTapped);
    }

    public static void OpenTab(InventoryView inventory, InventoryType type)
    {
        // The tab is switched through a ChangeInventoryEvent rather than a button, and 12 frames
        // let the inventory rebuild its icons.
        Singleton<EventManager>.Instance.TriggerEvent(new ChangeInventoryEvent(type));
        Engine.Run(12);
    }

    // The scene

    private static void Build()
    {
        // The play area's root holds the controller and a pooing controller; everything visible
        // hangs off one camera canvas.
        GameObject root = Root("TreehousePlayArea");
        TreehousePlayAreaController controller = root.AddComponent<TreehousePlayAreaController>();
        GameObject canvas = InventoryScene.Canvas("TreehouseCanvas");

        TreehouseUI ui = Add<TreehouseUI>(canvas, "TreehouseUI");
        GameObject uiGroup = Child(ui.gameObject, "UI");
        Set(ui, "_uiCanvas", uiGroup);
        // Each return button's field name is built from its label: "Map" gives child "MapButton",
        // sprite "return_Map" and field "_returnToMapButton".
        foreach (string button in new[] { "Map", "House" })
        {
            AudioButton returnButton = Add<AudioButton>(uiGroup, button + "Button");
            returnButton.gameObject.AddComponent<Image>().sprite = Sprite("return_" + button);
            Set(ui, "_returnTo" + button + "Button", returnButton);
        }
        GameObject counter = Child(uiGroup, "MoshlingCounter");
        Set(ui, "_moshlingCounter", counter);
        Set(ui, "_moshlingsCountLabel", Add<Text>(counter, "Count"));

        // The locked-room pop-up is a prefab, not a scene object; it gets a RectTransform so it
        // can sit under the PopUps target.
        LockedRoomPopUpView lockedPopUp = Engine.CreatePrefab("LockedRoomPopUp").AddComponent<LockedRoomPopUpView>();
        lockedPopUp.gameObject.AddComponent<RectTransform>();
        Set(lockedPopUp, "_closeBtn", Add<Button>(lockedPopUp.gameObject, "Close"));
        Set(lockedPopUp, "_bodyLabel", Add<Text>(lockedPopUp.gameObject, "Body"));

        // The house view is shown inside House/Content, and a room opens under Room.
        GameObject house = Child(canvas, "House");
        Child(house, "Content");
        GameObject room = Child(canvas, "Room");

        Set(controller, "_treehouseUI", ui);
        Set(controller, "_popUpTarget", Child(canvas, "PopUps").transform);
        Set(controller, "_lockedRoomPopUpViewPrefab", lockedPopUp);
        Set(controller, "_loadingSpinner", Child(canvas, "LoadingSpinner"));
        Set(controller, "_houseContainer", house);
        Set(controller, "_teehousePooController", root.AddComponent<TreehousePooController>());
        Set(controller, "_roomContainer", room);
        // The room controller shares the same TreehouseUI as the play area.
        Set(controller, "_treehouseRoomController", RoomController(room, ui));
        Set(controller, "_groundRoomsContainer", Child(canvas, "GroundRooms"));
        Set(controller, "_mailBoxButtonView", MailBoxButton(canvas));
        // The house's inventory is built under House, while the room controller builds a second
        // inventory under Room.
        Set(controller, "_inventoryView", InventoryScene.Inventory(house));
        HomeInventoryButton homeButton = Add<HomeInventoryButton>(house, "HomeInventoryButton");
        // The home inventory button sits at (450, -150) inside the house, and the room's chest
        // button uses the same spot inside the room.
        homeButton.transform.localPosition = new Vector3(450f, -150f, 0f);
        Set(homeButton, "_button", Add<AudioButton>(homeButton.gameObject, "Button"));
        Set(homeButton, "_buttonImage", Add<Image>(homeButton.gameObject, "Image"));
        Set(controller, "_homeInventoryButton", homeButton);
        // The root and canvas are activated only after every field is wired.
        Activate(root, canvas);
    }

    private static TreehouseRoomController RoomController(GameObject room, TreehouseUI ui)
    {
        GameObject roomObject = Child(room, "RoomController");
        RectTransform rect = roomObject.GetComponent<RectTransform>();
        // The room area is 1024 x 450 units, matching the TreehouseRoom prefab's size.
        rect.sizeDelta = new Vector2(1024f, 450f);
        TreehouseRoomController controller = roomObject.AddComponent<TreehouseRoomController>();
        Set(controller, "_rectTransform", rect);
        Set(controller, "_friendliesBannerContainer", Child(roomObject, "FriendliesBanner"));
        Set(controller, "_inventoryView", InventoryScene.Inventory(room));
        Set(controller, "_cleaningView", CleaningView(room));
        // The floor is a 200-unit-thick block centred 330 below the room's centre, so its top edge
        // is at -230. The ceiling is 20 thick at +300.
        Set(controller, "_treehouseFloor", Wall(roomObject, "Floor", -330f, 200f));
        Set(controller, "_treehouseCeiling", Wall(roomObject, "Ceiling", 300f, 20f));
        GameObject limit = Child(room, "FurnitureLimitReached");
        // The furniture-limit popup starts hidden; its Close button is the controller's
        // _closeWarningButton.
        limit.SetActive(false);
        Set(controller, "_furnitureLimitReachedPopup", limit);
        Set(controller, "_closeWarningButton", Add<Button>(limit, "Close"));
        Set(controller, "_pooSprites", new[] { Sprite("poo_0"), Sprite("poo_1") });
        Set(controller, "_treehouseUI", ui);
        ChestInventoryButton chest = Add<ChestInventoryButton>(room, "ChestButton");
        chest.transform.localPosition = new Vector3(450f, -150f, 0f);
        Set(chest, "_button", Add<AudioButton>(chest.gameObject, "Button"));
        Set(chest, "_buttonImage", Add<Image>(chest.gameObject, "Image"));
        Set(controller, "_openInventoryButton", chest);
        return controller;
    }

    private static BoxCollider2D Wall(GameObject parent, string name, float y, float height)
    {
        GameObject wall = Child(parent, name);
        // Placed through localPosition, unlike TreehouseRoomScene's Wall, which uses
        // anchoredPosition. The collider spans the room's full 1024 width, with no physics
        // material.
        wall.transform.localPosition = new Vector3(0f, y, 0f);
        BoxCollider2D collider = wall.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(1024f, height);
        return collider;
    }

    /// <summary>The soapy bubbles over the room and the sponge that pops them, in world units.</summary>
    private static TreehouseCleaningView CleaningView(GameObject parent)
    {
        GameObject cleaning = Child(parent, "Cleaning", false);
        // Scaling by UnitsPerWorld lets the sponge and bubbles use world-unit positions under the
        // canvas.
        cleaning.transform.localScale = Vector3.one * UnitsPerWorld;
        TreehouseCleaningView view = cleaning.AddComponent<TreehouseCleaningView>();
        GameObject sponge = Child(cleaning, "Sponge", false);
        // The sponge starts inactive; the view is the one that holds it.
        sponge.SetActive(false);
        TreehouseCleaningSponge spongeView = sponge.AddComponent<TreehouseCleaningSponge>();
        Set(spongeView, "_audioClips", new List<AudioClip> { new AudioClip { name = "pop" } });
        // The sponge is a trigger with a kinematic Rigidbody2D; Unity reports 2D trigger contacts
        // only when at least one of the two colliders has a Rigidbody2D.
        sponge.AddComponent<BoxCollider2D>().isTrigger = true;
        sponge.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        GameObject bubbles = Child(cleaning, "Bubbles", false);
        for (int i = 0; i < 5; i++)
        {
            GameObject bubble = Child(bubbles, "Bubble" + i, false);
            // The five bubbles sit in a row at x = -4 + 2i, which is -4, -2, 0, 2 and 4, all at y
            // = 1 world units. Each has an Animator and an AnimationEventReciever so that
            // PlayAnimations can turn a "pop" trigger into "Popped".
            bubble.transform.localPosition = new Vector3(-4f + 2f * i, 1f, 0f);
            bubble.AddComponent<Animator>();
            bubble.AddComponent<AnimationEventReciever>();
            bubble.AddComponent<BoxCollider2D>();
        }
        Set(view, "_sponge", spongeView);
        Set(view, "_bubbleHolder", bubbles.transform);
        // The whole cleaning view is deactivated once it has been built.
        cleaning.SetActive(false);
        return view;
    }

    private static MailBoxButtonView MailBoxButton(GameObject parent)
    {
        MailBoxButtonView mailBox = Add<MailBoxButtonView>(parent, "MailBox");
        // The mailbox sits at the canvas's upper right (450, 300), with an offline icon, a main
        // sprite, two animators and its button.
        mailBox.transform.localPosition = new Vector3(450f, 300f, 0f);
        Set(mailBox, "_offLineIcon", Child(mailBox.gameObject, "OffLine"));
        Set(mailBox, "_mainImg", Child(mailBox.gameObject, "Main", false).AddComponent<SpriteRenderer>());
        Set(mailBox, "_buttonAnimator", mailBox.gameObject.AddComponent<Animator>());
        Set(mailBox, "_onOffAnimator", Child(mailBox.gameObject, "Light").AddComponent<Animator>());
        Set(mailBox, "_button", Add<Button>(mailBox.gameObject, "Button"));
        return mailBox;
    }

    // The houses: two floors of three room previews, the ground rooms, the roof and the plaque

    private static void RegisterHouse(string bundle, string name)
    {
        // Built as HouseViewRecolourable but stored through the HouseView fields. It has three
        // doors, two floors, the roof, three ground-room previews, the hall preview, the plaque
        // and the colour view.
        Prefab(bundle, name, prefab =>
        {
            prefab.AddComponent<RectTransform>();
            HouseView view = prefab.AddComponent<HouseViewRecolourable>();
            Set(view, "_giftRoomOffLineIcon", Child(prefab, "GiftRoomOffLine"));
            Set(view, "_doors", new List<GameObject> { Child(prefab, "GiftDoors"), Child(prefab, "HallDoors"), Child(prefab, "KitchenDoors") });
            List<HouseFloor> floors = new List<HouseFloor> { Floor(prefab, 0), Floor(prefab, 1) };
            Set(view, "_floors", floors);
            Set(view, "_roof", Child(prefab, "Roof"));
            Set(view, "_kitchenPreview", GroundRoom(prefab, "Kitchen"));
            Set(view, "_entrancePreview", GroundRoom(prefab, "Entrance"));
            Set(view, "_giftRoomPreview", GroundRoom(prefab, "GiftRoom"));
            HallPreview hall = Add<HallPreview>(prefab, "Hall");
            Set(hall, "_favMoshlingThumb", Add<Image>(hall.gameObject, "Favourite"));
            Set(view, "_hallPreview", hall);
            HomePlaque plaque = Add<HomePlaque>(prefab, "Plaque");
            // The plaque gets ten seed sprites and eight code renderers, as many renderers as
            // AdoptedCode has characters.
            Set(plaque, "_seedSprites", Enumerable.Range(0, 10).Select(i => Sprite("seed_" + i)).ToArray());
            Set(plaque, "_codeImages", Enumerable.Range(0, 8).Select(i => Child(plaque.gameObject, "Code" + i, false).AddComponent<SpriteRenderer>()).ToArray());
            Set(plaque, "_name", Add<Text>(plaque.gameObject, "Name"));
            Set(view, "_homePlaque", plaque);
            Set(view, "_houseColorView", HouseColours(prefab));
        });
    }

    private static HouseFloor Floor(GameObject house, int index)
    {
        HouseFloor floor = Add<HouseFloor>(house, "Floor" + index);
        // Each floor holds three previews, so the two floors give six. Every preview gets its
        // button, images, three moshling slots, the food, clean and poo needs, and a locked state
        // with a count label.
        RoomPreview[] rooms = new RoomPreview[3];
        for (int i = 0; i < rooms.Length; i++)
        {
            RoomPreview preview = Add<RoomPreview>(floor.gameObject, "Room" + i);
            GameObject go = preview.gameObject;
            Set(preview, "_button", Add<AudioButton>(go, "Button"));
            Set(preview, "_notificationIcon", Add<Image>(go, "Notification"));
            Set(preview, "_roomWallPaper", Add<Image>(go, "WallPaper"));
            Set(preview, "_roomFloor", Add<Image>(go, "Floor"));
            GameObject moshlings = Child(go, "Moshlings");
            Set(preview, "_moshlingsContainer", moshlings);
            Set(preview, "_moshlings", Enumerable.Range(0, 3).Select(m => Add<Image>(moshlings, "Moshling" + m)).ToArray());
            GameObject needs = Child(go, "Needs");
            Set(preview, "_needsContainer", needs);
            Set(preview, "_food", Add<Image>(needs, "Food"));
            Set(preview, "_clean", Add<Image>(needs, "Clean"));
            Set(preview, "_poo", Add<Image>(needs, "Poo"));
            GameObject locked = Child(go, "Locked");
            Set(preview, "_lockedContainer", locked);
            Set(preview, "_moshlingsContainerLocked", Child(locked, "Moshlings"));
            Set(preview, "_moshlingCountLabel", Add<Text>(locked, "Count"));
            rooms[i] = preview;
        }
        Set(floor, "_rooms", rooms);
        // Two stone schemes, each with one renderer, plus the floor's wall sprite.
        StonesView[] stones = new StonesView[2];
        for (int i = 0; i < stones.Length; i++)
        {
            stones[i] = Add<StonesView>(floor.gameObject, "Stones" + i);
            Set(stones[i], "_stones", new[] { Child(stones[i].gameObject, "Stone", false).AddComponent<SpriteRenderer>() });
        }
        Set(floor, "_stonesSchemes", stones);
        Set(floor, "_wallSprite", Child(floor.gameObject, "Wall", false).AddComponent<SpriteRenderer>());
        return floor;
    }

    private static GroundRoomPreview GroundRoom(GameObject house, string name)
    {
        GroundRoomPreview preview = Child(house, name).AddComponent<GroundRoomPreview>();
        Set(preview, "_audioButton", Add<AudioButton>(preview.gameObject, "Button"));
        Set(preview, "_notificationIcon", Add<Image>(preview.gameObject, "Notification"));
        return preview;
    }

    /// <summary>The recolourable house's painted parts (a sprite each) and its colour scheme asset: red, blue, purple
    /// and flair walls.</summary>
    private static HouseColorView HouseColours(GameObject house)
    {
        HouseColorView view = Add<HouseColorView>(house, "Colours");
        // Fills every private instance field declared on HouseColorView by its type. A
        // SpriteRenderer field gets a renderer on a child named after the field, a GameObject
        // field gets that child itself, and fields of any other type are left as they are.
        foreach (FieldInfo field in typeof(HouseColorView).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.FieldType == typeof(SpriteRenderer)) field.SetValue(view, Child(view.gameObject, field.Name, false).AddComponent<SpriteRenderer>());
            else if (field.FieldType == typeof(GameObject)) field.SetValue(view, Child(view.gameObject, field.Name, false));
        }
        HouseColorsModel colours = ScriptableObject.CreateInstance<HouseColorsModel>();
        // Four schemes: red, blue, purple and yellow walls. Each stone colour is its wall colour
        // times 0.5, and Color multiplication scales alpha too, so red gives stones of (0.5, 0, 0,
        // 0.5).
        colours.houseColors = new[] { Color.red, Color.blue, new Color(0.5f, 0f, 0.5f), Color.yellow }
            .Select(wall => new HouseColorData { wallColor = wall, stonesColor = wall * 0.5f }).ToArray();
        Set(view, "_houseColorsModel", colours);
        return view;
    }

    // The room prefabs (shared_treehouse)

    private static void RegisterRoomPrefabs()
    {
        Prefab("shared_treehouse", "TreehouseRoom", prefab =>
        {
            prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(1024f, 450f);
            TreehouseRoomView view = prefab.AddComponent<TreehouseRoomView>();
            // Each image child is named after its field without the underscore, so "_background"
            // gives the child "background".
            foreach (string image in new[] { "_background", "_floor", "_window", "_windowFullHeight", "_door" })
                Set(view, image, Add<Image>(prefab, image.TrimStart('_')));
            Set(view, "_furnitureGroup", Child(prefab, "Furniture").transform);
            Set(view, "_dirtGroup", Child(prefab, "Dirt").transform);
        });
        Prefab("shared_treehouse", "TreehouseMoshlings", prefab =>
        {
            // Moshlings and their effects work in world units, so the prefab is scaled by
            // UnitsPerWorld to sit on the canvas.
            prefab.transform.localScale = Vector3.one * UnitsPerWorld;
            TreehouseMoshlingsView view = prefab.AddComponent<TreehouseMoshlingsView>();
            Set(view, "_heartAnimation", Effect(prefab, "Hearts"));
            Set(view, "_smokePrefab", Effect(prefab, "Smoke"));
            Set(view, "_cleanedEffect", Effect(prefab, "Sparkles"));
            Set(view, "_wanderingMoshlingPrefab", WanderingMoshling());
        });
        Prefab("shared_treehouse", "Dirt", prefab =>
        {
            RectTransform rect = prefab.AddComponent<RectTransform>();
            // A dirt patch is 40 x 40 canvas units, and a placed room item 60 x 60.
            rect.sizeDelta = new Vector2(40f, 40f);
            TreehouseDirt dirt = prefab.AddComponent<TreehouseDirt>();
            Set(dirt, "_dirt", prefab.AddComponent<Image>());
            Set(dirt, "_smokePuff", Effect(prefab, "SmokePuff"));
        });
        Prefab("shared_treehouse", "RoomItem", prefab =>
        {
            prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(60f, 60f);
            prefab.AddComponent<Image>();
            prefab.AddComponent<TreehouseRoomItem>();
        });
    }

    /// <summary>
    /// Unlike TreehouseRoomScene's Anim, this sets no auto-destroy flag, and it deactivates the
    /// object after adding its components.
    /// </summary>
    private static BakedAnim Effect(GameObject parent, string name)
    {
        GameObject effect = Child(parent, name, false);
        BakedAnim anim = effect.AddComponent<BakedAnim>();
        Set(anim, "_animator", effect.AddComponent<Animator>());
        effect.SetActive(false);
        return anim;
    }

    private static WanderingMoshlingController WanderingMoshling()
    {
        // The spinner starts inactive; both thought bubbles come from Bubble.
        GameObject prefab = Engine.CreatePrefab("WanderingMoshling");
        WanderingMoshlingController moshling = prefab.AddComponent<WanderingMoshlingController>();
        MoshlingLoadingSpinner spinner = Child(prefab, "Spinner").AddComponent<MoshlingLoadingSpinner>();
        Set(spinner, "_loadingImage", spinner.gameObject.AddComponent<Image>());
        spinner.gameObject.SetActive(false);
        Set(moshling, "_loadingSpinner", spinner);
        Set(moshling, "_feedBubblePrefab", Bubble<FeedBubbleView>("FeedBubble"));
        Set(moshling, "_cleanBubblePrefab", Bubble<CleanBubbleView>("CleanBubble"));
        return moshling;
    }

    /// <summary>A thought bubble over a moshling's head (in the moshling's pixels).</summary>
    private static GameObject Bubble<T>(string name) where T : Component
    {
        GameObject prefab = Engine.CreatePrefab(name);
        // The bubble sits 160 units above the moshling with an 80 x 80 collider for taps. Only a
        // FeedBubbleView also gets its emoshi and food renderers; any other view type gets nothing
        // more.
        prefab.transform.localPosition = new Vector3(0f, 160f, 0f);
        prefab.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
        T view = prefab.AddComponent<T>();
        if (view is FeedBubbleView)
        {
            Set(view, "_emoshiImage", Child(prefab, "Emoshi", false).AddComponent<SpriteRenderer>());
            Set(view, "_foodImage", Child(prefab, "Food", false).AddComponent<SpriteRenderer>());
        }
        return prefab;
    }

    private static void RegisterKitchen()
    {
        Prefab("shared_treehouse_kitchen", "KitchenView", prefab =>
        {
            // Two minigame doors and the favourite moshling, whose _moshlingTarget is its own
            // transform.
            KitchenView kitchen = prefab.AddComponent<KitchenView>();
            Set(kitchen, "_flickGameDoor", Door(prefab, "FlickNMixDoor"));
            Set(kitchen, "_iceCreamGameDoor", Door(prefab, "IceCreamDoor"));
            ArcadeMoshlingView favourite = Child(prefab, "Favourite", false).AddComponent<ArcadeMoshlingView>();
            Set(favourite, "_moshlingTarget", favourite.transform);
            Set(kitchen, "_favMoshling", favourite);
        });
    }

    /// <summary>The entrance hall: the favourite moshling, the monstar level and the hall's first hidden egg spot.</summary>
    private static void RegisterEntranceHall()
    {
        // The egg prefab is registered before the hall that places a hidden egg.
        GameScene.RegisterEggPrefab();
        Prefab("shared_treehouse_hall", "EntranceHallView", prefab =>
        {
            EntranceHallView hall = prefab.AddComponent<EntranceHallView>();
            ArcadeMoshlingView favourite = Child(prefab, "Favourite", false).AddComponent<ArcadeMoshlingView>();
            Set(favourite, "_moshlingTarget", favourite.transform);
            Set(hall, "_favMoshling", favourite);
            MonstarsHallView monstars = Add<MonstarsHallView>(prefab, "Monstars");
            MonstarsSpritesModel sprites = ScriptableObject.CreateInstance<MonstarsSpritesModel>();
            // The sprites model lists only the BASIC monstar level, with one star icon.
            sprites.monstarsSpritesData = new[] { new MonstarsSpritesData { monstarLevelType = MonstarLevelType.BASIC, starIcon = Sprite("star_basic") } };
            Set(monstars, "_monstarsSpritesModel", sprites);
            Set(monstars, "_startImage", Add<Image>(monstars.gameObject, "Star"));
            Set(monstars, "_levelLabel", Add<Text>(monstars.gameObject, "Level"));
            Set(hall, "_monstarsHallView", monstars);
            Set(hall, "_hiddenEggView", MapScene.HiddenEgg(prefab, HiddenEggSpot.ENTRANCE_HALL_SPOT_1));
        });
    }

    private static KitchenGameDoor Door(GameObject kitchen, string name)
    {
        GameObject door = Child(kitchen, name, false);
        // The door's 2 x 3 collider is what a tap lands on; its opened and closed states are
        // separate children.
        door.AddComponent<BoxCollider2D>().size = new Vector2(2f, 3f);
        KitchenGameDoor view = door.AddComponent<KitchenGameDoor>();
        Set(view, "_doorOpened", Child(door, "Opened", false));
        Set(view, "_doorClosed", Child(door, "Closed", false));
        return view;
    }

    private static Sprite Sprite(string name)
    {
        // A 1 x 1 sprite with a centred pivot (0.5, 0.5). The Unity type is fully qualified
        // because this method is itself named Sprite.
        Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
