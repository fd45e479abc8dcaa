/*
 * Drives the save backup and visiting flows through the game's own views against a simulated
 * server. Each test starts from a fresh host, then taps buttons by their transform path and types
 * into input fields. It advances frames until the expected view, error popup or database value
 * appears. Register and LogIn chain OpenSaveBackup, WaitFor and Tap in the order the screens open.
 * The prefab builders at the end name each child so that the paths used by the taps resolve. The
 * visiting tests save one player's game to the server, start afresh as another player, and read
 * that save back.
 */
using System;
using System.Linq;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class SaveFirebaseTests
{
    /// <summary>
    /// Shared by Register, AddAccount and LogIn, so a later login with it matches what the account
    /// was given.
    /// </summary>
    private const string Password = "secret1";

    /// <summary>
    /// xUnit builds a new instance per test, so every test starts with a fresh host and an emptied
    /// moshlingdata node.
    /// </summary>
    public SaveFirebaseTests()
    {
        GameHost.FreshStart();
        // the backups earlier tests' games wrote (the map saves the game when it opens) are not this player's
        GameHost.Server.WriteDatabase("moshlingdata", "null");
    }

    /// <summary>
    /// Each row pairs an address with the verdict expected of the validator; only the address
    /// containing a space is expected to fail.
    /// </summary>
    [Theory]
    [InlineData("player.one@mail.co.uk", true)]
    [InlineData("player one@mail.com", false)]
    [InlineData("player@mail.comics", true)]
    public void EmailAddressValidatorAcceptsOnlyAddressesTheRegisterFormTakes(string address, bool valid)
    {
        Assert.Equal(valid, new EmailAddressValidator().IsValid(address));
    }

    private static string NewEmail()
    {
        return "player" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
    }

    private static GameController StartReturningPlayer(Action player = null)
    {
        // The save menu prefab is registered before the game starts, so it can be instantiated
        // when the settings save button is tapped.
        RegisterSaveBackupPrefab();
        // A null player falls back to GameScene.ReturningPlayer; the returned controller is used
        // once the sanctuary play area exists.
        GameController game = GameScene.Start(player ?? GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        return game;
    }

    internal static void Tap(Component root, string path)
    {
        // Find returns null for a wrong path, so a bad path fails here with an exception rather
        // than silently. onClick is invoked directly, and the two frames that follow let the
        // click's handlers run.
        root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
        Engine.Run(2);
    }

    private static void Type(Component root, string path, string text)
    {
        // No frames run here; the view reads the text only when a later Tap triggers it.
        root.transform.Find(path).GetComponent<InputField>().text = text;
    }

    internal static T WaitFor<T>(int frames = 400) where T : UnityEngine.Object
    {
        // Stops early once an object of type T exists. On timeout the second lookup returns null,
        // which callers such as ErrorShown pass on.
        Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null, frames);
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>The settings opened as the map opens them, then their save button tapped: the save backup menu.</summary>
    private static SaveBackupOptInController OpenSaveBackup(GameController game)
    {
        SettingsView settings = UnityEngine.Object.FindObjectOfType<SettingsView>();
        // Reuses settings already on screen; otherwise builds them on the pop-up canvas with the
        // adopted moshling's code and a close callback that does nothing.
        if (settings == null)
        {
            settings = GameScene.Settings(game.GetPopUpConstantRatioCanvas().transform);
            settings.Setup(game.GameModel, game.GameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code, () => { }, game.GetPopUpConstantRatioCanvas());
        }
        Tap(settings, "_saveButton");
        return WaitFor<SaveBackupOptInController>();
    }

    internal static string ErrorShown(int frames = 400)
    {
        ErrorPopUpView error = WaitFor<ErrorPopUpView>(frames);
        // Returns null when no error popup appears within the frame budget, so assertions compare
        // against null instead of throwing.
        return error == null ? null : error.transform.Find("Message").GetComponent<Text>().text;
    }

    private static void Register(GameController game, string email)
    {
        // The screens open in this order: menu Register, then parental gate, then legal Accept,
        // then the register view.
        Tap(OpenSaveBackup(game), "Register");
        GameScene.AnswerParentalGate();
        Tap(WaitFor<SaveLegalOptInView>(), "Accept");
        RegisterView register = WaitFor<RegisterView>();
        Type(register, "Email/Input", email);
        // The register view takes two Continue taps: one after the email alone, and one after both
        // password fields.
        Tap(register, "Continue");
        Type(register, "Password/Input", Password);
        Type(register, "Password/Confirm", Password);
        Tap(register, "Continue");
    }

    private static void LogIn(GameController game, string email, string password)
    {
        Tap(OpenSaveBackup(game), "Login");
        LoginView login = WaitFor<LoginView>();
        Type(login, "Email/Input", email);
        Type(login, "Password/Input", password);
        // Login needs one Continue, after both fields are filled.
        Tap(login, "Continue");
    }

    private static string Json(string text)
    {
        // Produces a JSON string literal, e.g. abc becomes "abc" including the quotes. Values read
        // from the server database are compared in this form.
        return System.Text.Json.JsonSerializer.Serialize(text);
    }

    /// <summary>As beforeGame: a player past the intro, whose adopted moshling has a code of its own.</summary>
    private static Action PlayerAdopting(string name, string code)
    {
        // Runs as the player setup: a custom moshling with this name and code is added and
        // unlocked on a new model. The host then restarts and reloads persisted data, so the game
        // opens with it adopted.
        return () =>
        {
            GameModel model = new GameModel();
            model.MoshlingLibrary.UnlockNewMoshling(model.MoshlingLibrary.AddCustomMoshling(name, 2, 1, 1, 0, 2, 1, code), model, false);
            GameHost.Restart();
            PersistanceSystem.LoadAllData();
        };
    }

    // Register, email checked, backup written; logged in on another device, the backup is read back and restored

    [Fact]
    public void RegisteringBacksUpTheGameOnceTheEmailIsCheckedAndLoggingInElsewhereRestoresIt()
    {
        string email = NewEmail();
        // NewEmail puts the 8 hex characters right after the six letters of "player", so the
        // moshling code equals that part of the email.
        string code = email.Substring(6, 8);
        GameController game = StartReturningPlayer(PlayerAdopting("Bubbles", code));
        // Before registering, the player holds only an anonymous login.
        Assert.True(FirebaseUtil.AuthController.credentials.isAnonymous);
        // Raises the currency so the restored value can later be told apart from the second
        // player's.
        game.GameModel.CurrencyModelRox.AddCurrency(480);

        Register(game, email);
        SaveBackupConfirmationScreen registered = WaitFor<SaveBackupConfirmationScreen>();
        // The credentials view is gone once registration completes.
        Assert.Null(UnityEngine.Object.FindObjectOfType<CredentialsView>());
        Assert.Equal(LocalizationManager.GetText("ui_save_registration_complete"), registered.transform.Find("Status").GetComponent<Text>().text);
        Assert.True(GameHost.Server.HasAccount(email));
        SentEmail verification = GameHost.Server.SentEmails.Last(e => e.Email == email);
        Assert.Equal("VERIFY_EMAIL", verification.RequestType);
        // The backup waits for the email check; neither Finish nor twenty more frames moves it
        // past pending.
        Assert.Equal(SaveBackupStatus.PENDING_VERIFICATION, FirebaseUtil.AuthController.saveBackupStatus);
        Tap(registered, "Finish");
        Engine.Run(20);
        Assert.Equal(SaveBackupStatus.PENDING_VERIFICATION, FirebaseUtil.AuthController.saveBackupStatus);

        // Confirms the address with the out-of-band code from the verification email. Reopening
        // the menu then lets the backup run.
        Assert.True(GameHost.Server.ConfirmEmail(verification.OobCode));
        SaveBackupOptInController menu = OpenSaveBackup(game);
        string rox = PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY);
        // Backup entries sit under moshlingdata/<code>/backup/<key number>.
        string backedUpRox = "moshlingdata/" + code + "/backup/" + (int)PersistanceKey.CURRENCY;
        // Waits until the stored currency equals the locally compressed currency value, serialized
        // as JSON.
        Assert.True(Engine.RunUntil(() => GameHost.Server.ReadDatabase(backedUpRox) == Json(CloudDataCompression.GetCompressedValue(PersistanceKey.CURRENCY)), 400));
        Assert.Equal(SaveBackupStatus.ENABLED, FirebaseUtil.AuthController.saveBackupStatus);
        Assert.Equal(LocalizationManager.GetText("ui_save_enabled"), menu.transform.Find("Status").GetComponent<Text>().text);
        // The registration record for the account's user id is a JSON array of moshling codes,
        // here holding only this player's.
        Assert.Equal("[\"" + code + "\"]", GameHost.Server.ReadDatabase("registrations/" + FirebaseUtil.AuthController.credentials.userId));

        // A fresh start with a different moshling code stands in for the second device.
        GameHost.FreshStart();
        game = StartReturningPlayer(PlayerAdopting("Pip", NewEmail()));
        // The new player's currency differs, so the equality at the restore step proves the backup
        // was read.
        Assert.NotEqual(rox, PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
        LogIn(game, email, Password);
        SaveBackupConfirmationScreen restored = WaitFor<SaveBackupConfirmationScreen>();
        Assert.Equal(LocalizationManager.GetText("ui_save_data_restore_confirmation"), restored.transform.Find("Status").GetComponent<Text>().text);
        Assert.Equal(rox, PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
        // The restore also records the logged-in email as the save user.
        Assert.Equal(email, PersistanceSystem.GetValueFor(PersistanceKey.SAVE_USER));
        Assert.Equal(SaveBackupStatus.ENABLED, FirebaseUtil.AuthController.saveBackupStatus);
        Tap(restored, "Finish");
        // Finishing the restore confirmation asks the application to quit.
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void ForgotPasswordSendsTheResetEmailToAKnownAddressAndSaysSoOfAnUnknownOne()
    {
        GameController game = StartReturningPlayer();
        string email = NewEmail();
        // The account exists on the server with no backup, which is all a reset email needs.
        GameHost.Server.AddAccount(email, Password);
        Tap(OpenSaveBackup(game), "Login");
        Tap(WaitFor<LoginView>(), "ForgotPassword");
        ForgotPasswordView forgot = WaitFor<ForgotPasswordView>();

        // A new, unregistered address gets the not-found error before the known one is tried.
        Type(forgot, "Entry/Email", NewEmail());
        Tap(forgot, "Continue");
        Assert.Equal(LocalizationManager.GetText("ui_save_error_email_not_found"), ErrorShown());
        Tap(UnityEngine.Object.FindObjectOfType<ErrorPopUpView>(), "Ok");

        Type(forgot, "Entry/Email", email);
        Tap(forgot, "Continue");
        // On success the view swaps its entry group for its success group, whose text includes the
        // address.
        Engine.RunUntil(() => forgot.transform.Find("Success").gameObject.activeSelf, 400);
        Assert.Equal("PASSWORD_RESET", GameHost.Server.SentEmails.Last(e => e.Email == email).RequestType);
        Assert.Contains(email, forgot.transform.Find("Success/Confirmation").GetComponent<Text>().text);
        Assert.False(forgot.transform.Find("Entry").gameObject.activeSelf);
    }

    [Fact]
    public void LoggingInWithAWrongPasswordOrWithoutABackupFailsAndKeepsTheSharedLogin()
    {
        GameController game = StartReturningPlayer();
        string email = NewEmail();
        // The account exists but has no backup data, so the later correct login fails for a
        // different reason.
        GameHost.Server.AddAccount(email, Password);

        LogIn(game, email, "wrong-password");
        // A wrong password shows this error, and the anonymous login is kept.
        Assert.Equal(LocalizationManager.GetText("ui_save_passwords_dont_match"), ErrorShown());
        Assert.True(FirebaseUtil.AuthController.credentials.isAnonymous);
        // The error popup, login view and menu are each closed in turn so the next LogIn starts
        // from the settings again.
        Tap(UnityEngine.Object.FindObjectOfType<ErrorPopUpView>(), "Ok");
        Tap(UnityEngine.Object.FindObjectOfType<LoginView>(), "Cancel");
        Tap(UnityEngine.Object.FindObjectOfType<SaveBackupOptInController>(), "Cancel");

        LogIn(game, email, Password);
        // The correct password still fails because the account has no save data. Status stays
        // disabled, the credentials are not switched, and the save user stays empty.
        Assert.Equal(LocalizationManager.GetText("ui_save_error_no_save_data"), ErrorShown());
        Assert.Equal(SaveBackupStatus.DISABLED, FirebaseUtil.AuthController.saveBackupStatus);
        Assert.NotEqual(email, FirebaseUtil.AuthController.credentials.email);
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.SAVE_USER));
    }

    [Fact]
    public void RegisteringAnEmailThatHasABackupAlreadySaysSo()
    {
        GameController game = StartReturningPlayer();
        string email = NewEmail();
        // An existing account makes registration with the same email fail with the email-exists
        // error.
        GameHost.Server.AddAccount(email, Password);

        Register(game, email);
        Assert.Equal(LocalizationManager.GetText("ui_save_error_email_exists"), ErrorShown());
        Assert.Equal(SaveBackupStatus.DISABLED, FirebaseUtil.AuthController.saveBackupStatus);
    }

    // A friend's treehouse, as their game saved it, read for a visit

    private static T Visit<T>(Action<string, Action<T>, Action<string>> load, string friendCode, out string error) where T : class
    {
        // Wraps a loader that reports through success and failure callbacks. It waits until one of
        // them fires or 400 frames pass, and on timeout returns null with a null error.
        T result = null;
        string failure = null;
        load(friendCode, r => result = r, e => failure = e);
        Engine.RunUntil(() => result != null || failure != null, 400);
        error = failure;
        return result;
    }

    [Fact]
    public void AFriendsTreehouseIsReadForAVisitAsTheirGameSavedIt()
    {
        // Each hex character is mapped through its char code mod 10, e.g. 'a' (97) becomes '7' and
        // '3' (51) becomes '1'.
        string code = string.Concat(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('0' + c % 10))); // digits, as the server gives
        GameController friend = StartReturningPlayer(() =>
        {
            // Starts from the adopted moshling "Zak", then adds moshlings 2 and 3, a blue home and
            // a changed first room.
            PlayerAdopting("Zak", code)();
            GameModel model = new GameModel();
            foreach (int id in new[] { 2, 3 }) model.MoshlingLibrary.UnlockNewMoshling(id, model, false);
            PersistanceSystem.PersistData(PersistanceKey.EQUIPPED_HOME_COLOUR, ((int)HouseType.Blue).ToString());
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, "2,3,-1");
            // The treehouse model is stored as comma-separated room entries; only the first entry
            // is replaced, then the list is persisted with the same separator.
            string[] rooms = PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL).Split(',');
            rooms[0] = "0#1#1#1#1#0#2§3@0@0##False#0";
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MODEL, rooms, ",");
            GameHost.Restart();
            PersistanceSystem.LoadAllData();
        });
        // Writes the visiting data now; the wait below watches moshlingdata/<code>/visiting for
        // the compressed treehouse.
        FirebaseUtil.SaveController.AutoSaveUserData();
        string savedTreehouse = "moshlingdata/" + code + "/visiting/" + (int)PersistanceKey.TREEHOUSE_MODEL;
        Assert.True(Engine.RunUntil(() => GameHost.Server.ReadDatabase(savedTreehouse) == Json(CloudDataCompression.GetCompressedValue(PersistanceKey.TREEHOUSE_MODEL)), 400));
        // Captured before the fresh start, to compare with what the visit reads back.
        string treehouse = PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL);
        int floors = friend.GameModel.TreehouseModel.GetTotalFloors();

        GameHost.FreshStart();
        TreehouseScene.Register();
        StartReturningPlayer(PlayerAdopting("Pip", NewEmail()));
        // The visitor's own house keys are captured so the final assertion can show that loading a
        // visit leaves the local save untouched.
        PersistanceKey[] ownHouse = { PersistanceKey.TREEHOUSE_MODEL, PersistanceKey.TREEHOUSE_MOSHLINGS, PersistanceKey.EQUIPPED_HOME_COLOUR };
        string[] own = ownHouse.Select(PersistanceSystem.GetValueFor).ToArray();
        string error;
        VisitingPreviewDataCloudResult preview = Visit<VisitingPreviewDataCloudResult>(FirebaseUtil.VisitingController.LoadVisitingPreviewDataFromCloud, code, out error);
        // Passing the same out variable means only the full-data load's error is checked.
        VisitingDataCloudResult visit = Visit<VisitingDataCloudResult>(FirebaseUtil.VisitingController.LoadVisitingDataFromCloud, code, out error);
        Assert.Null(error);
        // The preview result is merged into the full visit data before its totals are read.
        visit.SetVisitingPreviewData(preview);

        // Three moshlings: Zak plus the unlocked 2 and 3.
        Assert.Equal(3, visit.TotalMoshlings);
        Assert.Equal(MonstarLevelType.BASIC, visit.MonstarModel.monstarsLevelType);
        Assert.Equal(treehouse, visit.TreehouseModel);
        Assert.Equal(floors, visit.TotalFloors);
        VisitingMoshlingLibrary friendsMoshlings = new VisitingMoshlingLibrary(visit.CustomMoshlings, visit.FavoriteMoshling);
        friendsMoshlings.Init(visit.MoshlingData);
        // The friend's adopted moshling is found by the friend's code, and the favourite lookup
        // returns that same instance.
        MoshlingModel adopted = VisitingDataCloudResult.GetVisitingAdoptedMoshling(friendsMoshlings, code);
        Assert.Equal("Zak", adopted.moshlingInfo.moshlingName);
        Assert.Same(adopted, VisitingDataCloudResult.GetVisitingHouseFavoriteMoshling(friendsMoshlings, visit.FavoriteMoshling, code));

        // shown as the info popup's "visit home" loads it
        TreehousePlayAreaController house = null;
        // The play area is built from the visit data, and the captured log must contain no
        // exception.
        Assert.DoesNotContain("Exception", GameHost.CaptureLog(() => house = GameScene.LoadPlayArea<TreehousePlayAreaController>("Treehouse", visit)));
        Assert.True(TreehouseScene.Field(house, "_treehouseModel") is VisitingTreehouseModel);
        HouseFloor floor = UnityEngine.Object.FindObjectOfType<HouseFloor>();
        // The friend's blue house colour is applied to the floor's wall sprite.
        Assert.Equal(Color.blue, ((SpriteRenderer)TreehouseScene.Field(floor, "_wallSprite")).color);
        Assert.Equal("Zak", TreehouseScene.EnterRoom(0).transform.root.GetComponentInChildren<MoshlingFriendBanner>().transform.Find("Name").GetComponent<Text>().text);
        // Sorting makes the comparison independent of the order in which the wandering moshlings
        // were created.
        Assert.Equal(new[] { "Cutie Pie", "Pookie", "Zak" }, UnityEngine.Object.FindObjectsOfType<WanderingMoshlingController>().Select(m => m.name).OrderBy(n => n));
        Assert.Equal(3, UnityEngine.Object.FindObjectOfType<TreehouseRoomItem>().itemModel.itemID);
        // Visiting must not have written over the visitor's own treehouse, its moshlings or its
        // home colour.
        Assert.Equal(own, ownHouse.Select(PersistanceSystem.GetValueFor).ToArray());
    }

    [Fact]
    public void AVisitToAPlayerWithoutSavedTreehouseDataIsRefused()
    {
        StartReturningPlayer();
        // This code has only a preview node holding a moshling count, and no visiting data.
        GameHost.Server.WriteDatabase("moshlingdata/PREVIEWONLY/preview", "{\"" + (int)PersistanceKey.TOTAL_MOSHLINGS + "\":\"3\"}");
        string error;

        Assert.Null(Visit<VisitingPreviewDataCloudResult>(FirebaseUtil.VisitingController.LoadVisitingPreviewDataFromCloud, "NOBODY", out error));
        // The error reported is the localization key itself, not translated text. An unknown code
        // and a preview-only code get the same key from both loaders.
        Assert.Equal("ui_cloud_collection_data_error_no_collection_data", error);
        Assert.Null(Visit<VisitingPreviewDataCloudResult>(FirebaseUtil.VisitingController.LoadVisitingPreviewDataFromCloud, "PREVIEWONLY", out error));
        Assert.Equal("ui_cloud_collection_data_error_no_collection_data", error);
        Assert.Null(Visit<VisitingDataCloudResult>(FirebaseUtil.VisitingController.LoadVisitingDataFromCloud, "PREVIEWONLY", out error));
        Assert.Equal("ui_cloud_collection_data_error_no_collection_data", error);
    }

    // The save backup menu in shared_base, with the prefabs of its views, as the game's prefab holds them

    private static void RegisterSaveBackupPrefab()
    {
        // The field names passed to Set are built from the child names. For example, "Register"
        // becomes "_registerButton" and "DeleteBackups" becomes "_deleteBackupsButton".
        Prefab("shared_base", "SaveOptInController", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            SaveBackupOptInController controller = prefab.AddComponent<SaveBackupOptInController>();
            SaveBackupMenuView view = prefab.AddComponent<SaveBackupMenuView>();
            foreach (string button in new[] { "Register", "Login", "Cancel", "DeleteBackups", "ChangeEmail" })
                Set(view, "_" + char.ToLower(button[0]) + button.Substring(1) + "Button", Add<Button>(prefab, button));
            GameObject resend = Child(prefab, "ResendVerification");
            Set(view, "_resendVerificationGroup", resend);
            Set(view, "_resendVerificationButton", Add<Button>(resend, "Resend"));
            // The "Status" child is what the tests read to check the menu's status message.
            Set(view, "_statusMessage", Add<Text>(prefab, "Status"));
            foreach (string group in new[] { "BackupEnabled", "BackupDisabled", "BackupEnabledSignUp" })
                Set(view, "_" + char.ToLower(group[0]) + group.Substring(1) + "Group", Child(prefab, group));
            Set(view, "_confirmationViewPrefab", ConfirmationPrefab());
            Set(controller, "_menuView", view);
            Set(controller, "_registrationViewPrefab", RegisterViewPrefab());
            Set(controller, "_loginViewPrefab", LoginViewPrefab());
            Set(controller, "_legalOptInPrefab", LegalOptInPrefab());
            Set(controller, "_confirmationPrefab", BackupConfirmationPrefab());
        });
    }

    private static GameObject UiPrefab(string name)
    {
        // Every view prefab gets a RectTransform, as UI objects carry one.
        GameObject prefab = Engine.CreatePrefab(name);
        prefab.AddComponent<RectTransform>();
        return prefab;
    }

    /// <summary>
    /// Shared by the register and login views: each input is named "Input" under its group, so the
    /// paths "Email/Input" and "Password/Input" used by Register and LogIn resolve.
    /// </summary>
    private static void CredentialFields(CredentialsView view, GameObject emailGroup, GameObject passwordGroup)
    {
        GameObject prefab = view.gameObject;
        Set(view, "_emailInput", Add<InputField>(emailGroup, "Input"));
        Set(view, "_passwordInput", Add<InputField>(passwordGroup, "Input"));
        Set(view, "_continueButton", Add<Button>(prefab, "Continue"));
        Set(view, "_cancelButton", Add<Button>(prefab, "Cancel"));
        Set(view, "_warningText", Add<Text>(prefab, "Warning"));
        Set(view, "_processingAnimation", Child(prefab, "Processing"));
    }

    private static RegisterView RegisterViewPrefab()
    {
        RegisterView view = UiPrefab("RegisterView").AddComponent<RegisterView>();
        GameObject emailGroup = Child(view.gameObject, "Email");
        GameObject passwordGroup = Child(view.gameObject, "Password");
        CredentialFields(view, emailGroup, passwordGroup);
        // The confirmation input lives under the password group, matching the "Password/Confirm"
        // path typed into by Register.
        Set(view, "_confirmPasswordInput", Add<InputField>(passwordGroup, "Confirm"));
        Set(view, "_emailGroup", emailGroup);
        Set(view, "_passwordGroup", passwordGroup);
        return view;
    }

    private static LoginView LoginViewPrefab()
    {
        LoginView view = UiPrefab("LoginView").AddComponent<LoginView>();
        CredentialFields(view, Child(view.gameObject, "Email"), Child(view.gameObject, "Password"));
        Set(view, "_forgotPasswordButton", Add<Button>(view.gameObject, "ForgotPassword"));

        // The forgot-password prefab is nested in the login view. Its email input at "Entry/Email"
        // and its text at "Success/Confirmation" are the paths the reset test uses.
        ForgotPasswordView forgot = UiPrefab("ForgotPasswordView").AddComponent<ForgotPasswordView>();
        GameObject entry = Child(forgot.gameObject, "Entry");
        GameObject success = Child(forgot.gameObject, "Success");
        Set(forgot, "_cancelButton", Add<Button>(forgot.gameObject, "Cancel"));
        Button continueButton = Add<Button>(forgot.gameObject, "Continue");
        Set(forgot, "_continueButton", continueButton);
        Set(forgot, "_emailInput", Add<InputField>(entry, "Email"));
        Set(forgot, "_warningLabel", Add<Text>(entry, "Warning"));
        // The inner Set gives back the LocaleText with its text key filled in, and the outer Set
        // stores that as the view's label.
        Set(forgot, "_confirmationLabel", Set(Add<LocaleText>(success, "Confirmation"), "m_TextKey", "ui_save_password_reset_sent"));
        Set(forgot, "_continueButtonLabel", Set(Add<LocaleText>(continueButton.gameObject, "Label"), "m_TextKey", "ui_button_continue"));
        Set(forgot, "_entryGroup", entry);
        Set(forgot, "_successGroup", success);
        Set(view, "_forgotPasswordPrefab", forgot);
        return view;
    }

    private static SaveLegalOptInView LegalOptInPrefab()
    {
        SaveLegalOptInView view = UiPrefab("SaveLegalOptInView").AddComponent<SaveLegalOptInView>();
        // Built the same way as the menu buttons: "TermsAndConditions" becomes
        // "_termsAndConditionsButton".
        foreach (string button in new[] { "Accept", "Cancel", "TermsAndConditions", "PrivacyPolicy" })
            Set(view, "_" + char.ToLower(button[0]) + button.Substring(1) + "Button", Add<Button>(view.gameObject, button));
        return view;
    }

    private static SaveBackupConfirmationScreen BackupConfirmationPrefab()
    {
        SaveBackupConfirmationScreen view = UiPrefab("SaveBackupConfirmationScreen").AddComponent<SaveBackupConfirmationScreen>();
        // The marketing opt-in toggle sits inside its own group, which the screen receives
        // alongside its status text and Finish button.
        GameObject marketing = Child(view.gameObject, "Marketing");
        Set(view, "_finishButton", Add<Button>(view.gameObject, "Finish"));
        Set(view, "_marketingGroup", marketing);
        Set(view, "_statusMessage", Add<Text>(view.gameObject, "Status"));
        Set(view, "_marketingOptInToggle", Add<Toggle>(marketing, "OptIn"));
        return view;
    }

    private static GenericConfirmationView ConfirmationPrefab()
    {
        // This generic view is handed to the menu view as its confirmation prefab; no test here
        // taps it.
        GenericConfirmationView view = UiPrefab("GenericConfirmationView").AddComponent<GenericConfirmationView>();
        Set(view, "_titleLabel", Add<Text>(view.gameObject, "Title"));
        Set(view, "_messageLabel", Add<Text>(view.gameObject, "Message"));
        Set(view, "_confirmButton", Add<Button>(view.gameObject, "Confirm"));
        Set(view, "_cancelButton", Add<Button>(view.gameObject, "Cancel"));
        return view;
    }
}
