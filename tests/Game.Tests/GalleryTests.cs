// The Googenheim (jobs 22 and 23): painting with the PaintCraft canvas (tools picked, lines drawn into the canvas's
// pixels, undo and redo, art saved with a frame) and the gallery (pages of the server's art, rating, the picture of
// the week, the competition, art submitted), in the Googenheim scene the host builds below, loaded from the Game scene.
// The competition is fetched by the map's setup task (UpdateArtCompetitionTask), which the tests run as the map does.
using System;
using System.IO;
using System.Linq;
using System.Text;
using PaintCraft.Canvas.Configs;
using PaintCraft.Controllers;
using PaintCraft.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

/// <summary>
/// Each test starts from the constructor's fresh game, enters the Googenheim through Enter or
/// StartGame, then drives the scene only by tapping buttons, feeding mouse and touch input and
/// stepping frames. Results are read back through private fields, the canvas texture, the model's
/// folders on disk and the test server's database and gallery files.
/// </summary>
public class GalleryTests
{
    private const string ArtistCode = "31415926";
    /// <summary>
    /// Red is the second swatch the host builds, so a stroke painted after tapping "Red" should
    /// read back exactly this colour; White is what an untouched canvas pixel is expected to read.
    /// </summary>
    private static readonly Color Red = new Color(1f, 0f, 0f), White = Color.white;
    /// <summary>
    /// Given to the server as its clock in the constructor, and used by Day to build competition
    /// start and end dates relative to it.
    /// </summary>
    private static readonly DateTime Today = new DateTime(2024, 6, 12, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Set by Enter; a test that builds its game with StartGame alone, as the runner-up test does,
    /// leaves both fields unset.
    /// </summary>
    private GoogenheimPlayAreaController _area;
    /// <summary>
    /// The play area's model, whose folder paths lead the tests to the saved art, its icons and the
    /// downloaded gallery.
    /// </summary>
    private GoogenheimModel _model;

    public GalleryTests()
    {
        // Each test starts from a fresh game host. The server clock is then pinned, so the
        // days-left label and the competition's active check are measured against Today and not
        // against the machine's clock.
        GameHost.FreshStart();
        GameHost.Server.Time = Today;
        // The scene builder is registered here, so GameScene.LoadPlayArea("Googenheim") in Enter
        // builds its hierarchy with BuildGoogenheim.
        Engine.RegisterScene("Googenheim", BuildGoogenheim);
    }

    // ---- Painting ------------------------------------------------------------------------------------------------

    [Fact]
    public void ALinePaintedWithTheToolsPickedIsErasedUndoneRedoneAndSavedInTheFramePicked()
    {
        // With no arguments, Enter publishes one painting rated 2, with painting 01 as the picture
        // of the week.
        Enter();
        GoogenheimDrawingController drawing = StartDrawing();
        Tap(Field<Component>(drawing, "_brushPickerButton"));
        Tap(Field<BrushPickerPanelView>(drawing, "_brushPickerPanelView"), "Ink Tool");
        Tap(Field<Component>(drawing, "_brushColorPickerButton"));
        Tap(Field<ColorPickerPanelView>(drawing, "_colorPickerPanelView"), "Red");
        Tap(Field<Component>(drawing, "_brushSizePickerButton"));
        Tap(Field<SizePickerPanelView>(drawing, "_sizePickerPanelView"), "Large");
        // The Large size view was built with sizeDelta 30 × 2 = 60, so the size button's image is
        // expected to take on that view's size once Large is picked.
        Assert.Equal(new Vector2(60f, 60f), Field<RectTransform>(Field<Component>(drawing, "_brushSizePickerButton"), "_img").sizeDelta);

        // In screen pixels, canvas (40,120) becomes x = 512 + (40 − 160) × 3.2 = 128, and
        // (280,120) becomes 896. The red ink line therefore crosses the canvas centre at
        // (160,120).
        Draw(new Vector2(40, 120), new Vector2(160, 120), new Vector2(280, 120));
        // Drawing is expected to close the colour panel that was left open after the Red swatch
        // was tapped.
        Assert.False(Field<ColorPickerPanelView>(drawing, "_colorPickerPanelView").IsOpen());
        Tap(Field<Component>(drawing, "_eraserPickerButton"));
        // A vertical eraser stroke through the centre, drawn after the eraser button swaps the
        // brush, is expected to clear the red pixel where the two strokes cross.
        Draw(new Vector2(160, 60), new Vector2(160, 180));
        // The eraser brush has a Fixed colour type, so it paints white even though Red is still
        // the chosen colour.
        Assert.Equal(White, Canvas(drawing).GetPixel(160, 120));

        Tap(Field<Component>(drawing, "_undoButton"));
        Assert.Equal(Red, Canvas(drawing).GetPixel(160, 120));
        Tap(Field<Component>(drawing, "_redoButton"));
        Assert.Equal(White, Canvas(drawing).GetPixel(160, 120));

        // The art is saved through the exit popup, with frame 3 picked in the frame picker.
        string saved = SaveDrawing(drawing, 3);
        // The expected name is fourteen digits, then the player's code, the moshling name and the
        // frame number. This is the same pattern PublishGallery uses for its about text.
        Assert.Matches(@"^\d{14}_ADOPTED_Bubbles_3\.jpg$", saved);
        Texture2D art = Load(File.ReadAllBytes(_model.myCreationImgDirPath + saved));
        // The saved picture keeps the red stroke away from the erased column. Ink size 8 times
        // Large 2 gives a 16-pixel line on row 120, so row 127 is expected to be red and row 128
        // white.
        Assert.Equal(Red, art.GetPixel(100, 120));
        Assert.Equal(Red, art.GetPixel(100, 127));
        Assert.Equal(White, art.GetPixel(100, 128));
        Assert.Equal(White, art.GetPixel(160, 120));
        // The icon is stored under the same file name as the full picture, in the icon folder.
        byte[] icon = File.ReadAllBytes(_model.myCreationIconDirPath + saved);
        Assert.Equal(300, Load(icon).width);
        // The icon's PNG bytes are expected to be followed by the art's name without its
        // extension. PublishGallery appends its about text to server icons in the same way.
        Assert.Equal(saved.Replace(".jpg", ""), ImageMetadata.ReadDataAfterImage(icon));
        // Saving is expected to close the drawing area and return to the main menu.
        Assert.True(Field<GameObject>(_area, "_mainMenu").activeSelf);
        Assert.False(Field<GameObject>(_area, "_drawingArea").activeSelf);
    }

    [Fact]
    public void ASoftBrushFadesAtItsEdgeAndItsOverlappingStampsDoNotBuildUp()
    {
        Enter();
        GoogenheimDrawingController drawing = StartDrawing();
        Tap(Field<BrushPickerPanelView>(drawing, "_brushPickerPanelView"), "Brush Tool");
        // A single point is a tap: one stamp of the soft brush, size 12 at the starting size 1,
        // with hardness 0.3.
        Draw(new Vector2(50, 100));
        // A drag from x 90 to 111 lays overlapping stamps along row 100. The single stamp above is
        // far enough away that the two marks never touch.
        Draw(new Vector2(90, 100), new Vector2(111, 100));

        Texture2D canvas = Canvas(drawing);
        Assert.Equal(Color.black, canvas.GetPixel(50, 100));
        // Four pixels from the tap's centre, partly faded. With a 12-pixel brush, row 106 is six
        // pixels away and lies outside the mark.
        float edge = canvas.GetPixel(50, 104).r;
        Assert.InRange(edge, 0.2f, 0.8f);
        Assert.Equal(White, canvas.GetPixel(50, 106));
        // (93,104) is also four pixels from the dragged line. Matching the single stamp's edge to
        // three decimals shows that overlapping soft stamps are not blended on top of one another.
        Assert.Equal(edge, canvas.GetPixel(93, 104).r, 3);
    }

    [Fact]
    public void ANewLineForgetsTheLinesUndoneAndAFreshDrawingHasNothingToUndo()
    {
        Enter();
        GoogenheimDrawingController drawing = StartDrawing();
        // These are the Button components that the host stores in each undo and redo view's
        // _button field. Because they are the same objects as the tappable buttons, their
        // interactable flags are what the tests read.
        Button undo = Field<Button>(Field<Component>(drawing, "_undoButton"), "_button");
        Button redo = Field<Button>(Field<Component>(drawing, "_redoButton"), "_button");
        // One frame is stepped before each interactable check, so the undo and redo views get an
        // update after the last action.
        Engine.Step();
        Assert.False(undo.interactable);

        Draw(new Vector2(50, 50), new Vector2(90, 50));
        // Two separate lines make two undo steps. The undo below removes only the second line,
        // which leaves one step to redo.
        Draw(new Vector2(50, 150), new Vector2(90, 150));
        Tap(Field<Component>(drawing, "_undoButton"));
        Engine.Step();
        Assert.True(redo.interactable);
        // A new stroke after an undo is expected to discard the redo history, so redo turns off.
        Draw(new Vector2(200, 100));
        Engine.Step();
        Assert.False(redo.interactable);
        // The undo history now holds the first line and the dot; the undone second line is gone
        // from it. Two undos therefore clear both the dot and the first line, which leaves both
        // probed pixels white.
        Tap(Field<Component>(drawing, "_undoButton"));
        Tap(Field<Component>(drawing, "_undoButton"));
        Assert.Equal(White, Canvas(drawing).GetPixel(70, 50));
        Assert.Equal(White, Canvas(drawing).GetPixel(200, 100));

        // A stroke is left on the canvas before the drawing is discarded, so the check below can
        // tell whether a new drawing starts blank.
        Draw(new Vector2(70, 50));
        Tap(Find<Component>(drawing, "Exit"));
        Tap(Find<Component>(drawing, "ExitPopUp/Discard"));
        // StartDrawing returns the same drawing controller, so the undo Button taken earlier still
        // belongs to it.
        drawing = StartDrawing();
        Engine.Step();
        Assert.False(undo.interactable);
        Assert.Equal(White, Canvas(drawing).GetPixel(70, 50));
    }

    [Fact]
    public void TheZoomToolPansAndPinchZoomsTheViewInsteadOfPaintingThenGivesBackTheBrush()
    {
        Enter();
        GoogenheimDrawingController drawing = StartDrawing();
        // Pencil is chosen first so the test can check, when zoom mode is left, that the brush in
        // use before zoom comes back.
        Tap(Field<BrushPickerPanelView>(drawing, "_brushPickerPanelView"), "Pencil Tool");
        Tap(Field<Component>(drawing, "_zoomPickerButton"));
        Assert.True(Field<GameObject>(drawing, "_zoomModeDisplay").activeSelf);
        Camera camera = Field<ScreenCameraController>(drawing, "_screenCameraController").Camera;

        // With the zoom brush a drag pans and does not paint. Dragging 40 canvas pixels to the
        // right is expected to move the camera 40 units to the left.
        Draw(new Vector2(100, 100), new Vector2(140, 100));
        Assert.Equal(-40f, camera.transform.position.x, 3);
        // Two fingers move 25 pixels apart each: from 425 and 575, which is 150 apart, to 400 and
        // 600, which is 200 apart. Scaled by 150/200, an orthographic size of 120 (half the canvas
        // height) becomes the expected 90.
        Input.touches = new[] { new Touch { fingerId = 0, position = new Vector2(400, 384), deltaPosition = new Vector2(-25, 0) },
            new Touch { fingerId = 1, position = new Vector2(600, 384), deltaPosition = new Vector2(25, 0) } };
        Engine.Step();
        // The touches are cleared straight away, so the next frames do not see the pinch again.
        Input.touches = new Touch[0];
        Assert.Equal(90f, camera.orthographicSize, 3);
        Assert.Equal("202%", Field<TextMeshProUGUI>(Field<Component>(drawing, "_zoomPickerButton"), "_scaleLabel").text);
        // The pixel in the middle of the pan drag is still white, so the drag did not paint.
        Assert.Equal(White, Canvas(drawing).GetPixel(120, 100));

        Tap(Field<Component>(drawing, "_zoomPickerButton"));
        Assert.False(Field<GameObject>(drawing, "_zoomModeDisplay").activeSelf);
        // Leaving zoom mode is expected to put the pencil back into the line config in place of
        // the zoom brush.
        Assert.Equal("Pencil Tool", Field<LineConfig>(drawing, "_lineConfig").Brush.name);
    }

    [Fact]
    public void TheBackButtonAsksToSaveAndWhileAFrameIsPickedSavesTheArtInTheFirstFrame()
    {
        Enter();
        GoogenheimDrawingController drawing = StartDrawing();
        Draw(new Vector2(160, 120));
        // Back releases Escape. With a mark on the canvas, this is expected to open the exit popup
        // and not to leave straight away.
        Back();
        Assert.True(Find<Component>(drawing, "ExitPopUp").gameObject.activeSelf);
        Tap(Find<Component>(drawing, "ExitPopUp/Save"));
        // Saving takes some frames before the frame picker shows. SaveDrawing also waits the same
        // eight frames.
        Engine.Run(8);
        Assert.True(Field<FramePickerPopUp>(drawing, "_framePickerPopUp").gameObject.activeSelf);

        // A second Back while the frame picker is open is expected to save anyway, with frame 0.
        Back();
        // Single checks that exactly one picture was written; EndsWith checks it carries frame 0.
        string saved = Assert.Single(Directory.GetFiles(_model.myCreationImgDirPath));
        Assert.EndsWith("_0.jpg", saved);
        Assert.True(Field<GameObject>(_area, "_mainMenu").activeSelf);
    }

    // ---- The gallery ---------------------------------------------------------------------------------------------

    [Fact]
    public void TheGalleryHangsTheServersArtFourToAPageAndTheHallShowsThePictureOfTheWeek()
    {
        // The picture of the week is painting 02, and five paintings are rated 3, 7, 1, 0 and 5 in
        // order.
        Enter(2, 3, 7, 1, 0, 5);
        // Every published painting is expected to be downloaded into the gallery folders, with one
        // full picture and one icon each.
        Assert.Equal(5, Directory.GetFiles(_model.galleryImgDirPath).Length);
        Assert.Equal(5, Directory.GetFiles(_model.galleryIconDirPath).Length);
        PicOfWeekView picOfWeek = Field<PicOfWeekView>(Field<MainHallView>(_area, "_mainHallView"), "_picOfWeekView");
        Assert.True(picOfWeek.gameObject.activeSelf);
        BannerArtistInfoView artist = Field<BannerArtistInfoView>(picOfWeek, "_bannerArtistInfoView");
        // The artist name comes from the about text PublishGallery appended to painting 02's icon,
        // shown in upper case after "BY ".
        Assert.Equal("BY ARTIST2", Field<TextMeshProUGUI>(artist, "_moshlingNameLabel").text);
        // The seed sprites are named seed0 to seed9. The expected first four sprites follow the
        // leading digits of ArtistCode, which appears in every painting's about text.
        Assert.Equal(new[] { "seed3", "seed1", "seed4", "seed1" }, Field<Image[]>(artist, "_seedArray").Take(4).Select(i => i.sprite.name));
        // Painting 02 was published with a rating of 7.
        Assert.Equal("7", Field<TextMeshProUGUI>(Field<Component>(artist, "_bannerRatingInfoView"), "_ratingLabel").text);
        Tap(Field<Button>(picOfWeek, "_button"));
        FullScreenArtViewer viewer = Field<FullScreenArtViewer>(_area, "_fullScreenArtViewer");
        Assert.True(viewer.gameObject.activeSelf);
        // In the full-screen viewer, the picture of the week wears frame 10, the winner's frame,
        // whose colour FrameData sets to grey 0.2.
        Assert.Equal(new Color(0.2f, 0.2f, 0.2f), Field<Image>(ShownFrame(viewer), "_frameImg").color);

        Tap(Field<Button>(_area, "_galleryButton"));
        GoogenheimGalleryController gallery = Field<GoogenheimGalleryController>(_area, "_googenheimGalleryController");
        // The first page holds four paintings, highest number first, so painting 01 is pushed onto
        // the second page.
        Assert.Equal(new[] { "ARTIST5", "ARTIST4", "ARTIST3", "ARTIST2" }, PageArtists(gallery));
        Assert.True(Field<Button>(gallery, "_rightButton").gameObject.activeSelf);
        Assert.False(Field<Button>(gallery, "_leftButton").gameObject.activeSelf);
        Tap(Field<Button>(gallery, "_rightButton"));
        // Twelve frames give the page change time to finish before the next page is read.
        Engine.Run(12);
        Assert.Equal(new[] { "ARTIST1" }, PageArtists(gallery));
        // Painting 01's about text ends in 1 % 3 = 1. Frame 1 takes base type 1 (ORNATE) and the
        // colour (1/10, 1, 1).
        Assert.Equal("ORNATE", ShownFrame(PageFrames(gallery)[0]).name);
        Assert.Equal(new Color(0.1f, 1f, 1f), Field<Image>(ShownFrame(PageFrames(gallery)[0]), "_frameImg").color);
        // On the last page only the left arrow is expected; on the first page, only the right.
        Assert.False(Field<Button>(gallery, "_rightButton").gameObject.activeSelf);
        Assert.True(Field<Button>(gallery, "_leftButton").gameObject.activeSelf);

        Tap(Field<Button>(gallery, "_backButton"));
        Assert.True(Field<GameObject>(_area, "_mainMenu").activeSelf);
    }

    [Fact]
    public void AnArtIsRatedOnceOnTheServerAndTheRatingIsRememberedAcrossAVisit()
    {
        // There are two paintings, rated 3 and 7. The first page shows them highest number first,
        // so frame index 1 is painting 01.
        Enter(1, 3, 7);
        Tap(Field<Button>(_area, "_galleryButton"));
        GoogenheimGalleryController gallery = Field<GoogenheimGalleryController>(_area, "_googenheimGalleryController");
        Component rating = Field<Component>(Field<Component>(PageFrames(gallery)[1], "_bannerArtistInfoView"), "_bannerRatingInfoView");
        Tap(Field<Button>(rating, "_button"));
        // The second tap is expected to do nothing, so the shown rating moves from 3 to 4 once.
        Tap(Field<Button>(rating, "_button"));
        Assert.Equal("4", Field<TextMeshProUGUI>(rating, "_ratingLabel").text);
        // The new rating is written to the server asynchronously, so the test waits up to 200
        // frames for painting 01's entry to read 4.
        Assert.True(Engine.RunUntil(() => GameHost.Server.ReadDatabase("googenheim/gallery/01") == "4", 200));
        // The rating history is kept locally; after one rating it holds just the painting number
        // 1.
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.GOOGENHEIM_RATING_HISTORY));

        // A fresh model stands in for a later visit: it reads the persisted history, not the play
        // area's state.
        GoogenheimModel nextVisit = new GoogenheimModel(null);
        Assert.True(nextVisit.HasPickAlreadyBeenRated(1));
        Assert.False(nextVisit.HasPickAlreadyBeenRated(2));
    }

    [Fact]
    public void ArtIsSubmittedToTheCompetitionBehindTheParentalGateThenToTheGalleryWithTheConsentKept()
    {
        // The competition started two days before the server's Today and ends five days after it,
        // so it is active. The winner object is empty.
        GameHost.Server.WriteDatabase("artcompetition", "{\"info\":{\"start\":\"" + Day(-2) + "\",\"end\":\"" + Day(5) + "\",\"topic\":\"Space\"},\"winner\":{}}");
        Enter(1, 3);
        Assert.True(Field<Component>(_area, "_competitionIcon").gameObject.activeSelf);
        // The label is expected to count the days from Today to the end date, which is 5.
        Assert.Equal("5 DAYS LEFT", Field<TextMeshProUGUI>(Field<Component>(_area, "_competitionIcon"), "_daysLeftLabel").text);
        Tap(Field<Component>(_area, "_competitionIcon"));
        // Validating the competition popup is expected to open the drawing controller, which
        // SaveDrawing then uses.
        Tap(Find<Component>(_area, "CompetitionPopUp/Validate"));
        string first = SaveDrawing(Field<GoogenheimDrawingController>(_area, "_googenheimDrawingController"), 1);

        GoogenheimGalleryController gallery = ShowMyArt();
        // The art is looked up by its file name, so the test does not rely on its position on the
        // page.
        Tap(Find<Component>(FrameOf(gallery, first), "EditTools/Submit"));
        // Submitting first goes through the parental gate and then the consent popup. Only after
        // both does the choice popup show.
        GameScene.AnswerParentalGate();
        Tap(Find<Component>(gallery, "ConsentPopUp/Ok"));
        // The competition choice is expected to be labelled with the topic read from the server.
        Assert.Equal("Space COMPETITION", Find<Text>(gallery, "SubmitChoicePopUp/_competitionButtonLabel").text);
        Tap(Find<Component>(gallery, "SubmitChoicePopUp/Competition"));
        Tap(Find<Component>(gallery, "ConfirmationPopUp/Ok"));
        Assert.True(Engine.RunUntil(() => Find<Component>(gallery, "InfoPopUp").gameObject.activeSelf, 200));
        // The competition upload goes into a folder named after the topic in lower case, under the
        // art's own file name, and must match the saved picture byte for byte.
        Assert.Equal(File.ReadAllBytes(_model.myCreationImgDirPath + first), GameHost.Server.GetGalleryFile("googenheim2/competition/space/" + first));
        // The consent is persisted, which is why the second submission further down goes straight
        // to the choice popup.
        Assert.Equal("true", PersistanceSystem.GetValueFor(PersistanceKey.GOOGENHEIM_CONSENT));
        // Once submitted, the art's submit button is hidden, and a fresh model also knows the art
        // was sent.
        Assert.False(Find<Component>(FrameOf(gallery, first), "EditTools/Submit").gameObject.activeSelf);
        Assert.True(new GoogenheimModel(null).IsArtAlreadySubmitted(first));

        Tap(Find<Component>(gallery, "InfoPopUp/Ok"));
        Tap(Field<Button>(gallery, "_backButton"));
        // A second drawing is saved with frame 2, to test a failed upload and a retry.
        string second = SaveDrawing(StartDrawing(), 2);
        gallery = ShowMyArt();
        string server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        // The server address is removed from the environment for the next submission only, and is
        // put back once the loading screen has gone.
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        Tap(Find<Component>(FrameOf(gallery, second), "EditTools/Submit"));
        Tap(Find<Component>(gallery, "SubmitChoicePopUp/PicOfWeek"));
        Tap(Find<Component>(gallery, "ConfirmationPopUp/Ok"));
        // This waits up to 200 frames for the loading screen to close after the failed upload, and
        // records whether it did.
        bool uploadFailed = Engine.RunUntil(() => !Find<Component>(gallery, "Loading").gameObject.activeSelf, 200);
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
        Assert.True(uploadFailed);
        // A failed upload must not mark the art as submitted, so its submit button is still there
        // to tap again.
        Assert.False(new GoogenheimModel(null).IsArtAlreadySubmitted(second));
        // No gate or consent popup is tapped this time, because the consent was kept.
        Tap(Find<Component>(FrameOf(gallery, second), "EditTools/Submit"));
        Tap(Find<Component>(gallery, "SubmitChoicePopUp/PicOfWeek"));
        Tap(Find<Component>(gallery, "ConfirmationPopUp/Ok"));
        // The picture-of-the-week choice uploads into the "new" folder under the art's file name.
        Assert.True(Engine.RunUntil(() => GameHost.Server.GetGalleryFile("googenheim2/new/" + second) != null, 200));
    }

    [Fact]
    public void MyArtIsEditedFromItsSavedPictureIntoTheSameSlotAndDeleted()
    {
        Enter();
        GoogenheimDrawingController drawing = StartDrawing();
        Draw(new Vector2(60, 60));
        string first = SaveDrawing(drawing, 1);

        GoogenheimGalleryController gallery = ShowMyArt();
        // Editing uses the Edit button of the only art on the page, and is confirmed in the
        // confirmation popup.
        Tap(Find<Component>(PageFrames(gallery)[0], "EditTools/Edit"));
        Tap(Find<Component>(gallery, "ConfirmationPopUp/Ok"));
        Assert.True(Field<GameObject>(_area, "_drawingArea").activeSelf);
        Engine.Step();
        // The edited drawing starts with nothing to undo, but its canvas already holds the saved
        // picture's black dot.
        Assert.False(Field<Button>(Field<Component>(drawing, "_undoButton"), "_button").interactable);
        Assert.Equal(Color.black, Canvas(drawing).GetPixel(60, 60));
        Draw(new Vector2(260, 180));
        // The edited art is saved again with a different frame, 2.
        string edited = SaveDrawing(drawing, 2);

        // Only the edited picture remains: the first picture is replaced, not kept next to it, and
        // its icon is gone too.
        Assert.Equal(new[] { edited }, Directory.GetFiles(_model.myCreationImgDirPath).Select(Path.GetFileName));
        Assert.False(File.Exists(_model.myCreationIconDirPath + first));
        Texture2D art = Load(File.ReadAllBytes(_model.myCreationImgDirPath + edited));
        Assert.Equal(Color.black, art.GetPixel(60, 60));
        Assert.Equal(Color.black, art.GetPixel(260, 180));

        gallery = ShowMyArt();
        Tap(Find<Component>(PageFrames(gallery)[0], "EditTools/Delete"));
        Tap(Find<Component>(gallery, "ConfirmationPopUp/Ok"));
        // Deleting removes both the picture and its icon, and leaves no frame on the page.
        Assert.Empty(Directory.GetFiles(_model.myCreationImgDirPath));
        Assert.Empty(Directory.GetFiles(_model.myCreationIconDirPath));
        Assert.Empty(PageFrames(gallery));
    }

    [Fact]
    public void WithFiftyArtsSavedTheDrawingToolOffersMyArtInstead()
    {
        Enter();
        // Fifty one-byte files in the icon folder are enough to fill the gallery. The count is
        // read from the icon folder here; the files are never opened as pictures.
        for (int i = 0; i < 50; i++) File.WriteAllBytes(_model.myCreationIconDirPath + $"202401011200{i:00}_ADOPTED_Bubbles_0.jpg", new byte[1]);
        Tap(Field<Button>(_area, "_drawingButton"));
        // When the gallery is full, the drawing area stays closed and the info popup opens
        // instead.
        Assert.False(Field<GameObject>(_area, "_drawingArea").activeSelf);
        GoogenheimInfoPopUp info = Field<GoogenheimInfoPopUp>(_area, "_googenheimInfoPopUp");
        Assert.Equal("Your gallery is full!", Field<Text>(info, "_titleLabel").text);
        // Closing the popup is expected to open the gallery on the player's own art.
        Tap(info, "Ok");
        GoogenheimGalleryController gallery = Field<GoogenheimGalleryController>(_area, "_googenheimGalleryController");
        Assert.True(gallery.gameObject.activeSelf);
        Assert.Equal("MY ART", Field<TextMeshProUGUI>(gallery, "_titleText").text);
    }

    [Fact]
    public void ARunnerUpClaimsThePrizeByEmailBehindTheParentalGate()
    {
        // The competition ended the day before Today. Place 01 went to another code, and place 02
        // to "ADOPTED", which is the player code in the names of saved art.
        GameHost.Server.WriteDatabase("artcompetition", "{\"info\":{\"start\":\"" + Day(-20) + "\",\"end\":\"" + Day(-1) + "\",\"topic\":\"Space\"},\"winner\":{\"01\":\"Space_12345678\",\"02\":\"Space_ADOPTED\"}}");
        GameController game = StartGame();
        CompetitionModel competition = game.GameModel.GoogenheimModel.competitionModel;
        Assert.False(competition.isActive);
        // The player is expected to be found in second place, and the competition counts as no
        // longer active.
        Assert.Equal(2, competition.winningCompetitionPlace);

        // The winner popup prefab is registered under the shared_map bundle, then loaded the way
        // the game loads bundles.
        Prefab("shared_map", "CompetationWinnerPopup", BuildWinnerPopUp);
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(AssetBundleType.SCENES, "shared_map", () => loaded = true);
        // Loading is asynchronous; this waits until the bundle's callback sets the flag.
        Engine.RunUntil(() => loaded);
        GameObject prefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_map", "CompetationWinnerPopup");
        // The popup is put under the game's constant-ratio popup canvas, and then shown with the
        // game's model.
        CompetitionWinnerPopUpView popUp = UnityEngine.Object.Instantiate(prefab.GetComponent<CompetitionWinnerPopUpView>(), game.GetPopUpConstantRatioCanvas().transform);
        popUp.Show(game.GameModel, game);
        Tap(popUp, "Validate");
        GameScene.AnswerParentalGate();
        // Claiming is expected to open a mail link whose subject names the Googenheim and which
        // carries the player's code.
        Assert.Contains(Application.OpenedUrls, u => u.StartsWith("mailto:prizes@competition.example?subject=Googenheim") && u.Contains("ADOPTED"));
        Assert.False(competition.isCompetitionWinner);
        // The claim clears only the player's place on the server, leaving an empty JSON string;
        // place 01 keeps its entry.
        Assert.True(Engine.RunUntil(() => GameHost.Server.ReadDatabase("artcompetition/winner/02") == "\"\"", 200));
        Assert.Equal("\"Space_12345678\"", GameHost.Server.ReadDatabase("artcompetition/winner/01"));
    }

    // ---- Driving the Googenheim --------------------------------------------------------------------------------

    /// <summary>A returning player with the gallery published on the server (the picture of the week, then each
    /// painting's rating), the art competition fetched as the map does, then the Googenheim loaded.</summary>
    private void Enter(int picOfWeek = 1, params int[] ratings)
    {
        // With no ratings given, one painting rated 2 is published, so the gallery is never empty.
        PublishGallery(picOfWeek, ratings.Length == 0 ? new[] { 2 } : ratings);
        StartGame();
        // Loading the Googenheim runs BuildGoogenheim, which the constructor registered.
        _area = GameScene.LoadPlayArea<GoogenheimPlayAreaController>("Googenheim");
        _model = _area.googenheimModel;
    }

    /// <summary>A returning player in the Game scene (the server holding the MoshiMail feed, without which the game
    /// counts itself offline, and the competition banners), with the art competition fetched (when there is one).</summary>
    private static GameController StartGame()
    {
        // The banners go into the served mail folder, so the competition popups can load an image.
        // Each is a blank 4×2 PNG.
        string mails = GameScene.ServeMail();
        foreach (string banner in new[] { "competition_banner.png", "competition_runner_up.png" })
            File.WriteAllBytes(Path.Combine(mails, banner), new Texture2D(4, 2).EncodeToPNG());
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        // This waits for the map to reach the Sanctuary play area before the competition task
        // runs.
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        bool fetched = false;
        // The map's setup task is run by hand. The flag is set when it calls back, and the wait
        // stops at 200 frames either way.
        new UpdateArtCompetitionTask(game.GameModel.GoogenheimModel).RunTask(() => fetched = true);
        Engine.RunUntil(() => fetched, 200);
        return game;
    }

    private static void PublishGallery(int picOfWeek, int[] ratings)
    {
        // Each rating is keyed by its painting number, padded to two digits. For ratings {3, 7}
        // this gives "01":3,"02":7.
        string gallery = string.Join(",", ratings.Select((rating, i) => "\"" + (i + 1).ToString("00") + "\":" + rating));
        // For picture of the week 1 and ratings {3, 7}, the record is
        // {"winner":"01","gallery":{"01":3,"02":7}}.
        GameHost.Server.WriteDatabase("googenheim", "{\"winner\":\"" + picOfWeek.ToString("00") + "\",\"gallery\":{" + gallery + "}}");
        for (int i = 1; i <= ratings.Length; i++)
        {
            Texture2D picture = new Texture2D(8, 6);
            // An 8×6 picture has 48 pixels, all filled with red at i/10. Each painting therefore
            // has its own colour.
            picture.SetPixels(Enumerable.Repeat(new Color(i / 10f, 0f, 0f), 48).ToArray());
            byte[] image = picture.EncodeToPNG();
            GameHost.Server.AddGalleryFile("googenheim2/gallery/img/" + i.ToString("00") + ".jpg", image);
            // The about text is a timestamp, the artist code, "Artist" with the painting number,
            // and frame i % 3. For example, painting 4 gets frame 1.
            string about = "20240101120000_" + ArtistCode + "_Artist" + i + "_" + (i % 3);
            // The icon is the same PNG with the about text appended after its bytes;
            // ImageMetadata.ReadDataAfterImage reads this form back.
            GameHost.Server.AddGalleryFile("googenheim2/gallery/icons/" + i.ToString("00") + ".jpg", image.Concat(Encoding.UTF8.GetBytes(about)).ToArray());
        }
    }

    private GoogenheimDrawingController StartDrawing()
    {
        Tap(Field<Button>(_area, "_drawingButton"));
        // One frame is stepped after the Create tap before the drawing controller is used.
        Engine.Step();
        return Field<GoogenheimDrawingController>(_area, "_googenheimDrawingController");
    }

    /// <summary>Saves the drawing through the exit popup, picks a frame and accepts it; the name of the art saved.</summary>
    private string SaveDrawing(GoogenheimDrawingController drawing, int frame)
    {
        // The folder is listed before saving. The new art's name is then the only file not in this
        // list.
        string[] before = Directory.GetFiles(_model.myCreationImgDirPath);
        Tap(Find<Component>(drawing, "Exit"));
        Tap(Find<Component>(drawing, "ExitPopUp/Save"));
        // Eight frames give the save time to open the frame picker, as in the Back button test.
        Engine.Run(8);
        FramePickerPopUp picker = Field<FramePickerPopUp>(drawing, "_framePickerPopUp");
        // Frame icons are named Frame0 to Frame9 by the host, so frame must be 0 to 9.
        Tap(picker, "Frame" + frame);
        Tap(picker, "Accept");
        // Single fails the test if the save wrote no picture, or more than one new one.
        return Path.GetFileName(Assert.Single(Directory.GetFiles(_model.myCreationImgDirPath).Except(before)));
    }

    private GoogenheimGalleryController ShowMyArt()
    {
        Tap(Field<Button>(_area, "_galleryButton"));
        GoogenheimGalleryController gallery = Field<GoogenheimGalleryController>(_area, "_googenheimGalleryController");
        // The gallery opens on the server's art; the My Art button switches it to the player's
        // own.
        Tap(Field<Component>(gallery, "_myArtButtonView"));
        Engine.Step();
        return gallery;
    }

    /// <summary>A finger on the canvas through these canvas pixels (the 320x240 canvas fills the 1024x768 screen's
    /// height, centred: 3.2 screen pixels a canvas pixel), one frame a point, then lifted.</summary>
    private static void Draw(params Vector2[] canvasPoints)
    {
        for (int i = 0; i < canvasPoints.Length; i++)
        {
            // The 320×240 canvas fills the 768-pixel screen height at 3.2 screen pixels per canvas
            // pixel, centred on (512,384). For example, canvas (100,100) becomes (320,320).
            Input.mousePosition = new Vector3(512f + (canvasPoints[i].x - 160f) * 3.2f, 384f + (canvasPoints[i].y - 120f) * 3.2f);
            // The button goes down on the first point only and stays held for the rest. A single
            // point is therefore a tap.
            if (i == 0) Input.SetMouseButton(0, true);
            Engine.Step();
        }
        // Lifting gets a frame of its own, so the stroke ends after its last point was drawn.
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    private static void Back()
    {
        // Escape is released, not pressed: a release is what Back relies on to act as the back
        // key.
        Input.ReleaseKey(KeyCode.Escape);
        Engine.Step();
    }

    private static Texture2D Canvas(GoogenheimDrawingController drawing)
    {
        // This reads the canvas controller's own texture, so pixels are checked as painted, before
        // any save.
        return Field<Texture2D>(Field<CanvasController>(drawing, "_canvasController"), "_texture");
    }

    private static Texture2D Load(byte[] data)
    {
        // The 2×2 size is a placeholder; LoadImage replaces it with the decoded picture's size,
        // which the test asserts is possible.
        Texture2D texture = new Texture2D(2, 2);
        Assert.True(texture.LoadImage(data));
        return texture;
    }

    /// <summary>The frame shape a view's frame selector shows (the others hidden).</summary>
    private static GalleryBaseFrame ShownFrame(Component view)
    {
        // Inactive shapes are included, so Single can check that exactly one shape of the selector
        // is shown.
        return Field<GalleryFrameSelector>(view, "_galleryFrameSelector").GetComponentsInChildren<GalleryBaseFrame>(true).Single(f => f.gameObject.activeSelf);
    }

    private static GalleryFrame[] PageFrames(GoogenheimGalleryController gallery)
    {
        // Only active frames are found, so a page that was emptied reads as no frames.
        return Field<RectTransform>(gallery, "_currentPageHolder").GetComponentsInChildren<GalleryFrame>();
    }

    private static GalleryFrame FrameOf(GoogenheimGalleryController gallery, string fileName)
    {
        // Matches on the file name the frame holds. It fails if the art is on another page or
        // appears twice.
        return PageFrames(gallery).Single(f => Field<ArtInfoData>(f, "_artInfoData").fileName == fileName);
    }

    private static string[] PageArtists(GoogenheimGalleryController gallery)
    {
        // Substring(3) strips "BY " from each name label, leaving the artist's name.
        return PageFrames(gallery).Select(f => Field<TextMeshProUGUI>(Field<Component>(f, "_bannerArtistInfoView"), "_moshlingNameLabel").text.Substring(3)).ToArray();
    }

    private static string Day(int fromToday)
    {
        // Only the date part of Today is used, in yyyy-MM-dd form, matching the competition JSON.
        return Today.Date.AddDays(fromToday).ToString("yyyy-MM-dd");
    }

    private static void Tap(Component component, string child = null)
    {
        // With a child path, Find looks under the component; a missing child fails with a null
        // reference on the next line.
        Transform target = child == null ? component.transform : component.transform.Find(child);
        // The listeners are called directly, whatever the button's interactable state, so tests
        // check interactable themselves.
        target.GetComponent<Button>().onClick.Invoke();
    }

    private static T Find<T>(Component from, string path) where T : Component
    {
        return from.transform.Find(path).GetComponent<T>();
    }

    private static T Field<T>(object target, string name)
    {
        // TreehouseScene.Field reads the named member by reflection; the cast fails if T does not
        // match its type.
        return (T)TreehouseScene.Field(target, name);
    }

    // ---- The host's part: the Googenheim scene -------------------------------------------------------------------

    private static void BuildGoogenheim()
    {
        GameObject root = Root("GoogenheimPlayArea");
        GoogenheimPlayAreaController area = root.AddComponent<GoogenheimPlayAreaController>();
        SpriteSeedModel seeds = ScriptableObject.CreateInstance<SpriteSeedModel>();
        // Ten placeholder seed sprites, named seed0 to seed9, so the gallery's seed images can be
        // checked by sprite name.
        seeds.seedSprites = Enumerable.Range(0, 10).Select(i => TreehouseRoomScene.Placeholder("seed" + i)).ToArray();
        GalleryFrameDataModel frames = FrameData();

        FullScreenArtViewer viewer = Add<FullScreenArtViewer>(root, "FullScreenViewer");
        // The viewer gets a frame selector of its own, so the frame it shows can be read apart
        // from the gallery's frames.
        Set(viewer, "_galleryFrameSelector", FrameSelector(viewer.gameObject, frames));
        Set(viewer, "_closeButton", Add<Button>(viewer.gameObject, "Close"));
        viewer.gameObject.SetActive(false);
        SaveArtController saveArt = Child(root, "SaveArt").AddComponent<SaveArtController>();
        GoogenheimInfoPopUp info = InfoPopUp(root);

        GameObject menu = Child(root, "MainMenu");
        MainHallView hall = Add<MainHallView>(menu, "Hall");
        MallWanderingMoshlingsView wandering = Add<MallWanderingMoshlingsView>(hall.gameObject, "Moshlings");
        Set(wandering, "_moshlingsContainer", Enumerable.Range(0, 2).Select(i =>
        {
            MallWanderingMoshlingContainer container = Add<MallWanderingMoshlingContainer>(wandering.gameObject, "Moshling" + i);
            return Set(container, "_animator", container.gameObject.AddComponent<Animator>());
        }).ToArray());
        PicOfWeekView picOfWeek = Add<PicOfWeekView>(hall.gameObject, "PicOfWeek");
        // The picture of the week is set up like a gallery frame, which SetUpFrame's constraint
        // requires of PicOfWeekView.
        SetUpFrame(picOfWeek, frames);
        Set(picOfWeek, "_artImage", Add<RawImage>(picOfWeek.gameObject, "ArtImage"));
        Set(hall, "_wanderingMoshlingsView", wandering);
        Set(hall, "_picOfWeekView", picOfWeek);
        Set(hall, "_spriteSeedModel", seeds);
        Set(hall, "_fullScreenArtViewer", viewer);
        foreach (string label in new[] { "_createLabel", "_galleryLabel", "_picWeekLabel" }) Set(hall, label, Add<TextMeshProUGUI>(hall.gameObject, label));

        CompetitionIcon icon = CompetitionIcon(menu, "CompetitionIcon");
        // The icon's tap opens the competition popup through the play area, the same way the host
        // wires other game methods.
        Tappable(icon.gameObject, area.OnCompetitionInfoButtonClicked);
        CompetitionPopUpView competition = Add<CompetitionPopUpView>(root, "CompetitionPopUp");
        Set(competition, "_externalImageLoader", ImageLoader(competition.gameObject));
        Set(competition, "_competitionIcon", CompetitionIcon(competition.gameObject, "Icon"));
        Set(competition, "_competitionName", Add<TextMeshProUGUI>(competition.gameObject, "Name"));
        Set(competition, "_validateLabel", Add<Text>(competition.gameObject, "ValidateLabel"));
        Set(competition, "_closeButton", Add<Button>(competition.gameObject, "Close"));
        Set(competition, "_validateButton", Add<Button>(competition.gameObject, "Validate"));
        // The competition popup starts hidden, like every other popup in the scene.
        competition.gameObject.SetActive(false);

        GoogenheimGalleryController gallery = Gallery(root, viewer, saveArt, info, seeds, frames);
        GameObject drawingArea = Child(root, "DrawingArea");
        GoogenheimDrawingController drawing = Drawing(drawingArea, area, gallery, saveArt, frames);
        // The drawing area is hidden until the Create button opens it; tests check its active
        // flag.
        drawingArea.SetActive(false);

        Set(area, "_mainMenu", menu);
        Set(area, "_drawingButton", Add<Button>(menu, "Create"));
        Set(area, "_galleryButton", Add<Button>(menu, "Gallery"));
        Set(area, "_competitionIcon", icon);
        Set(area, "_competitionPopUpView", competition);
        Set(area, "_drawingArea", drawingArea);
        Set(area, "_googenheimDrawingController", drawing);
        Set(area, "_googenheimGalleryController", gallery);
        Set(area, "_saveArtController", saveArt);
        Set(area, "_cloudGalleryController", Child(root, "CloudGallery").AddComponent<CloudGalleryController>());
        Set(area, "_fullScreenArtViewer", viewer);
        Set(area, "_googenheimInfoPopUp", info);
        Set(area, "_mainHallView", hall);
        Set(area, "_googenheimMusic", new AudioClip { name = "googenheim_music" });
        // The root is activated only after every field above is set.
        Activate(root);
    }

    private static GoogenheimGalleryController Gallery(GameObject root, FullScreenArtViewer viewer, SaveArtController saveArt,
        GoogenheimInfoPopUp info, SpriteSeedModel seeds, GalleryFrameDataModel frames)
    {
        GoogenheimGalleryController gallery = Add<GoogenheimGalleryController>(root, "Gallery");
        GameObject go = gallery.gameObject;
        GalleryBackground background = Add<GalleryBackground>(go, "Background");
        Set(background, "_bkgColourFill", Add<Image>(background.gameObject, "Fill"));
        Set(background, "_bkgMoshiPattern", Add<Image>(background.gameObject, "Pattern"));
        Set(gallery, "_galleryBackground", background);
        Set(gallery, "_titleText", Add<TextMeshProUGUI>(go, "Title"));
        // Tests wait on this child named Loading to close after an upload.
        Set(gallery, "_loadingScreen", Child(go, "Loading"));
        Set(gallery, "_fullScreenArtViewer", viewer);
        Set(gallery, "_clickBlocker", Add<Image>(go, "ClickBlocker"));
        Set(gallery, "_saveArtController", saveArt);
        // The names ConfirmationPopUp and ConsentPopUp are the paths tests use with Find; the same
        // popup type serves both.
        Set(gallery, "_confirmationPopUp", ConfirmationPopUp(go, "ConfirmationPopUp"));
        Set(gallery, "_infoPopUp", InfoPopUp(go));
        Set(gallery, "_consentPopUp", ConfirmationPopUp(go, "ConsentPopUp"));
        SubmitArtChoicePopUpView choice = Add<SubmitArtChoicePopUpView>(go, "SubmitChoicePopUp");
        Set(choice, "_closeButton", Add<Button>(choice.gameObject, "Close"));
        foreach (string label in new[] { "_titleLabel", "_bodyLabel", "_competitionButtonLabel", "_picWeekButtonLabel" })
            Set(choice, label, Add<Text>(choice.gameObject, label));
        Tappable(Child(choice.gameObject, "Competition"), choice.OnCompetitionClicked);
        Tappable(Child(choice.gameObject, "PicOfWeek"), choice.OnPicOfWeekClicked);
        choice.gameObject.SetActive(false);
        Set(gallery, "_submitArtChoicePopUpView", choice);

        GameObject holder = Child(go, "ArtHolder");
        Set(gallery, "_galleryArtHolder", holder.GetComponent<RectTransform>());
        // The frame prefab is the template for each art on a page, set up like the picture of the
        // week.
        GameObject framePrefab = Engine.CreatePrefab("GalleryFrame");
        framePrefab.AddComponent<RectTransform>();
        Set(gallery, "_galleryFramePrefab", SetUpFrame(framePrefab.AddComponent<GalleryFrame>(), frames));
        Set(gallery, "_spriteSeedModel", seeds);
        Set(gallery, "_pageCounterHolder", Child(go, "PageCounters"));
        // A page counter prefab, with its image set, stands for one page.
        GameObject counterPrefab = Engine.CreatePrefab("PageCounter");
        counterPrefab.AddComponent<RectTransform>();
        GalleryPageCounter counter = counterPrefab.AddComponent<GalleryPageCounter>();
        Set(counter, "_img", counterPrefab.AddComponent<Image>());
        Set(gallery, "_galleryPageCounterPrefab", counter);
        foreach (string button in new[] { "_backButton", "_leftButton", "_rightButton" }) Set(gallery, button, Add<Button>(go, button));
        GalleryButtonView galleryButton = Add<GalleryButtonView>(go, "GalleryButton");
        Set(galleryButton, "_label", Add<TextMeshProUGUI>(galleryButton.gameObject, "Label"));
        // Each view's button is on its own game object, so Field can reach it directly.
        Set(galleryButton, "_button", galleryButton.gameObject.AddComponent<Button>());
        Set(gallery, "_galleryButtonView", galleryButton);
        MyArtButtonView myArt = Add<MyArtButtonView>(go, "MyArtButton");
        Set(myArt, "_label", Add<TextMeshProUGUI>(myArt.gameObject, "Label"));
        Set(myArt, "_moshlingThumbnail", Add<Image>(myArt.gameObject, "Thumbnail"));
        Set(myArt, "_button", myArt.gameObject.AddComponent<Button>());
        Set(gallery, "_myArtButtonView", myArt);
        go.SetActive(false);
        return gallery;
    }

    private static GoogenheimDrawingController Drawing(GameObject area, GoogenheimPlayAreaController playArea,
        GoogenheimGalleryController gallery, SaveArtController saveArt, GalleryFrameDataModel frames)
    {
        GoogenheimDrawingController drawing = area.AddComponent<GoogenheimDrawingController>();
        PageConfig page = ScriptableObject.CreateInstance<PageConfig>();
        // The autosave page config is what the canvas uses for its saves, under the
        // Googenheim/Autosave folder.
        page.UniqueId = "autosave";
        page.SaveFolder = "Googenheim/Autosave";
        CanvasController canvas = Child(area, "Canvas", false).AddComponent<CanvasController>();
        canvas.CanvasSize = CanvasSizeType.FixedSize;
        // This fixed 320×240 canvas size is what Draw's screen mapping assumes.
        canvas.FixedSize = new Vector2(320f, 240f);
        canvas.PageConfig = page;
        LineConfig line = ScriptableObject.CreateInstance<LineConfig>();
        ScreenCameraController input = Child(area, "ScreenCamera", false).AddComponent<ScreenCameraController>();
        input.Camera = input.gameObject.AddComponent<Camera>();
        input.Canvas = canvas;
        input.LineConfig = line;

        // Only the soft brush has partial hardness. The sizes are in canvas pixels at size 1: ink
        // 8, soft 12, pencil 3.
        Brush ink = NewBrush("Ink Tool", 8f, 1f), soft = NewBrush("Brush Tool", 12f, 0.3f), pencil = NewBrush("Pencil Tool", 3f, 1f);
        Brush eraser = NewBrush("Eraser Tool", 16f, 1f);
        // A Fixed colour type keeps the eraser from taking the chosen colour, which is why it
        // erases to white.
        eraser.ColorType = BrushPropertyType.Fixed;
        Brush zoom = NewBrush("Zoom Tool", 1f, 1f);
        // MovesCamera marks the zoom brush as one that moves the view in place of painting.
        zoom.MovesCamera = true;
        MaterialsListModel materials = ScriptableObject.CreateInstance<MaterialsListModel>();
        // A single material named Brush, with no shader, stands next to the shader name
        // PaintCraft/Brush.
        materials.materials = new[] { new Material((Shader)null) { name = "Brush" } };
        materials.shaderName = new[] { "PaintCraft/Brush" };

        GameObject ui = Child(area, "UI");
        ColorPickerPanelView colours = Add<ColorPickerPanelView>(ui, "ColourPanel");
        Set(colours, "_googenheimDrawingController", drawing);
        // The swatches are named Black, Red and Blue, so a test taps a colour by its name. Index
        // 0, Black, is the starting swatch.
        Set(colours, "_colorSwatchViews", new[] { ("Black", Color.black), ("Red", Red), ("Blue", Color.blue) }.Select(c =>
        {
            ColorSwatchView swatch = Add<ColorSwatchView>(colours.gameObject, c.Item1);
            Image colour = Add<Image>(swatch.gameObject, "Colour");
            colour.color = c.Item2;
            Set(swatch, "_color", colour);
            Set(swatch, "_tick", Add<Image>(swatch.gameObject, "Tick"));
            Set(swatch, "_colorPickerPanelView", colours);
            Tappable(swatch.gameObject, swatch.OnColorPickerChange);
            return swatch;
        }).ToArray());
        SizePickerPanelView sizes = Add<SizePickerPanelView>(ui, "SizePanel");
        Set(sizes, "_googenheimDrawingController", drawing);
        Set(sizes, "_sizeViews", new[] { ("Small", 0.5f), ("Medium", 1f), ("Large", 2f) }.Select(s =>
        {
            SizeView size = Add<SizeView>(sizes.gameObject, s.Item1);
            // Each size view is 30 pixels times its value, so Small, Medium and Large are 15, 30
            // and 60 pixels.
            size.GetComponent<RectTransform>().sizeDelta = Vector2.one * 30f * s.Item2;
            Set(size, "_sizeValue", s.Item2);
            Set(size, "_rectTransform", size.GetComponent<RectTransform>());
            Set(size, "_color", Add<Image>(size.gameObject, "Colour"));
            Set(size, "_sizePickerPanelView", sizes);
            Tappable(size.gameObject, size.OnSizeChange);
            return size;
        }).ToArray());
        BrushPickerPanelView brushes = Add<BrushPickerPanelView>(ui, "BrushPanel");
        Set(brushes, "_googenheimDrawingController", drawing);
        // Only ink, soft and pencil are on the panel; the eraser and zoom brushes are reached
        // through their own buttons.
        Set(brushes, "_brushViews", new[] { ink, soft, pencil }.Select(b =>
        {
            BrushView view = Add<BrushView>(brushes.gameObject, b.name);
            Set(view, "_brush", b);
            Set(view, "_color", Add<Image>(view.gameObject, "Colour"));
            Set(view, "_brushPickerPanelView", brushes);
            Tappable(view.gameObject, view.OnBrushChange);
            return view;
        }).ToArray());

        BrushPickerButton brushButton = Add<BrushPickerButton>(ui, "BrushButton");
        Set(brushButton, "_imgButton", Add<Image>(brushButton.gameObject, "Image"));
        Tappable(brushButton.gameObject, drawing.OnChooseBrushButton);
        BrushColorPickerButton colourButton = Add<BrushColorPickerButton>(ui, "ColourButton");
        Set(colourButton, "_color", Add<Image>(colourButton.gameObject, "Colour"));
        Tappable(colourButton.gameObject, drawing.OnChooseColorButton);
        BrushSizePickerButton sizeButton = Add<BrushSizePickerButton>(ui, "SizeButton");
        Set(sizeButton, "_img", Child(sizeButton.gameObject, "Image").GetComponent<RectTransform>());
        Set(sizeButton, "_sizePickerPanelView", sizes);
        Tappable(sizeButton.gameObject, drawing.OnChooseSizeButton);
        EraserPickerButton eraserButton = Add<EraserPickerButton>(ui, "EraserButton");
        Set(eraserButton, "_img", Child(eraserButton.gameObject, "Image").GetComponent<RectTransform>());
        Tappable(eraserButton.gameObject, drawing.OnEraserBrushButton);
        ZoomPickerButton zoomButton = Add<ZoomPickerButton>(ui, "ZoomButton");
        Set(zoomButton, "_animator", zoomButton.gameObject.AddComponent<Animator>());
        Set(zoomButton, "_scaleLabel", Add<TextMeshProUGUI>(zoomButton.gameObject, "Scale"));
        Set(zoomButton, "_screenCameraController", input);
        Tappable(zoomButton.gameObject, drawing.OnZoomButton);
        UndoButton undo = Add<UndoButton>(ui, "Undo");
        // The undo and redo views keep the very Button their taps go through, so its interactable
        // flag is what tests check.
        Set(undo, "_button", Tappable(undo.gameObject, drawing.OnChooseUndoButton));
        Set(undo, "_canvasController", canvas);
        RedoButton redo = Add<RedoButton>(ui, "Redo");
        Set(redo, "_button", Tappable(redo.gameObject, drawing.OnChooseRedoButton));
        Set(redo, "_canvasController", canvas);
        // The Exit child of the drawing area opens the exit popup that SaveDrawing uses.
        Tappable(Child(area, "Exit"), drawing.OnExitButton);

        ExitDrawingPopUpView exit = Add<ExitDrawingPopUpView>(area, "ExitPopUp");
        Set(exit, "_googenheimDrawingController", drawing);
        foreach (string label in new[] { "_titleLabel", "_okButtonLabel", "_cancelButtonLabel" }) Set(exit, label, Add<Text>(exit.gameObject, label));
        Tappable(Child(exit.gameObject, "Save"), exit.OnSaveButtonClicked);
        Tappable(Child(exit.gameObject, "Discard"), exit.OnDiscardButtonClicked);
        exit.gameObject.SetActive(false);

        FramePickerPopUp picker = Add<FramePickerPopUp>(area, "FramePicker");
        Set(picker, "_titleLabel", Add<Text>(picker.gameObject, "Title"));
        Set(picker, "_scrollContent", Child(picker.gameObject, "Content").GetComponent<RectTransform>());
        Set(picker, "_frameSelector", FrameSelector(picker.gameObject, frames));
        // There are ten frame icons, Frame0 to Frame9, each carrying its number. The winner frame,
        // 10, cannot be picked here.
        Set(picker, "_frameIcons", Enumerable.Range(0, 10).Select(i =>
        {
            GalleryFrameIcon frameIcon = Add<GalleryFrameIcon>(picker.gameObject, "Frame" + i);
            Set(frameIcon, "_framePickerPopUp", picker);
            Set(frameIcon, "_tickSelect", Add<Image>(frameIcon.gameObject, "Tick"));
            Set(frameIcon, "_frameNumber", i);
            Tappable(frameIcon.gameObject, frameIcon.OnButtonClicked);
            return frameIcon;
        }).ToArray());
        Tappable(Child(picker.gameObject, "Accept"), picker.OnAcceptClicked);
        picker.gameObject.SetActive(false);

        Set(drawing, "_uiAnimator", ui.AddComponent<Animator>());
        Set(drawing, "_loadingScreen", Child(area, "Loading"));
        Set(drawing, "_googenheimPlayAreaController", playArea);
        Set(drawing, "_googenheimGalleryController", gallery);
        Set(drawing, "_saveArtController", saveArt);
        Set(drawing, "_framePickerPopUp", picker);
        // The drawing starts with the ink brush, in black (swatch 0), at size 1.
        Set(drawing, "_startingBrush", ink);
        Set(drawing, "_startingColor", Color.black);
        Set(drawing, "_startingColorSwatchIndex", 0);
        Set(drawing, "_startingSize", 1f);
        Set(drawing, "_shaderMaterialsListModel", materials);
        Set(drawing, "_canvasController", canvas);
        Set(drawing, "_screenCameraController", input);
        Set(drawing, "_lineConfig", line);
        Set(drawing, "_eraserBrush", eraser);
        Set(drawing, "_zoomBrush", zoom);
        Set(drawing, "_pageConfig", page);
        Set(drawing, "_colorPickerPanelView", colours);
        Set(drawing, "_sizePickerPanelView", sizes);
        Set(drawing, "_brushPickerPanelView", brushes);
        Set(drawing, "_brushPickerButton", brushButton);
        Set(drawing, "_brushColorPickerButton", colourButton);
        Set(drawing, "_brushSizePickerButton", sizeButton);
        Set(drawing, "_eraserPickerButton", eraserButton);
        Set(drawing, "_zoomPickerButton", zoomButton);
        Set(drawing, "_undoButton", undo);
        Set(drawing, "_redoButton", redo);
        Set(drawing, "_exitDrawingPopUpView", exit);
        Set(drawing, "_zoomModeDisplay", Child(ui, "ZoomMode"));
        return drawing;
    }

    /// <summary>Frames 0 to 9 in the first three shapes and their colours; frame 10, the winner's, in the winner shape.</summary>
    private static GalleryFrameDataModel FrameData()
    {
        GalleryFrameDataModel frames = ScriptableObject.CreateInstance<GalleryFrameDataModel>();
        // Eleven frames: for 0 to 9, i % 3 picks the first three base types and i/10 the red of
        // the colour. For example, frame 4 is type 1 with (0.4,1,1). Frame 10 is the winner type
        // in grey 0.2.
        frames.frameDatas = Enumerable.Range(0, 11).Select(i => new GalleryFrameData
        {
            galleryFrameBaseType = i == 10 ? GalleryFrameBaseType.WINNER : (GalleryFrameBaseType)(i % 3),
            color = i == 10 ? new Color(0.2f, 0.2f, 0.2f) : new Color(i / 10f, 1f, 1f)
        }).ToArray();
        return frames;
    }

    private static GalleryFrameSelector FrameSelector(GameObject parent, GalleryFrameDataModel frames)
    {
        GalleryFrameSelector selector = Add<GalleryFrameSelector>(parent, "FrameSelector");
        // Every base type in the enum gets its own shape, named after the type. ShownFrame's name
        // is what tests compare.
        GalleryFrameBaseType[] types = (GalleryFrameBaseType[])Enum.GetValues(typeof(GalleryFrameBaseType));
        Set(selector, "_galleryFrameDataModel", frames);
        Set(selector, "_galleryFrameBaseTypes", types);
        Set(selector, "_galleryBaseFrames", types.Select(type =>
        {
            GalleryBaseFrame frame = Add<GalleryBaseFrame>(selector.gameObject, type.ToString());
            Set(frame, "_frameImg", Add<Image>(frame.gameObject, "Frame"));
            // Set hands back the object whose field it set, so the lambda yields the frame.
            return Set(frame, "_artImg", Add<RawImage>(frame.gameObject, "Art"));
        }).ToArray());
        return selector;
    }

    private static T SetUpFrame<T>(T frame, GalleryFrameDataModel frames) where T : GalleryFrame
    {
        GameObject go = frame.gameObject;
        Set(frame, "_galleryFrameSelector", FrameSelector(go, frames));
        Set(frame, "_button", Add<Button>(go, "Art"));
        BannerArtistInfoView artist = Add<BannerArtistInfoView>(go, "Artist");
        BannerRatingInfoView rating = Add<BannerRatingInfoView>(artist.gameObject, "Rating");
        Set(rating, "_ratingLabel", Add<TextMeshProUGUI>(rating.gameObject, "Label"));
        Set(rating, "_ratingStarIcon", Add<Image>(rating.gameObject, "Star"));
        Set(rating, "_ratingIcon", Add<Image>(rating.gameObject, "Icon"));
        Set(rating, "_button", rating.gameObject.AddComponent<Button>());
        Set(artist, "_bannerRatingInfoView", rating);
        Set(artist, "_moshlingNameLabel", Add<TextMeshProUGUI>(artist.gameObject, "Name"));
        // Eight seed images hold the artist's seeds; tests read the first four.
        Set(artist, "_seedArray", Enumerable.Range(0, 8).Select(i => Add<Image>(artist.gameObject, "Seed" + i)).ToArray());
        Set(frame, "_bannerArtistInfoView", artist);
        BannerEditToolsView tools = Add<BannerEditToolsView>(go, "EditTools");
        // The edit buttons are children named Edit, Delete and Submit. Their fields are named
        // _editButton, _deleteButton and _submitButton.
        foreach (string button in new[] { "Edit", "Delete", "Submit" }) Set(tools, "_" + button.ToLower() + "Button", Add<Button>(tools.gameObject, button));
        Set(tools, "_submitImg", Add<Image>(tools.gameObject, "SubmitImage"));
        Set(tools, "_offLineSprite", TreehouseRoomScene.Placeholder("offline"));
        Set(frame, "_bannerEditToolsView", tools);
        Set(frame, "_winnerIcon", Add<Image>(go, "Winner"));
        // The frame is returned typed as T, so Gallery can store it straight into the prefab
        // field.
        return frame;
    }

    /// <summary>The shared_map prefab the map shows to a competition's winner.</summary>
    private static void BuildWinnerPopUp(GameObject prefab)
    {
        // The test registers this under the shared_map bundle, then instantiates it from the
        // loaded prefab.
        prefab.AddComponent<RectTransform>();
        CompetitionWinnerPopUpView popUp = prefab.AddComponent<CompetitionWinnerPopUpView>();
        Set(popUp, "_externalImageLoader", ImageLoader(prefab));
        Set(popUp, "_title", Add<Text>(prefab, "Title"));
        Set(popUp, "_closeButton", Add<Button>(prefab, "Close"));
        // A child named Validate, which the runner-up test taps.
        Set(popUp, "_validateButton", Add<Button>(prefab, "Validate"));
    }

    private static ExternalImageLoader ImageLoader(GameObject parent)
    {
        ExternalImageLoader loader = Add<ExternalImageLoader>(parent, "Banner");
        Set(loader, "_image", Add<RawImage>(loader.gameObject, "Image"));
        // The spinner field is set last, and Set returns the loader.
        return Set(loader, "_spinner", Child(loader.gameObject, "Spinner"));
    }

    private static CompetitionIcon CompetitionIcon(GameObject parent, string name)
    {
        CompetitionIcon icon = Add<CompetitionIcon>(parent, name);
        Set(icon, "_daysLeftLabel", Add<TextMeshProUGUI>(icon.gameObject, "DaysLeft"));
        return icon;
    }

    private static GoogenheimInfoPopUp InfoPopUp(GameObject parent)
    {
        GoogenheimInfoPopUp popUp = Add<GoogenheimInfoPopUp>(parent, "InfoPopUp");
        Set(popUp, "_titleLabel", Add<Text>(popUp.gameObject, "Title"));
        Set(popUp, "_bodyLabel", Add<Text>(popUp.gameObject, "Body"));
        Tappable(Child(popUp.gameObject, "Ok"), popUp.OnOkClicked);
        popUp.gameObject.SetActive(false);
        return popUp;
    }

    private static GoogenheimConfirmationPopUp ConfirmationPopUp(GameObject parent, string name)
    {
        GoogenheimConfirmationPopUp popUp = Add<GoogenheimConfirmationPopUp>(parent, name);
        Set(popUp, "_titleLabel", Add<Text>(popUp.gameObject, "Title"));
        Set(popUp, "_bodyLabel", Add<Text>(popUp.gameObject, "Body"));
        // Ok and Cancel are children by those names, which tests reach through Find paths.
        Tappable(Child(popUp.gameObject, "Ok"), popUp.OnOkClicked);
        Tappable(Child(popUp.gameObject, "Cancel"), popUp.OnCancelClicked);
        popUp.gameObject.SetActive(false);
        return popUp;
    }

    /// <summary>A button whose OnClick the scene wires to the game's method.</summary>
    private static Button Tappable(GameObject go, UnityAction onClick)
    {
        // This adds a Button to the object; onClick is then the method the tests fire through Tap.
        Button button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    private static Brush NewBrush(string name, float size, float hardness)
    {
        // Each brush is a fresh ScriptableObject instance, so its name is what
        // LineConfig.Brush.name is checked against.
        Brush brush = ScriptableObject.CreateInstance<Brush>();
        brush.name = name;
        brush.Size = size;
        brush.Hardness = hardness;
        return brush;
    }
}
