/*
 * Runs the lobby's startup as a chain of coroutines kept in a queue. Start enqueues every
 * initialization step and starts only the first; each step then starts the next by dequeuing it
 * when it ends, so the steps run strictly one after another. Every step begins with PerformStep,
 * which advances the shared progress bar and label. Firebase steps are queued only when the
 * dependency check passes, and their order matters: anonymous auth must come before server
 * sign-in, and the remote config defaults must be set before localization reads its language keys.
 * Both lobby buttons start disabled, and AfterSignIn, reached only after a successful server
 * sign-in, turns the leaderboard back on.
 */
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.Messaging;
using Firebase.RemoteConfig;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class LobbyInitializer : MonoBehaviour
{
    /// <summary>
    /// Shown in versionText at Start.
    /// </summary>
    private const string BUNDLE_VERSION = "v2.1.2";
    public Image _progressBar;
    public Text progressText;
    public Text versionText;
    public Image leaderBoardOffImage;
    public Button multiplayerButton;
    public Button leaderboardButton;
    public Button facebookLoginButton;
    public Image multiPlayOffImage;
    public GameObject lobbyPanel;
    /// <summary>
    /// Progress fraction from 0 to 1; PerformStep adds step to it each time a queued coroutine
    /// begins.
    /// </summary>
    private float currentStep = 0f;
    /// <summary>
    /// Fraction each step adds, 1/totalStep: nine queued steps with Firebase available give about
    /// 0.111 each, and five steps without Firebase give 0.2.
    /// </summary>
    private float step;
    private int totalStep;
    private const float waitTime = 1f;
    /// <summary>
    /// Shared by the whole chain: each running step dequeues and starts its successor. Dequeue
    /// throws on an empty queue, and InitializeFinish, the last entry, is the only step that
    /// dequeues nothing.
    /// </summary>
    private Queue<IEnumerator> corutines = new Queue<IEnumerator>();
    /// <summary>
    /// Starts pessimistic; Start overwrites it with the real result of the dependency check.
    /// </summary>
    private Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

    void Awake()
    {
        Debug.Log("[Debug] LobbyInitializer Awaken!");
        Debug.Log("[Debug] Localization System Language:"+Application.systemLanguage);
    }

    void Start()
    {
        versionText.text = BUNDLE_VERSION;

        corutines.Enqueue(InitializeFacebookSDK());
        // When this check fails, no Firebase steps are queued and the chain runs Facebook, TAS,
        // localization, sign-in and finish, five steps in all.
        dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus == Firebase.DependencyStatus.Available)
        {
            corutines.Enqueue(InitializeFirebaseAuth());
            corutines.Enqueue(InitializeFirebaseAnalytics());
            corutines.Enqueue(InitializeFirebaseMessaging());
            corutines.Enqueue(InitializeFirebaseRemoteConfig());
        }
        else
        {
            Debug.LogError(System.String.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
        }
        corutines.Enqueue(InitializeTAS());
        corutines.Enqueue(InitializeLocalizedTextComponent());
        corutines.Enqueue(InitializeSignIn());
        corutines.Enqueue(InitializeFinish());

        // Counted after every enqueue, so the progress covers exactly the steps that were queued.
        totalStep = corutines.Count;
        step = 1f / totalStep;
        // Kept off while loading; AfterSignIn and EnableMultiplayerButton are what turn them back
        // on.
        multiplayerButton.interactable = false;
        leaderboardButton.interactable = false;

        // Only the first step is started here; each later step is started by the one before it.
        StartCoroutine(corutines.Dequeue());
    }

    private IEnumerator InitializeFacebookSDK()
    {
        PerformStep();

        if (!FB.IsInitialized)
        {
            // Initialization completes asynchronously in OnFacebookSDKInit; the chain does not
            // wait for it and moves on after one frame.
            FB.Init(this.OnFacebookSDKInit, this.OnFacebookSDKHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }
        // One frame passes before the next step starts, so each step begins on a fresh frame.
        yield return null;
        StartCoroutine(corutines.Dequeue());
    }

    private IEnumerator InitializeFirebaseSDK()
    {
        PerformStep();

        yield return null;
        StartCoroutine(corutines.Dequeue());
    }

    private IEnumerator InitializeFirebaseAnalytics()
    {
        PerformStep();

        // Enables collection, then records one app-open event each time the lobby starts.
        Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventAppOpen);

        yield return null;
        StartCoroutine(corutines.Dequeue());
    }

    private IEnumerator InitializeFirebaseMessaging()
    {
        PerformStep();

        // These are static events, so OnDestroy removes the handlers to stop callbacks reaching a
        // destroyed lobby.
        Firebase.Messaging.FirebaseMessaging.TokenReceived += OnFirebaseMessagingTokenReceived;
        Firebase.Messaging.FirebaseMessaging.MessageReceived += OnFirebaseMessagingMessageReceived;

        yield return null;
        StartCoroutine(corutines.Dequeue());
    }

    private IEnumerator InitializeFirebaseRemoteConfig()
    {
        PerformStep();

        // These are the values that are used if we haven't fetched data from the
        // server
        // yet, or if we ask for values that the server doesn't have:
        System.Collections.Generic.Dictionary<string, System.Object> defaults =
          new System.Collections.Generic.Dictionary<string, System.Object>();
        // Sign-in builds its URL from server_protocol and server_host; localization reads
        // support_language and the matching language_set_ key.
        defaults.Add("server_protocol", "https");
        defaults.Add("server_host", "203.0.113.10");
        defaults.Add("pvp_port", 59786);
        defaults.Add("support_language", "English");

        defaults.Add("language_set_english", "{\"items\":[{\"k\":\"YES\",\"v\":\"YES\"},{\"k\":\"NO\",\"v\":\"NO\"},{\"k\":\"CANCEL\",\"v\":\"Cancel\"},{\"k\":\"NOTICE\",\"v\":\"notice\"},{\"k\":\"COMPUTER\",\"v\":\"Computer\"},{\"k\":\"GUEST\",\"v\":\"guest\"},{\"k\":\"EXIT\",\"v\":\"exit\"},{\"k\":\"RETRY\",\"v\":\"retry\"},{\"k\":\"RESIGN\",\"v\":\"Resign\"},{\"k\":\"RESTART\",\"v\":\"Restart\"},{\"k\":\"HOME\",\"v\":\"home\"},{\"k\":\"LOBBY_MENU_SINGLEPLAYER\",\"v\":\"Single Player\"},{\"k\":\"LOBBY_MENU_MULTIPLAYER\",\"v\":\"Multiplayer\"},{\"k\":\"LOBBY_MENU_LEADERBOARD\",\"v\":\"Leaderboard\"},{\"k\":\"LOBBY_MENU_PROFILE\",\"v\":\"Profile\"},{\"k\":\"LEVEL_EASY\",\"v\":\"Easy\"},{\"k\":\"LEVEL_MEDIUM\",\"v\":\"Medium\"},{\"k\":\"LEVEL_HARD\",\"v\":\"Hard\"},{\"k\":\"GAME_WIN\",\"v\":\"You win\"},{\"k\":\"GAME_LOSE\",\"v\":\"You lose\"},{\"k\":\"GAME_DRAW\",\"v\":\"DRAW\"},{\"k\":\"POPUP_RESIGN\",\"v\":\"Are you sure you want to resign this game?\"},{\"k\":\"POPUP_APPLICATION_EXIT\",\"v\":\"Are you sure you want to terminate this application?\"},{\"k\":\"YOU\",\"v\":\"You\"},{\"k\":\"OPPONENT\",\"v\":\"Opponent\"},{\"k\":\"SERVER_FAIL\",\"v\":\"Server is under maintenance. Try later please.\"},{\"k\":\"CONNECTION_CLOSE\",\"v\":\"The connection is closed by server. This game won't be recorded.\"},{\"k\":\"OK\",\"v\":\"OK\"}]}");
        
        FirebaseRemoteConfig.SetDefaults(defaults);

        // A zero cache expiration asks for fresh values on every start instead of reusing cached
        // ones.
        Task fetchTask =
        FirebaseRemoteConfig.FetchAsync(System.TimeSpan.Zero);
        // Runs whenever the fetch finishes; the coroutine does not wait for it, so the
        // continuation only logs the outcome and, on success, activates the fetched values.
        fetchTask.ContinueWith(_ => {
            if (fetchTask.IsCanceled)
            {
                Debug.Log("Fetch canceled.");
            }
            else if (fetchTask.IsFaulted)
            {
                Debug.Log("Fetch encountered an error.");
            }
            else if (fetchTask.IsCompleted)
            {
                Debug.Log("Fetch completed successfully!");
            }

            var info = FirebaseRemoteConfig.Info;
            switch (info.LastFetchStatus)
            {
                case LastFetchStatus.Success:
                    // Fetched values become visible to GetValue only after activation; until then
                    // the defaults above are returned.
                    FirebaseRemoteConfig.ActivateFetched();
                    Debug.Log(System.String.Format("Remote data loaded and ready (last fetch time {0}).",
                          info.FetchTime));
                    break;
                case LastFetchStatus.Failure:
                    switch (info.LastFetchFailureReason)
                    {
                        case FetchFailureReason.Error:
                            Debug.Log("Fetch failed for unknown reason");
                            break;
                        case FetchFailureReason.Throttled:
                            Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                            break;
                    }
                    break;
                case LastFetchStatus.Pending:
                    Debug.Log("Latest Fetch call still pending.");
                    break;
            }
        });

        // Only one frame passes before moving on, so later steps read whatever values are active
        // at that moment: the defaults, unless activation has already happened.
        yield return null;
        
        foreach (var k in FirebaseRemoteConfig.Keys)
        {
            Debug.Log("Loaded Firebase K:"+k);
        }
        Debug.Log("RemoteConfig configured and ready!");

        StartCoroutine(corutines.Dequeue());
    }

    /// <summary>
    /// Initializes the TAS.
    /// </summary>
    private IEnumerator InitializeTAS()
    {
        PerformStep();

        TasSDK.Init();

        yield return null;
        StartCoroutine(corutines.Dequeue());
    }

    /// <summary>
    /// Initializes the localized text component.
    /// </summary>
    private IEnumerator InitializeLocalizedTextComponent()
    {
        PerformStep();

        // Splits the comma-separated list and compares each name case-insensitively with the
        // system language name. For example, "English,Korean" on a Korean system loads
        // language_set_korean. With the default "English", only English matches.
        var supportLanguages = FirebaseRemoteConfig.GetValue("support_language").StringValue.Split(new char[] { ',' });
        var languages = supportLanguages.GetEnumerator();
        var supportedLanguage = false;
        while (languages.MoveNext())
        {
            if (languages.Current.ToString().ToLower().Equals(Application.systemLanguage.ToString().ToLower()))
            {
                supportedLanguage = true;
                break;
            }
            // One frame is yielded for each entry that does not match.
            yield return null;
        }

        if (supportedLanguage)
        {
            Singleton<LocalizationManager>.Instance.LoadLocalizedText(FirebaseRemoteConfig.GetValue("language_set_" + Application.systemLanguage.ToString().ToLower()).StringValue);
        }
        else
        {
            // An unsupported system language falls back to the English set.
            Singleton<LocalizationManager>.Instance.LoadLocalizedText(FirebaseRemoteConfig.GetValue("language_set_english").StringValue);
        }

        // Later steps wait until the manager reports that the text is loaded.
        while (!Singleton<LocalizationManager>.Instance.IsReady)
        {
            yield return null;
        }

        StartCoroutine(corutines.Dequeue());
    }

    /// <summary>
    /// Signs in to Firebase anonymously.
    /// </summary>
    private IEnumerator InitializeFirebaseAuth()
    {
        PerformStep();

        var auth = FirebaseAuth.DefaultInstance;

        // Sign-in starts only after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();

        var task = auth.SignInAnonymouslyAsync();
        // The task is polled once per frame, so its result is handled inside the coroutine.
        while (!task.IsCompleted)
        {
            yield return null;
        }

        // A failed or cancelled sign-in leaves no user, and InitializeSignIn then skips the server.
        var user = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
        Singleton<PlayerRepository>.Instance.User = user;

        if (user != null)
        {
            Debug.Log("[Debug] FirebaseUser ID:" + user.UserId + " Name:" + user.DisplayName + " Email:" + user.Email + " Photo:" + user.PhotoUrl);
        }

        StartCoroutine(corutines.Dequeue());
    }

    private IEnumerator InitializeSignIn()
    {
        PerformStep();

        yield return new WaitForEndOfFrame();

        if (Singleton<PlayerRepository>.Instance.User != null)
        {
            // false asks for the current ID token without forcing a refresh.
            var tokenTask = Singleton<PlayerRepository>.Instance.User.TokenAsync(false);
            while (!tokenTask.IsCompleted)
            {
                yield return null;
            }
            // The standard-time zone name, not an offset, is sent to the server.
            string timeZone = System.TimeZone.CurrentTimeZone.StandardName;
            Singleton<PlayerRepository>.Instance.Token = tokenTask.Status == TaskStatus.RanToCompletion ? tokenTask.Result : null;
            Debug.Log("[Debug] FirebaseUser Token received:" + (Singleton<PlayerRepository>.Instance.Token != null));
            if (Singleton<PlayerRepository>.Instance.Token != null)
            {
                Debug.Log("[Debug] Trying to sign in - " + FirebaseRemoteConfig.GetValue("server_host").StringValue);

                string url = FirebaseRemoteConfig.GetValue("server_protocol").StringValue + "://" + FirebaseRemoteConfig.GetValue("server_host").StringValue + "/signin";
                string payload = "{\"uid\":\"" + Singleton<PlayerRepository>.Instance.User.UserId + "\",\"token\":\"" + Singleton<PlayerRepository>.Instance.Token + "\",\"timezone\":\"" + timeZone + "\"}";
                byte[] data = Encoding.UTF8.GetBytes(payload);
                Dictionary<string, string> header = new Dictionary<string, string>(2);
                header.Add("Content-Type", "application/json");
                header.Add("Content-Length", data.Length.ToString());

                // Passing a body makes WWW send a POST, and yielding it resumes the coroutine when
                // the request finishes.
                WWW www = new WWW(url, data, header);
                yield return www;
                // Only a finished request with no error is parsed; on failure the lobby buttons
                // are left as Start set them.
                if (www.isDone && www.error == null)
                {
                    Debug.Log("[Debug] www result: " + www.text);
                    SignInResDto signInRes = SignInResDto.CreateFromJSON(www.text);
                    AfterSignIn(signInRes);
                }
                else
                {
                    Debug.Log("[Debug] www error : " + www.error);
                }
                www.Dispose();
            }
        }
        // The chain continues whether or not sign-in succeeded, so a missing user, a missing token
        // or a failed request still leads on to InitializeFinish.
        StartCoroutine(corutines.Dequeue());
    }

    /// <summary>
    /// Stores the server's player data in PlayerRepository and unlocks the leaderboard. A cell
    /// color is applied only when its string has more than five characters, such as "FF8000";
    /// otherwise the repository keeps its existing color.
    /// </summary>
    internal void AfterSignIn(SignInResDto res)
    {
        Player p = new Player();
        p.uid = res.uid;
        p.name = res.name;
        p.country = res.country;
        Singleton<PlayerRepository>.Instance.Player = p;

        if ( res.cellColor1 != null && res.cellColor1.Length > 5 ) {
             Singleton<PlayerRepository>.Instance.SurfaceColor1 = hexToColor(res.cellColor1);   
        }
        if ( res.cellColor2 != null && res.cellColor2.Length > 5 ) {
            Singleton<PlayerRepository>.Instance.SurfaceColor2 = hexToColor(res.cellColor2);
        }

        leaderBoardOffImage.gameObject.SetActive(false);
        leaderboardButton.interactable = true;
        multiPlayOffImage.gameObject.SetActive(!enabled);
        multiplayerButton.interactable = enabled;
    }

    /// <summary>
    /// The off overlay is shown exactly when the button is not interactable.
    /// </summary>
    internal void EnableMultiplayerButton(bool enabled)
    {
        multiPlayOffImage.gameObject.SetActive(!enabled);
        multiplayerButton.interactable = enabled;
    }

    /// <summary>
    /// Last queued step: it resets the progress bar, clears the label and starts nothing after
    /// itself.
    /// </summary>
    private IEnumerator InitializeFinish()
    {
        PerformStep();

        yield return new WaitForEndOfFrame();
        currentStep = 0f;
        _progressBar.fillAmount = 0f;
        progressText.text = string.Empty;
    }

    /// <summary>
    /// Example with nine steps: the third call sets currentStep to about 0.333, fills a third of
    /// the bar and shows about "Loading (3/9)...". The count is a float product, so its printed
    /// form may not be a whole number.
    /// </summary>
    void PerformStep()
    {
        currentStep += step;
        progressText.text = string.Format("Loading ({0}/{1})...", currentStep * totalStep, totalStep);
        _progressBar.fillAmount = currentStep;
    }

    /// <summary>
    /// Removes the static handlers added in InitializeFirebaseMessaging so they no longer target
    /// this object once it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        Firebase.Messaging.FirebaseMessaging.TokenReceived -= OnFirebaseMessagingTokenReceived;
        Firebase.Messaging.FirebaseMessaging.MessageReceived -= OnFirebaseMessagingMessageReceived;
    }

    public void OnFirebaseMessagingTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token: " + token.Token);
    }

    public void OnFirebaseMessagingMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message from: " + e.Message.From);
    }

    /// <summary>
    /// Parses "RRGGBB" or "RRGGBBAA" into a Color32, opaque unless alpha is given, after removing
    /// "0x" and "#". For example, "#FF8000" becomes "FF8000" and gives r 255, g 128, b 0, a 255,
    /// while "FF800080" also sets a to 128. Fewer than six digits makes Substring throw, and any
    /// length other than 8 ignores digits past the sixth.
    /// </summary>
    private static Color hexToColor(string hex)
    {
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// Called by FB.Init when it finishes; the login button is shown only when the SDK is
    /// initialized and no user is logged in.
    /// </summary>
    private void OnFacebookSDKInit()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            if (!FB.IsLoggedIn)
            {
                facebookLoginButton.gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Pauses game time while the Facebook SDK hides the game and resumes it when the game is shown
    /// again.
    /// </summary>
    private void OnFacebookSDKHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
}
