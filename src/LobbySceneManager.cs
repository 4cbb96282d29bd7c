/*
 * Drives the lobby screen by routing the hardware back key, opening the single-player level popup,
 * starting matchmaking through the shared NetworkComponent singleton, and signing in with Facebook
 * and then Firebase. Both game modes load their scene additively, make it active, find a root
 * object named "Root" and hand game setup to that scene's manager, mirroring load progress into
 * _progressBar. Matchmaking is event-driven: OnClickMatch wires handlers and then connects,
 * OnMatchWait shows a finding popup, OnMatchFound loads the multiplayer scene, and OnDisconnected
 * disables the multiplayer button. As the root back-button target, the lobby asks to confirm exit
 * and quits on yes.
 */
using System.Collections;
using System.Collections.Generic;
using com.obvovan.reversi.protocol;
using Facebook.Unity;
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.RemoteConfig;
using Reversi.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbySceneManager : MonoBehaviour, IBackButtonApplicable {

    public Canvas _canvas;
    public Image _progressBar;
    public GameObject _singlePlayLevelChoicePopup;

    public Button multiplayerButton;
    public Image multiPlayOffImage;
    public Button facebookLoginButton;

    public void Awake() { 
        // Registers this lobby as the root back-button component on the shared
        // BackButtonComponent, which the final branch of OnBackPressed hands the key to.
        Singleton<BackButtonComponent>.Instance.RootBackButtonComponent = this;
        SceneManager.activeSceneChanged += (s1, s2) => {
            Debug.Log("[Debug] ActiveSceneChanged: " + s1.name + " -> " + s2.name);
            // Finding match 팝업이 내려가지지 않는 버그를 수정
            if (s2.name.Equals("Main") && !Singleton<NetworkComponent>.Instance.IsFindingMatch) {
                // GetComponentInChildren skips inactive objects by default, so only an active
                // popup under the canvas is found here.
                FindingMatchPopup popup = _canvas.GetComponentInChildren<FindingMatchPopup>();
                if (popup != null) {
                    popup.DestroyWithoutDisconnect();
                }
            }
        };
    }

    public void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            OnBackPressed();
        }
    }

    /// <summary>
    /// Checks run in a fixed order: the level popup, then a registered unique back handler, then
    /// the general trigger; each earlier branch returns so one press does only one thing.
    /// </summary>
    private void OnBackPressed() {
        // 하드웨어 백 버튼을 누를 때 어떤 팝업이 열려 있어도 팝업을 우선적으로 내린다.
        if (_singlePlayLevelChoicePopup.activeInHierarchy) {
            _singlePlayLevelChoicePopup.SetActive(false);
            return;
        }

        if (Singleton<BackButtonComponent>.Instance.HasUniqueBackButton()) {
            Singleton<BackButtonComponent>.Instance.ProccedBackButtonEffect();
            return;
        }

        Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        Debug.Log("OnBackPressed : ActiveScene - " + scene.name);
        Singleton<BackButtonComponent>.Instance.TriggerBackButtonPressed();
    }

    public void OnClickSinglePlay() {
        _singlePlayLevelChoicePopup.SetActive(true);
    }

    private void DisableMultiplayerButton() {
        multiPlayOffImage.gameObject.SetActive(true);
        multiplayerButton.interactable = false;
    }

    private void EnableMultiplayerButton() {
        multiPlayOffImage.gameObject.SetActive(false);
        multiplayerButton.interactable = true;
    }

    public void OnClickMatch() {
        Debug.Log("Match clicked");
        // Guard against a second click during a search, which would otherwise reconnect and rewire
        // handlers.
        if (Singleton<NetworkComponent>.Instance.IsFindingMatch) {
            Debug.Log("Already finding a match...");
            return;
        }
        // Each handler is removed before it is added, so repeated clicks leave one of each.
        // OnDisconnected is assigned, so it only ever holds one handler.
        Singleton<NetworkComponent>.Instance.OnMatchFound -= NetworkComponent_OnMatchFound;
        Singleton<NetworkComponent>.Instance.OnMatchFound += NetworkComponent_OnMatchFound;
        Singleton<NetworkComponent>.Instance.OnMatchWait -= NetworkComponent_OnMatchWait;
        Singleton<NetworkComponent>.Instance.OnMatchWait += NetworkComponent_OnMatchWait;
        Singleton<NetworkComponent>.Instance.OnDisconnected = NetworkComponent_OnDisconnect;
        Singleton<NetworkComponent>.Instance.OnConnected -= NetworkComponent_OnConnected;
        Singleton<NetworkComponent>.Instance.OnConnected += NetworkComponent_OnConnected;
        // Handlers are wired before Connect so events raised while connecting are caught; the host
        // is read from the Remote Config key "server_host".
        Singleton<NetworkComponent>.Instance.Connect(FirebaseRemoteConfig.GetValue("server_host").StringValue);
    }

    public void OnClickFacebookContinueWith() {
        List<string> permissions = new List<string> {"public_profile", "email"};
        FB.LogInWithReadPermissions(permissions, result => {
            // The callback runs when the login dialog closes; a false FB.IsLoggedIn covers both
            // cancel and failure, and both are logged as a cancel.
            if (FB.IsLoggedIn) {
                AccessToken aToken = AccessToken.CurrentAccessToken;
                Debug.LogFormat("Facebook UserID: {0}", aToken.UserId);
                foreach(string perm in aToken.Permissions) {
                    Debug.LogFormat("permissions : {0}", perm);
                }
                // The button is hidden once Facebook login succeeds, before the Firebase result is
                // known; a Firebase failure below only logs and does not bring it back.
                facebookLoginButton.gameObject.SetActive(false);

                Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
                Firebase.Auth.Credential credential = Firebase.Auth.FacebookAuthProvider.GetCredential(aToken.TokenString);

                auth.SignInWithCredentialAsync(credential).ContinueWith(task => {
                    // Canceled and faulted tasks both end with an error log, so only a completed
                    // task reaches task.Result.
                    if (task.IsCanceled) {
                        Debug.LogError("SignInWithCredentialAsync was canceled.");
                        return;
                    }
                    if (task.IsFaulted) {
                        Debug.LogError("SignInWithCredentialAsync encountered an error: " + task.Exception);
                        return;
                    }
                    FirebaseUser newUser = task.Result;
                    Debug.LogFormat("User signed in successfully: {0} ({1})", newUser.DisplayName, newUser.UserId);
                });
            } else {
                Debug.Log("User cancelled login");
            }
        });
    }

    private void NetworkComponent_OnConnected() {
        Debug.Log("[Debug] OnConnected!");
    }

    public void NetworkComponent_OnMatchWait() {
		// The prefab is loaded from Resources and parented under the canvas; passing false keeps
		// its local layout instead of its world position.
		Instantiate(Resources.Load("MatchFindingPopup") as GameObject, _canvas.transform, false);
	}

    public void NetworkComponent_OnMatchFound(Stone[,] board, bool myTurn, com.obvovan.reversi.protocol.Player me, com.obvovan.reversi.protocol.Player opponent) {
        // EnableMultiplayerButton restores the button in case an earlier disconnect disabled it;
        // clearing OnDisconnected stops a later drop from showing this lobby's server-fail popup.
        StartCoroutine(LoadMultiplayerScene(board, myTurn, me, opponent));
        EnableMultiplayerButton();
        Singleton<NetworkComponent>.Instance.OnDisconnected = null;
    }

    public void NetworkComponent_OnDisconnect() {
        // Disables multiplayer, removes any finding popup, shows a localized notice whose OK does
        // nothing, then clears OnDisconnected so this runs at most once per OnClickMatch.
        DisableMultiplayerButton();
        FindingMatchPopup popup = _canvas.GetComponentInChildren<FindingMatchPopup>();
        if (popup != null) {
            popup.DestroyWithoutDisconnect();
        }
        PopupPanel.OpenPopup(_canvas, Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.NOTICE), Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.SERVER_FAIL),
        Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.OK), () => { });
        Singleton<NetworkComponent>.Instance.OnDisconnected = null;
    }

    IEnumerator LoadMultiplayerScene(Stone[,] board, bool myTurn, com.obvovan.reversi.protocol.Player me, com.obvovan.reversi.protocol.Player opponent) {
        // Additive loading keeps the lobby scene alive beneath the game; the WaitWhile predicate
        // runs every frame, copying progress into the bar until loading is done.
        AsyncOperation sceneLoading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Assets/Reversi/Scene/MultiplayerGame.unity", LoadSceneMode.Additive);
        yield return new WaitWhile(() => {
            _progressBar.fillAmount = sceneLoading.progress;
            return !sceneLoading.isDone;
        }); 

        // The multiplayer scene is looked up by name, while the single-play path takes the last
        // loaded scene instead.
        Scene scene = SceneManager.GetSceneByName("MultiplayerGame");
        SceneManager.SetActiveScene(scene);
        GameObject gameObjectRoot = null;
        GameObject[] rootObjects = scene.GetRootGameObjects();
        // Only the first root object named "Root" is used; if none exists no game starts, though
        // the bar is still reset.
        for (var i = 0; i < rootObjects.Length; i++) {
            GameObject go = rootObjects[i];
            Debug.Log(go.name);
            if ("Root".Equals(go.name)) {
                gameObjectRoot = go;
                break;
            }
        }

        if (gameObjectRoot != null) {
            // 선공에게 흑을 배정한다.
            MultiPlayGameSceneManager sceneManager = gameObjectRoot.GetComponent<MultiPlayGameSceneManager>();
            // For example, myTurn true gives BLACK and myTurn false gives WHITE.
            Stone myStone = Stone.BLACK;
            if (!myTurn) {
                myStone = Stone.WHITE;
            }
            // Initialize runs before StartNewGame so the game manager is set up before it receives
            // the board and players.
            sceneManager.Initialize();
            sceneManager.StartNewGame(board, myTurn, myStone, me, opponent);
        }
        // Resets the bar so the next load starts from an empty fill.
        _progressBar.fillAmount = 0;
    }

    public void OnClickLeaderboard() {
        Debug.Log("[Debug] Leaderboard clicked");
    }

    public void OnClickProfile() {
        Debug.Log("[Debug] Profile clicked");
    }

    /// <summary>
    /// Started by name from the three level buttons, each passing its EvaluationLevel.
    /// </summary>
    IEnumerator _OnClickSinglePlay(EvaluationLevel level) {
        Debug.Log("[Debug] OnclickSinglePlay Level:" + level);
        CloseSinglePlayLevelChoicePopup();

        // Unique back button applicable을 비운다.
        Singleton<BackButtonComponent>.Instance.ClearUniqueBackButtonApplicable();

        // Finding match popup 만 남겨놓기
		FindingMatchPopup topPopup = _canvas.GetComponentInChildren<FindingMatchPopup>();
		// When a search is running, the popup is removed with DestroyKeepFindingMatch so
		// matchmaking continues behind the single-player game.
		if (topPopup != null && Singleton<NetworkComponent>.Instance.IsFindingMatch) {
			topPopup.DestroyKeepFindingMatch();
		}

        AsyncOperation sceneLoading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Assets/Reversi/Scene/SingleGame.unity", LoadSceneMode.Additive);
        yield return new WaitWhile(() => {
            _progressBar.fillAmount = sceneLoading.progress;
            return !sceneLoading.isDone;
        }); 
        // The scene at sceneCount - 1 is treated as the one just loaded additively.
        Scene scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        SceneManager.SetActiveScene(scene);
        GameObject gameObjectRoot = null;
        GameObject[] rootObjects = scene.GetRootGameObjects();
        for (var i = 0; i < rootObjects.Length; i++) {
            GameObject go = rootObjects[i];
            if ("Root".Equals(go.name)) {
                gameObjectRoot = go;
                break;
            }
        }
        if (gameObjectRoot != null) {
            SinglePlayGameSceneManager sceneManager = gameObjectRoot.GetComponent<SinglePlayGameSceneManager>();
            // The level is assigned before Initialize so setup already sees the chosen difficulty.
            sceneManager.EvaluationLevel = level;
            sceneManager.Initialize();
            sceneManager.StartNewGame(8);
        }
        _progressBar.fillAmount = 0;
    }

    public void OnClickSinglePlayLevelPopupEasy() {
        // String-based StartCoroutine finds the coroutine by its method name and passes one
        // argument, so renaming _OnClickSinglePlay breaks these calls without a compile error.
        StartCoroutine("_OnClickSinglePlay", EvaluationLevel.EASY);
    }

    public void OnClickSinglePlayLevelPopupMedium() {
        StartCoroutine("_OnClickSinglePlay", EvaluationLevel.MEDIUM);
    }

    public void OnClickSinglePlayLevelPopupHard() {
        StartCoroutine("_OnClickSinglePlay", EvaluationLevel.HARD);
    }

    public void CloseSinglePlayLevelChoicePopup() {
        _singlePlayLevelChoicePopup.SetActive(false);
    }

    public void BeforeBackButtonEffect() {
        // Asks for exit confirmation; YES continues to ProccedBackButtonEffect, and NO runs an
        // empty handler, so nothing else happens.
        PopupPanel.OpenPopup(_canvas,
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.EXIT),
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.POPUP_APPLICATION_EXIT),
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.YES), 
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.NO),
            () => {
                Singleton<BackButtonComponent>.Instance.ProccedBackButtonEffect();
            },
            () => {
                // handle no 
            });
    }

    public void ApplyBackButtonEffect() {
        // Application.Quit ends the player; in the Unity Editor it has no effect.
        Application.Quit();
    }
}
