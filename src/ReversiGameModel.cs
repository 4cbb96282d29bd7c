/*
 * Holds a Reversi board and applies the game's rules to it. NewGame seeds the four centre stones.
 * Each successful PlayPiece then drops a stone, flips every bracketed opponent line and hands over
 * the turn through SwapTurn. Move finding and stone counting happen together in one board scan.
 * Its result list is shared by PlayPiece's legality check, the VALID_SIGN markers that
 * MarkValidMove paints onto the board, and the snapshots built by GetGameState and Clone. Because
 * the markers live in the same array as the stones, every rule check treats VALID_SIGN as an empty
 * square.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
#pragma warning disable 219

public class ReversiGameModel
{
    private bool _isGameOver = false;

    private short _blackStones;

    private short _whiteStones;

    /// <summary>
    /// Indexed [x, y]. Besides BLACK and WHITE stones it holds VALID_SIGN markers for the current
    /// player's legal moves, and NONE elsewhere.
    /// </summary>
    private Stone[,] board;

    private int _boardSize = 8;

    /// <summary>
    /// The side to move; it stays NONE until NewGame runs, and PlayPiece rejects every move while
    /// it is NONE.
    /// </summary>
    private Stone currentStone;

    /// <summary>
    /// Legal moves for CurrentStone, rebuilt by each board scan; this same list instance is exposed
    /// through ValidMoves.
    /// </summary>
    private List<Point> validMoves = new List<Point>();

    public ReversiGameModel()
    {
        currentStone = Stone.NONE;
    }

    public int BoardSize
    {
        get { return _boardSize; }
    }

    public bool IsGameOver
    {
        get { return _isGameOver; }
    }

    public short BlackStones
    {
        get { return _blackStones; }
    }

    public short WhiteStones
    {
        get { return _whiteStones; }
    }

    public List<Point> ValidMoves
    {
        get { return validMoves; }
    }

    public Stone[,] Board
    {
        get { return board; }
        set { board = value; }
    }

    public Stone CurrentStone
    {
        get { return currentStone; }
        set { currentStone = value; }
    }

    /// <summary>
    /// Maps WHITE to BLACK; every other value, including NONE, yields WHITE.
    /// </summary>
    private Stone OpponentPlayer
    {
        get { return CurrentStone == Stone.WHITE ? Stone.BLACK : Stone.WHITE; }
    }

    public void NewGame(int boardSize)
    {
        _boardSize = boardSize;

        board = new Stone[_boardSize, _boardSize];

        for (int x = 0; x < board.GetLength(0); x++)
        {
            for (int y = 0; y < board.GetLength(1); y++)
            {
                board[x, y] = Stone.NONE;
            }
        }

        InitializeStandardBoard();

        // The player must be set before the scan, because legality is judged against CurrentStone
        // and OpponentPlayer.
        CurrentStone = Stone.BLACK;

        CalculateAndStoreValidMoves();

        _isGameOver = false;

        // Paints the new moves as VALID_SIGN so that readers of Board or GetGameState can see
        // them.
        MarkValidMove();
    }


    private void InitializeStandardBoard()
    {
        for (int x = 0; x < _boardSize; x++)
        {
            for (int y = 0; y < _boardSize; y++)
            {
                Board[x, y] = Stone.NONE;

                // Selects the 2x2 centre block. For size 8, half is 4, so x and y run only over 3
                // and 4, giving white at (3,3) and (4,4) and black at (3,4) and (4,3).
                if ((_boardSize / 2 - 2 < x && x < _boardSize / 2 + 1 && _boardSize / 2 - 2 < y && y < _boardSize / 2 + 1))
                {
                    if (x == y)
                        Board[x, y] = Stone.WHITE;
                    else
                        Board[x, y] = Stone.BLACK;
                }
            }
        }
    }

    /// <summary>
    /// Counts both colours and collects legal moves in one pass, so the counts match the board as
    /// it stood at the last scan.
    /// </summary>
    private void CalculateAndStoreValidMoves()
    {
        ValidMoves.Clear();

        Point pos = new Point();
        Size dir = new Size();

        _blackStones = 0;
        _whiteStones = 0;

        for (pos.X = 0; pos.X < Board.GetLength(0); pos.X++)
        {
            for (pos.Y = 0; pos.Y < Board.GetLength(1); pos.Y++)
            {
                if (Board[pos.X, pos.Y] == Stone.BLACK)
                {
                    _blackStones++;
                }
                else if (Board[pos.X, pos.Y] == Stone.WHITE)
                {
                    _whiteStones++;
                }

                // Occupied squares start as decided, so their direction loops are skipped. Empty
                // and marker squares try the eight directions and stop at the first one that
                // brackets a line, so each point is added at most once.
                bool isvalid = (Board[pos.X, pos.Y] != Stone.NONE && Board[pos.X, pos.Y] != Stone.VALID_SIGN);

                for (dir.Width = -1; isvalid == false && dir.Width < 2; dir.Width++)
                {
                    for (dir.Height = -1; isvalid == false && dir.Height < 2; dir.Height++)
                    {
                        if (CheckZeroDirection(dir) == false && CheckDirection(pos, dir))
                        {
                            ValidMoves.Add(pos);
                            isvalid = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the move was on the valid list and was applied. turnChanged is true only
    /// when the opponent now has the turn; it is false both when the mover keeps the turn because
    /// the opponent must pass and when the game ends.
    /// </summary>
    public bool PlayPiece(Point move, out bool turnChanged)
    {
        bool moved = false;
        bool turn = false;

        if (CurrentStone == Stone.WHITE || CurrentStone == Stone.BLACK)
        {
            if (ValidMoves.Contains(move))
            {
                Size dir = new Size();
                // Placing the stone first does not change the direction checks, which only read
                // squares beyond the move. Those checks must run before SwapTurn because they
                // compare against the mover's colour.
                Board[move.X, move.Y] = CurrentStone;
                for (dir.Width = -1; dir.Width < 2; dir.Width++)
                {
                    for (dir.Height = -1; dir.Height < 2; dir.Height++)
                    {
                        if (!CheckZeroDirection(dir) && CheckDirection(move, dir))
                        {
                            PlayDirection(move, dir);
                        }
                    }
                }

                moved = true;

                turn = SwapTurn();
            }
        }

        turnChanged = turn;

        return moved;
    }


    private bool CheckZeroDirection(Size direction)
    {
        if (direction.Width == 0 && direction.Height == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the squares after start along dir hold one or more opponent stones followed
    /// directly by a current-player stone, all in bounds. Example: black to move, with (3,3) white
    /// and (4,3) black. From (2,3) with dir (1,0), the walk passes (3,3) and stops on black at
    /// (4,3), so the result is true.
    /// </summary>
    private bool CheckDirection(Point start, Size dir)
    {
        bool foundOpponentPlayerStone = false;
        start = IncreasePoint(start, dir);
        while (boundsCheck(start) && Board[start.X, start.Y] == OpponentPlayer)
        {
            start = IncreasePoint(start, dir);
            foundOpponentPlayerStone = true;
        }
        if (foundOpponentPlayerStone && boundsCheck(start) && Board[start.X, start.Y] == CurrentStone)
            return true;
        else
            return false;
    }

    private Point IncreasePoint(Point start, Size dir)
    {
        start.X += dir.Width;
        start.Y += dir.Height;
        return start;
    }

    private bool boundsCheck(Point p)
    {
        return p.X >= 0 && p.X < _boardSize && p.Y >= 0 && p.Y < _boardSize;
    }

    /// <summary>
    /// If the opponent has no legal move, the turn returns to the mover and false is returned. If
    /// neither side has a move, the game is over and no markers are repainted.
    /// </summary>
    private bool SwapTurn()
    {
        bool turnChange = false;
        CurrentStone = OpponentPlayer;
        ValidMoves.Clear();
        CalculateAndStoreValidMoves();

        if (ValidMoves.Count == 0)
        {
            CurrentStone = OpponentPlayer;
            ValidMoves.Clear();
            CalculateAndStoreValidMoves();

            if (ValidMoves.Count == 0)
            {
                _isGameOver = true;
            }
            else
            {
                MarkValidMove();
            }
        }
        else
        {
            MarkValidMove();
            turnChange = true;
        }

        return turnChange;
    }

    /// <summary>
    /// Sets VALID_SIGN on each listed move and turns stale markers elsewhere back to NONE, leaving
    /// stones untouched.
    /// </summary>
    private void MarkValidMove()
    {
        for (int x = 0; x < Board.GetLength(0); x++)
        {
            for (int y = 0; y < Board.GetLength(1); y++)
            {
                Point p = new Point();
                p.X = x;
                p.Y = y;

                if (ValidMoves.Contains(p))
                {
                    Board[x, y] = Stone.VALID_SIGN;
                }
                else
                {
                    if (Board[x, y] == Stone.VALID_SIGN)
                    {
                        Board[x, y] = Stone.NONE;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flips opponent stones from the square after start up to the first square that is not an
    /// opponent stone. It is called only for directions that CheckDirection confirmed end in a
    /// current-player stone.
    /// </summary>
    private void PlayDirection(Point start, Size dir)
    {
        start = IncreasePoint(start, dir);
        while (Board[start.X, start.Y] == OpponentPlayer)
        {
            Board[start.X, start.Y] = CurrentStone;
            start = IncreasePoint(start, dir);
        }
    }

    /// <summary>
    /// Copies the board contents, size, turn and move list into a new model, so the two boards can
    /// change independently.
    /// </summary>
    public ReversiGameModel Clone()
    {
        ReversiGameModel clone = new ReversiGameModel();
        clone._boardSize = _boardSize;
        clone.Board = new Stone[Board.GetLength(0), Board.GetLength(1)];
        for (int x = 0; x < Board.GetLength(0); x++)
        {
            for (int y = 0; y < Board.GetLength(1); y++)
            {
                clone.Board[x, y] = Board[x, y];
            }
        }

        clone.CurrentStone = CurrentStone;

        for (int i = 0; i < ValidMoves.Count; i++)
        {
            clone.ValidMoves.Add(ValidMoves[i]);
        }

        return clone;
    }

    /// <summary>
    /// Builds a detached snapshot: a new board array, the moves as (x, y) tuples, and the stone
    /// counts from the last scan.
    /// </summary>
    public GameState GetGameState()
    {
        GameState gameState = new GameState();

        gameState.CurrentStone = Stone.NONE;

        gameState.Board = new Stone[_boardSize, _boardSize];

        for (int x = 0; x < Board.GetLength(0); x++)
        {
            for (int y = 0; y < Board.GetLength(1); y++)
            {
                gameState.Board[x, y] = Board[x, y];
            }
        }

        gameState.CurrentStone = CurrentStone;

        gameState.ValidMoves = new List<Tuple<int, int>>();

        for (int i = 0; i < ValidMoves.Count; i++)
        {
            Point p = ValidMoves[i];
            gameState.ValidMoves.Add(new Tuple<int, int>(p.X, p.Y));
        }

        gameState.BlackStones = BlackStones;
        gameState.WhiteStones = WhiteStones;

        return gameState;
    }

    /// <summary>
    /// Prints one row per x value, each cell as the first letter of its Stone name, followed by one
    /// line per valid move.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        for (int x = 0; x < _boardSize; x++)
        {
            for (int y = 0; y < _boardSize; y++)
            {
                sb.Append(string.Format("{0} ", Board[x, y].ToString().Substring(0, 1)));
            }
            sb.AppendLine(string.Empty);
        }

        foreach (Point move in ValidMoves)
        {
            sb.AppendLine(string.Format("ValidMove:{0},{1}", move.X, move.Y));
        }

        return sb.ToString();
    }
}
