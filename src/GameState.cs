/// <summary>
/// Value record of one game position: the board grid, a list of valid moves, whose stone moves
/// next, and stone counts for each colour. Setting it does not keep these members consistent with
/// each other.
/// </summary>
public struct GameState {

	private Stone[,] board;
	public Stone[,] Board
	{
		get {return board;}
		set {board = value;}
	}

    private System.Collections.Generic.List<System.Tuple<int, int>> validMoves;
    public System.Collections.Generic.List<System.Tuple<int, int>> ValidMoves
    {
        get { return validMoves; }
        set { validMoves = value; }
    }

	private Stone currentStone;
	public Stone CurrentStone
	{
		get {return currentStone;}
		set {currentStone = value;}
	}

	public int BoardSize
	{
		// Reads only the first dimension, and the evaluator uses this value as the bound for both
		// axes, so the board is taken to be square.
		get {return board.GetLength(0);}
	}

    private short blackStones;
    public short BlackStones
    {
        get { return blackStones; }
        set { blackStones = value; }
    }

    private short whiteStones;
    public short WhiteStones
    {
        get { return whiteStones; }
        set { whiteStones = value; }
    }
}
