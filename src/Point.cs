/// <summary>
/// Mutable integer pair; the evaluator uses X as row and Y as column.
/// </summary>
public struct Point {


	private int x;
	public int X
	{
		get {return x;}
		set {x = value;}
	}

	private int y;
	public int Y
	{
		get {return y;}
		set {y = value;}
	}
}
