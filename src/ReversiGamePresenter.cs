/*
 * Connects the game model to listeners through events. Starting a game, playing a move and
 * computer moves each end by raising a state-change, game-over or invalid-move event that carries
 * a GameState snapshot. The computer's move is searched on a worker thread while a coroutine
 * waits, then played through the same path as a human move.
 */
using System.Collections;
using System.Threading;
using UnityEngine;

public class ReversiGamePresenter
{
    private readonly ReversiGameModel _reversiGameModel;

    public ReversiGamePresenter()
    {
        _reversiGameModel = new ReversiGameModel();
    }

    public delegate void GameStateChangeEventDelegate(GameState gameState, bool finished = false);

    public delegate void GameOverEventDelegate(GameState gameState);

    public delegate void InvalidMoveDelegate(Point p);

    public event GameStateChangeEventDelegate OnGameStateChanged;
    public event GameOverEventDelegate OnGameOver;
    public event InvalidMoveDelegate OnInvalidMove;

    public void StartNewGame(int boardSize)
    {
        _reversiGameModel.NewGame(boardSize);
        // The event is invoked without a null check, so a handler must be attached first or the
        // call throws NullReferenceException.
        OnGameStateChanged(_reversiGameModel.GetGameState());
    }

    /// <summary>
    /// Runs as a Unity coroutine. The search depth is 1, 3 or 5 for EASY, MEDIUM and HARD, and 1
    /// for any other level.
    /// </summary>
    public IEnumerator MoveAutoIntelligently(EvaluationLevel level)
    {
        int searchDepth = 1;
        switch (level)
        {
            case EvaluationLevel.EASY:
                searchDepth = 1;
                break;
            case EvaluationLevel.MEDIUM:
                searchDepth = 3;
                break;
            case EvaluationLevel.HARD:
                searchDepth = 5;
                break;
            default:
                break;
        }

        Point goodMove = new Point();
        // The thread works on a GameState copy, not the live model, and writes its pick into the
        // captured goodMove through the ref argument.
        ThreadStart ts = new ThreadStart(delegate() { ReversiGameEvaluator.Evaluate(_reversiGameModel.GetGameState(), searchDepth, ref goodMove); });
        Thread thread = new Thread(ts);

        thread.Start();
        // Polls once a second instead of blocking the main thread, so the move is played up to
        // about a second after the search ends.
        while (thread.IsAlive)
        {
            yield return new WaitForSeconds(1);
        }
        Debug.Log($"[Debug] Next move evaluation result: ({goodMove.X},{goodMove.Y})");
        PlayPiece(goodMove);
    }

    public void PlayPiece(Point move)
    {
        bool turnChanged;
        if (_reversiGameModel.PlayPiece(move, out turnChanged))
        {
            var gameState = _reversiGameModel.GetGameState();

            if (_reversiGameModel.IsGameOver)
            {
                // The game-over event gets a freshly built snapshot rather than the one taken
                // above.
                OnGameOver(_reversiGameModel.GetGameState());
            }
            else
            {
                OnGameStateChanged(gameState);
            }
        }
        else
        {
            OnInvalidMove(move);
        }
    }
}
