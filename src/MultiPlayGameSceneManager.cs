/*
 * Runs a networked reversi match on top of the shared game scene. The local player's moves are
 * encoded as FlatBuffers requests and sent through the NetworkComponent singleton, and boards that
 * arrive from the server replace the local state instead of being computed here. Initialize must
 * run first: it hooks the put, finish and disconnect events and calls InitializeGameBoard with 8.
 * A match found event then calls StartNewGame, and every incoming board flows through
 * SetGameState, which recounts stones and valid moves and calls OnGameStateChanged to refresh
 * scores, the turn highlight and the 15-second force-move countdown. When the game finishes, a
 * result popup shows an animated rating, and restart subscribes to the matching events and sends a
 * new match request.
 */
using com.obvovan.reversi.protocol;

using FlatBuffers;

using Reversi.UI;

/// <summary>
/// Multi Play 게임씬 전용 매니저.
/// </summary>
public class MultiPlayGameSceneManager : GameSceneManager
{
    /// <summary>
    /// 강제 배치 타이머 초.
    /// </summary>
    private const int FORCE_MOVE_TIMER_SECONDS = 15;

    /// <summary>
    /// 타이머 전체 시간.
    /// </summary>
    private int _timeoutMax;

    /// <summary>
    /// Shows the all-time rating, counted up or down by AnimateRating after the game ends.
    /// </summary>
    public UnityEngine.UI.Text _eloAllTime;

    /// <summary>
    /// Shows black's rating, set in StartNewGame from whichever player holds black.
    /// </summary>
    public UnityEngine.UI.Text _blackPlayerElo;

    /// <summary>
    /// Shows white's rating, set in StartNewGame from whichever player holds white.
    /// </summary>
    public UnityEngine.UI.Text _whitePlayerElo;

    /// <summary>
    /// 게임 씬을 닫습니다.
    /// </summary>
    protected override void BeforeCloseGameScene()
    {
        // Closes the shared network connection as the step taken before the scene is closed.
        Singleton<NetworkComponent>.Instance.Close();
    }

    /// <summary>
    /// 돌을 놓습니다.
    /// </summary>
    /// <param name="move">돌을 놓을 위치.</param>
    protected override void PutDownStone(Point move)
    {
        // Builds a PlayReq table holding the move coordinates; Finish must run before
        // SizedByteArray so that the buffer is complete.
        FlatBufferBuilder builder = new FlatBufferBuilder(20);
        PlayReq.StartPlayReq(builder);
        // Convert.ToByte throws OverflowException for a coordinate below 0 or above 255, so only
        // board indices fit.
        PlayReq.AddX(builder, System.Convert.ToByte(move.X));
        PlayReq.AddY(builder, System.Convert.ToByte(move.Y));
        var playReq = PlayReq.EndPlayReq(builder);
        builder.Finish(playReq.Value);

        // SizedByteArray returns only the used part of the buffer, which is sent with message code
        // 112; this method does not change the local board itself.
        Singleton<NetworkComponent>.Instance.Send(112, builder.SizedByteArray());
    }
    /// <summary>
    /// 새 게임을 시작합니다.
    /// </summary>
    /// <param name="board">게임 보드판</param>
    /// <param name="myTurn">내 턴 여부</param>
    /// <param name="myStone">내 돌</param>
    public void StartNewGame(Stone[,] board, bool myTurn, Stone myStone, com.obvovan.reversi.protocol.Player me, com.obvovan.reversi.protocol.Player opponent)
    {
        UnityEngine.Debug.Log("[Debug] MultiPlayGameSceneManager StartNewGame isMyTurn:" + myTurn + " myStone:" + myStone + " my elo: " + me.Elo);
        // Starts from a fresh state with black to move, which is why NetworkComponent_OnMatchFound
        // gives black to the player who moves first.
        this._gameState = new GameState();
        this._gameState.Board = board;
        this._gameState.ValidMoves = new System.Collections.Generic.List<System.Tuple<int, int>>();
        this._gameState.CurrentStone = Stone.BLACK;
        this._myStone = myStone;
        // The player 1 slots always show black and the player 2 slots white, so names and ratings
        // are swapped depending on the local stone; the last SetPlayerInfo argument is true
        // exactly when the local player is black.
        if (this._myStone == Stone.BLACK)
        {
            this.SetPlayerInfo(me.Name, me.Country, opponent.Name, opponent.Country, true);
            _blackPlayerElo.text = me.Elo.ToString();
            _whitePlayerElo.text = opponent.Elo.ToString();
        }
        else
        {
            this.SetPlayerInfo(opponent.Name, opponent.Country, me.Name, me.Country, false);
            _blackPlayerElo.text = opponent.Elo.ToString();
            _whitePlayerElo.text = me.Elo.ToString();
        }

        // SetGameState then overwrites CurrentStone from myTurn, recounts the board and starts the
        // countdown if it is the local player's turn.
        this.SetGameState(board, myTurn);

        this.StartCoroutine(this.ChangeGameBoard());
    }

    /// <summary>
    /// 매치 대기 처리.
    /// </summary>
    public void NetworkComponent_OnMatchWait()
    {
        // Opens the waiting popup only while IsFindingMatch is still true.
        if(Singleton<NetworkComponent>.Instance.IsFindingMatch)
        {
            UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("MatchFindingPopup") as UnityEngine.GameObject, this._canvas.transform, false);
        }
    }

    /// <summary>
    /// 매칭 완료 이벤트 처리.
    /// </summary>
    void NetworkComponent_OnMatchFound(Stone[,] board, bool myTurn, com.obvovan.reversi.protocol.Player me, com.obvovan.reversi.protocol.Player opponent)
    {
        // Example: myTurn true gives BLACK and false gives WHITE, matching StartNewGame, where
        // black moves first.
        Stone myStone = Stone.BLACK;
        if (!myTurn)
            myStone = Stone.WHITE;

        this.StartNewGame(board, myTurn, myStone, me, opponent);
    }

    /// <summary>
    /// 초기화.
    /// </summary>
    public void Initialize()
    {
        UnityEngine.Debug.Log("[Debug] MultiplayGameSceneManager Initialize()");
        // OnPut and OnGameFinish are added with +=, while OnDisconnected is assigned, which
        // replaces any earlier handler and lets NetworkComponent_OnDisconnected clear it later.
        Singleton<NetworkComponent>.Instance.OnPut += this.NetworkComponent_OnPut;
        Singleton<NetworkComponent>.Instance.OnGameFinish += this.NetworkComponent_OnGameFinish;
        Singleton<NetworkComponent>.Instance.OnDisconnected = this.NetworkComponent_OnDisconnected;

        this.InitializeGameBoard(8);

        this._gameType = GameType.Multiplayer;
    }

    /// <summary>
    /// 게임 상태를 설정합니다.
    /// </summary>
    /// <param name="board">판</param>
    /// <param name="myTurn">내 턴 여부</param>
    void SetGameState(Stone[,] board, bool myTurn)
    {
        this._myTurn = myTurn;

        // 턴 상대가 만들어서 보낸 보드이므로 반대로 설정한다.
        if (myTurn)
        {
            this._gameState.CurrentStone = this._myStone;
        }
        else
        {
            if (this._myStone == Stone.BLACK)
                this._gameState.CurrentStone = Stone.WHITE;
            else
                this._gameState.CurrentStone = Stone.BLACK;
        }

        this._gameState.Board = board;
        // The counts restart at zero and ValidMoves is cleared because the whole board is re-read
        // on every update.
        this._gameState.BlackStones = 0;
        this._gameState.WhiteStones = 0;
        this._gameState.ValidMoves.Clear();

        for (int i = 0; i < board.GetLength(0); i++)
        {
            for (int j = 0; j < board.GetLength(1); j++)
            {
                var stone = board[i, j];
                if(stone == Stone.BLACK)
                {
                    this._gameState.BlackStones++;
                }
                else if (stone == Stone.WHITE)
                {
                    this._gameState.WhiteStones++;
                }
                else if (stone == Stone.VALID_SIGN)
                {
                    // Valid moves come from the VALID_SIGN cells of the received board and are
                    // stored as (first index, second index); TickForceMoveTimer later reads Item1
                    // as X and Item2 as Y.
                    this._gameState.ValidMoves.Add(new System.Tuple<int, int>(i, j));
                }
            }
        }

        this.OnGameStateChanged();
    }

    /// <summary>
    /// 게임 상태 변경시 UI 업데이트
    /// </summary>
    void OnGameStateChanged() 
    {
        UnityEngine.Debug.Log("MyTurn:" + this._myTurn + " MyStone:" + this._myStone + " CurrentTurn:" + this._gameState.CurrentStone);

        // 턴 표시 UI는 숨긴다.
        this._turnText.text = string.Empty;

        // Any running countdown is stopped on every update, so it restarts from 15 each time the
        // turn becomes the local player's and stays stopped during the opponent's turn.
        this.StopCoroutine("TickForceMoveTimer");
        if(this._myTurn)
        {
            // _timeoutMax must be non-zero before the timer starts, because TickForceMoveTimer
            // divides by it to compute the color.
            if (_timeoutMax == 0)
                _timeoutMax = FORCE_MOVE_TIMER_SECONDS;

            this.StopCoroutine("TickForceMoveTimer");
            this.StartCoroutine("TickForceMoveTimer", FORCE_MOVE_TIMER_SECONDS);
        }

        // 스코어 표시 UI를 업데이트 
        this._player1ScoreText.text = this._gameState.BlackStones.ToString();
        // Player 2 shows white's count and player 1, just above, shows black's, matching the name
        // slots set in StartNewGame.
        this._player2ScoreText.text = this._gameState.WhiteStones.ToString();
        
        // 유저 이름 스타일 업데이트
        if (this._gameState.CurrentStone == Stone.BLACK)
        {
            // The side to move is shown in bold; if CurrentStone is neither color, both styles
            // stay as they were.
            this._player1Name.fontStyle = UnityEngine.FontStyle.Bold;
            this._player2Name.fontStyle = UnityEngine.FontStyle.Normal;
        }
        else if (this._gameState.CurrentStone == Stone.WHITE)
        {
            this._player1Name.fontStyle = UnityEngine.FontStyle.Normal;
            this._player2Name.fontStyle = UnityEngine.FontStyle.Bold;
        }

        this.StartCoroutine(this.ChangeGameBoard());
    }

    /// <summary>
    /// 연결 종료 이벤트를 처리합니다.
    /// </summary>
    void NetworkComponent_OnDisconnected()
    {
        // The popup's OK button closes the game scene.
        PopupPanel.OpenPopup(
            _canvas,
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.NOTICE),
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.CONNECTION_CLOSE),
            Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.OK),
            () =>
            {
                this.CloseGameScene();
            });

        // Clearing the handler means a later disconnect notice does not open a second popup.
        Singleton<NetworkComponent>.Instance.OnDisconnected = null;
    }
    
    /// <summary>
    /// 돌 두기 수신 처리.
    /// </summary>
    void NetworkComponent_OnPut(Stone[,] board, bool myTurn)
    {
        this.SetGameState(board, myTurn);
    }

    /// <summary>
    /// 게임 결과.
    /// </summary>
    void NetworkComponent_OnGameFinish(Stone[,] board, FinishType type, FinishResult result, System.Tuple<int, int> eloes)
    {
        // Passing false records the final board and stone counts without starting the force-move
        // countdown; the result popup reads these counts.
        this.SetGameState(board, false);
        UnityEngine.Debug.Log("ELOES WEEKLY:" + eloes.Item1 + " -> " + eloes.Item2);
        // Any result other than Win or Lose is shown as a draw.
        GameOverState gameOverState = GameOverState.DRAW;
        if (result == FinishResult.Win)
            gameOverState = GameOverState.WIN;
        else if (result == FinishResult.Lose)
            gameOverState = GameOverState.LOSE;

        // Item1 and Item2 of eloes are passed on as the all-time rating before and after the game.
        this.AfterGameFinished(type == FinishType.Normal, gameOverState, eloes);
    }

    void AfterGameFinished(bool isNormal, GameOverState gameOverState, System.Tuple<int, int> eloes)
    {
        StartCoroutine(
            this.ShowGameResultPopup(gameOverState, this._gameState.BlackStones, this._gameState.WhiteStones, eloes.Item1, eloes.Item2));
    }

    private System.Collections.IEnumerator ShowGameResultPopup(GameOverState gameOverState, int blackScore, int whiteScore, int allTimePreELO, int allTimeELO)
    {
        // Waits half a second before the popup appears, and the rating animation then runs
        // alongside it for 2 seconds.
        yield return new UnityEngine.WaitForSeconds(0.5f);
        this.gameResultPopup.Show(gameOverState, blackScore, whiteScore);

        StartCoroutine(AnimateRating(allTimePreELO,allTimeELO, 2));

        SoundManager.SoundType soundType;
        if (gameOverState == GameOverState.WIN)
        {
            soundType = SoundManager.SoundType.WIN;
        }
        else if (gameOverState == GameOverState.LOSE)
        {
            soundType = SoundManager.SoundType.LOSE;
        }
        else
        {
            soundType = SoundManager.SoundType.DRAW;
        }
        SoundManager.Instance.Play(soundType);
    }

    private System.Collections.IEnumerator AnimateRating(int from, int to, int duration)
    {
        int score = 0;

        int start = from;
        float timer = 0;
        while (timer < duration) // from --> to 
        {
            // Example: going from 1200 to 1230 over 2 seconds, at timer 1.0 the progress is 0.5
            // and Lerp gives 1215; the int cast drops any fraction.
            float progress = timer / duration;
            score = (int)UnityEngine.Mathf.Lerp(start, to, progress);
            this._eloAllTime.text = score.ToString();

            yield return null;

            timer += UnityEngine.Time.deltaTime;
        }

        // The loop exits before progress reaches 1, so the exact final value is written here.
        this._eloAllTime.text = to.ToString();
    }

    System.Collections.IEnumerator TickForceMoveTimer(int timeout)
    {
        // Shows the current count, then decrements it. Example with _timeoutMax 15: showing 15
        // leaves timeout at 14 and red = 1 - 14/15 ≈ 0.07, while showing 1 leaves 0 and red = 1,
        // so the text moves from near black to full red.
        this._turnText.text = (timeout--).ToString();
        var red = 1f - ((timeout * (255f / _timeoutMax)) / 255);
        _turnText.color = new UnityEngine.Color(red, 0, 0);
        
        yield return new UnityEngine.WaitForSeconds(1);
        // Each tick starts the next one by name, so the StopCoroutine calls with this name in
        // OnGameStateChanged can end the chain.
        if(timeout > 0)
        {
            this.StartCoroutine("TickForceMoveTimer", timeout);
        }
        else
        {
            // When time runs out, PutDown places a randomly chosen valid move for the player; with
            // no valid moves, no move is placed.
            if (this._gameState.ValidMoves != null && _gameState.ValidMoves.Count > 0)
            {
                var validMove = _gameState.ValidMoves[UnityEngine.Random.Range(0, _gameState.ValidMoves.Count)];
                Point point = new Point();
                point.X = validMove.Item1;
                point.Y = validMove.Item2;
                this.PutDown(point);
            }

            this._turnText.text = string.Empty;
            this.StopCoroutine("TickForceMoveTimer");
        }
    }

    #region GameSceneUINotification
    /// <summary>
    /// 게임 결과 팝업의 Restart 버튼이 클릭되었습니다.
    /// </summary>
    internal override void GameResultPopupRestartSelected()
    {
        this.gameResultPopup.Hide();

        this.ClearGameBoard();

        // 매칭 요청
        Singleton<NetworkComponent>.Instance.OnMatchFound += this.NetworkComponent_OnMatchFound;
        // The match handlers are attached before the request is sent, so that the server's wait
        // and found replies reach this manager.
        Singleton<NetworkComponent>.Instance.OnMatchWait += this.NetworkComponent_OnMatchWait;

        Singleton<NetworkComponent>.Instance.SendMatchRequest(Singleton<PlayerRepository>.Instance.User.UserId, Singleton<PlayerRepository>.Instance.Token, Singleton<PlayerRepository>.Instance.Timezone);
    }

    /// <summary>
    /// 게임 결과 팝업의 Back To Lobby 버튼이 클릭되었습니다.
    /// </summary>
    internal override void GameResultPopupGoBackToLobbySelected()
    {
        // Uses the same exit path as the disconnect popup's OK button.
        this.CloseGameScene();
    }
    #endregion //GameSceneUINotification
}
