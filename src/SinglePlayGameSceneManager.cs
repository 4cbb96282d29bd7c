/*
 * Runs a single-player Reversi game against the computer on top of GameSceneManager. Initialize
 * creates a ReversiGamePresenter and subscribes to its state-change, game-over and invalid-move
 * events, so it must run before StartNewGame. StartNewGame makes the human black and asks the
 * presenter to begin. Each state change updates the turn, scores and bold name, redraws the board
 * and, when the computer is to move, starts the presenter's move coroutine at EvaluationLevel.
 * Game over works out the result from the stone counts and shows the result popup, whose restart
 * and lobby choices come back through the two overrides.
 */
using System.Collections;
using UnityEngine;

public class SinglePlayGameSceneManager : GameSceneManager
{
    protected ReversiGamePresenter _presenter;
    private const string LOBBY_SCENE_ROOT = "Lobby";

    public SinglePlayGameSceneManager()
    {
    }

    /// <summary>
    /// Difficulty passed to the presenter each time it is the computer's turn.
    /// </summary>
    public EvaluationLevel EvaluationLevel
    {
        get; set;
    }

    void OnDisable()
    {
        Debug.Log("[Debug] SinglePlayGameSceneManager OnDisable()");
    }

    public void Initialize()
    {
        Debug.Log("[Debug] SinglePlayGameSceneManager Initialize()");

        _presenter = new ReversiGamePresenter();
        _presenter.OnGameStateChanged += GameModel_OnGameStateChanged;
        _presenter.OnGameOver += GameModel_OnGameOver;
        _presenter.OnInvalidMove += GameModel_OnInvalidMove;
        // Player one is labelled "Me" and player two with the localized computer name.
        SetPlayerInfo("Me", null, Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.COMPUTER), null, true);
        _gameType = GameType.SinglePlay;
    }

    public void StartNewGame(int boardSize)
    {
        Debug.Log("[Debug] SinglePlayGameSceneManager StartNewGame()");

        // The human always plays black, so the computer plays white.
        _myStone = Stone.BLACK;
        InitializeGameBoard(boardSize);
        _presenter.StartNewGame(boardSize);
    }

    void GameModel_OnInvalidMove(Point p)
    {
        Debug.Log("[Debug] GameModel Callback : Invalid move");
    }

    void GameModel_OnGameOver(GameState gameState)
    {
        Debug.Log("[Debug] GameModel Callback : Game Over");

        // Passing finished as true refreshes the display without starting another computer move.
        GameModel_OnGameStateChanged(gameState, true);
        GameOverState gameOverState = GameOverState.DRAW;
        // Counts are compared from black's side, which is the human's: 40 black to 24 white is
        // WIN, 24 to 40 is LOSE, and 32 to 32 is DRAW.
        if (gameState.BlackStones > gameState.WhiteStones)
        {
            gameOverState = GameOverState.WIN;
        }
        else if (gameState.BlackStones < gameState.WhiteStones)
        {
            gameOverState = GameOverState.LOSE;
        }
        AfterGameFinished(true, gameOverState);
    }

    private void AfterGameFinished(bool isNormal, GameOverState gameOverState)
    {
        int score = 0;
        int opponentScore = 0;

        // Scores are ordered so the human's count comes first.
        if (_myStone.Equals(Stone.BLACK))
        {
            score = _gameState.BlackStones;
            opponentScore = _gameState.WhiteStones;
        }
        else
        {
            score = _gameState.WhiteStones;
            opponentScore = _gameState.BlackStones;
        }
        StartCoroutine(ShowGameResultPopup(gameOverState, score, opponentScore));
    }

    /// <summary>
    /// Receives the human's score first and the opponent's second, whatever the parameter names
    /// say. It waits half a second, then shows the popup and plays the sound that matches the
    /// result.
    /// </summary>
    private IEnumerator ShowGameResultPopup(GameOverState gameOverState, int blackScore, int whiteScore)
    {
        yield return new WaitForSeconds(0.5f);
        gameResultPopup.Show(gameOverState, blackScore, whiteScore);

        // play sound
        SoundManager.SoundType soundType;
        if (gameOverState.Equals(GameOverState.WIN))
        {
            soundType = SoundManager.SoundType.WIN;
        }
        else if (gameOverState.Equals(GameOverState.LOSE))
        {
            soundType = SoundManager.SoundType.LOSE;
        }
        else
        {
            soundType = SoundManager.SoundType.DRAW;
        }
        SoundManager.Instance.Play(soundType);
    }

    void GameModel_OnGameStateChanged(GameState gameState, bool finished)
    {
        _gameState = gameState;
        // _myTurn decides below whether the computer moves.
        if (_myStone == gameState.CurrentStone)
        {
            _myTurn = true;
        }
        else
        {
            _myTurn = false;
        }

        if (_myStone.Equals(Stone.BLACK))
        {
            _player1ScoreText.text = gameState.BlackStones.ToString();
            _player2ScoreText.text = gameState.WhiteStones.ToString();
        }
        else
        {
            _player1ScoreText.text = gameState.WhiteStones.ToString();
            _player2ScoreText.text = gameState.BlackStones.ToString();
        }

        // Bold marks the side to move; player one is bold on black's turn, which matches the human
        // because StartNewGame makes the human black.
        if (_gameState.CurrentStone == Stone.BLACK)
        {
            _player1Name.fontStyle = FontStyle.Bold;
            _player2Name.fontStyle = FontStyle.Normal;
        }
        else if (_gameState.CurrentStone == Stone.WHITE)
        {
            _player1Name.fontStyle = FontStyle.Normal;
            _player2Name.fontStyle = FontStyle.Bold;
        }

        StartCoroutine(ChangeGameBoard());

        if (!finished && !_myTurn)
        {
            // The presenter plays the computer's move, and the resulting state change calls back
            // here. The chain stops once it is the human's turn or the game is finished.
            StartCoroutine(_presenter.MoveAutoIntelligently(this.EvaluationLevel));
        }
    }

    /// <summary>
    /// Human moves go straight to the presenter, which answers with OnInvalidMove or a state
    /// change.
    /// </summary>
    protected override void PutDownStone(Point move)
    {
        _presenter.PlayPiece(move);
    }

    protected override void BeforeCloseGameScene()
    {
        // empty
    }
    /// <summary>
    /// Hides the popup, clears the board and restarts on the same board size.
    /// </summary>
    internal override void GameResultPopupRestartSelected()
    {
        gameResultPopup.Hide();
        ClearGameBoard();
        StartNewGame(_boardSize);
    }
    internal override void GameResultPopupGoBackToLobbySelected()
    {
        CloseGameScene();
    }
}
