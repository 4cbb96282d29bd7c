/*
 * Chooses a computer move on an 8x8 reversi board with a fixed-depth negamax search. Evaluate gets
 * scored moves from GetMoveEvaluations. GetMoveValue plays each move on a cloned board with
 * PlayPiece, then either scores the position or searches the opponent's replies and negates the
 * best of them. A leaf score is the disc difference plus weights for corners, edges, squares
 * diagonal to corners and the ring inside the edge, plus a large bonus or penalty once the game
 * has ended. A bound passed down lets a search stop as soon as its parent already has a better
 * move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ReversiGameEvaluator
{
	private static readonly Random _random = new Random();

	/// <summary>
	/// Picks one of the equally best-scored moves at random. goodMove becomes default (0,0) when the
	/// side to move has no move, since a single pass evaluation is produced; the game must not be
	/// over.
	/// </summary>
	public static void Evaluate(GameState state, int searchDepth, ref Point goodMove)
	{
		// At the root maxValue is Int32.MaxValue, so no move ends the loop early. Moves below the
		// running best are not yielded, and earlier weaker ones are removed by the Max filter
		// below.
		Evaluation[] moveValues = GetMoveEvaluations(state.BoardSize, state.Board, state.CurrentStone, searchDepth).ToArray();

		var bestValue = moveValues.Max(eval => eval.Score);
		var bestMoves = moveValues.Where(moveEvaluation => moveEvaluation.Score == bestValue).Select(moveEvaluation => moveEvaluation.Point).ToArray();

		// Random.Next(n) returns 0 to n-1, so each tied move is equally likely.
		goodMove = bestMoves[_random.Next(bestMoves.Length)];
		
	}

	private static IEnumerable<Evaluation> GetMoveEvaluations(int boardSize, Stone[,] board,Stone currentStone, int searchDepth, int maxValue = Int32.MaxValue)
	{
		// The child's bound is -maxSoFar. Starting at MinValue+1 makes that negation
		// Int32.MaxValue, whereas -Int32.MinValue would overflow back to MinValue.
		var maxSoFar = Int32.MinValue+1;
		var validMoveSpaces = GetValidMoves(boardSize, board,currentStone).ToArray();

		// The lambda reads maxSoFar when Select runs it, so each move's child search gets the
		// bound set by the moves scored before it.
		Func<Point, Evaluation> getEval = move => new Evaluation
			{
				Point = move,
				Score = GetMoveValue(boardSize, board, currentStone, move, searchDepth, -maxSoFar)
			};

		if (!validMoveSpaces.Any())
		{
			// A pass puts no stone: the opponent moves again on the same board, and its best score,
			// negated, is the pass's score.
			yield return new Evaluation
				{
					Point = default(Point),
					Score = -GetMoveEvaluations(boardSize, board, GetOpponentStone(currentStone), searchDepth, -maxSoFar).Max(evaluation => evaluation.Score)
				};
			yield break;
		}

		var evaluations = validMoveSpaces.Select(move => getEval(move));

		foreach (var evaluation in evaluations)
		{
			// The caller negates this result, so one reply above its bound means the caller
			// already has a better move. Example: the caller's best is 5, so maxValue is -5; a
			// reply worth -3 caps this move at 3 for the caller.
			if (evaluation.Score > maxValue)
			{
				yield return evaluation;
				break;
			}

			if (evaluation.Score < maxSoFar) continue;

			maxSoFar = Math.Max(evaluation.Score, maxSoFar);
			yield return evaluation;
		}

	}

    /// <summary>
    /// searchDepth counts plies including this move, so depth 1 scores the position right after it.
    /// A finished game adds int.MaxValue/2 when currentStone leads, subtracts it when currentStone
    /// trails, and adds nothing on a tie.
    /// </summary>
    private static int GetMoveValue(int boardSize, Stone[,] board, Stone currentStone, Point move, int searchDepth, int maxValue)
	{
		Stone[,] copyBoard;
		var count = PlayPiece(boardSize, board, move, currentStone, out copyBoard);
		var gameover = IsGameOver(boardSize, copyBoard);
		if (--searchDepth == 0 || gameover)
		{
			var gameOverValue = 0;
			if (gameover)
			{
				
				if (count > 0)
				{
					// Half of int.MaxValue leaves room to add the small disc and positional terms
					// without overflow, while still outranking any score from an unfinished game.
					gameOverValue = int.MaxValue / 2;
				}
				else if (count < 0)
				{
					gameOverValue = -(int.MaxValue / 2);
				}
			} 


            return count + GetCornerValue(boardSize,copyBoard, currentStone) + gameOverValue + GetOuterValue(boardSize, copyBoard, currentStone) + GetDisadvantageValue(boardSize, copyBoard, currentStone) + GetPreCornerValue(boardSize, copyBoard, currentStone) ;
        }

		var opponentStone = GetOpponentStone(currentStone);
		// The opponent moves next; if it has no move, the pass branch in GetMoveEvaluations
		// handles it.
		IEnumerable<Evaluation> evaluationsForPassing = GetMoveEvaluations(boardSize, copyBoard, opponentStone, searchDepth, maxValue);
		return -evaluationsForPassing.Max(evaluation => evaluation.Score);
	}

	/// <summary>
	/// Covers the 16 squares of the ring inside the edge, leaving out that ring's corners. Each
	/// disc there counts -boardSize for currentStone and +boardSize for the opponent, so one own
	/// disc on an 8x8 board gives -8.
	/// </summary>
	private static int GetDisadvantageValue(int boardSize, Stone[,] board, Stone currentStone)
	{
		var disValue = -boardSize;
		var disadvantageSpaces = new[] { 
		    board[1, 2], board[1, 3], board[1, 4], board[1, 5], 
		    board[2, 1], board[3, 1], board[4, 1], board[5, 1],
		    board[6, 2], board[6, 3], board[6, 4],board[6, 5],
		    board[2, 6], board[3, 6], board[4, 6], board[5,6]};
    
		return disadvantageSpaces.Where(stone => stone == Stone.BLACK || stone == Stone.WHITE)
			.Sum(stone => disValue * (stone == currentStone ? 1 : -1));
	}

    
	/// <summary>
	/// The four squares diagonal to the corners weigh twice as much: -16 per own disc and +16 per
	/// opponent disc on an 8x8 board.
	/// </summary>
	private static int GetPreCornerValue(int boardSize, Stone[,] board, Stone currentStone)
	{
		var disValue = -boardSize * 2;
		var preCornerSpaces = new[] { board[1, 1], board[1, 6], board[6, 1], board[6, 6] };
		return preCornerSpaces.Where(stone => stone == Stone.BLACK || stone == Stone.WHITE)
			.Sum(stone => disValue * (stone == currentStone ? 1 : -1));
	}
    
	/// <summary>
	/// Each own corner counts 3 x boardSize, which is 24 on an 8x8 board, and each opponent corner
	/// counts -24.
	/// </summary>
	private static int GetCornerValue(int boardSize, Stone[,] board, Stone currentStone)
	{
		var cornerValue = boardSize + boardSize * 2;
		var cornerSpaces = new[] { board[0, 0], board[0, 7], board[7, 0], board[7, 7] };
		return cornerSpaces.Where(stone => stone == Stone.BLACK || stone == Stone.WHITE)
			.Sum(stone => cornerValue * (stone == currentStone ? 1 : -1));
	}

	/// <summary>
	/// The 24 edge squares other than the corners count 16 per own disc and -16 per opponent disc
	/// on an 8x8 board.
	/// </summary>
	private static int GetOuterValue(int boardSize, Stone[,] board, Stone currentStone)
	{
		var outerValue = boardSize * 2;
		var outerSpaces = new[] {
			board[0,1], board[0,2], board[0,3], board[0,4],board[0,5], board[0,6],
			board[1,0], board[2,0],board[3,0], board[4,0], board[5,0], board[6,0],
			board[7,1], board[7,2], board[7,3], board[7,4],board[7,5], board[7,6],
        	board[1,7], board[2,7], board[3,7], board[4,7], board[5,7], board[6,7]};
		return outerSpaces.Where(stone => stone == Stone.BLACK || stone == Stone.WHITE)
			.Sum(stone => outerValue * (stone == currentStone ? 1 : -1));
	}

	/// <summary>
	/// The game is over only when neither colour has a move. A side that has no move while its
	/// opponent has one simply passes.
	/// </summary>
	private static bool IsGameOver(int boardSize, Stone[,] board)
	{
        return GetValidMoves(boardSize, board,Stone.BLACK).Count == 0 && GetValidMoves(boardSize, board,Stone.WHITE).Count == 0;
	}

	private static bool CheckDirection(int boardSize, Stone[,] board, Point start, Size dir, Stone currentStone)
	{
		var possible = false;
    
		start = IncreasePoint(start, dir);
		var opponentStone = GetOpponentStone(currentStone);
		while (boundsCheck(boardSize, start) && board[start.X, start.Y] == opponentStone)
		{
			start = IncreasePoint(start, dir);
			possible = true;
		}

		return possible && boundsCheck(boardSize, start) && board[start.X, start.Y] == currentStone;
	}

    /// <summary>
    /// Places the stone on a clone, so the caller's board is untouched, then flips each bracketed
    /// run in the eight directions. It returns own discs minus opponent discs. For a stone that is
    /// neither colour, it returns a plain clone and 0.
    /// </summary>
    private static int PlayPiece(int boardSize, Stone[,] board, Point move, Stone currentStone, out Stone[,] newBoard)
	{
        if (currentStone == Stone.WHITE || currentStone == Stone.BLACK)
        {
            var boards = (Stone[,])board.Clone();
            var dir = new Size();
            boards[move.X, move.Y] = currentStone;

            for (dir.Width = -1; dir.Width < 2; dir.Width++)
            {
                for (dir.Height = -1; dir.Height < 2; dir.Height++)
                {
                    // Rays leaving the same square in different directions share no other squares,
                    // so flips made in one direction do not change the checks for the next.
                    if (!CheckZeroDirection(dir) && CheckDirection(boardSize, boards, currentStone, move, dir))
                    {
                        PlayDirection(ref boards, currentStone, move, dir);   
                    }
                }
            }    
            
            // Count the stones
            int blackCount = 0;
            int whiteCount = 0; 
            for(int i = 0 ; i < boards.GetLength(0) ; i++) 
            {
                for(int j = 0 ; j < boards.GetLength(1) ; j++) 
                {
                    if (boards[i, j] == Stone.BLACK) 
                    {
                        blackCount ++;
                    } else if (boards[i, j] == Stone.WHITE) 
                    {
                        whiteCount ++;
                    } 
                }
            }
            newBoard = boards;
            if (currentStone == Stone.BLACK) 
            {
                return (blackCount - whiteCount);
            }
            else 
            {
                return (whiteCount - blackCount);
            }
            
            
        }
        newBoard = (Stone[,])board.Clone();
        return 0;
    }

	/// <summary>
	/// Flips opponent discs along dir until it meets a square that is not the opponent's. It has no
	/// bounds check and relies on CheckDirection having found an own disc that closes the run.
	/// </summary>
	private static void PlayDirection(ref Stone[,] board, Stone currentStone, Point start, Size dir)
	{
		start = IncreasePoint(start, dir);
		var opponentStone = GetOpponentStone(currentStone);
        while (board[start.X, start.Y] == opponentStone)
		{
			board[start.X, start.Y] = currentStone;
			start = IncreasePoint(start, dir);
		}
	}

	/// <summary>
	/// Scans the squares row by row. NONE and VALID_SIGN both count as open. A square is added at
	/// its first bracketing direction, after which alreadyFilled ends the direction loops, so no
	/// square is listed twice.
	/// </summary>
	private static List<Point> GetValidMoves(int boardSize, Stone[,] board, Stone currentStone)
	{
		List<Point> valid_moves = new List<Point>();
		Point p = new Point();
		var dir = new Size();
		for (p.X = 0; p.X < board.GetLength(0); p.X++)
		{
			for (p.Y = 0; p.Y < board.GetLength(1); p.Y++)
			{
				var alreadyFilled = board[p.X, p.Y] != Stone.NONE && board[p.X, p.Y] != Stone.VALID_SIGN;
				for (dir.Width = -1; !alreadyFilled && dir.Width < 2; dir.Width++)
				{
					for (dir.Height = -1; !alreadyFilled && dir.Height < 2; dir.Height++)
					{
						if(!CheckZeroDirection(dir) && CheckDirection(boardSize, board, currentStone, p, dir))
						{
							valid_moves.Add(p);
							alreadyFilled = true;
						}
					}
				}
			}
		}     
		return valid_moves;
	}

	/// <summary>
	/// Needs at least one opponent disc next along dir, then an own disc inside the board right
	/// after the run. Example: start (4,4) with dir (-1,0), opponent at (3,4) and own at (2,4)
	/// gives true.
	/// </summary>
	private static bool CheckDirection(int boardSize, Stone[,] baord, Stone currentStone,  Point start, Size dir)
	{

        bool possible = false;

        start = IncreasePoint(start, dir);
        while (boundsCheck(boardSize, start) && baord[start.X, start.Y] == GetOpponentStone(currentStone))
        {
            start = IncreasePoint(start, dir);
            possible = true;
        }

        return possible && boundsCheck(boardSize, start) && baord[start.X, start.Y] == currentStone;
	}

	private static bool boundsCheck(int boardSize, Point p)
	{
        // Valid indices run from 0 to boardSize-1 on both axes.
        return -1 < p.X && p.X < boardSize && -1 < p.Y && p.Y < boardSize;
	}

    private static bool CheckZeroDirection(Size direction) 
    {
        if (direction.Width == 0 && direction.Height == 0) 
        {
            return true;
        }
        return false;
    }


    private static Point IncreasePoint(Point start, Size dir)
    {
        start.X += dir.Width;
        start.Y += dir.Height;

        return start;
    }

    private static Stone GetOpponentStone(Stone currentStone)
    {
        // Any value other than WHITE, including NONE, maps to WHITE.
        return currentStone == Stone.WHITE ? Stone.BLACK : Stone.WHITE;
    }

    private static bool GetPlayer(Stone currentStone) {
        return currentStone == Stone.BLACK ? true : false;
    }


	/// <summary>
	/// A move and its score for the side making it; a pass uses the default Point (0,0).
	/// </summary>
	private struct Evaluation
	{
		public Point Point;
		public int Score;
	}
}
