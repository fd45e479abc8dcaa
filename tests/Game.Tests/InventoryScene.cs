// The host's part for the scenes that hold the inventory panel (the treehouse room, the gift room, the Twistmas tree,
// Potion Commotion, Dodgy Dealz): the InventoryView with its serialized fields as those scenes set them, on a camera
// canvas of the scene, so that a finger on an icon reaches it; and the finger's taps and drags.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneHost;

public static class InventoryScene
{
    /// <summary>
    /// All sizes are in slot widths. The panel is ten slots wide: eight slots, plus the page
    /// buttons at ±4.5 slots.
    /// </summary>
    public const float SlotWidth = 100f;

    /// <summary>A camera canvas of a play area's scene, still inactive: drawn by the Game scene's main camera, whose
    /// event system takes the finger.</summary>
    public static GameObject Canvas(string name)
    {
        // The canvas stays inactive until the caller activates it. Components added under it wake
        // only then, with their serialized fields already set.
        GameObject canvasRoot = Root(name, true);
        Canvas canvas = canvasRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        // Tap and Drag map world positions to screen points through Camera.main. They only land on
        // the icons because this canvas is drawn by that same camera.
        canvas.worldCamera = Camera.main;
        // Without a raycaster the event system hits nothing on this canvas, and taps on icons and
        // tabs would be lost.
        canvasRoot.AddComponent<GraphicRaycaster>();
        return canvasRoot;
    }

    /// <summary>
    /// The inventory panel at the bottom of the screen: its tabs (one of each kind), the eight item slots in a row,
    /// the page buttons and indicators, the no-items notice, and the icon and page indicator prefabs.
    /// </summary>
    public static InventoryView Inventory(GameObject parent)
    {
        GameObject panel = Child(parent, "Inventory");
        RectTransform panelRect = (RectTransform)panel.transform;
        // 10 × 100 = 1000 wide and 150 high, the same span as the tab row above it.
        panelRect.sizeDelta = new Vector2(SlotWidth * 10f, 150f);
        panelRect.anchoredPosition = new Vector2(0f, -309f);
        // The collider is sized from the rect, so it covers exactly the panel's area. Drag tests
        // drop onto the panel's position.
        panel.AddComponent<BoxCollider2D>().size = panelRect.sizeDelta;
        InventoryView view = panel.AddComponent<InventoryView>();
        Set(view, "_inventoryRectTransform", panelRect);
        Set(view, "_boxCollider2D", panel.GetComponent<BoxCollider2D>());

        GameObject container = Child(panel, "Container");
        ((RectTransform)container.transform).sizeDelta = panelRect.sizeDelta;
        Set(view, "_inventoryContainer", container);
        Image background = container.AddComponent<Image>();
        Set(view, "_backgroundView", background);

        GameObject slots = Child(container, "Slots");
        // Eight targets make one page: the tests expect the first eight items on page one and the
        // rest on page two.
        RectTransform[] slotTargets = new RectTransform[8];
        for (int i = 0; i < slotTargets.Length; i++)
        {
            slotTargets[i] = (RectTransform)Child(slots, "Slot" + i).transform;
            slotTargets[i].sizeDelta = new Vector2(SlotWidth * 0.9f, SlotWidth * 0.9f);
            // The slots are centred on the panel. Slot 0 sits at (0 − 3.5) × 100 = −350 and slot 7
            // at +350, each 90 wide, leaving a 10 gap.
            slotTargets[i].anchoredPosition = new Vector2((i - 3.5f) * SlotWidth, 0f);
        }
        Set(view, "_inventorySlotTargets", slotTargets);
        // The icons are placed on the slots by the view itself: the group only holds them.
        HorizontalLayoutGroup items = Child(container, "Items").AddComponent<HorizontalLayoutGroup>();
        items.enabled = false;
        Set(view, "_itemLayoutGroup", items);
        // The buttons sit at ±450, just past the outer slot edges at ±395. Tests find them by the
        // names "Next" and "Previous".
        Set(view, "_nextButton", PageButton(container, "Next", 4.5f));
        Set(view, "_previousButton", PageButton(container, "Previous", -4.5f));
        GameObject indicators = Child(container, "PageIndicators");
        ((RectTransform)indicators.transform).anchoredPosition = new Vector2(0f, -60f);
        Set(view, "_pageIndicatorHolder", indicators);
        Set(view, "_noItemsView", NoItems(container));
        Set(view, "_scrollSound", new AudioClip { name = "Scroll" });

        // The tabs in a row above the panel, the one open in front of them
        GameObject tabs = Child(panel, "Tabs");
        ((RectTransform)tabs.transform).anchoredPosition = new Vector2(0f, 100f);
        ((RectTransform)tabs.transform).sizeDelta = new Vector2(SlotWidth * 10f, 50f);
        Set(view, "_tabsHolder", tabs);
        Set(view, "_tabsHorizontalLayoutGroup", tabs.AddComponent<HorizontalLayoutGroup>());
        GameObject selected = Child(panel, "SelectedTab");
        ((RectTransform)selected.transform).anchoredPosition = new Vector2(0f, 100f);
        Set(view, "_selectedTabHolder", selected);
        // Each tab kind appears only once, because OpenTab<T> picks the tab by type with
        // FindObjectOfType.
        Set(view, "_inventoryTabs", new List<InventoryTab>
        {
            Tab<MoshlingTab>(tabs), Tab<FoodTab>(tabs), Tab<FurnitureTab>(tabs), Tab<DoorsTab>(tabs), Tab<WindowsTab>(tabs),
            Tab<WallpapersTab>(tabs), Tab<FloorsTab>(tabs), Tab<PotionTab>(tabs), Tab<NewTab>(tabs), Tab<HomesTab>(tabs)
        });

        Set(view, "_itemPrefab", ItemPrefab());
        // The indicator prefab's Image is what the tests read for the current page's colour.
        GameObject indicator = UiPrefab("PageIndicator");
        Set(indicator.AddComponent<InventoryPageIndicator>(), "_image", indicator.AddComponent<Image>());
        Set(view, "_pageIndicatorPrefab", indicator.GetComponent<InventoryPageIndicator>());
        return view;
    }

    /// <summary>Where a finger is once lifted from the screen: nowhere over it.</summary>
    public static readonly Vector3 Lifted = new Vector3(-1f, -1f, 0f);

    /// <summary>A finger taps the object where it is on screen.</summary>
    public static void Tap(Component target)
    {
        TapAt(Camera.main.WorldToScreenPoint(target.transform.position));
        // Parking the finger off screen keeps later frames from seeing it hover over the icon just
        // tapped.
        Input.mousePosition = Lifted;
    }

    /// <summary>A finger pressed on a point of the screen and lifted the next frame (where it stays).</summary>
    public static void TapAt(Vector3 screen)
    {
        Input.mousePosition = screen;
        // Press and release fall in separate frames; a button down and up in one frame would not
        // register as a tap.
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    /// <summary>The inventory's tab of that kind tapped, and its page shown.</summary>
    public static void OpenTab<T>() where T : InventoryTab
    {
        // The click is invoked directly rather than tapped, so this works even where the tab is
        // covered or off screen.
        Object.FindObjectOfType<T>().GetComponent<Button>().onClick.Invoke();
        // Gives the view 20 frames to fill the tab's page before callers read Icons().
        Engine.Run(20);
    }

    /// <summary>A finger presses the object, drags it to a point of the world over a few frames and lifts.</summary>
    public static void Drag(Component target, Vector3 to, int steps = 5)
    {
        Drag(target, () => to, steps);
    }

    /// <summary>As Drag, to a point that may move meanwhile (followed to the last frame).</summary>
    public static void Drag(Component target, System.Func<Vector3> to, int steps = 5)
    {
        Vector3 from = Camera.main.WorldToScreenPoint(target.transform.position);
        Input.mousePosition = from;
        Input.SetMouseButton(0, true);
        Engine.Step();
        // i runs from 1 to steps, so the last frame lands exactly on the target. With 5 steps the
        // finger is at 20%, 40% … 100% of the way. With steps = 0 it lifts where it pressed.
        for (int i = 1; i <= steps; i++)
        {
            // to() is evaluated each frame, so a target that moves during the drag is followed.
            Input.mousePosition = Vector3.Lerp(from, Camera.main.WorldToScreenPoint(to()), i / (float)steps);
            Engine.Step();
        }
        Input.SetMouseButton(0, false);
        Engine.Step();
        Input.mousePosition = Lifted;
    }

    /// <summary>The icons on the inventory's page, in slot order, with their item ids.</summary>
    public static List<InventoryItemIconView> Icons()
    {
        List<InventoryItemIconView> icons = new List<InventoryItemIconView>(Object.FindObjectsOfType<InventoryItemIconView>());
        // Only tappable icons count, and not room items that also carry an icon view.
        icons.RemoveAll(i => !i._canBeTapped || i.GetComponent<TreehouseRoomItem>() != null);
        // FindObjectsOfType gives no order, so icons are sorted left to right by slot x: −350
        // first, +350 last.
        icons.Sort((a, b) => a.ObjectRectTransform.anchoredPosition.x.CompareTo(b.ObjectRectTransform.anchoredPosition.x));
        return icons;
    }

    /// <summary>A UI prefab: kept under an asset that is never in the scene, so only its copies come alive.</summary>
    private static GameObject UiPrefab(string name)
    {
        // The copy lives under a root that is never placed in the scene, so it stays dormant and
        // only instantiated copies run.
        return Child(Engine.CreatePrefab(name + "Prefab"), name);
    }

    private static InventoryItemIconView ItemPrefab()
    {
        GameObject item = UiPrefab("InventoryItem");
        ((RectTransform)item.transform).sizeDelta = new Vector2(SlotWidth * 0.9f, SlotWidth * 0.9f);
        InventoryItemIconView icon = item.AddComponent<InventoryItemIconView>();
        Set(icon, "_rectTransform", item.transform);
        Set(icon, "_itemIcon", item.GetComponent<Image>());
        Set(icon, "_shadow", item.AddComponent<Shadow>());
        Set(icon, "_layoutElement", item.AddComponent<LayoutElement>());
        GameObject amount = Child(item, "Amount");
        Set(icon, "_itemAmountHolder", amount);
        Text amountText = Add<Text>(amount, "Text");
        // Neither the count text nor its badge takes raycasts, so a tap on the count still reaches
        // the icon.
        amountText.raycastTarget = false;
        amount.AddComponent<Image>().raycastTarget = false;
        Set(icon, "_itemAmountText", amountText);
        return icon;
    }

    private static Button PageButton(GameObject parent, string name, float slot)
    {
        GameObject go = Child(parent, name);
        RectTransform rect = (RectTransform)go.transform;
        // Half a slot wide and a full slot high; slot gives the centre in slot widths.
        rect.sizeDelta = new Vector2(SlotWidth * 0.5f, SlotWidth);
        rect.anchoredPosition = new Vector2(slot * SlotWidth, 0f);
        go.AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    private static NoItemsView NoItems(GameObject parent)
    {
        GameObject go = Child(parent, "NoItems");
        // Starts hidden; the view shows it only when the open tab has nothing to list.
        go.SetActive(false);
        NoItemsView view = go.AddComponent<NoItemsView>();
        Set(view, "_noItemsLabel", Add<LocaleText>(go, "Label"));
        Set(view, "_visitExternalButton", Add<Button>(go, "Visit"));
        Set(view, "_externalImage", Add<Image>(go, "VisitImage"));
        // Two distinct one-pixel sprites, enough for the view to have a sprite to swap in.
        Set(view, "_shopSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
        Set(view, "_potionsSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
        return view;
    }

    private static T Tab<T>(GameObject tabs) where T : InventoryTab
    {
        // Named after the tab type, for example "FoodTab".
        GameObject go = Child(tabs, typeof(T).Name);
        ((RectTransform)go.transform).sizeDelta = new Vector2(SlotWidth * 0.9f, 50f);
        T tab = go.AddComponent<T>();
        Set(tab, "_tabBackground", go.AddComponent<Image>());
        Image icon = Add<Image>(go, "Icon");
        icon.rectTransform.sizeDelta = new Vector2(40f, 40f);
        Set(tab, "_tabIcon", icon);
        Set(tab, "_button", go.AddComponent<Button>());
        Set(tab, "_paginationSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
        return tab;
    }
}
