// The start: builds in code what the engine's scene and prefab files would hold (lobby, game scenes, popups).
using Reversi.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Hands UnityHost a builder for each scene and prefab name; the object names given here are the
/// ones the click and show commands look up.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Program calls this before loading Main; both game scenes share BuildGame and differ only in
    /// its flag.
    /// </summary>
    public static void Register()
    {
        UnityHost.RegisterScene("Main", BuildMain);
        UnityHost.RegisterScene("SingleGame", () => BuildGame(false));
        UnityHost.RegisterScene("MultiplayerGame", () => BuildGame(true));
        UnityHost.RegisterPrefab("Popup", BuildPopup);
        UnityHost.RegisterPrefab("MatchFindingPopup", BuildMatchFindingPopup);
    }

    // A UI object: a RectTransform of the given size, centred at (x, y) in its parent.
    static GameObject Ui(string name, Transform parent, float width, float height, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        RectTransform rt = go.AddComponent<RectTransform>();
        if (parent != null)
        {
            // worldPositionStays is false, so size and position are local to the parent: a button
            // at y 300 sits 300 above the panel's centre.
            rt.SetParent(parent, false);
        }
        rt.sizeDelta = new Vector2(width, height);
        rt.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static Text Label(string name, Transform parent, string text, float width, float height, float x = 0, float y = 0)
    {
        Text t = Ui(name, parent, width, height, x, y).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Text Localized(string name, Transform parent, LocalizationKey key)
    {
        // Starts empty at 300 by 80 in the parent's centre; LocalizedTextComponent is given only
        // the key.
        Text t = Label(name, parent, string.Empty, 300, 80);
        t.gameObject.AddComponent<LocalizedTextComponent>().key = key;
        return t;
    }

    static Button MakeButton(string name, Transform parent, UnityAction action, float x = 0, float y = 0, float width = 400, float height = 120)
    {
        GameObject go = Ui(name, parent, width, height, x, y);
        go.AddComponent<Image>();
        // Image first, Button second, on the same object; the listener added here is what the
        // click command reaches through onClick.Invoke.
        Button b = go.AddComponent<Button>();
        b.onClick.AddListener(action);
        return b;
    }

    static Transform MakeCanvas(out Canvas canvas)
    {
        // 1080 by 1920 centred at (540, 960), so with no parent its lower-left corner is at the
        // origin.
        GameObject go = Ui("Canvas", null, 1080, 1920, 540, 960);
        canvas = go.AddComponent<Canvas>();
        return go.transform;
    }

    static Image MakeImage(string name, Transform parent, float width, float height, float x = 0, float y = 0)
    {
        return Ui(name, parent, width, height, x, y).AddComponent<Image>();
    }

    static void BuildMain()
    {
        Canvas canvas;
        Transform c = MakeCanvas(out canvas);
        LobbyInitializer init = new GameObject("LobbyInitializer").AddComponent<LobbyInitializer>();
        // Both lobby components exist before the UI so the button listeners can bind to lobby's
        // methods; their fields are filled in further down.
        LobbySceneManager lobby = new GameObject("LobbySceneManager").AddComponent<LobbySceneManager>();

        Transform panel = Ui("LobbyPanel", c, 1080, 1920).transform;
        Button single = MakeButton("SinglePlay", panel, lobby.OnClickSinglePlay, 0, 300);
        Localized("SinglePlayLabel", single.transform, LocalizationKey.LOBBY_MENU_SINGLEPLAYER);
        Button multi = MakeButton("Multiplayer", panel, lobby.OnClickMatch, 0, 150);
        Localized("MultiplayerLabel", multi.transform, LocalizationKey.LOBBY_MENU_MULTIPLAYER);
        // Same 400 by 120 as its button and a child of it, so it covers the button while active.
        Image multiOff = MakeImage("MultiplayerOff", multi.transform, 400, 120);
        Button board = MakeButton("Leaderboard", panel, lobby.OnClickLeaderboard, 0, 0);
        Localized("LeaderboardLabel", board.transform, LocalizationKey.LOBBY_MENU_LEADERBOARD);
        Image boardOff = MakeImage("LeaderboardOff", board.transform, 400, 120);
        Button profile = MakeButton("Profile", panel, lobby.OnClickProfile, 0, -150);
        Localized("ProfileLabel", profile.transform, LocalizationKey.LOBBY_MENU_PROFILE);
        Button facebook = MakeButton("Facebook", panel, lobby.OnClickFacebookContinueWith, 0, -300);
        Label("FacebookLabel", facebook.transform, "Continue with Facebook", 400, 120);
        // Built inactive, so the Facebook button is hidden from click and show until something
        // activates it.
        facebook.gameObject.SetActive(false);

        Image progressBar = MakeImage("ProgressBar", c, 1000, 20, 0, -800);
        Text progressText = Label("ProgressText", c, string.Empty, 1000, 60, 0, -850);
        Text versionText = Label("VersionText", c, string.Empty, 300, 60, 350, -920);

        GameObject levelPopup = Ui("SinglePlayLevelPopup", c, 1000, 900);
        levelPopup.AddComponent<Image>();
        Localized("EasyLabel", MakeButton("Easy", levelPopup.transform, lobby.OnClickSinglePlayLevelPopupEasy, 0, 200).transform, LocalizationKey.LEVEL_EASY);
        Localized("MediumLabel", MakeButton("Medium", levelPopup.transform, lobby.OnClickSinglePlayLevelPopupMedium, 0, 50).transform, LocalizationKey.LEVEL_MEDIUM);
        Localized("HardLabel", MakeButton("Hard", levelPopup.transform, lobby.OnClickSinglePlayLevelPopupHard, 0, -100).transform, LocalizationKey.LEVEL_HARD);
        // 100 by 100 at (400, 350), the top-right area of the 1000 by 900 popup.
        MakeButton("Close", levelPopup.transform, lobby.CloseSinglePlayLevelChoicePopup, 400, 350, 100, 100);
        levelPopup.SetActive(false);

        // The initializer and the lobby manager get the same multiplayer button, off image,
        // Facebook button and progress bar, so a change made through either shows for both.
        init._progressBar = progressBar;
        init.progressText = progressText;
        init.versionText = versionText;
        init.leaderBoardOffImage = boardOff;
        init.multiplayerButton = multi;
        init.leaderboardButton = board;
        init.facebookLoginButton = facebook;
        init.multiPlayOffImage = multiOff;
        init.lobbyPanel = panel.gameObject;

        lobby._canvas = canvas;
        lobby._progressBar = progressBar;
        lobby._singlePlayLevelChoicePopup = levelPopup;
        lobby.multiplayerButton = multi;
        lobby.multiPlayOffImage = multiOff;
        lobby.facebookLoginButton = facebook;

        // The SoundManager lives in the lobby scene, with its own AudioSource and one clip per
        // sound field.
        GameObject sound = new GameObject("SoundManager");
        SoundManager sm = sound.AddComponent<SoundManager>();
        sm.audioSource = sound.AddComponent<AudioSource>();
        sm.SE_Putdown = Clip("putdown");
        sm.SE_Flip = Clip("flip");
        sm.SE_Win = Clip("win");
        sm.SE_Lose = Clip("lose");
        sm.SE_Draw = Clip("draw");
    }

    static AudioClip Clip(string name)
    {
        // One sample, one channel, 44100 Hz, not streamed: a minimal clip named after its sound.
        return AudioClip.Create(name, 1, 1, 44100, false);
    }

    static void BuildGame(bool multiplayer)
    {
        GameObject root = new GameObject("Root");
        // The flag picks the subclass; the cast to the base lets both branches share one type.
        GameSceneManager manager = multiplayer
            ? (GameSceneManager)root.AddComponent<MultiPlayGameSceneManager>()
            : root.AddComponent<SinglePlayGameSceneManager>();
        Canvas canvas;
        Transform c = MakeCanvas(out canvas);
        GameObject board = Ui("Board", c, 1000, 1000);
        board.AddComponent<GridLayoutGroup>();

        manager._canvas = canvas;
        // The square is registered as a prefab built by BuildSurface rather than placed on the
        // board here; the grid layout arranges whatever children Board gets.
        manager._surfacePrefab = UnityHost.CreatePrefab("Surface", BuildSurface);
        manager._player1Picture = MakeImage("Player1Picture", c, 120, 80, -400, 700);
        manager._player1Name = Label("Player1Name", c, string.Empty, 300, 60, -200, 720);
        manager._player1Type = Label("Player1Type", c, string.Empty, 300, 60, -200, 660);
        manager._player1ScoreText = Label("Player1Score", c, string.Empty, 100, 60, -200, 600);
        manager._player2Picutre = MakeImage("Player2Picture", c, 120, 80, 400, 700);
        manager._player2Name = Label("Player2Name", c, string.Empty, 300, 60, 200, 720);
        manager._player2Type = Label("Player2Type", c, string.Empty, 300, 60, 200, 660);
        manager._player2ScoreText = Label("Player2Score", c, string.Empty, 100, 60, 200, 600);
        manager._turnText = Label("TurnText", c, string.Empty, 200, 60, 0, 800);
        // Back is 160 by 100 near the top-left corner of the 1080 by 1920 canvas.
        manager._backButton = MakeButton("Back", c, manager.BackButtonPressed, -440, 880, 160, 100);

        GameObject popup = Ui("GameResultPopup", c, 1000, 800);
        popup.AddComponent<Image>();
        // The result component sits on the popup object itself; its texts and the Restart and
        // Lobby buttons are children.
        GameResultPopup result = popup.AddComponent<GameResultPopup>();
        result._resultMessage = Label("ResultMessage", popup.transform, string.Empty, 800, 100, 0, 250);
        result._player1ResultScoreText = Label("Player1ResultScore", popup.transform, string.Empty, 200, 100, -200, 100);
        result._player2ResultScoreText = Label("Player2ResultScore", popup.transform, string.Empty, 200, 100, 200, 100);
        Localized("RestartLabel", MakeButton("Restart", popup.transform, result.Restart, -220, -250).transform, LocalizationKey.RESTART);
        Localized("LobbyLabel", MakeButton("Lobby", popup.transform, result.GoBackToLobby, 220, -250).transform, LocalizationKey.HOME);
        manager.gameResultPopup = result;

        // Only multiplayer adds Elo labels; EloAllTime goes inside the result popup, so it hides
        // and shows with it.
        if (multiplayer)
        {
            // manager was created as MultiPlayGameSceneManager exactly when multiplayer is true,
            // so this cast matches.
            MultiPlayGameSceneManager multi = (MultiPlayGameSceneManager)manager;
            multi._blackPlayerElo = Label("BlackPlayerElo", c, string.Empty, 200, 60, -200, 540);
            multi._whitePlayerElo = Label("WhitePlayerElo", c, string.Empty, 200, 60, 200, 540);
            multi._eloAllTime = Label("EloAllTime", popup.transform, string.Empty, 400, 100, 0, -50);
        }
        // Deactivated last, after its children and every reference are set.
        popup.SetActive(false);
    }

    static GameObject BuildSurface()
    {
        // No parent: the square is a prefab root.
        GameObject square = Ui("Surface", null, 120, 120);
        square.AddComponent<Image>();
        square.AddComponent<Button>();
        square.AddComponent<Surface>();
        // Four inactive 100 by 100 children in the 120 by 120 square; Surface.ShowPiece activates
        // the one whose name equals the piece type's name, and Commands.Square reads them back by
        // these same names.
        foreach (string piece in new[] { "Black", "White", "ValidSignBlack", "ValidSingWhite" })
        {
            MakeImage(piece, square.transform, 100, 100).gameObject.SetActive(false);
        }
        return square;
    }

    static GameObject BuildPopup()
    {
        // Stretched across the canvas's width; OpenPopup insets it 40 from each side.
        GameObject root = Ui("Popup", null, 0, 700);
        // Horizontal anchors at 0 and 1, vertical at 0.5, so with a sizeDelta width of 0 the popup
        // spans its parent's width, 700 high and vertically centred.
        RectTransform rt = root.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 0.5f);
        rt.anchorMax = new Vector2(1, 0.5f);
        root.AddComponent<Image>();
        PopupPanel panel = root.AddComponent<PopupPanel>();
        panel.titleText = Label("Title", root.transform, string.Empty, 900, 100, 0, 250);
        panel.messageText = Label("Message", root.transform, string.Empty, 900, 300, 0, 50);
        // Named Yes and No, the names the click command takes; their labels start empty.
        panel.okayButton = MakeButton("Yes", root.transform, panel.OnClickOkayButton, -220, -250);
        panel.okayButtonLabel = Label("YesLabel", panel.okayButton.transform, string.Empty, 400, 120);
        panel.cancelButton = MakeButton("No", root.transform, panel.OnClickCancelButton, 220, -250);
        panel.cancelButtonLabel = Label("NoLabel", panel.cancelButton.transform, string.Empty, 400, 120);
        return root;
    }

    static GameObject BuildMatchFindingPopup()
    {
        // 1000 by 500, with a single localized cancel button 150 below its centre.
        GameObject root = Ui("MatchFindingPopup", null, 1000, 500);
        root.AddComponent<Image>();
        FindingMatchPopup popup = root.AddComponent<FindingMatchPopup>();
        Button cancel = MakeButton("CancelMatch", root.transform, popup.OnCancelClicked, 0, -150);
        Localized("CancelMatchLabel", cancel.transform, LocalizationKey.CANCEL);
        return root;
    }
}
