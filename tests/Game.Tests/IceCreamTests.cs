using System;
using System.Collections.Generic;
using GAF.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class IceCreamTests
{
    public IceCreamTests()
    {
        GameHost.FreshStart();
    }

    private class Counter
    {
        public Camera camera;
        public IceCreamAssetManager assets;
        public IngredientDragHandler dragHandler;
        public IceCreamConeView cone;
        public Image scoop, sauce, topping;
        public IceCreamOrder orderPrefab;
        public Transform[] customerTargets;
        public readonly Dictionary<string, IngredientSpawner> spawners = new Dictionary<string, IngredientSpawner>();
        public DraggableIngredient draggable;
        public readonly List<IceCreamCustomer> customers = new List<IceCreamCustomer>();
        public Func<IceCreamConeModel, bool> onConeGiven = cone => false;
    }

    private static Sprite[] Sprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
        {
            sprites[i] = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            sprites[i].name = name + i;
        }
        return sprites;
    }

    private static IceCreamConeView ConeView(GameObject parent, out Image scoop, out Image sauce, out Image topping)
    {
        GameObject go = Child(parent, "Cone");
        ((RectTransform)go.transform).sizeDelta = new Vector2(100f, 150f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(100f, 150f);
        IceCreamConeView view = go.AddComponent<IceCreamConeView>();
        Set(view, "_iceCreamImage", scoop = Add<Image>(go, "IceCream"));
        Set(view, "_sauceImage", sauce = Add<Image>(go, "Sauce"));
        Set(view, "_toppingImage", topping = Add<Image>(go, "Topping"));
        return view;
    }

    /// <summary>The ice cream scene's counter: camera, event system, the camera canvas with the cone, the ingredient
    /// spawners and the dragged ingredient, the asset manager, the order bubble prefab and two customer places.</summary>
    private static Counter BuildCounter(IceCreamDifficultyConfig level)
    {
        Counter c = new Counter();
        GameObject cameraRoot = Root("Main Camera");
        cameraRoot.tag = "MainCamera";
        c.camera = cameraRoot.AddComponent<Camera>();
        cameraRoot.transform.position = new Vector3(0f, 0f, -10f);
        GameObject eventSystem = Root("EventSystem");
        eventSystem.AddComponent<EventSystem>();

        GameObject assetsRoot = Root("AssetManager");
        c.assets = assetsRoot.AddComponent<IceCreamAssetManager>();
        Set(c.assets, "_iceCreamDraggedSprites", Sprites("scoop_dragged", 2));
        Set(c.assets, "_iceCreamPlacedSprites", Sprites("scoop_placed", 2));
        Set(c.assets, "_sauceDraggedSprites", Sprites("sauce_dragged", 1));
        Set(c.assets, "_saucePlacedSprites", Sprites("sauce_placed", 1));
        Set(c.assets, "_toppingSprites", Sprites("topping", 1));

        GameObject canvasRoot = Root("Canvas", true);
        Canvas canvas = canvasRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = c.camera;
        canvasRoot.AddComponent<GraphicRaycaster>();
        c.cone = ConeView(canvasRoot, out c.scoop, out c.sauce, out c.topping);
        c.draggable = Add<DraggableIngredient>(canvasRoot, "DraggableIngredient");
        Set(c.draggable, "_image", c.draggable.gameObject.AddComponent<Image>());
        c.draggable.gameObject.SetActive(false);
        AddSpawner(c, canvasRoot, IngredientType.ICE_CREAM, 0, -300f);
        AddSpawner(c, canvasRoot, IngredientType.ICE_CREAM, 1, -150f);
        AddSpawner(c, canvasRoot, IngredientType.SAUCE, 0, 150f);
        AddSpawner(c, canvasRoot, IngredientType.TOPPING, 0, 300f);

        GameObject order = Engine.CreatePrefab("IceCreamOrder");
        c.orderPrefab = order.AddComponent<IceCreamOrder>();
        Set(c.orderPrefab, "_orderView", ConeView(order, out _, out _, out _));

        GameObject customers = Root("Customers");
        c.customerTargets = new[] { Child(customers, "Target0", false).transform, Child(customers, "Target1", false).transform };
        c.customerTargets[1].localPosition = new Vector3(2.5f, 0f, 0f);
        foreach (Transform target in c.customerTargets) target.localScale = Vector3.one * 0.01f;
        Activate(cameraRoot, eventSystem, assetsRoot, canvasRoot, customers);

        // As the game controller sets up the area and a level.
        c.dragHandler = new IngredientDragHandler(c.assets, c.cone, cone => c.onConeGiven(cone));
        foreach (IngredientSpawner spawner in c.spawners.Values)
        {
            spawner.Init(c.assets, c.dragHandler);
            int available = spawner.type == IngredientType.ICE_CREAM ? level.iceCreamsAvailable
                : spawner.type == IngredientType.SAUCE ? level.saucesAvailable : level.toppingsAvailable;
            spawner.SetActive(spawner.id < available);
        }
        c.cone.Setup(c.dragHandler);
        return c;
    }

    private static void AddSpawner(Counter c, GameObject canvas, IngredientType type, int id, float x)
    {
        GameObject go = Child(canvas, type + "_" + id);
        RectTransform rect = (RectTransform)go.transform;
        rect.sizeDelta = new Vector2(100f, 100f);
        rect.anchoredPosition = new Vector2(x, -250f);
        IngredientSpawner spawner = go.AddComponent<IngredientSpawner>();
        go.GetComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
        spawner.type = type;
        spawner.id = id;
        Set(spawner, "_draggableInstance", c.draggable);
        Set(spawner, "_enabledSprite", Sprites(type + "_on", 1)[0]);
        Set(spawner, "_disabledSprite", Sprites(type + "_off", 1)[0]);
        c.spawners[type + "_" + id] = spawner;
    }

    private static IceCreamCustomer AddCustomer(Counter c, string moshling, int place, IceCreamDifficultyConfig level, List<IceCreamCustomer> leftTheShop)
    {
        GameObject go = new GameObject(moshling + "_baked");
        go.AddComponent<GAFBakedMovieClip>();
        go.AddComponent<MoshlingView>().Initialise(null);
        go.transform.localScale = Vector3.one * 0.85f;
        IceCreamCustomer customer = go.AddComponent<IceCreamCustomer>();
        customer.Setup(c.assets, c.orderPrefab, c.dragHandler.HandleCustomerTapped, leftTheShop.Add);
        customer.transform.SetParent(c.customerTargets[place], false);
        c.customers.Add(customer);
        customer.Activate(level, place);
        return customer;
    }

    /// <summary>One frame with the pointer at a point, pressed or not; the game controller's part of the frame
    /// (the drag, the cone, the customers) runs first.</summary>
    private static void Frame(Counter c, Vector3 screenPoint, bool? press = null)
    {
        Input.mousePosition = screenPoint;
        if (press.HasValue) Input.SetMouseButton(0, press.Value);
        if (!c.dragHandler.UpdateDragging())
        {
            c.cone.UpdateDragging();
            foreach (IceCreamCustomer customer in c.customers) customer.HandleInput();
        }
        Engine.Step();
    }

    private static Vector3 ScreenPoint(Counter c, Component target)
    {
        return c.camera.WorldToScreenPoint(target is Collider2D col ? col.bounds.center : target.transform.position);
    }

    private static void Tap(Counter c, string spawner)
    {
        Vector3 at = ScreenPoint(c, c.spawners[spawner]);
        Frame(c, at, true);
        Frame(c, at, false);
    }

    private static IceCreamDifficultyConfig Level(int iceCreams, int sauces, int toppings)
    {
        IceCreamDifficultyConfig level = ScriptableObject.CreateInstance<IceCreamDifficultyConfig>();
        level.iceCreamsAvailable = iceCreams;
        level.saucesAvailable = sauces;
        level.toppingsAvailable = toppings;
        level.chanceOfSauce = 1f;
        level.chanceOfTopping = 1f;
        level.scorePerIceCream = 2;
        return level;
    }

    [Fact]
    public void ACustomerAtTheCounterShowsTheirOrderAndIsServedTheConeBuiltForIt()
    {
        IceCreamDifficultyConfig level = Level(1, 1, 1);
        Counter c = BuildCounter(level);
        List<IceCreamCustomer> leftTheShop = new List<IceCreamCustomer>();
        IceCreamCustomer customer = AddCustomer(c, "katsuma", 0, level, leftTheShop);
        bool ordered = false;
        customer.onOrderShown.AddListener(() => ordered = true);
        Engine.RunUntil(() => ordered, 200);

        IceCreamOrder order = c.customerTargets[0].GetComponentInChildren<IceCreamOrder>();
        Image[] orderImages = order.GetComponentsInChildren<Image>();
        Assert.Equal(new[] { "scoop_placed0", "sauce_placed0", "topping0" }, Array.ConvertAll(orderImages, i => i.sprite.name));
        Assert.Equal(6, customer.GetRoxEarned());

        Tap(c, "ICE_CREAM_0");
        Tap(c, "SAUCE_0");
        Tap(c, "TOPPING_0");
        Assert.Equal("topping0", c.topping.sprite.name);
        List<bool> served = new List<bool>();
        c.onConeGiven = cone => { served.Add(customer.IsCorrectOrder(cone)); return true; };
        Vector3 atCustomer = ScreenPoint(c, customer.GetComponent<BoxCollider2D>());
        Frame(c, atCustomer, true);
        Frame(c, atCustomer, false);
        Engine.Run(10);
        Frame(c, atCustomer, true);
        Frame(c, atCustomer, false);
        Engine.Run(10);
        Assert.Equal(new[] { true }, served);
        Assert.False(c.scoop.enabled);
        Assert.True(c.cone.gameObject.activeSelf);

        customer.ExitShop();
        Engine.Run(70);
        Assert.Equal(new[] { customer }, leftTheShop);
        Assert.Null(c.customerTargets[0].GetComponentInChildren<IceCreamOrder>());
    }

    [Fact]
    public void TheConeTakesOneScoopFirstThenOneSauceAndOnlyFromSpawnersOpenThisLevel()
    {
        Counter c = BuildCounter(Level(2, 1, 0));
        Tap(c, "SAUCE_0");
        Assert.False(c.sauce.enabled);

        Vector3 from = ScreenPoint(c, c.spawners["ICE_CREAM_1"]), to = ScreenPoint(c, c.cone);
        Frame(c, from, true);
        for (int i = 0; i < 3; i++) Frame(c, from);
        Assert.True(c.draggable.gameObject.activeSelf);
        Assert.Equal("scoop_dragged1", c.draggable.GetComponent<Image>().sprite.name);
        Frame(c, to);
        Assert.Equal(c.camera.ScreenToWorldPoint(to).x, c.draggable.transform.position.x, 3);
        Frame(c, to, false);
        Assert.False(c.draggable.gameObject.activeSelf);
        Assert.Equal("scoop_placed1", c.scoop.sprite.name);

        Tap(c, "ICE_CREAM_0");
        Tap(c, "SAUCE_0");
        Tap(c, "SAUCE_0");
        Tap(c, "TOPPING_0");
        Assert.Equal("scoop_placed1", c.scoop.sprite.name);
        Assert.Equal("sauce_placed0", c.sauce.sprite.name);
        Assert.False(c.topping.enabled);
        IngredientSpawner closed = c.spawners["TOPPING_0"];
        Assert.Equal("TOPPING_off0", closed.GetComponent<Image>().sprite.name);
        Assert.Equal(-1f, closed.transform.localScale.x);
    }
}
