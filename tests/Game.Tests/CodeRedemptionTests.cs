/*
 * Tests of redeeming codes from a returning player's map: a code typed into the code cracker, a
 * retailer's code that opens a treasure chest, and a trading card's QR code read through the
 * scanner's camera. Each test registers the prefabs its windows are built from, opens the map and
 * adds codes to GameHost.Server together with the JSON reward each code gives. It then presses
 * buttons, runs frames until the expected window or message appears, and checks the model, the
 * saved keys and the server's redemption counts. The server's count outlives FreshStart, as the
 * card test shows, so NewCode gives each test codes that no earlier run has redeemed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Common;
using static SceneHost;

public class CodeRedemptionTests
{
    /// <summary>
    /// The moshling id that the trading card's reward names, checked as unlocked afterwards.
    /// </summary>
    private const int SnoodleID = 5;
    /// <summary>
    /// Width and height in pixels of every picture pointed at the camera, the blank wall and the QR
    /// codes alike.
    /// </summary>
    private const int CameraSize = 160;

    public CodeRedemptionTests()
    {
        GameHost.FreshStart();
    }

    /// <summary>A returning player on the map, where the code cracker's and the scanner's buttons are.</summary>
    private static GameController StartReturningPlayer()
    {
        // The windows the map's buttons open are built from these registered prefabs, so
        // registration comes before the game starts.
        RegisterPrefabs();
        GameController game = GameScene.Start(ShopMapTests.ReturningPlayerWithTheMap);
        MapScene.Open();
        return game;
    }

    private static string NewCode(string format)
    {
        // The "N" format of a GUID has no dashes; its first six characters, upper-cased, fill {0}.
        // For example, a GUID starting 3f2a9c turns "SPS{0}" into "SPS3F2A9C".
        return string.Format(format, Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant());
    }

    private static T WaitFor<T>() where T : UnityEngine.Object
    {
        return SaveFirebaseTests.WaitFor<T>(600);
    }

    /// <summary>The code window opened by its button (the map's, the gift room's), the code typed and cracked: the
    /// message it shows before the player closes it, or null once the code's reward closed it.</summary>
    internal static string Crack(string code, Button opener = null)
    {
        // Without a given button, the map's CodeCracker button opens the window.
        opener = opener ?? MapScene.Button("CodeCracker");
        // onClick.Invoke calls the listeners even on a button that is not interactable, so this
        // assert is what checks the player could actually press it.
        Assert.True(opener.interactable);
        opener.onClick.Invoke();
        CodeCrackerView cracker = WaitFor<CodeCrackerView>();
        cracker.transform.Find("Code").GetComponent<InputField>().text = code;
        Text message = cracker.transform.Find("Message").GetComponent<Text>();
        SaveFirebaseTests.Tap(cracker, "Crack");
        // Cracking ends in one of two ways: either a reward destroys the window (Unity's == null
        // is true for a destroyed object), or a message appears. The wait stops at whichever comes
        // first, within 400 frames.
        Engine.RunUntil(() => cracker == null || message.text != "", 400);
        if (cracker == null) return null;
        // The window is closed before its message is returned, so the next Crack opens a new
        // window.
        SaveFirebaseTests.Tap(cracker, "Close");
        return message.text;
    }

    // A star-pro-shape code cracked gives its moshling; cracked again, it is refused

    [Fact]
    public void AStarProShapeCodeGivesItsMoshlingOnceAndIsRefusedThen()
    {
        GameController game = StartReturningPlayer();
        string code = NewCode("SPS{0}");
        // The code's reward is a custom moshling named Zigzag, which is later found among the
        // obtained moshlings by its code field.
        GameHost.Server.AddRedemptionCode(code, "{\"customMoshling\":{\"name\":\"Zigzag\",\"species1\":1,\"species2\":2,\"moshling\":0,\"colorMap\":0,\"likes\":[3],\"dislikes\":[4]}}");

        // A null result means the reward closed the window instead of showing a message;
        // WatchSpecialHatch then lets the special egg's hatch run.
        Assert.Null(Crack(code));
        GameScene.WatchSpecialHatch();
        MoshlingLibrary moshlings = game.GameModel.MoshlingLibrary;
        // Single fails if the code gave no moshling or more than one.
        MoshlingInfo zigzag = moshlings.MoshlingObtained.Select(moshlings.GetMoshlingInfo).Single(m => m.code == code);
        Assert.Equal("Zigzag", zigzag.moshlingName);
        Assert.Equal(1, game.GameModel.RedeemableEggModel.RedeemedUniqueMoshlings);
        Assert.Equal(1, GameHost.Server.GetRedemptionCount(code));

        // Cracked a second time, the code shows the already-used message and gives nothing more:
        // exactly one obtained moshling still carries it.
        Assert.Equal(LocalizationManager.GetText("ui_scan_error_already_used"), Crack(code));
        Assert.Equal(1, moshlings.MoshlingObtained.Count(id => moshlings.GetMoshlingInfo(id).code == code));
    }

    // A retailer's code opens its treasure chest, whose prizes are given; used again, it is refused

    [Fact]
    public void ARetailerCodeOpensItsChestOnceAndGivesItsPrizes()
    {
        GameController game = StartReturningPlayer();
        // Rox and food are read first, so the chest's prizes can be checked as differences: 20
        // more rox and one more food.
        int rox = game.GameModel.CurrencyModelRox.totalCurrency;
        int food = game.GameModel.InventoryModel.items[ItemType.FOOD].Count;

        // Unlike the other tests' codes, retail_code_1 is not added to GameHost.Server; cracking
        // it closes the window, and a treasure chest opens.
        Assert.Null(Crack("retail_code_1"));
        TreasureChestView chest = WaitFor<TreasureChestView>();
        // The clips are played in the chest's own order: open, rox, item, close. PlayChestClip
        // waits for each clip to start, so a different order would time out.
        foreach (string clip in new[] { "TreasureChest_Open", "RoxReward", "itemReward", "TreasureChest_Close" })
            PlayChestClip(chest, clip);
        // After the close clip's event, the chest destroys itself within ten frames.
        Assert.True(Engine.RunUntil(() => chest == null, 10));
        Assert.Equal(rox + 20, game.GameModel.CurrencyModelRox.totalCurrency);
        Assert.Equal(food + 1, game.GameModel.InventoryModel.items[ItemType.FOOD].Count);
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.REDEEMED_RETAILED_CODES));

        // Cracking the same code again is refused as already used, and an unknown retailer code as
        // not recognised; neither one opens a chest.
        Assert.Equal(LocalizationManager.GetText("ui_scan_error_already_used"), Crack("retail_code_1"));
        Assert.Equal(LocalizationManager.GetText("ui_scan_error_not_recognised"), Crack("retail_code_7"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<TreasureChestView>());
    }

    /// <summary>A clip of the chest's animator played to its end, where its animation event calls the view.</summary>
    private static void PlayChestClip(TreasureChestView chest, string clip)
    {
        Animator animator = chest.GetComponent<Animator>();
        // The animator must reach the clip's state within 200 frames; otherwise the failure
        // message names the clip that never played.
        Assert.True(Engine.RunUntil(() => animator.CurrentState == clip, 200), "the chest never played " + clip);
        // Five more frames let the clip run before its end event is sent by hand through the
        // AnimationEventReciever.
        Engine.Run(5);
        // Each clip maps to its end event; any clip other than the three named, itemReward here,
        // falls to ItemRewardAnimFinished.
        string animationEvent = clip == "TreasureChest_Open" ? "TreasureChestOpenAnimFinished"
            : clip == "TreasureChest_Close" ? "TreasureChestCloseAnimFinished"
            : clip == "RoxReward" ? "RoxRewardAnimFinished" : "ItemRewardAnimFinished";
        chest.GetComponent<AnimationEventReciever>().OnAnimationEvent(animationEvent);
    }

    // A trading card's QR code read by the scanner's camera with ZXing, redeemed once for anyone

    /// <summary>The scanner opened as the map opens it, the camera pointed at a blank wall until the tutorial video ends.</summary>
    private static ScanWindowView OpenScanner()
    {
        // An all-white 160 by 160 picture, so the camera sees no code while the window opens.
        WebCamTexture.PointCameraAt(Enumerable.Repeat(new Color32(255, 255, 255, 255), CameraSize * CameraSize).ToArray(), CameraSize, CameraSize);
        // A few bytes are written as the scan tutorial video in the server's video folder, so the
        // file exists when the scanner asks for it; the scan window shows only after the tutorial
        // ends.
        File.WriteAllBytes(Path.Combine(GameHost.Server.VideoFolder, "ScanCodeTutorialV2.mp4"), new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
        MapScene.Button("TreasureScanner").onClick.Invoke();
        ScanWindowView scanner = WaitFor<ScanWindowView>();
        // The scan window's activation marks the end of the tutorial video, which is given up to
        // 600 frames.
        Engine.RunUntil(() => scanner.transform.Find("ScanWindow").gameObject.activeSelf, 600);
        return scanner;
    }

    /// <summary>A QR code made with ZXing's writer held up to the camera (rows from the bottom up, as a camera gives them).</summary>
    private static void HoldUpQrCode(string text)
    {
        // A QR code of the text is rendered at the same 160 by 160 as the blank wall, with a
        // margin of 2.
        BarcodeWriterPixelData writer = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new EncodingOptions { Width = CameraSize, Height = CameraSize, Margin = 2 }
        };
        ZXing.Rendering.PixelData picture = writer.Write(text);
        Color32[] pixels = new Color32[picture.Width * picture.Height];
        for (int y = 0; y < picture.Height; y++)
            for (int x = 0; x < picture.Width; x++)
            {
                // For a 160-high picture, camera row y = 0 (the bottom) reads picture row 159;
                // pixel x of that row starts at byte (159 * 160 + x) * 4.
                int i = ((picture.Height - 1 - y) * picture.Width + x) * 4; // BGRA, top row first
                // Bytes i+2, i+1, i and i+3 of a BGRA pixel are its red, green, blue and alpha.
                pixels[y * picture.Width + x] = new Color32(picture.Pixels[i + 2], picture.Pixels[i + 1], picture.Pixels[i], picture.Pixels[i + 3]);
            }
        WebCamTexture.PointCameraAt(pixels, picture.Width, picture.Height);
    }

    private static string ScanError()
    {
        return SaveFirebaseTests.ErrorShown(600);
    }

    [Fact]
    public void ATradingCardScannedGivesItsMoshlingOnceForAnyPlayer()
    {
        // The player grants camera permission when asked.
        UniAndroidPermission.PlayerAllows = true;
        GameController game = StartReturningPlayer();
        string card = NewCode("{0}-CARD");
        // The card's reward is the specific moshling SnoodleID, not a custom one.
        GameHost.Server.AddRedemptionCode(card, "{\"specificMoshling\":{\"id\":" + SnoodleID + "}}");

        ScanWindowView scanner = OpenScanner();
        // Here the QR text carries a "[QR]:" prefix before the card code. The later scans hold up
        // the bare code and are still refused as already used.
        HoldUpQrCode("[QR]:" + card);
        GameScene.WatchSpecialHatch();
        // The scanner window was destroyed after the redemption, which Unity's == null reports.
        Assert.True(scanner == null);
        Assert.True(game.GameModel.MoshlingLibrary.HasUnlockedMoshling(SnoodleID));
        Assert.Equal(new[] { card }, game.GameModel.RedeemedCardCodes);
        Assert.Equal(card, PersistanceSystem.GetValueFor(PersistanceKey.REDEEMED_CARD_CODES));
        Assert.Equal(1, GameHost.Server.GetRedemptionCount(card));

        // The same player scans the card again without the prefix.
        OpenScanner();
        HoldUpQrCode(card);
        Assert.Equal(LocalizationManager.GetText("ui_scan_error_already_used"), ScanError());

        // After a fresh start the server still holds its count of one. A new player scanning the
        // same card is refused and gets no moshling, so a card is redeemed once across all
        // players.
        GameHost.FreshStart();
        game = StartReturningPlayer();
        OpenScanner();
        HoldUpQrCode(card);
        Assert.Equal(LocalizationManager.GetText("ui_scan_error_already_used"), ScanError());
        Assert.False(game.GameModel.MoshlingLibrary.HasUnlockedMoshling(SnoodleID));
        Assert.Equal(1, GameHost.Server.GetRedemptionCount(card));
    }

    [Fact]
    public void TheScannerRefusesUnknownCardsAndOtherTextsAndScansAgainAfterEach()
    {
        UniAndroidPermission.PlayerAllows = true;
        GameController game = StartReturningPlayer();
        ScanWindowView scanner = OpenScanner();

        // An unknown card code and a web address are both refused as not recognised.
        foreach (string text in new[] { NewCode("{0}-NONE"), "http://example.com/moshi" })
        {
            HoldUpQrCode(text);
            Assert.Equal(LocalizationManager.GetText("ui_scan_error_not_recognised"), ScanError());
            // While the error is shown the camera is hidden; tapping Ok shows it again for the
            // next scan.
            Assert.False(scanner.transform.Find("Camera").gameObject.activeSelf);
            SaveFirebaseTests.Tap(UnityEngine.Object.FindObjectOfType<ErrorPopUpView>(), "Ok");
            Assert.True(scanner.transform.Find("Camera").gameObject.activeSelf);
        }
        // No refused scan records a card code.
        Assert.Empty(game.GameModel.RedeemedCardCodes);
    }

    [Fact]
    public void WithoutTheCameraTheScannerSaysSoAndCloses()
    {
        // The camera permission is revoked, and the player refuses it when asked again.
        UniAndroidPermission.Revoke(AndroidPermission.CAMERA);
        UniAndroidPermission.PlayerAllows = false;
        StartReturningPlayer();
        MapScene.Button("TreasureScanner").onClick.Invoke();
        ScanWindowView scanner = WaitFor<ScanWindowView>();
        // While the scanner is open, the map's code cracker button is disabled; it is enabled
        // again once the scanner closes.
        Assert.False(MapScene.Button("CodeCracker").interactable);

        Assert.Equal(LocalizationManager.GetText("ui_info_no_camera_desc"), ScanError());
        SaveFirebaseTests.Tap(UnityEngine.Object.FindObjectOfType<ErrorPopUpView>(), "Ok");
        Assert.True(MapScene.Button("CodeCracker").interactable);
        Assert.True(scanner == null);
    }

    // The prefabs of the code cracker, the scanner, the treasure chest (the redeemed moshling's hatch: GameScene)

    internal static void RegisterPrefabs()
    {
        // Each prefab is registered under its bundle and asset name. Set fills the views' fields
        // by name, so these names must match the fields of the view classes.
        Prefab("shared_codecracker", "CodeCracker", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            CodeCrackerView view = prefab.AddComponent<CodeCrackerView>();
            Set(view, "_codeInput", Add<InputField>(prefab, "Code"));
            Set(view, "_crackButton", Add<Button>(prefab, "Crack"));
            Set(view, "_closeButton", Add<Button>(prefab, "Close"));
            Set(view, "_messageLabel", Add<Text>(prefab, "Message"));
            Set(view, "_loadingSpinner", Child(prefab, "Spinner"));
        });
        Prefab("shared_treasurescanner", "ScanWindowView", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            ScanWindowView view = prefab.AddComponent<ScanWindowView>();
            Set(view, "_darkBackground", Add<Image>(prefab, "Background"));
            Set(view, "_backButton", Add<Button>(prefab, "Back"));
            Set(view, "_loadingSpinner", Child(prefab, "Spinner"));
            // The window's header and QR labels are children of ScanWindow, whose RectTransform
            // the view keeps as _scanWindow.
            GameObject window = Child(prefab, "ScanWindow");
            Set(view, "_scanWindow", window.GetComponent<RectTransform>());
            RawImage camera = Add<RawImage>(prefab, "Camera");
            // The camera preview RawImage carries the QrScanWebcamTexture that reads the camera;
            // the view keeps both the image and the component.
            QrScanWebcamTexture cameraManager = camera.gameObject.AddComponent<QrScanWebcamTexture>();
            Set(cameraManager, "_preview", camera);
            Set(view, "_cameraHolder", camera);
            Set(view, "_cameraManager", cameraManager);
            Set(view, "_header", Add<Text>(window, "Header"));
            Set(view, "_qrLabelLeft", Add<Text>(window, "QrLeft"));
            Set(view, "_qrLabelRight", Add<Text>(window, "QrRight"));
        });
        Prefab("shared_treasurechests", "TreasureChestView", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            TreasureChestView view = prefab.AddComponent<TreasureChestView>();
            Set(view, "_chestColorizeView", ChestColorizeView(Child(prefab, "Chest")));
            // The Animator and AnimationEventReciever sit on the chest's root; PlayChestClip reads
            // the first and sends end events through the second.
            Set(view, "_animator", prefab.AddComponent<Animator>());
            Set(view, "_animationEventReciever", prefab.AddComponent<AnimationEventReciever>());
            Set(view, "_monstarsLabelInside", Add<TMPro.TextMeshProUGUI>(prefab, "MonstarsInside"));
            Set(view, "_monstarsLabelOutside", Add<TMPro.TextMeshProUGUI>(prefab, "MonstarsOutside"));
            Set(view, "_roxtLabelInside", Add<Text>(prefab, "RoxInside"));
            Set(view, "_roxLabelOutside", Add<Text>(prefab, "RoxOutside"));
            Set(view, "_itemImage", Add<Image>(prefab, "Item"));
            Set(view, "_itemLabel", Add<TMPro.TextMeshProUGUI>(prefab, "ItemName"));
            Set(view, "_awardMusic", new AudioClip { name = "chest_music" });
            Set(view, "_closeChestSound", new AudioClip { name = "chest_close" });
            Set(view, "_awardSounds", new[] { new AudioClip { name = "award_1" }, new AudioClip { name = "award_2" } });
        });
        GameScene.RegisterSpecialEggController();
    }

    private static ChestColorizeView ChestColorizeView(GameObject chest)
    {
        ChestColorizeView view = chest.AddComponent<ChestColorizeView>();
        // Every private Image field of ChestColorizeView gets an Image child named after the
        // field, so Image fields added to the view are filled without changing this code.
        foreach (FieldInfo field in typeof(ChestColorizeView).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            if (field.FieldType == typeof(Image)) Set(view, field.Name, Add<Image>(chest, field.Name));
        ChestTypeColorDataModel colours = ScriptableObject.CreateInstance<ChestTypeColorDataModel>();
        // The colour model holds only a WOOD entry, with wood cracks shown.
        colours.chestTypeColorDatas = new[] { new ChestTypeColorData { treasureChestType = TreasureChestType.WOOD, showWoodCracks = true } };
        Set(view, "chestTypeColorDataModel", colours);
        return view;
    }
}
