/*
 * Tests the treehouse mailbox (news, gifts, friends) and the gift room against GameHost.Server and
 * a temporary folder that serves the mail feed. The "MailBoxPopUp" and "GiftRoomView" prefabs are
 * built in code. Children and Part create one child object per serialized field and assign it
 * through Set, naming the child after the field without its leading underscore. That is why the
 * tests reach parts by paths such as "News/newsPanel/Article/titleHeaderText". Each test writes
 * its server data first: the feed, redemption codes, and gift and friend entries. It then opens
 * the treehouse with OpenTreehouse, taps buttons and waits with Engine.RunUntil for server or UI
 * state.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static SceneHost;

public class MailboxTests
{
    /// <summary>
    /// The adopted player's code. Incoming gifts and friend entries are keyed under it, as gifts/Me
    /// and friends/Me.
    /// </summary>
    private const string Me = TreehouseScene.AdoptedCode;
    /// <summary>
    /// A GUID in the path gives each test instance its own mail folder, so feeds written by
    /// different tests never share files.
    /// </summary>
    private readonly string _mailFolder;

    public MailboxTests()
    {
        GameHost.FreshStart();
        _mailFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"))).FullName;
        // Both roots start as "null" so each test begins with no gifts or friends. Later reads
        // compare entries against "null" to detect removal.
        GameHost.Server.WriteDatabase("gifts", "null");
        GameHost.Server.WriteDatabase("friends", "null");
    }

    // ---- The host's part: the server's mails and friends, the shared_mailbox "MailBoxPopUp" prefab ----------------

    private void ServeMail(string feed, params string[] images)
    {
        // The feed is always moshimail.json, so writing it again between restarts is how a test
        // changes the feed.
        File.WriteAllText(Path.Combine(_mailFolder, "moshimail.json"), feed);
        // Every listed image gets the same 4x4 PNG bytes; the tests only need the files to exist
        // and load.
        Texture2D picture = new Texture2D(4, 4);
        foreach (string image in images) File.WriteAllBytes(Path.Combine(_mailFolder, image), picture.EncodeToPNG());
    }

    private void ServeOneMail()
    {
        // One mail whose main and icon image are the same file.
        ServeMail("{\"mails\": [{\"header-title\": \"Hello\", \"main-image\": \"hello.png\", \"icon-image\": \"hello.png\"}]}", "hello.png");
    }

    private static void ServeFriend(string code, string name)
    {
        // Registers a redemption code whose record is a customMoshling carrying the given name,
        // which the tiles later show as the sender or friend name.
        GameHost.Server.AddRedemptionCode(code, "{\"customMoshling\":{\"name\":\"" + name
            + "\",\"species1\":1,\"species2\":2,\"moshling\":0,\"colorMap\":0,\"likes\":[1],\"dislikes\":[2]}}");
    }

    /// <summary>The treehouse of a returning player (before: what else the save holds), the news, gifts and friends
    /// fetched by its setup tasks.</summary>
    private GameController OpenTreehouse(Action before = null)
    {
        // Both prefabs are registered before the scene opens, so they are available when the
        // treehouse and gift room instantiate them.
        RegisterMailBoxPopUp();
        RegisterGiftRoom();
        TreehouseScene.Open(() =>
        {
            // The mail folder is set inside the callback handed to TreehouseScene.Open, ahead of
            // any extra save setup in before.
            GameHost.Server.MailFolder = _mailFolder;
            if (before != null) before();
        });
        return UnityEngine.Object.FindObjectOfType<GameController>();
    }

    /// <summary>The treehouse's mailbox tapped.</summary>
    private static MailBoxPopUpView OpenMailbox()
    {
        Tap(UnityEngine.Object.FindObjectOfType<MailBoxButtonView>(), "Button");
        // The second argument bounds each wait. The popup counts as ready once its News/Download
        // object is hidden, meaning the news images have been fetched.
        Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<MailBoxPopUpView>() != null, 100);
        MailBoxPopUpView popUp = UnityEngine.Object.FindObjectOfType<MailBoxPopUpView>();
        Engine.RunUntil(() => !popUp.transform.Find("News/Download").gameObject.activeSelf, 400);
        return popUp;
    }

    /// <summary>Each named serialized field set to a new child named after it, holding the field's component.</summary>
    private static void Children(Component owner, params string[] fields)
    {
        foreach (string field in fields)
        {
            FieldInfo f = null;
            // Walks up the base types because GetField on a derived type does not return private
            // fields declared in a base class. A name found on no type leaves t null, and the next
            // GetField throws.
            for (Type t = owner.GetType(); f == null; t = t.BaseType) f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // For example, "_closeButton" becomes a child named "closeButton".
            GameObject child = Child(owner.gameObject, field.TrimStart('_'));
            // GameObject fields get the child itself. Other fields get a component of the field's
            // type, reusing one already on the child or adding a new one.
            Set(owner, field, f.FieldType == typeof(GameObject) ? child : (object)(child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType)));
        }
    }

    private static T Part<T>(GameObject parent, string name, params string[] fields) where T : Component
    {
        // Adds T on a new child called name, then fills the listed fields with their own children.
        T part = Add<T>(parent, name);
        Children(part, fields);
        return part;
    }

    private static RawImageFromFile RawImage(GameObject parent, string name)
    {
        RawImageFromFile image = Add<RawImageFromFile>(parent, name);
        // The RawImage sits on the same object as RawImageFromFile; tests read the loaded texture
        // from it.
        Set(image, "_rawImage", image.gameObject.AddComponent<RawImage>());
        return image;
    }

    private static MailBoxPopUpTabView Tab(GameObject parent, string name)
    {
        // These fields give each tab the "button" and "counterLabel" children that tests tap and
        // read.
        return Part<MailBoxPopUpTabView>(parent, name, "_button", "_notification", "_counterLabel", "_icon", "_tabBackground");
    }

    private static MailBoxPopUpGridPanelScroller Grid(GameObject panel)
    {
        MailBoxPopUpGridPanelScroller grid = Part<MailBoxPopUpGridPanelScroller>(panel, "Grid", "_pageCounteContainer", "_navLeftButton", "_navRightButton");
        // This child was created from the "_pageCounteContainer" field just above; the page
        // counter is placed under it.
        GameObject counters = grid.transform.Find("pageCounteContainer").gameObject;
        Set(grid, "_pageCounter", Part<MailBoxPopUpPageCounter>(counters, "Counter", "_pageCounterImg"));
        // Only one page is built here. The gift test finds the second page as "Page(Clone)",
        // Unity's name for an instantiated copy of this one.
        MailBoxPopUpGridPage page = Add<MailBoxPopUpGridPage>(grid.gameObject, "Page");
        Set(page, "_rectTransform", page.transform);
        Set(page, "_gridLayoutGroup", page.gameObject.AddComponent<GridLayoutGroup>());
        // The grid's _gridLayoutGroup field receives the page component, not the GridLayoutGroup
        // itself.
        Set(grid, "_gridLayoutGroup", page);
        return grid;
    }

    /// <summary>A tile's two flip sides: adding the sender as a friend, and the claimed notice.</summary>
    private static void FlipSides(Component tile)
    {
        // Tests read "AddFriend/friendNameLabel" and "Claimed/claimedLabel" from a tile after it
        // is claimed.
        Set(tile, "_addFriendTile", Part<MailBoxPopUpAddFriendTile>(tile.gameObject, "AddFriend", "_animator", "_friendNameLabel", "_notYourFriendLabel", "_friendPortrait"));
        Set(tile, "_claimedTile", Part<MailBoxPopUpClaimedTile>(tile.gameObject, "Claimed", "_animator", "_claimedLabel"));
    }

    private static void RegisterMailBoxPopUp()
    {
        Prefab("shared_mailbox", "MailBoxPopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            MailBoxPopUpView view = prefab.AddComponent<MailBoxPopUpView>();
            Children(view, "_closeButton", "_loadingSpinner");
            Set(view, "_itemCollectionAnimationView", Part<MailBoxPopUpItemCollectionAnimationView>(prefab, "Collection",
                "_blackOverlay", "_moshlingAnimation", "_itemCollectedContainer", "_iconsAnimator", "_zooIcon", "_chestIcon"));

            MailBoxPopUpNewsView news = Part<MailBoxPopUpNewsView>(prefab, "News", "_newsPanel", "_iconContainer", "_loadingBar");
            Set(news, "_newsTab", Tab(prefab, "NewsTab"));
            Set(news, "_downloadView", Child(news.gameObject, "Download"));
            GameObject newsPanel = news.transform.Find("newsPanel").gameObject;
            MailMainArticleView article = Part<MailMainArticleView>(newsPanel, "Article", "_titleHeaderText", "_playIcon", "_clickableZone");
            Set(article, "_rawImageFromFile", RawImage(article.gameObject, "MainImage"));
            Set(article, "_mailVideoPlayer", Add<MailVideoPlayer>(article.gameObject, "Video"));
            Set(news, "_mailMainArticleView", article);
            var buttons = new System.Collections.Generic.List<MailButtonView>();
            // One button per MoshiMailModel.MAX_MAIL slot. Slots beyond the mails on show stay
            // inactive.
            for (int i = 0; i < MoshiMailModel.MAX_MAIL; i++)
            {
                MailButtonView button = Part<MailButtonView>(news.transform.Find("iconContainer").gameObject, "Mail" + i,
                    "_iconNotification", "_counterNotification", "_counterLabel", "_audioButton", "_shadow", "_outline");
                Set(button, "_rawImageFromFile", RawImage(button.gameObject, "Icon"));
                buttons.Add(button);
            }
            Set(news, "_mailButtonList", buttons);
            Set(view, "_newsPanel", news);

            MailBoxPopUpGiftView gifts = Part<MailBoxPopUpGiftView>(prefab, "Gifts", "_headerLabel");
            Set(gifts, "_giftTab", Tab(prefab, "GiftsTab"));
            Set(gifts, "_gridPanelScroller", Grid(gifts.gameObject));
            // The gift and friend tiles are prefab templates that the panels copy once per gift or
            // friend.
            GameObject giftTile = Engine.CreatePrefab("GiftTile");
            giftTile.AddComponent<RectTransform>();
            MailBoxPopUpGiftTile gift = giftTile.AddComponent<MailBoxPopUpGiftTile>();
            Children(gift, "_button", "_giftTileAnimator", "_giftNameLabel", "_giftImage", "_fromLabel", "_senderNameLabel");
            FlipSides(gift);
            Set(gifts, "_mailBoxGiftTilePrefab", gift);
            Set(view, "_giftsPanel", gifts);

            MailBoxPopUpFriendView friends = Part<MailBoxPopUpFriendView>(prefab, "Friends", "_headerLabel");
            Set(friends, "_friendTab", Tab(prefab, "FriendsTab"));
            Set(friends, "_gridPanelScroller", Grid(friends.gameObject));
            GameObject friendTile = Engine.CreatePrefab("FriendTile");
            friendTile.AddComponent<RectTransform>();
            MailBoxPopUpFriendedTile friended = friendTile.AddComponent<MailBoxPopUpFriendedTile>();
            Children(friended, "_button", "_friendedTileAnimator", "_otherPlayerNameLabel", "_addedYourMoshlingLabel", "_otherPlayerPortrait");
            FlipSides(friended);
            Set(friends, "_mailBoxPopUpFriendedTilePrefab", friended);
            Set(view, "_friendsPanel", friends);

            Set(view, "_emptyPanel", Part<MailBoxPopUpEmptyView>(prefab, "Empty", "_noGiftMessage", "_noFriendMessage"));
            // Gifts, Friends and Empty start inactive, so the news panel is what shows on opening;
            // tests tap a tab to switch.
            foreach (string panel in new[] { "Gifts", "Friends", "Empty" }) prefab.transform.Find(panel).gameObject.SetActive(false);
        });
    }

    private static Text Label(Component view, string path)
    {
        // transform.Find returns null for a missing path, so a wrong path fails here with an
        // exception.
        return view.transform.Find(path).GetComponent<Text>();
    }

    private static void Tap(Component view, string path)
    {
        // Invokes onClick directly rather than simulating a pointer.
        view.transform.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    // ---- The mailbox ------------------------------------------------------------------------------------------------

    [Fact]
    public void TheMailboxListsTheServersNewsAndPlaysAMailVideo()
    {
        // Two mails. Only the second carries a tutorials filter, and only the first has a video.
        ServeMail("{\"clear-cache\": false, \"mails\": ["
            + "{\"header-title\": \"Moshi news\", \"main-image\": \"news.png\", \"icon-image\": \"news_icon.png\", \"video-name\": \"news.mp4\"},"
            + "{\"header-title\": \"Gift room\", \"main-image\": \"gifts.png\", \"icon-image\": \"gifts_icon.png\", \"filters\": {\"tutorials\": [\"tutorial_gifting_room_entered\"]}}]}",
            "news.png", "news_icon.png", "gifts.png", "gifts_icon.png");
        GameController game = OpenTreehouse();
        Animator mailboxLight = UnityEngine.Object.FindObjectOfType<MailBoxButtonView>().transform.Find("Light").GetComponent<Animator>();
        // The mailbox light is already on before opening because the feed has unread mail.
        Assert.True(mailboxLight.GetBool("hasUnreadMail"));
        MailBoxPopUpView popUp = OpenMailbox();

        // The header "Moshi news" is shown upper-cased.
        Assert.Equal("MOSHI NEWS", Label(popUp, "News/newsPanel/Article/titleHeaderText").text);
        Assert.NotNull(popUp.transform.Find("News/newsPanel/Article/MainImage").GetComponent<RawImage>().texture);
        // The second mail's icon is cached on disk even though its button is not shown.
        Assert.True(File.Exists(game.GameModel.MoshiMailModel.CachedFolderPath + "MoshiMailAssets/gifts_icon.png"));
        // Only Mail0 is active although the feed lists two mails; the one left out is the mail
        // with the tutorials filter.
        Assert.True(popUp.transform.Find("News/iconContainer/Mail0").gameObject.activeSelf);
        Assert.False(popUp.transform.Find("News/iconContainer/Mail1").gameObject.activeSelf);

        Tap(popUp, "News/newsPanel/Article/clickableZone");
        Engine.Run(3);
        VideoPlayer video = UnityEngine.Object.FindObjectOfType<FullScreenVideoPlayer>().GetComponentInChildren<VideoPlayer>();
        // The video URL is UrlValues.VIDEOS followed by the mail's video-name.
        Assert.Equal(UrlValues.VIDEOS + "news.mp4", video.url);
        Assert.True(video.isPlaying);
        MailVideoPlayer mailVideo = popUp.GetComponentInChildren<MailVideoPlayer>();
        // Once the mail video stops playing, the full-screen player is removed.
        Engine.RunUntil(() => !mailVideo.IsVideoPlaying, 100);
        Assert.Null(UnityEngine.Object.FindObjectOfType<FullScreenVideoPlayer>());

        Tap(popUp, "closeButton");
        Engine.Run(2);
        Assert.Null(UnityEngine.Object.FindObjectOfType<MailBoxPopUpView>());
        Assert.False(mailboxLight.GetBool("hasUnreadMail"));
        // After a restart, a new MoshiMailModel reads the saved flags. The first mail was opened
        // and stays read; the filtered one was never shown and stays unread.
        GameHost.Restart();
        Assert.True(new MoshiMailModel().MailList[0].isRead);
        Assert.False(new MoshiMailModel().MailList[1].isRead);
    }

    [Fact]
    public void ANewMailFeedKeepsTheReadMailsReadUnlessItClearsTheCache()
    {
        const string First = "{\"header-title\": \"First\", \"main-image\": \"a.png\", \"icon-image\": \"a.png\"}";
        const string Second = "{\"header-title\": \"Second\", \"main-image\": \"b.png\", \"icon-image\": \"b.png\"}";
        ServeMail("{\"mails\": [" + First + "]}", "a.png");
        OpenTreehouse();
        OpenMailbox();
        Tap(UnityEngine.Object.FindObjectOfType<MailBoxPopUpView>(), "closeButton");

        // The new feed puts Second ahead of First, and only b.png is added because a.png is
        // already in the folder.
        ServeMail("{\"mails\": [" + Second + "," + First + "]}", "b.png");
        GameHost.Restart();
        MoshiMailModel mails = new MoshiMailModel();
        Engine.RunUntil(() => mails.IsNewConfigFile, 200);
        Assert.Equal(new[] { "Second", "First" }, mails.MailList.ConvertAll(m => m.headerTitle));
        // First keeps the read flag from the earlier opening, while Second arrives unread.
        Assert.Equal(new[] { false, true }, mails.MailList.ConvertAll(m => m.isRead));

        // With clear-cache true, the same First mail comes back unread.
        ServeMail("{\"clear-cache\": true, \"mails\": [" + First + "]}");
        mails = new MoshiMailModel();
        Engine.RunUntil(() => mails.IsNewConfigFile, 200);
        Assert.True(mails.ClearCache);
        Assert.False(mails.MailList[0].isRead);
    }

    [Fact]
    public void AGiftOnTheSecondPageIsClaimedAndItsSenderAddedAsAFriendByCode()
    {
        ServeOneMail();
        ServeFriend("PAL", "Pal");
        string[] gifts = new string[9];
        // Gifts are "sender|item type|item ID" strings under keys t0 to t8: nine foods with ID 6,
        // all from PAL.
        for (int i = 0; i < gifts.Length; i++) gifts[i] = "\"t" + i + "\":\"PAL|" + (int)ItemType.FOOD + "|6\"";
        GameHost.Server.WriteDatabase("gifts/" + Me, "{" + string.Join(",", gifts) + "}");
        GameController game = OpenTreehouse();
        int food = game.GameModel.InventoryModel.items[ItemType.FOOD].Count;
        MailBoxPopUpView popUp = OpenMailbox();
        Tap(popUp, "GiftsTab/button");

        Assert.True(popUp.transform.Find("Gifts").gameObject.activeSelf);
        Assert.False(popUp.transform.Find("News/newsPanel").gameObject.activeSelf);
        Assert.Equal("9", Label(popUp, "GiftsTab/counterLabel").text);
        Transform firstPage = popUp.transform.Find("Gifts/Grid/Page");
        Transform secondPage = popUp.transform.Find("Gifts/Grid/Page(Clone)");
        // Eight tiles fill the first page, so the ninth gift (t8) is the only tile on the cloned
        // second page.
        Assert.Equal(8, firstPage.childCount);
        Assert.Equal("Pal", Label(firstPage.GetChild(0), "senderNameLabel").text);
        Tap(popUp, "Gifts/Grid/navRightButton");
        Engine.Run(15);
        Assert.False(firstPage.gameObject.activeSelf);
        Assert.True(secondPage.gameObject.activeSelf);

        Transform lastGift = secondPage.GetChild(0);
        Tap(lastGift, "button");
        // Claiming deletes the server entry, adds one food to the inventory and lowers the counter
        // from 9 to 8. The tile then flips to its AddFriend side.
        Engine.RunUntil(() => GameHost.Server.ReadDatabase("gifts/" + Me + "/t8") == "null", 200);
        Engine.Run(15);
        Assert.Equal(food + 1, game.GameModel.InventoryModel.items[ItemType.FOOD].Count);
        Assert.Equal("8", Label(popUp, "GiftsTab/counterLabel").text);
        Assert.Equal("Pal", Label(lastGift, "AddFriend/friendNameLabel").text);

        // A second tap on the flipped tile adds PAL as a friend, both locally and in friends/PAL
        // on the server.
        Tap(lastGift, "button");
        Engine.RunUntil(() => game.GameModel.MoshlingLibrary.IsInFriendlies("PAL"), 200);
        Engine.RunUntil(() => GameHost.Server.ReadDatabase("friends/PAL").Contains(Me), 200);
        // Nine gifts and a friend add from PAL still lead to a single redemption lookup of its
        // code.
        Assert.Equal(1, GameHost.Server.GetRedemptionCount("PAL"));
    }

    // ---- Friends and gifts ------------------------------------------------------------------------------------------

    [Fact]
    public void AFriendWhoAddedThePlayerIsListedAndTheirMonstarsClaimed()
    {
        ServeOneMail();
        ServeFriend("BUDDY", "Buddy");
        // UNKNOWN has no redemption code, so only BUDDY is listed and the counter reads 1.
        GameHost.Server.WriteDatabase("friends/" + Me, "{\"BUDDY\":\"1\",\"UNKNOWN\":\"1\"}");
        GameController game = OpenTreehouse();
        int monstars = game.GameModel.MonstarModel.monstars;
        MailBoxPopUpView popUp = OpenMailbox();
        Tap(popUp, "FriendsTab/button");

        Assert.True(popUp.transform.Find("Friends").gameObject.activeSelf);
        Assert.Equal("1", Label(popUp, "FriendsTab/counterLabel").text);
        Transform tile = popUp.transform.Find("Friends/Grid/Page").GetChild(0);
        Assert.Equal("Buddy", Label(tile, "otherPlayerNameLabel").text);

        Tap(tile, "button");
        // Claiming removes BUDDY from the server map, leaves UNKNOWN, and pays 50 monstars.
        Engine.RunUntil(() => GameHost.Server.ReadDatabase("friends/" + Me) == "{\"UNKNOWN\":\"1\"}", 200);
        Engine.Run(15);
        Assert.Equal(monstars + 50, game.GameModel.MonstarModel.monstars);
        Assert.Equal("0", Label(popUp, "FriendsTab/counterLabel").text);
        Assert.Equal("Buddy", Label(tile, "AddFriend/friendNameLabel").text);
    }

    [Fact]
    public void AGoogenheimGiftNeedsNoLookupAndGivesMonstarsWhileAGiftFromAnUnknownSenderIsLeftOut()
    {
        ServeOneMail();
        // The Googenheim gift needs no code lookup. The STRANGER gift has no redemption code, so
        // the inbox ends up holding just one gift.
        GameHost.Server.WriteDatabase("gifts/" + Me, "{\"g\":\"googenheim|" + (int)ItemType.FOOD + "|6\",\"u\":\"STRANGER|" + (int)ItemType.FOOD + "|6\"}");
        GameController game = OpenTreehouse();
        GiftCollectionController gifting = game.MailBoxController.GiftingController;
        Assert.Single(game.GameModel.InventoryModel.GiftInbox);
        Assert.True(gifting.HasGoogenheimGift());
        int monstars = game.GameModel.MonstarModel.monstars;
        MailBoxPopUpView popUp = OpenMailbox();
        Tap(popUp, "GiftsTab/button");

        Transform tile = popUp.transform.Find("Gifts/Grid/Page").GetChild(0);
        Assert.Equal("Googenheim", Label(tile, "senderNameLabel").text);
        Tap(tile, "button");
        Engine.RunUntil(() => GameHost.Server.ReadDatabase("gifts/" + Me + "/g") == "null", 200);
        Engine.Run(15);
        // A Googenheim gift pays 500 monstars and flips its tile to the claimed notice.
        Assert.Equal(monstars + 500, game.GameModel.MonstarModel.monstars);
        Assert.False(gifting.HasGoogenheimGift());
        Assert.Equal("Gift claimed!", Label(tile, "Claimed/claimedLabel").text);
    }

    [Fact]
    public void OnlyTheFirst24PlayersWhoAddedThePlayerAreLookedUp()
    {
        // Thirty players with valid codes have added the player, yet only 24 are looked up.
        string[] friends = new string[30];
        for (int i = 0; i < friends.Length; i++)
        {
            ServeFriend("F" + i, "Friend " + i);
            friends[i] = "\"F" + i + "\":\"1\"";
        }
        GameHost.Server.WriteDatabase("friends/" + Me, "{" + string.Join(",", friends) + "}");
        GameController game = OpenTreehouse();
        Assert.Equal(24, game.MailBoxController.FriendedController.usersWhoFriendedYou.Count);
    }

    [Fact]
    public void AnAddedFriendIsMarkedOnTheServerOnlyOnceAndATradingCardNever()
    {
        GameController game = OpenTreehouse();
        FriendedController friends = game.MailBoxController.FriendedController;
        // CARD-01 is never written to the server. PAL is written once, then the entry is cleared
        // by hand. The second call writes nothing, so the whole friends root stays "null", and the
        // saved FRIEND_ADDED_ONCE value is "PAL".
        friends.SaveFriendCodeAsAddedOnce("CARD-01");
        friends.SaveFriendCodeAsAddedOnce("PAL");
        Engine.RunUntil(() => GameHost.Server.ReadDatabase("friends/PAL") == "{\"" + Me + "\":\"1\"}", 200);
        GameHost.Server.WriteDatabase("friends/PAL", "null");
        friends.SaveFriendCodeAsAddedOnce("PAL");
        Engine.Run(20);
        Assert.Equal("null", GameHost.Server.ReadDatabase("friends"));
        Assert.Equal("PAL", PersistanceSystem.GetValueFor(PersistanceKey.FRIEND_ADDED_ONCE));
    }

    // ---- The gift room: the shared_treehouse_giftroom "GiftRoomView" prefab -----------------------------------------

    private static GiftRoomFriendView FriendEntry(GiftRoomFriendView entry)
    {
        // Used for the picker's entry prefab and for the confirm popup, so both have a
        // selectButton and the same labels.
        Children(entry, "_nameLabel", "_sendCountLabel", "_thumbnailImage", "_bondProgressBar", "_selectButton");
        return entry;
    }

    private static T Hidden<T>(T component) where T : Component
    {
        // Deactivates and returns the same component so it can be passed straight into Set.
        component.gameObject.SetActive(false);
        return component;
    }

    private static void RegisterGiftRoom()
    {
        Prefab("shared_treehouse_giftroom", "GiftRoomView", prefab =>
        {
            ((RectTransform)prefab.AddComponent<RectTransform>()).sizeDelta = new Vector2(1024f, 768f);
            GiftRoomView room = prefab.AddComponent<GiftRoomView>();
            Canvas canvas = prefab.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            prefab.AddComponent<GraphicRaycaster>();
            Set(room, "_giftRoomCanvas", canvas);
            Children(room, "_EWTWDDButton", "_giftAnimator", "_roomAnimator", "_giftSucker");
            // Each animator child gets an AnimationEventReciever so AnimationEnds can fire clip
            // events by hand.
            foreach (string animator in new[] { "giftAnimator", "roomAnimator", "giftSucker" })
                prefab.transform.Find(animator).gameObject.AddComponent<AnimationEventReciever>();
            // The gift room holds its own inventory panel, built by the same helper the inventory
            // tests use.
            Set(room, "_inventoryView", InventoryScene.Inventory(prefab));

            GiftRoomFriendPicker picker = Part<GiftRoomFriendPicker>(prefab, "FriendPicker", "_friendGrid");
            Set(picker, "_friendPrefab", FriendEntry(Engine.CreatePrefab("Friend").AddComponent<GiftRoomFriendView>()));
            GameObject noFriend = Engine.CreatePrefab("NoFriend");
            noFriend.AddComponent<Button>();
            Set(picker, "_noFriendPrefab", noFriend);
            ConfirmFriendPopUp confirm = Hidden(Part<ConfirmFriendPopUp>(prefab, "ConfirmFriend", "_closeButton"));
            Set(picker, "_confirmFriendPopUp", FriendEntry(confirm));
            Set(room, "_friendPickerView", picker);

            Set(room, "_addFriendsPopUp", Hidden(Part<AddFriendsPopUp>(prefab, "AddFriends", "_codeLabel", "_addFriendButton", "_closeButton")));
            Set(room, "_mailBoxFullPopUp", Hidden(Part<MailboxFullPopUp>(prefab, "MailboxFull", "_messageLabel", "_okButton")));
            Set(room, "_giftSentPopUp", Hidden(Part<GiftSentPopUp>(prefab, "GiftSent", "_messageLabel", "_okButton")));
            foreach (string clip in new[] { "_suckerMoveDownAudioClip", "_suckerMoveUpAudioClip", "_suckerSuckAudioClip" })
                Set(room, clip, new AudioClip { name = clip });
        });
    }

    /// <summary>A returning player with a fruit salad and (unless friendless) a friend, Pal, in the treehouse: the
    /// gift room's door tapped.</summary>
    private GiftRoomView OpenGiftRoom(out GameController game, bool friendless = false)
    {
        // An empty feed, because these tests need the treehouse but no mail.
        ServeMail("{\"mails\": []}");
        game = OpenTreehouse(() =>
        {
            // The save is built on a new GameModel: Pal as a custom moshling unless friendless,
            // plus food 6. It is then saved, and the restart reloads it so the treehouse opens
            // with it.
            GameModel model = new GameModel();
            if (!friendless) model.MoshlingLibrary.AddCustomMoshling("Pal", 1, 2, 1, 0, 1, 2, "PAL");
            model.InventoryModel.AddItem(ItemType.FOOD, 6);
            model.InventoryModel.SaveInventory();
            GameHost.Restart();
            PersistanceSystem.LoadAllData();
        });
        // Taps the ground-floor door whose object is named GiftRoom.
        System.Array.Find(UnityEngine.Object.FindObjectsOfType<GroundRoomPreview>(), door => door.name == "GiftRoom").Button.onClick.Invoke();
        Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<GiftRoomView>() != null, 100);
        Engine.Run(5);
        return UnityEngine.Object.FindObjectOfType<GiftRoomView>();
    }

    /// <summary>The end of an animation the room waits on: the trigger (or bool) the room set, then its clip's event.</summary>
    private static void AnimationEnds(GiftRoomView room, string animator, string trigger, string clipEvent)
    {
        Animator animation = room.transform.Find(animator).GetComponent<Animator>();
        // The room may have set the parameter as a bool or fired it as a trigger, so both are
        // accepted; the trigger name is the failure message.
        Assert.True(animation.GetBool(trigger) || System.Linq.Enumerable.Contains(animation.SetTriggers, trigger), trigger);
        // The trigger is cleared so it cannot satisfy a later check on the same animator.
        animation.ResetTrigger(trigger);
        animation.GetComponent<AnimationEventReciever>().OnAnimationEvent(clipEvent);
    }

    [Fact]
    public void AGiftPickedInTheGiftRoomIsSentToTheFriendsMailbox()
    {
        GiftRoomView room = OpenGiftRoom(out GameController game);
        Transform picker = room.transform.Find("FriendPicker/friendGrid");
        // With one friend the grid still holds eight entries, and Pal is first.
        Assert.Equal(8, picker.childCount);
        Assert.Equal("Pal", Label(picker.GetChild(0), "nameLabel").text);
        // The label counts gifts sent to Pal today against a limit of 3.
        Assert.Equal("0/3", Label(picker.GetChild(0), "sendCountLabel").text);

        Tap(picker.GetChild(0), "selectButton");
        Assert.True(room.transform.Find("ConfirmFriend").gameObject.activeSelf);
        Tap(room.transform.Find("ConfirmFriend"), "selectButton");
        Engine.RunUntil(() => !room.transform.Find("FriendPicker").gameObject.activeSelf, 100);

        InventoryScene.OpenTab<FoodTab>();
        InventoryScene.Tap(InventoryScene.Icons().Find(icon => icon.itemModel.itemID == 6));
        // The room waits on these animations in this order, so each clip event is fired only after
        // the room has set its trigger.
        AnimationEnds(room, "giftAnimator", "PackageGift", "complete");
        AnimationEnds(room, "roomAnimator", "PanDown", "PanDownComplete");
        AnimationEnds(room, "giftSucker", "SuckerDown", "SuckerLowered");
        AnimationEnds(room, "giftSucker", "SuckerSuck", "SuckerSucked");
        AnimationEnds(room, "giftSucker", "SuckerUp", "SuckerUp");
        Engine.RunUntil(() => room.transform.Find("GiftSent").gameObject.activeSelf, 200);

        // The gift lands under gifts/PAL as "sender code|item type|6", with the player's adopted
        // code as sender.
        Assert.Contains(game.GameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code + "|" + (int)ItemType.FOOD + "|6", GameHost.Server.ReadDatabase("gifts/PAL"));
        Assert.Equal("Your gift is on its way to Pal!", Label(room, "GiftSent/messageLabel").text);
        Assert.DoesNotContain(game.GameModel.InventoryModel.items[ItemType.FOOD], item => item.itemID == 6);
        Assert.Equal(1, game.GameModel.MoshlingLibrary.bondModels["PAL"].giftsSentToday);
        Tap(room, "GiftSent/okButton");
        Assert.True(room.transform.Find("FriendPicker").gameObject.activeSelf);
        // After OK the picker returns and Pal's count reads 1/3, matching giftsSentToday.
        Assert.Equal("1/3", Label(picker.GetChild(0), "sendCountLabel").text);
    }

    [Fact]
    public void AFriendWhoseMailboxIsFullIsNotSentAGift()
    {
        // Twenty-four waiting gifts make Pal's mailbox full, so choosing Pal shows MailboxFull
        // instead of the inventory.
        string[] gifts = new string[24];
        for (int i = 0; i < gifts.Length; i++) gifts[i] = "\"t" + i + "\":\"OTHER|" + (int)ItemType.FOOD + "|1\"";
        GameHost.Server.WriteDatabase("gifts/PAL", "{" + string.Join(",", gifts) + "}");
        GiftRoomView room = OpenGiftRoom(out GameController game);
        Tap(room.transform.Find("FriendPicker/friendGrid").GetChild(0), "selectButton");
        Tap(room.transform.Find("ConfirmFriend"), "selectButton");
        Engine.RunUntil(() => room.transform.Find("MailboxFull").gameObject.activeSelf, 100);

        Assert.Equal("Pal's mailbox is full! Try again later.", Label(room, "MailboxFull/messageLabel").text);
        Assert.True(room.transform.Find("FriendPicker").gameObject.activeSelf);
        Tap(room, "MailboxFull/okButton");
        Assert.False(room.transform.Find("MailboxFull").gameObject.activeSelf);
    }

    [Fact]
    public void AFriendlessPlayerIsShownTheirCodeToShareInsteadOfTheInventoryAndAddsAFriendByTheirs()
    {
        ServeFriend("40961024", "Buddy");
        // The add-friend button goes through the code redemption flow, whose prefabs this
        // registers.
        CodeRedemptionTests.RegisterPrefabs();
        GiftRoomView room = OpenGiftRoom(out GameController game, friendless: true);
        Assert.True(room.transform.Find("AddFriends").gameObject.activeSelf);
        Assert.Equal(game.GameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code, Label(room, "AddFriends/codeLabel").text);
        Assert.False(room.GetComponentInChildren<InventoryView>(true).gameObject.activeSelf);
        Assert.Equal(0, room.transform.Find("FriendPicker/friendGrid").childCount);

        Assert.Null(CodeRedemptionTests.Crack("40961024", room.transform.Find("AddFriends/addFriendButton").GetComponent<Button>()));
        // Redeeming the code ends with a SpecialMoshlingEggController appearing and the code added
        // to the friendlies.
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpecialMoshlingEggController>() != null, 200));
        Assert.True(game.GameModel.MoshlingLibrary.IsInFriendlies("40961024"));

        Tap(room, "AddFriends/closeButton");
        Engine.Run(2);
        // Closing the AddFriends popup leaves the gift room.
        Assert.Null(UnityEngine.Object.FindObjectOfType<GiftRoomView>());
    }
}
