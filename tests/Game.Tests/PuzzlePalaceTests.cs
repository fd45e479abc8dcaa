// Puzzle palace: PuzzlePalaceController loaded in the Game scene as the game loads it, its menu, rounds
// played by taps on the answers until time runs out (or the back button), scored, rewarded through the game's
// events, and the daily challenge's way back to the menu through a reload of the palace; then the palace's views
// and models on their own, in the PuzzlePalace scene built from the game's own components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class PuzzlePalaceTests : IDisposable
{
    private readonly List<IEvent> _events = new List<IEvent>();
    private GameController _game;
    private PuzzlePalaceController _palace;

    /// <summary>
    /// Every test starts clean, with PuzzlePalace registered to BuildScene, so any load of that
    /// scene builds it here.
    /// </summary>
    public PuzzlePalaceTests()
    {
        GameHost.FreshStart();
        Engine.RegisterScene("PuzzlePalace", BuildScene);
    }

    /// <summary>The shipped CountEyes config again, once a test has emptied it (registered assets outlive a test).</summary>
    public void Dispose()
    {
        Engine.RegisterAsset("shared_configs", "CountEyes", () => null);
    }

    [Fact]
    public void ADailyChallengePlayedByTapsUntilTimeRunsOutIsRewardedThreefoldAndDoneForTheDay()
    {
        StartPalace();
        LessonButtonView daily = Field<LessonButtonView>(Find<PuzzleMenuView>(), "_dailyChallengeButton");
        // The daily challenge button shows a multiplier of 3. The rox award below is four right
        // answers times 3.
        Assert.Equal("3", Field<Text>(daily, "_multiplierLabel").text);
        // The search includes inactive children, so the moshling view only has to hold a
        // MoshlingView somewhere under it.
        Assert.NotNull(Find<PuzzleMoshlingView>().GetComponentInChildren<MoshlingView>(true));
        int rox = _game.GameModel.CurrencyModelRox.totalCurrency;
        int happiness = _game.GameModel.HappinessModel.TotalHappiness;

        Tap(Field<Button>(daily, "_playButton"));
        PuzzleGameView round = StartRound();
        for (int i = 0; i < 12; i++) Answer(round, i % 3 == 0); // four right; eight wrong, each costing five seconds
        PuzzleResultsView results = Find<PuzzleResultsView>();
        // Allows up to 300 frames for the round's time to run out and the results view to appear.
        Assert.True(Engine.RunUntil(() => results.gameObject.activeSelf, 300));

        // There is exactly one AwardRoxEvent, for 12 = 4 × 3, and the same amount reaches the
        // currency total and the results label.
        Assert.Equal(12, _events.OfType<AwardRoxEvent>().Single().amount);
        Assert.Equal(rox + 12, _game.GameModel.CurrencyModelRox.totalCurrency);
        Assert.Equal("12", Field<Text>(results, "_roxLabel").text);
        // The results view offers no replay after the daily challenge.
        Assert.False(Field<Button>(results, "_replayButton").gameObject.activeSelf);
        Assert.Equal(1, _events.OfType<HappinessIncreasedEvent>().Single().amount);
        Assert.Equal(happiness + 1, _game.GameModel.HappinessModel.TotalHappiness);
        // Scores are saved as puzzle id and score joined by '-'. The daily challenge records its 4
        // right answers under puzzle 0.
        Assert.Equal("0-4", PersistanceSystem.GetValueFor(PersistanceKey.PUZZLE_PALACE_SCORES));
        // The completion is stamped with the server date, written as a short date string.
        Assert.Equal(DateTimeController.ServerTime.Date.ToShortDateString(), PersistanceSystem.GetValueFor(PersistanceKey.CompletedDailyChallenge));

        Tap(Field<Button>(results, "_menuButton"));
        // The menu button reloads the palace. Unity's equality reports the old, destroyed
        // controller as null, and a new controller comes up.
        PuzzlePalaceController reloaded = GameScene.WaitForPlayArea<PuzzlePalaceController>();
        Assert.True(_palace == null);
        Assert.NotNull(reloaded);
        daily = Field<LessonButtonView>(Find<PuzzleMenuView>(), "_dailyChallengeButton");
        // After the reload, the daily button hides Play and shows its Complete label.
        Assert.False(Field<Button>(daily, "_playButton").gameObject.activeSelf);
        Assert.True(Field<LocaleText>(daily, "_complete").gameObject.activeSelf);
    }

    [Fact]
    public void APuzzleRoundEndedByTheBackButtonAwardsItsScoreALockedPuzzleAsksForMonstarsAndAnEmptyConfigDropsOut()
    {
        // An empty TextAsset for CountEyes; Dispose registers the config again afterwards.
        Engine.RegisterAsset("shared_configs", "CountEyes", () => new TextAsset(""));
        string log = GameHost.CaptureLog(StartPalace);
        Assert.Contains("Could not load Puzzle config CountEyes", log);
        LessonButtonView[] lessons = Field<LessonButtonView[]>(Find<PuzzleMenuView>(), "_lessonButtons");
        // Lesson 5, SPOOKY COUNT, is still listed, behind a Monstar lock. Lesson 6's icon is
        // disabled, and lesson 2's icon is the 5 by 4 MathCombo.png written by StartPalace.
        Assert.Equal("SPOOKY COUNT", Field<Text>(lessons[5], "_titleLabel").text);
        Assert.True(Field<MonstarsLockIcon>(lessons[5], "_monstarsLockIcon").gameObject.activeSelf);
        Assert.False(Field<Image>(lessons[6], "_icon").enabled);
        Assert.Equal(5, Field<Image>(lessons[2], "_icon").sprite.texture.width);

        // Tapping the locked lesson opens the Monstar level pop-up under CanvasConstantRatio and
        // leaves the menu showing.
        Tap(Field<Button>(lessons[5], "_playButton"));
        MonstarLockedPopUp locked = GameObject.Find("CanvasConstantRatio").GetComponentInChildren<MonstarLockedPopUp>();
        Assert.Equal("Reach Monstar level 3 to unlock this.", Field<Text>(locked, "_bodyLabel").text);
        Assert.True(Find<PuzzleMenuView>().gameObject.activeSelf);

        Tap(Field<Button>(lessons[2], "_playButton"));
        PuzzleGameView round = StartRound();
        Assert.Equal("MATH COMBO", Field<Text>(Find<PuzzlePalaceLoadingView>(), "_titleLabel").text);
        for (int i = 0; i < 10; i++) Answer(round, true);
        // Back ends the round early, but its ten right answers still count: 10 rox, 2 happiness,
        // and a score of 10 saved under puzzle 4.
        Tap(Field<Button>(_palace, "_backButton"));

        Assert.Equal(10, _events.OfType<AwardRoxEvent>().Single().amount);
        Assert.Equal(2, _events.OfType<HappinessIncreasedEvent>().Single().amount);
        Assert.Equal("4-10", PersistanceSystem.GetValueFor(PersistanceKey.PUZZLE_PALACE_SCORES));
        // Back returns to the menu with the results view hidden and the pause button showing.
        Assert.True(Find<PuzzleMenuView>().gameObject.activeSelf);
        Assert.False(Find<PuzzleResultsView>().gameObject.activeSelf);
        Assert.True(Field<Button>(_palace, "_pauseButton").gameObject.activeSelf);
    }

    /// <summary>The returning player in the Sanctuary goes to the palace; the minigame files hold the MathCombo icon.</summary>
    private void StartPalace()
    {
        // Each call makes a unique folder under the temp path holding
        // puzzlepalace/icons/MathCombo.png, a 5 by 4 PNG, and points the server's minigame folder
        // at it.
        string files = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(files, "puzzlepalace", "icons"));
        File.WriteAllBytes(Path.Combine(files, "puzzlepalace", "icons", "MathCombo.png"), new Texture2D(5, 4).EncodeToPNG());
        GameHost.Server.MinigameFolder = files;
        _game = GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // One Recorder per award type collects events into _events. They are added after the
        // Sanctuary is up, so only the palace's awards are seen.
        foreach (Type award in new[] { typeof(AwardRoxEvent), typeof(HappinessIncreasedEvent) })
            Singleton<EventManager>.Instance.AddListener(new Recorder(_events), award.ToString());
        _palace = GameScene.LoadPlayArea<PuzzlePalaceController>("PuzzlePalace");
    }

    private static PuzzleGameView StartRound()
    {
        // Waits up to 100 frames for the loading view to offer Play, then taps it and returns the
        // game view.
        Button play = Field<Button>(Find<PuzzlePalaceLoadingView>(), "_playButton");
        Assert.True(Engine.RunUntil(() => play.gameObject.activeSelf, 100));
        Tap(play);
        return Find<PuzzleGameView>();
    }

    /// <summary>Taps the answer (right or not) to the question on show and waits for the next one.</summary>
    private static void Answer(PuzzleGameView round, bool right)
    {
        PuzzleQuestion question = Field<PuzzleQuestion>(round, "_model");
        // A wrong answer is the id after the correct one, wrapping at 4, so a correct answer of 3
        // gives 0.
        Tap(ButtonShowing(round, question, right ? question.correctAnswer : (question.correctAnswer + 1) % 4));
        // The round has moved on once the view's _model holds a different question; up to 40
        // frames are allowed.
        Assert.True(Engine.RunUntil(() => Field<PuzzleQuestion>(round, "_model") != question, 40));
    }

    [Fact]
    public void HighScoresAreKeptPerPuzzleInTheSaveAcrossARestart()
    {
        // Only the licence bootstrap runs; the model is built directly from the
        // puzzle-palace-puzzles config text.
        GameHost.BootstrapBehindTheLicence();
        string config = Singleton<AssetBundleLibrary>.Instance.GetConfigText("puzzle-palace-puzzles");
        PuzzlesModel model = new PuzzlesModel(config);

        // AddHighScore returns true for 7 on puzzle 4 and false for a lower 5. It also returns
        // false for 0 on puzzle 2, yet that score is stored all the same.
        Assert.True(model.AddHighScore(4, 7));
        Assert.False(model.AddHighScore(4, 5));
        Assert.False(model.AddHighScore(2, 0));
        // Pairs are saved in the order the puzzles were first scored.
        Assert.Equal("4-7,2-0", PersistanceSystem.GetValueFor(PersistanceKey.PUZZLE_PALACE_SCORES));

        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        PuzzlesModel reloaded = new PuzzlesModel(config);
        Assert.Equal(7, reloaded.GetHighScore(4));
        // A puzzle that has never been played reads 0.
        Assert.Equal(0, reloaded.GetHighScore(3));
        Assert.Equal("MathCombo", PuzzlesModel.GetPuzzleName(4));
    }

    [Fact]
    public void ARoundOfTapsShowsEachQuestionInItsViewAndReportsTheAnswersChosen()
    {
        // The scene is loaded on its own, without the Game scene, so the game view can be driven
        // directly.
        SceneManager.LoadScene("PuzzlePalace");
        PuzzleGameView game = Find<PuzzleGameView>();
        QuestionController questions = NewQuestionController();
        // The daily challenge is drawn from seven questions of each kind, with an empty list
        // passed as the argument.
        questions.GenerateDailyChallengeQuestions(new List<string>());
        int reported = -1, right = 0;
        // The callback given to Show receives the id of each answer tapped.
        game.Show(id => reported = id);

        bool previousRight = false;
        for (int i = 0; i < 12; i++)
        {
            // GetNextQuestion is told whether the previous answer was right; the first call passes
            // false.
            PuzzleQuestion question = questions.GetNextQuestion(previousRight);
            game.DisplayNewQuestion(right, question);
            Assert.Equal(question.question, game._questionLabel.text);
            // Only the view for this question's render type is active; IMAGE falls back to
            // GenericQuestionView.
            foreach (Component view in game.GetComponentsInChildren<IQuestionView>(true))
                Assert.Equal(view.GetType() == ViewFor(question.renderType), view.gameObject.activeSelf);

            // Every third question (i = 2, 5, 8, 11) gets a wrong answer, so 8 of the 12 are
            // right.
            int chosen = i % 3 == 2 ? (question.correctAnswer + 1) % 4 : question.correctAnswer;
            Button button = ButtonShowing(game, question, chosen);
            Tap(button);
            Assert.Equal(chosen, reported);
            Assert.False(button.interactable);
            previousRight = chosen == question.correctAnswer;
            right += previousRight ? 1 : 0;

            bool next = false;
            // After 5 frames, the correct group and the tapped button's sprite show the outcome.
            // The completion callback must arrive within 40 frames.
            game.PlayResultAnimation(chosen, question.correctAnswer, () => next = true);
            Engine.Run(5);
            Assert.Equal(previousRight, game._correctGroup.activeSelf);
            Assert.Equal(previousRight ? game._correctButtonSprite : game._wrongButtonSprite, button.image.sprite);
            Assert.True(Engine.RunUntil(() => next, 40));
        }
        Assert.Equal(8, right);
        game.Hide();
        Assert.False(game.gameObject.activeSelf);
    }

    [Fact]
    public void QuestionViewsDrawTheQuestionsData()
    {
        SceneManager.LoadScene("PuzzlePalace");
        PuzzleGameView game = Find<PuzzleGameView>();
        // The answer callback does nothing here, because only the drawing is checked.
        game.Show(id => { });
        Dictionary<PuzzleRenderType, PuzzleQuestion> samples = new Dictionary<PuzzleRenderType, PuzzleQuestion>();
        foreach (KeyValuePair<PuzzleRenderType, string> sample in SampleData)
            samples[sample.Key] = Question(sample.Key, sample.Value, 1, 0);

        // "GREEN:yellow" is the second word, so label 1 reads GREEN in yellow. Only three words
        // are given, so label 3 is hidden.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.COLOURED_WORDS]);
        Text[] words = Field<Text[]>(Find<ColouredWordsQuestionView>(), "_wordLabels");
        Assert.Equal("GREEN", words[1].text);
        Assert.Equal(Color.yellow, words[1].color);
        Assert.False(words[3].gameObject.activeSelf);

        // With four columns, cell 2 is the third arrow of row "RRDL", a D, drawn rotated 270
        // degrees. The start marker is parented to cell 9, which is row 2, column 1.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.PATH_TO_CORNER]);
        Image[] arrows = Field<Image[]>(Find<PathToCornerView>(), "_cells");
        Assert.Equal(270f, arrows[2].rectTransform.localEulerAngles.z, 3);
        Assert.Equal(arrows[9].transform, Field<RectTransform>(Find<PathToCornerView>(), "_startMarker").parent);

        // The third sum, "BxA=?", shows the B sprite on the left, "x" as the operator and "?" as
        // the result. With only three sums, the fourth row is hidden.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.MATH_COMBO]);
        MathComboView combo = Find<MathComboView>();
        Assert.Equal("B", Field<Image[]>(combo, "_leftSymbols")[2].sprite.name);
        Assert.Equal("x", Field<Text[]>(combo, "_operatorLabels")[2].text);
        Assert.Equal("?", Field<Text[]>(combo, "_resultLabels")[2].text);
        Assert.False(Field<GameObject[]>(combo, "_rows")[3].activeSelf);

        // Monster 1 shows one of its six eyes. With three counts given, monster 3 is hidden.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.COUNT_EYES]);
        Transform[] monsters = Field<Transform[]>(Find<CountEyesView>(), "_monsters");
        Assert.True(monsters[1].GetChild(0).gameObject.activeSelf);
        Assert.False(monsters[1].GetChild(1).gameObject.activeSelf);
        Assert.False(monsters[3].gameObject.activeSelf);

        // With five columns, cell 5 starts row "YRB". Its Y maps through _colourKeys "RBGY" to
        // yellow. Cell 3 lies past the three letters of the first row, so it is disabled.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.ADJACENT_COLORS]);
        Image[] squares = Field<Image[]>(Find<AdjacentColorsView>(), "_cells");
        Assert.Equal(Color.yellow, squares[5].color);
        Assert.False(squares[3].enabled);

        // Cell 1 is the B of "PB.", which _thingKeys "PBGS" maps to the bat sprite. Cell 2 is a
        // '.', so it is disabled.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.HALLOWEEN]);
        Image[] things = Field<Image[]>(Find<HalloweenView>(), "_cells");
        Assert.Equal("bat", things[1].sprite.name);
        Assert.False(things[2].enabled);

        // The text view shows the data string as given, and the Halloween view shown before it is
        // hidden again.
        game.DisplayNewQuestion(0, samples[PuzzleRenderType.TEXT]);
        Assert.Equal("2, 4, 6, ?", Field<Text>(Find<TextPuzzleView>(), "_puzzleLabel").text);
        Assert.False(Find<HalloweenView>().gameObject.activeSelf);
    }

    [Fact]
    public void DifficultyRisesAfterEveryFiveRightAnswers()
    {
        QuestionController questions = new QuestionController();
        // 39 questions of type Sequences: 15 easy, 12 medium and 12 hard.
        for (int i = 0; i < 39; i++)
            questions.AddQuestion("Sequences", Question(PuzzleRenderType.TEXT, "n" + i, i < 15 ? 1 : i < 27 ? 2 : 3, 0));
        questions.GenerateQuestions("Sequences");

        // Right answers are counted, not streaks. There are 4 right after the first loop, still 4
        // after the false call, and 5 at the next true, which lifts difficulty to 2. There are 9
        // after the second loop and 10 at the last call, which lifts it to 3.
        Assert.Equal(1, questions.GetNextQuestion(false).difficulty);
        for (int i = 0; i < 4; i++) Assert.Equal(1, questions.GetNextQuestion(true).difficulty);
        Assert.Equal(1, questions.GetNextQuestion(false).difficulty);
        Assert.Equal(2, questions.GetNextQuestion(true).difficulty);
        for (int i = 0; i < 4; i++) Assert.Equal(2, questions.GetNextQuestion(true).difficulty);
        Assert.Equal(3, questions.GetNextQuestion(true).difficulty);
        // GetQuestions still returns all 39 questions.
        Assert.Equal(39, questions.GetQuestions().Count);
    }

    [Fact]
    public void LoadingViewFetchesTheRoundsPicturesThenOffersPlay()
    {
        GameHost.BootstrapBehindTheLicence();
        // The Shapes folder holds circle.png, a 3 by 2 PNG; gone.png is never written.
        string files = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(files, "puzzlepalace", "Shapes"));
        File.WriteAllBytes(Path.Combine(files, "puzzlepalace", "Shapes", "circle.png"), new Texture2D(3, 2).EncodeToPNG());
        GameHost.Server.MinigameFolder = files;
        SceneManager.LoadScene("PuzzlePalace");
        PuzzlePalaceLoadingView loading = Find<PuzzlePalaceLoadingView>();
        QuestionController questions = new QuestionController();
        // Seven IMAGE questions, 3 easy, 2 medium and 2 hard. The first three have files: one
        // present, one missing, and one with the internal: prefix. The rest have no image.
        string[] images = { "circle.png", "gone.png", "internal:star", null, null, null, null };
        for (int i = 0; i < images.Length; i++)
        {
            PuzzleQuestion question = Question(PuzzleRenderType.IMAGE, null, i < 3 ? 1 : i < 5 ? 2 : 3, 0);
            question.hasImage = images[i] != null;
            question.fileName = images[i];
            question.puzzleType = "Shapes";
            questions.AddQuestion("Shapes", question);
        }
        questions.GenerateDailyChallengeQuestions(new List<string>());
        Dictionary<string, PuzzleQuestion> byImage = new Dictionary<string, PuzzleQuestion>();
        foreach (PuzzleQuestion question in questions.GetQuestions())
            if (question.hasImage) byImage[question.fileName] = question;
        bool ready = false;

        string log = GameHost.CaptureLog(() =>
        {
            // Play stays hidden while the pictures load and appears within 400 frames. Tapping it
            // calls the ready callback.
            loading.Load(questions, () => ready = true, "PuzzleMix");
            Button play = Field<Button>(loading, "_playButton");
            Assert.False(play.gameObject.activeSelf);
            Assert.True(Engine.RunUntil(() => play.gameObject.activeSelf, 400));
            Tap(play);
        });

        Assert.True(ready);
        Assert.Equal("PUZZLE MIX", Field<Text>(loading, "_titleLabel").text);
        // circle.png loads at its own width of 3. The missing gone.png logs a warning and ends up
        // with a texture 2 pixels wide. The internal: picture also gets a sprite.
        Assert.Equal(3, byImage["circle.png"].sprite.texture.width);
        Assert.Equal(2, byImage["gone.png"].sprite.texture.width);
        Assert.Contains("Could not load the picture", log);
        Assert.NotNull(byImage["internal:star"].sprite);
        Texture2D downloaded = byImage["circle.png"].sprite.texture;
        // After Dispose and one step, the downloaded texture is destroyed, so Unity's == null
        // holds, and the internal sprite is cleared.
        questions.Dispose();
        Engine.Step();
        Assert.True(downloaded == null);
        Assert.Null(byImage["internal:star"].sprite);
    }

    // ---- questions

    private static readonly Dictionary<PuzzleRenderType, string> SampleData = new Dictionary<PuzzleRenderType, string>
    {
        { PuzzleRenderType.COLOURED_WORDS, "RED:blue,GREEN:yellow,BLUE:blue" },
        { PuzzleRenderType.PATH_TO_CORNER, "1,2;RRDL/URDD/LLUR/DRUL" },
        { PuzzleRenderType.MATH_COMBO, "A+A=6,A+B=9,BxA=?" },
        { PuzzleRenderType.COUNT_EYES, "3,1,4" },
        { PuzzleRenderType.ADJACENT_COLORS, "RGB/YRB/GGR" },
        { PuzzleRenderType.HALLOWEEN, "PB./GSP/..B" },
        { PuzzleRenderType.TEXT, "2, 4, 6, ?" },
        { PuzzleRenderType.IMAGE, null },
    };

    /// <summary>
    /// The answer texts are the type, data and difficulty followed by a to d, with ids 0 to 3 in
    /// that order. The question text is "Which?" followed by the same name.
    /// </summary>
    private static PuzzleQuestion Question(PuzzleRenderType type, string data, int difficulty, int correct)
    {
        string name = type + " " + data + " " + difficulty;
        return new PuzzleQuestion
        {
            difficulty = difficulty, question = "Which? " + name, data = data, renderType = type, correctAnswer = correct,
            answers = new[] { new PuzzleAnswer(name + " a", 0), new PuzzleAnswer(name + " b", 1), new PuzzleAnswer(name + " c", 2), new PuzzleAnswer(name + " d", 3) },
        };
    }

    // Seven questions of each kind, as the daily challenge takes them (3 easy, 2 medium, 2 hard)
    private static QuestionController NewQuestionController()
    {
        QuestionController questions = new QuestionController();
        foreach (KeyValuePair<PuzzleRenderType, string> sample in SampleData)
            for (int i = 0; i < 7; i++)
                questions.AddQuestion(sample.Key.ToString(), Question(sample.Key, sample.Value, i < 3 ? 1 : i < 5 ? 2 : 3, i % 4));
        return questions;
    }

    /// <summary>
    /// Returns the view a render type must show; IMAGE, like any type not listed, maps to
    /// GenericQuestionView.
    /// </summary>
    private static Type ViewFor(PuzzleRenderType type)
    {
        switch (type)
        {
            case PuzzleRenderType.COLOURED_WORDS: return typeof(ColouredWordsQuestionView);
            case PuzzleRenderType.PATH_TO_CORNER: return typeof(PathToCornerView);
            case PuzzleRenderType.MATH_COMBO: return typeof(MathComboView);
            case PuzzleRenderType.COUNT_EYES: return typeof(CountEyesView);
            case PuzzleRenderType.ADJACENT_COLORS: return typeof(AdjacentColorsView);
            case PuzzleRenderType.HALLOWEEN: return typeof(HalloweenView);
            case PuzzleRenderType.TEXT: return typeof(TextPuzzleView);
            default: return typeof(GenericQuestionView);
        }
    }

    /// <summary>
    /// Matches by label text, so the result does not depend on which button the view put the answer
    /// on. It returns null if no label matches.
    /// </summary>
    private static Button ButtonShowing(PuzzleGameView game, PuzzleQuestion question, int answerId)
    {
        string text = Array.Find(question.answers, a => a.id == answerId).answer;
        return Array.Find(game._answerButtons, b => b.GetComponentInChildren<Text>().text == text);
    }

    // ---- the host's part: the PuzzlePalace scene, its controller and views

    private static void BuildScene()
    {
        // One canvas named PuzzlePalace holds the menu, game, loading, results and moshling views
        // and the controller. The game, loading and results views start inactive, and Activate
        // runs last.
        GameObject canvas = Root("PuzzlePalace", true);
        canvas.AddComponent<Canvas>();

        GameObject menuObject = Child(canvas, "Menu");
        PuzzleMenuView menu = menuObject.AddComponent<PuzzleMenuView>();
        Set(menu, "_dailyChallengeButton", LessonButton(menuObject, "DailyChallenge"));
        Set(menu, "_puzzleMixButton", LessonButton(menuObject, "PuzzleMix"));
        // Eight lesson buttons, Lesson0 to Lesson7.
        LessonButtonView[] lessons = new LessonButtonView[8];
        for (int i = 0; i < lessons.Length; i++) lessons[i] = LessonButton(menuObject, "Lesson" + i);
        Set(menu, "_lessonButtons", lessons);

        GameObject gameObject = Child(canvas, "Game");
        PuzzleGameView game = gameObject.AddComponent<PuzzleGameView>();
        // The game view's public fields are set directly; private ones go through Set.
        game._questionNumberLabel = Add<Text>(gameObject, "Number");
        game._questionLabel = Add<Text>(gameObject, "Question");
        game._answerButtons = new[] { NewButton(gameObject, "A"), NewButton(gameObject, "B"), NewButton(gameObject, "C"), NewButton(gameObject, "D") };
        game._timerImage = Add<Image>(gameObject, "Timer");
        game._resultImage = Add<Image>(gameObject, "Result");
        game._correctGroup = Child(gameObject, "Correct");
        game._wrongGroup = Child(gameObject, "Wrong");
        game._normalButtonSprite = Art("normal");
        game._correctButtonSprite = Art("correct");
        game._wrongButtonSprite = Art("wrong");
        // Five colours shared by the coloured-words and adjacent-colours views, with purple as
        // (0.5, 0, 0.5).
        Color[] colours = { Color.red, Color.blue, Color.green, Color.yellow, new Color(0.5f, 0f, 0.5f) };
        Set(game, "_colouredWordsQuestionView", View<ColouredWordsQuestionView>(gameObject, (view, go) =>
        {
            Set(view, "_wordLabels", Many(6, i => Add<Text>(go, "Word" + i)));
            Set(view, "_colourNames", new[] { "red", "blue", "green", "yellow", "purple" });
            Set(view, "_colours", colours);
        }));
        Set(game, "_pathToCornerQuestionView", View<PathToCornerView>(gameObject, (view, go) =>
        {
            // Sixteen arrows in four columns make a 4 by 4 grid.
            Set(view, "_cells", Many(16, i => Add<Image>(go, "Arrow" + i)));
            Set(view, "_columns", 4);
            Set(view, "_startMarker", (RectTransform)Child(go, "Star").transform);
        }));
        Set(game, "_mathComboQuestionView", View<MathComboView>(gameObject, (view, go) =>
        {
            // Four sum rows, each with its left symbol, operator, right symbol and result.
            GameObject[] rows = Many(4, i => Child(go, "Sum" + i));
            Set(view, "_rows", rows);
            Set(view, "_leftSymbols", Many(4, i => Add<Image>(rows[i], "Left")));
            Set(view, "_operatorLabels", Many(4, i => Add<Text>(rows[i], "Operator")));
            Set(view, "_rightSymbols", Many(4, i => Add<Image>(rows[i], "Right")));
            Set(view, "_resultLabels", Many(4, i => Add<Text>(rows[i], "Result")));
            Set(view, "_symbolSprites", new[] { Art("A"), Art("B"), Art("C") });
        }));
        Set(game, "_countEyesQuestionView", View<CountEyesView>(gameObject, (view, go) =>
            Set(view, "_monsters", Many(4, i =>
            {
                GameObject monster = Child(go, "Monster" + i);
                // Each monster has six eye children, Eye0 to Eye5.
                for (int eye = 0; eye < 6; eye++) Child(monster, "Eye" + eye);
                return monster.transform;
            }))));
        Set(game, "_adjacentColorsQuestionView", View<AdjacentColorsView>(gameObject, (view, go) =>
        {
            // Twenty-five squares in five columns make a 5 by 5 grid.
            Set(view, "_cells", Many(25, i => Add<Image>(go, "Square" + i)));
            Set(view, "_columns", 5);
            Set(view, "_colourKeys", "RBGY");
            Set(view, "_colours", colours);
        }));
        Set(game, "_genericQuestionView", View<GenericQuestionView>(gameObject, (view, go) => Set(view, "_questionImage", Add<Image>(go, "Picture"))));
        Set(game, "_textQuestionView", View<TextPuzzleView>(gameObject, (view, go) => Set(view, "_puzzleLabel", Add<Text>(go, "Puzzle"))));
        Set(game, "_halloweenView", View<HalloweenView>(gameObject, (view, go) =>
        {
            Set(view, "_cells", Many(25, i => Add<Image>(go, "Thing" + i)));
            Set(view, "_columns", 5);
            Set(view, "_thingKeys", "PBGS");
            Set(view, "_thingSprites", new[] { Art("pumpkin"), Art("bat"), Art("ghost"), Art("spider") });
        }));
        gameObject.SetActive(false);

        GameObject loadingObject = Child(canvas, "Loading");
        PuzzlePalaceLoadingView loading = loadingObject.AddComponent<PuzzlePalaceLoadingView>();
        Set(loading, "_titleLabel", Add<Text>(loadingObject, "Title"));
        Set(loading, "_progressBar", Add<Image>(loadingObject, "Progress"));
        Set(loading, "_playButton", NewButton(loadingObject, "Play"));
        loadingObject.SetActive(false);

        GameObject resultsObject = Child(canvas, "Results");
        PuzzleResultsView results = resultsObject.AddComponent<PuzzleResultsView>();
        Set(results, "_scoreLabel", Add<Text>(resultsObject, "Score"));
        Set(results, "_roxLabel", Add<Text>(resultsObject, "Rox"));
        Set(results, "_highScoreLabel", Add<Text>(resultsObject, "HighScore"));
        Set(results, "_newHighScoreGroup", Child(resultsObject, "NewHighScore"));
        Set(results, "_menuButton", NewButton(resultsObject, "Menu"));
        Set(results, "_replayButton", NewButton(resultsObject, "Replay"));
        resultsObject.SetActive(false);

        GameObject moshlingObject = Child(canvas, "Moshling");
        PuzzleMoshlingView moshling = moshlingObject.AddComponent<PuzzleMoshlingView>();
        Set(moshling, "_moshlingHolder", Child(moshlingObject, "Holder").transform);
        // The controller sits on the canvas itself. Its public view fields are set directly, and
        // its buttons and ice slab go through Set.
        PuzzlePalaceController palace = canvas.AddComponent<PuzzlePalaceController>();
        palace._menuView = menu;
        palace._gameView = game;
        palace._resultsView = results;
        palace._loadingView = loading;
        palace._moshlingView = moshling;
        Set(palace, "_iceSlab", Child(canvas, "IceSlab"));
        Set(palace, "_pauseButton", NewButton(canvas, "Pause"));
        Set(palace, "_backButton", NewButton(canvas, "Back"));
        Set(palace, "_menuBGM", new AudioClip { name = "menu" });
        Set(palace, "_questionVOArray", new[] { new AudioClip { name = "What number comes next" } });
        // Each clip is named after its field without the leading underscore.
        foreach (string clip in new[] { "_bgm", "_correct", "_wrong", "_click", "_complete", "_beep" })
            Set(palace, clip, new AudioClip { name = clip.TrimStart('_') });

        Activate(canvas);
    }

    /// <summary>
    /// _complete and _comeBack start hidden, so if either shows, the menu code turned it on.
    /// </summary>
    private static LessonButtonView LessonButton(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        LessonButtonView button = go.AddComponent<LessonButtonView>();
        GameObject multiplier = Child(go, "Multiplier");
        GameObject padlock = Child(go, "Padlock");
        Set(padlock.AddComponent<MonstarsLockIcon>(), "_levelLabel", Add<TextMeshProUGUI>(padlock, "Level"));
        Set(button, "_icon", Add<Image>(go, "Icon"));
        Set(button, "_multiplierGroup", multiplier);
        Set(button, "_titleLabel", Add<Text>(go, "Title"));
        Set(button, "_multiplierLabel", Add<Text>(multiplier, "Label"));
        Set(button, "_playButton", NewButton(go, "Play"));
        Set(button, "_complete", Add<LocaleText>(go, "Complete"));
        Set(button, "_comeBack", Add<LocaleText>(go, "ComeBack"));
        Set(button, "_monstarsLockIcon", padlock.GetComponent<MonstarsLockIcon>());
        Set(button, "_newBadge", Add<Image>(go, "New"));
        Field<LocaleText>(button, "_complete").gameObject.SetActive(false);
        Field<LocaleText>(button, "_comeBack").gameObject.SetActive(false);
        return button;
    }

    /// <summary>
    /// Each button uses an Image as its target graphic and has a child Text named Label, which is
    /// the text ButtonShowing matches.
    /// </summary>
    private static Button NewButton(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        Image image = go.AddComponent<Image>();
        Add<Text>(go, "Label");
        return Set(go.AddComponent<Button>(), "m_TargetGraphic", image);
    }

    /// <summary>
    /// Each question view gets a child named after its type, is filled by the setup callback, and
    /// is then hidden until the game view shows it.
    /// </summary>
    private static T View<T>(GameObject parent, Action<T, GameObject> setup) where T : Component
    {
        GameObject go = Child(parent, typeof(T).Name);
        T view = go.AddComponent<T>();
        setup(view, go);
        go.SetActive(false);
        return view;
    }

    private static T[] Many<T>(int count, Func<int, T> make)
    {
        T[] items = new T[count];
        for (int i = 0; i < count; i++) items[i] = make(i);
        return items;
    }

    /// <summary>
    /// A 2 by 2 sprite whose name is what the asserts read, such as "B" and "bat".
    /// </summary>
    private static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// Returns the first T under the PuzzlePalace object, inactive children included.
    /// </summary>
    private static T Find<T>() where T : Component
    {
        return GameObject.Find("PuzzlePalace").GetComponentInChildren<T>(true);
    }

    private static T Field<T>(object target, string name)
    {
        // Reads an instance field by name, public or not, and casts it to T.
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    private static void Tap(Button button)
    {
        // Sends a click straight to the button, with no event data.
        button.OnPointerClick(null);
    }
}
