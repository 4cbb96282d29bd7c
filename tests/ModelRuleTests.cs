// Rules of the board model and the computer player: setup, flips, refusals, passes, game over, choice.
using System;
using System.Linq;
using Xunit;

public class ModelRuleTests
{
    private static Point At(int x, int y)
    {
        return new Point { X = x, Y = y };
    }

    /// <summary>
    /// A board from strings: row x is the x-th string, its y-th char B, W or '.'.
    /// </summary>
    private static Stone[,] Parse(params string[] rows)
    {
        Stone[,] board = new Stone[8, 8];
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                char c = x < rows.Length ? rows[x][y] : '.';
                board[x, y] = c == 'B' ? Stone.BLACK : c == 'W' ? Stone.WHITE : Stone.NONE;
            }
        }
        return board;
    }

    /// <summary>
    /// A new game whose board is then replaced. The model only accepts moves from the list it
    /// built for the opening, so each position below is played at one of the opening's legal
    /// squares, (2,3), (3,2), (4,5) or (5,4), where it also captures on the new board.
    /// </summary>
    private static ReversiGameModel Position(params string[] rows)
    {
        ReversiGameModel model = new ReversiGameModel();
        model.NewGame(8);
        model.Board = Parse(rows);
        return model;
    }

    [Fact]
    public void NewGameHasFourStonesBlackToMoveAndFourHints()
    {
        ReversiGameModel model = new ReversiGameModel();
        model.NewGame(8);
        GameState state = model.GetGameState();

        Assert.Equal(Stone.BLACK, state.CurrentStone);
        Assert.Equal(2, state.BlackStones);
        Assert.Equal(2, state.WhiteStones);
        Assert.False(model.IsGameOver);
        Tuple<int, int>[] hints = { Tuple.Create(2, 3), Tuple.Create(3, 2), Tuple.Create(4, 5), Tuple.Create(5, 4) };
        Assert.Equal(hints, state.ValidMoves.OrderBy(m => m.Item1).ToArray());
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                Stone expected = (x == 3 || x == 4) && (y == 3 || y == 4) ? (x == y ? Stone.WHITE : Stone.BLACK)
                    : hints.Contains(Tuple.Create(x, y)) ? Stone.VALID_SIGN : Stone.NONE;
                Assert.Equal(expected, state.Board[x, y]);
            }
        }
    }

    [Fact]
    public void AMoveFlipsEveryClosedLineAndNoOther()
    {
        // Black plays (5,4). Closed: up (4,4),(3,4) by (2,4); right (5,5) by (5,6); down-right
        // (6,5) by (7,6). Open: left (5,3..0) runs into the edge, up-left (4,3) and up-right (4,5)
        // into empty squares, down (6,4) is black at once.
        ReversiGameModel model = Position(
            "........",
            "........",
            "....B...",
            "....W...",
            "...WWW..",
            "WWWW.WB.",
            "....BW..",
            "......B.");
        bool turnChanged;

        Assert.True(model.PlayPiece(At(5, 4), out turnChanged));

        Stone[,] expected = Parse(
            "........",
            "........",
            "....B...",
            "....B...",
            "...WBW..",
            "WWWWBBB.",
            "....BB..",
            "......B.");
        GameState state = model.GetGameState();
        Assert.Equal(expected.Cast<Stone>(), state.Board.Cast<Stone>().Select(s => s == Stone.VALID_SIGN ? Stone.NONE : s));
        Assert.True(turnChanged);
        Assert.Equal(Stone.WHITE, state.CurrentStone);
        Assert.Equal(9, state.BlackStones);
        Assert.Equal(6, state.WhiteStones);
        // White's hints are drawn, e.g. (5,7) closing (5,6..4) against (5,3).
        Assert.Equal(Stone.VALID_SIGN, state.Board[5, 7]);
        Assert.Contains(Tuple.Create(5, 7), state.ValidMoves);
    }

    [Fact]
    public void AnIllegalMoveIsRefusedAndChangesNothing()
    {
        ReversiGameModel model = new ReversiGameModel();
        model.NewGame(8);
        GameState before = model.GetGameState();

        // An empty square touching white but closing no line.
        bool turnChanged;
        Assert.False(model.PlayPiece(At(2, 2), out turnChanged));
        Assert.False(turnChanged);

        GameState after = model.GetGameState();
        Assert.Equal(before.Board.Cast<Stone>(), after.Board.Cast<Stone>());
        Assert.Equal(Stone.BLACK, after.CurrentStone);
        Assert.Equal(before.ValidMoves, after.ValidMoves);
    }

    [Fact]
    public void WhenTheOpponentCannotMoveTheSamePlayerMovesAgain()
    {
        // Black (2,3) takes (3,3). White's only stone left, (6,0), closes no line, while black can
        // still take it from (5,0).
        ReversiGameModel model = Position(
            "........",
            "........",
            "........",
            "...W....",
            "...B....",
            "........",
            "W.......",
            "B.......");
        bool turnChanged;

        Assert.True(model.PlayPiece(At(2, 3), out turnChanged));

        Assert.False(turnChanged);
        Assert.False(model.IsGameOver);
        GameState state = model.GetGameState();
        Assert.Equal(Stone.BLACK, state.CurrentStone);
        Assert.Equal(new[] { Tuple.Create(5, 0) }, state.ValidMoves);
        Assert.Equal(Stone.VALID_SIGN, state.Board[5, 0]);
        Assert.Equal(1, state.Board.Cast<Stone>().Count(s => s == Stone.VALID_SIGN));
    }

    [Fact]
    public void WhenNeitherSideCanMoveTheGameIsOverWithTheCounts()
    {
        ReversiGameModel model = Position(
            "........",
            "........",
            "........",
            "...W....",
            "...B....",
            "........",
            "........",
            "B.....W.");
        bool turnChanged;

        Assert.True(model.PlayPiece(At(2, 3), out turnChanged));

        Assert.False(turnChanged);
        Assert.True(model.IsGameOver);
        GameState state = model.GetGameState();
        Assert.Equal(4, state.BlackStones);
        Assert.Equal(1, state.WhiteStones);
        Assert.Empty(state.ValidMoves);
    }

    /// <summary>
    /// The computer's choice for black, searching the given depth on a board from strings.
    /// </summary>
    private static Point BlackChoice(int depth, params string[] rows)
    {
        Point move = At(-1, -1);
        ReversiGameEvaluator.Evaluate(new GameState { CurrentStone = Stone.BLACK, Board = Parse(rows) }, depth, ref move);
        return move;
    }

    [Fact]
    public void AtDepthOneTheComputerTakesTheCorner()
    {
        // Black can take corner (0,0) (flipping (0,1)) or edge square (7,2) (flipping (7,3)).
        // Counted by the evaluator's weights the edge scores 51 and the corner 35 + 24 = 59, so
        // only the corner's own value makes it the choice.
        Assert.Equal(At(0, 0), BlackChoice(1,
            ".WB.....",
            "........",
            "........",
            "........",
            "........",
            "........",
            "........",
            "...WB..."));
    }

    [Fact]
    public void TheComputerTakesAMoveThatWinsOutright()
    {
        // (1,1) takes both white stones and ends the game won, though it lands on squares the
        // weights punish (-42 against 4 for (0,2) or (2,0), which leave a white stone).
        Assert.Equal(At(1, 1), BlackChoice(1,
            "........",
            "..WB....",
            ".WB.....",
            ".B......"));
    }

    [Fact]
    public void APassInTheSearchPutsNoStone()
    {
        // (6,5) leaves white without a move, so black moves twice; (2,5) lets white take (6,3)
        // back. Scoring white's pass as a white stone on corner (0,0) turned the choice around.
        Assert.Equal(At(6, 5), BlackChoice(2,
            ".......B",
            "......W.",
            "........",
            "........",
            "........",
            "........",
            "...BW..."));
    }

    [Fact]
    public void AComputerVersusComputerGameOnlyMakesLegalMovesAndEnds()
    {
        // Hints are on the board the computer reads: it must treat them as empty squares.
        ReversiGameModel model = new ReversiGameModel();
        model.NewGame(8);
        int moves = 0;
        while (!model.IsGameOver)
        {
            GameState state = model.GetGameState();
            Assert.Equal(state.ValidMoves.Count, state.Board.Cast<Stone>().Count(s => s == Stone.VALID_SIGN));
            Point move = At(-1, -1);
            ReversiGameEvaluator.Evaluate(state, state.CurrentStone == Stone.BLACK ? 1 : 3, ref move);
            Assert.Contains(Tuple.Create(move.X, move.Y), state.ValidMoves);
            bool turnChanged;
            Assert.True(model.PlayPiece(move, out turnChanged));
            Assert.True(++moves <= 60);
        }
        Stone[,] board = model.GetGameState().Board;
        Assert.Equal(model.BlackStones, board.Cast<Stone>().Count(s => s == Stone.BLACK));
        Assert.Equal(model.WhiteStones, board.Cast<Stone>().Count(s => s == Stone.WHITE));
        Assert.Equal(moves + 4, model.BlackStones + model.WhiteStones);
    }
}
