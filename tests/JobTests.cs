// One short test a job, each driven through the game's scripts in the host's scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each fact starts from the fresh engine the base class sets up, loads the host's scenes and
/// checks what the scripts draw and log.
/// </summary>
public class JobTests : GameTest
{
    /// <summary>
    /// The popup text expected when the server goes away while a match is still being searched for.
    /// </summary>
    private const string ServerFail = "Server is under maintenance. Try later please.";
    /// <summary>
    /// The popup text expected when the server goes away during a running match.
    /// </summary>
    private const string ConnectionClose = "The connection is closed by server. This game won't be recorded.";

    /// <summary>
    /// Reads the button's interactable flag, which the lobby turns off once the server is found to
    /// be gone.
    /// </summary>
    private static bool Interactable(string name)
    {
        return GameObject.Find(name).GetComponent<Button>().interactable;
    }

    private static bool Bold(string name)
    {
        return TextOf(name).fontStyle == FontStyle.Bold;
    }

    /// <summary>
    /// A drawn hint is required as well as the scene, so this holds only once the board is on
    /// screen and a move can be clicked.
    /// </summary>
    private static bool InGame(string scene)
    {
        return SceneManager.GetActiveScene().name == scene && FirstHint() != null;
    }

    /// <summary>
    /// The level is the name of a button in the single-play menu, such as Easy, Medium or Hard.
    /// </summary>
    private void StartSingleGame(string level)
    {
        StartLobby();
        Click("SinglePlay");
        Click(level);
        Assert.True(RunUntil(() => InGame("SingleGame")));
    }

    /// <summary>
    /// Clicks the first hint on each of the player's turns (once: a match waits for the server's
    /// board) until the result popup shows.
    /// </summary>
    private static void PlayToResult(float deltaTime = 0.1f)
    {
        // The last square clicked; in a match the board keeps that hint until the server answers,
        // so waiting for a different hint stops the same square being clicked twice.
        string played = null;
        while (true)
        {
            // Up to 60 real seconds for each turn, since a whole computer or server reply can fall
            // inside one wait.
            Assert.True(RunUntil(() => Shown("ResultMessage") || (FirstHint() != null && FirstHint() != played), 60, deltaTime), "the game stalled");
            if (Shown("ResultMessage"))
            {
                return;
            }
            played = FirstHint();
            Click(played);
        }
    }

    [Fact]
    public void LobbyStartUpSignsInAndEnablesTheServerButtons()
    {
        StartServer();
        SceneManager.LoadScene("Main");
        // The progress text is cleared at the end of start-up, so every value seen on each frame
        // is collected to check the intermediate steps afterwards.
        HashSet<string> progress = new HashSet<string>();
        Assert.True(RunUntil(() =>
        {
            progress.Add(TextOf("ProgressText").text);
            return Logged("www result") && TextOf("ProgressText").text == string.Empty;
        }));

        Assert.Contains("Loading (1/9)...", progress);
        Assert.Contains("Loading (8/9)...", progress);
        Assert.Equal("v2.1.2", TextOf("VersionText").text);
        Assert.True(Logged("RemoteConfig configured and ready!"));
        PlayerRepository players = Singleton<PlayerRepository>.Instance;
        // The Firebase user signed in at start-up and the stored player must share one id.
        Assert.Equal(players.User.UserId, players.Player.uid);
        Assert.NotEqual((Color)new Color32(0, 110, 255, 255), players.SurfaceColor1);
        // With the server up and the sign-in answered, both server-backed buttons are enabled and
        // their Off overlays are hidden.
        Assert.True(Interactable("Multiplayer"));
        Assert.True(Interactable("Leaderboard"));
        Assert.False(Shown("MultiplayerOff"));
        Assert.False(Shown("LeaderboardOff"));
    }

    [Fact]
    public void LabelsShowTheirTextAndAnUnknownKeyItsName()
    {
        StartLobby();
        Assert.Equal("Single Player", TextOf("SinglePlayLabel").text);

        GameObject label = new GameObject("FailLabel");
        label.AddComponent<Text>().text = "placeholder";
        // FAIL stands in for a key with no text, so the label is expected to show the key's own
        // name.
        label.AddComponent<LocalizedTextComponent>().key = LocalizationKey.FAIL;
        // Two frames give the new component a chance to run and overwrite the placeholder.
        Frames(2);
        Assert.Equal("FAIL", label.GetComponent<Text>().text);
    }

    [Fact]
    public void SinglePlayRefusesUnhintedSquaresAndTheComputerAnswers()
    {
        StartSingleGame("Medium");
        // The opening offers four legal squares to black.
        Assert.Equal(4, Count('+'));
        Assert.True(Bold("Player1Name"));

        // Surface0 is square (0,0), which is not hinted, so the move is refused, logged with its
        // coordinates and leaves black at 2 stones.
        Click("Surface0");
        Assert.True(Logged("You can't put here! (0,0)"));
        Assert.Equal(2, Count('B'));

        Click(FirstHint());
        Assert.True(Logged("[Sound] putdown"));
        // An opening move places one stone and flips one, so black goes from 2 to 4.
        Assert.Equal(4, Count('B'));
        Assert.Equal("4", TextOf("Player1Score").text);
        // The bold name marks whose turn it is, so the computer now has the move.
        Assert.True(Bold("Player2Name"));

        // Hints reappear only once the computer has replied and the turn is back with the player.
        Assert.True(RunUntil(() => FirstHint() != null));
        Assert.True(Bold("Player1Name"));
        Assert.Equal(Count('W').ToString(), TextOf("Player2Score").text);
        Assert.True(Count('W') >= 2);
    }

    [Fact]
    public void ResultPopupThenRestartAndLobby()
    {
        StartSingleGame("Easy");
        PlayToResult();

        int black = Count('B'), white = Count('W');
        Assert.Equal(black.ToString(), TextOf("Player1ResultScore").text);
        Assert.Equal(white.ToString(), TextOf("Player2ResultScore").text);
        // The message and the sound are both chosen from the final counts, e.g. 40 black to 24
        // white expects "You win" and the win clip.
        string expected = black > white ? "You win" : black < white ? "You lose" : "DRAW";
        Assert.Equal(expected, TextOf("ResultMessage").text);
        Assert.True(Logged("[Sound] " + (black > white ? "win" : black < white ? "lose" : "draw")));

        Click("Restart");
        Assert.False(Shown("ResultMessage"));
        // Restart goes back to the opening: 2 black stones and the 4 opening hints.
        Assert.Equal(2, Count('B'));
        Assert.Equal(4, Count('+'));

        PlayToResult();
        Click("Lobby");
        // Going back to the lobby unloads the game scene, leaving Main as the only scene.
        Assert.True(RunUntil(() => SceneManager.sceneCount == 1));
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuickMatchToItsResultAndARematch()
    {
        StartServer();
        StartLobby();
        Click("Multiplayer");
        // Smaller frames of 0.02 game seconds are used in every match test.
        Assert.True(RunUntil(() => Shown("CancelMatch"), 10, 0.02f));
        Assert.True(RunUntil(() => InGame("MultiplayerGame"), 10, 0.02f));
        Assert.False(Shown("CancelMatch"));
        Assert.Equal(Singleton<PlayerRepository>.Instance.Player.name, TextOf("Player1Name").text);
        Assert.Equal("Computer", TextOf("Player2Name").text);
        // The Elo shown for the black player at the start of the match is expected to be 1200.
        Assert.Equal("1200", TextOf("BlackPlayerElo").text);
        Assert.Equal("15", TextOf("TurnText").text);

        Click(FirstHint());
        // After our move the board holds 5 stones (2 + 2 + 1), so reaching 6 means the server has
        // placed its reply.
        Assert.True(RunUntil(() => Count('B') + Count('W') >= 6, 10, 0.02f), "the server did not answer the move");
        PlayToResult(0.02f);

        Assert.True(RunUntil(() => Logged("ELOES WEEKLY:"), 5, 0.02f));
        // The weekly Elo log line must show the change from 1200 to the value now drawn in
        // EloAllTime, and that value must differ from 1200.
        Assert.True(RunUntil(() => Logged("ELOES WEEKLY:1200 -> " + TextOf("EloAllTime").text), 10, 0.02f));
        Assert.NotEqual("1200", TextOf("EloAllTime").text);

        Click("Restart");
        // A rematch logs a second StartNewGame and draws a fresh opening.
        Assert.True(RunUntil(() => CountLogged("StartNewGame") == 2 && FirstHint() != null, 10, 0.02f));
        Assert.Equal(2, Count('B'));
        Assert.Equal(2, Count('W'));
        // Once the match has restarted, no back-button handler is left registered.
        Assert.False(Singleton<BackButtonComponent>.Instance.HasUniqueBackButton());
    }

    [Fact]
    public void CancelOrBackStopsTheSearch()
    {
        StartServer();
        StartLobby();
        Click("Multiplayer");
        Assert.True(RunUntil(() => Shown("CancelMatch"), 10, 0.02f));
        // Cancelling hides the searching popup, stops the search and removes its back-button
        // handler.
        Click("CancelMatch");
        Assert.False(Shown("CancelMatch"));
        Assert.False(Singleton<NetworkComponent>.Instance.IsFindingMatch);
        Assert.False(Singleton<BackButtonComponent>.Instance.HasUniqueBackButton());

        Click("Multiplayer");
        Assert.True(RunUntil(() => Shown("CancelMatch"), 10, 0.02f));
        // The back key has to act like the cancel button, closing the search and any popup on the
        // next frame.
        UnityHost.PressKey(KeyCode.Escape);
        Frames(1, 0.02f);
        Assert.False(Shown("CancelMatch"));
        Assert.False(Singleton<NetworkComponent>.Instance.IsFindingMatch);
        Assert.False(Shown("Popup"));

        // The server still answers: the game opens once, and the closed popups are not called.
        Assert.True(RunUntil(() => InGame("MultiplayerGame"), 10, 0.02f));
        Frames(10, 0.02f);
        // Main plus a single game scene: the late answer opened the game only once.
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.False(Logged("Exception: "));
    }

    [Fact]
    public void LostServerInAGameAndInTheLobby()
    {
        StartServer();
        StartLobby();
        Click("Multiplayer");
        Assert.True(RunUntil(() => InGame("MultiplayerGame"), 10, 0.02f));
        // Stopping the server mid-match must bring up the closed-connection popup, and Yes leads
        // back to the lobby.
        StopServer();
        Assert.True(RunUntil(() => Shown("Message") && TextOf("Message").text == ConnectionClose, 10, 0.02f));
        Click("Yes");
        Assert.True(RunUntil(() => SceneManager.sceneCount == 1, 10, 0.02f));

        StartServer();
        Click("Multiplayer");
        Assert.True(RunUntil(() => Shown("CancelMatch"), 10, 0.02f));
        // Losing the server during a search shows the maintenance text, closes the search and
        // disables the Multiplayer button.
        StopServer();
        Assert.True(RunUntil(() => Shown("Message") && TextOf("Message").text == ServerFail, 10, 0.02f));
        Assert.False(Shown("CancelMatch"));
        Assert.False(Interactable("Multiplayer"));
        Assert.True(Shown("MultiplayerOff"));
    }

    [Fact]
    public void BackKeyInTheGameAndTheLobby()
    {
        bool quit = false;
        // The quitting event is the only sign that the application exit was requested.
        Application.quitting += () => quit = true;
        StartSingleGame("Easy");

        // In a game the back key asks for resignation, and a second press while the popup is open
        // closes it without leaving the scene.
        UnityHost.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Equal("Are you sure you want to resign this game?", TextOf("Message").text);
        Click("No");
        Assert.False(Shown("Popup"));
        UnityHost.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.True(Shown("Popup"));
        UnityHost.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.False(Shown("Popup"));
        Assert.Equal("SingleGame", SceneManager.GetActiveScene().name);

        // Answering Yes to the resign question returns to the lobby.
        UnityHost.PressKey(KeyCode.Escape);
        Frames(1);
        Click("Yes");
        Assert.True(RunUntil(() => SceneManager.sceneCount == 1));

        // In the lobby the back key asks whether to quit, and the quitting event fires only after
        // Yes.
        UnityHost.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Equal("Are you sure you want to terminate this application?", TextOf("Message").text);
        Assert.False(quit);
        Click("Yes");
        Assert.True(quit);
    }

    [Fact]
    public void FacebookLoginSignsInToFirebase()
    {
        StartLobby();
        Click("Facebook");
        Assert.True(RunUntil(() => Logged("User signed in successfully")));
        Assert.True(Logged("permissions : email"));
        // After a successful sign-in the Facebook button is no longer shown.
        Assert.False(Shown("Facebook"));
    }

    [Fact]
    public void PushTokenAndMessagesAreLogged()
    {
        StartLobby();
        Assert.True(Logged("Received Registration Token: "));
        // Delivering a message from a named sender must log that sender's name.
        FirebaseMessaging.Deliver("push-sender");
        Assert.True(Logged("Received a new message from: push-sender"));
    }

    [Fact]
    public void LeaderboardRowAndLobbyButtons()
    {
        GameObject row = new GameObject("Row");
        LeaderboardItem item = row.AddComponent<LeaderboardItem>();
        item.rank = new GameObject("Rank").AddComponent<Text>();
        item.nickname = new GameObject("Nickname").AddComponent<Text>();
        item.score = new GameObject("Score").AddComponent<Text>();
        // Each ranker field is written to its own text as a string, e.g. rank 3 becomes "3".
        item.SetRanker(new Ranker { rank = 3, nickname = "neo", score = 2048 });
        Assert.Equal(new[] { "3", "neo", "2048" }, new[] { item.rank.text, item.nickname.text, item.score.text });

        StartServer();
        StartLobby();
        Click("Leaderboard");
        Click("Profile");
        // These two lobby buttons are checked only through their debug log lines.
        Assert.True(Logged("[Debug] Leaderboard clicked"));
        Assert.True(Logged("[Debug] Profile clicked"));
    }

    [Fact]
    public void AutomationRequestsDuringAGame()
    {
        StartSingleGame("Hard");
        // Automation requests go through Commands.Tas, which takes a number, an action name and
        // optional parameters and returns the reply as a string.
        Assert.Contains("\"gameState\"", Commands.Tas(0, "GetRegisteredReceiver"));
        Assert.Equal("SingleGame", Commands.Tas(0, "GetScene"));
        Assert.Contains("\"name\":\"Back\"", Commands.Tas(0, "GetGameObjectListByName", "Back"));
        Assert.Contains("GameSceneManager", Commands.Tas(2, "GetAllComponentTypes"));

        string state = Commands.Tas(1, "gameState");
        Assert.Contains("\"black\":\"2\"", state);
        Assert.Contains("\"myTurn\":\"true\"", state);
        // putRandom plays one legal move for black, so the count rises from 2 to 4 as with a
        // click.
        Assert.Contains("SUCCESS", Commands.Tas(1, "putRandom"));
        Assert.Equal(4, Count('B'));

        // An action with no registered receiver gets a reply with code 1.
        Assert.Contains("\"code\":1", Commands.Tas(3, "noSuchAction"));
        Assert.Equal("False", Commands.Tas(4, "running"));

        // Registering says so, and an async receiver that throws still ends with a result.
        Assert.True(TasSDK.RegisterReceiver("probe", parameters => TasResult.SUCCESS));
        // An async receiver is registered as a coroutine, so its exception only arises while the
        // host runs frames.
        Assert.True(TasInternal.GetInstance().RegisterDelegate<TasAsyncMessageReceiver>("failing", Failing));
        Task<string> started = TasService.Request(3, "failing", key: 7);
        Assert.True(RunUntil(() => started.IsCompleted && Logged("[TAS] async result"), 5));
        // Although the receiver threw, the request still ends with a reply carrying code 0, and
        // the exception's message is logged.
        Assert.Contains("\"code\":0", started.Result);
        Assert.True(Logged("the receiver failed"));
        // After the failure, "running" answers False for the same key.
        Task<string> running = TasService.Request(4, "running", key: 7);
        Assert.True(RunUntil(() => running.IsCompleted, 5));
        Assert.Equal("False", running.Result);
    }

    /// <summary>
    /// Yielding once first moves the throw to a later step of the coroutine instead of the call
    /// that starts it.
    /// </summary>
    private static IEnumerator Failing(long key, string parameters)
    {
        yield return null;
        throw new InvalidOperationException("the receiver failed");
    }

    [Fact]
    public void SoundEffectsPlayTheirClips()
    {
        StartLobby();
        foreach (SoundManager.SoundType type in new[] { SoundManager.SoundType.PUTDOWN, SoundManager.SoundType.WIN, SoundManager.SoundType.LOSE, SoundManager.SoundType.DRAW })
        {
            SoundManager.Instance.Play(type);
        }
        // Each sound type logs its own clip exactly once.
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { "putdown", "win", "lose", "draw" }.Select(clip => CountLogged("[Sound] " + clip)));
    }
}
