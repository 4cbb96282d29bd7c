/// <summary>
/// Mutable integer pair that the evaluator adds to a Point as a one-step direction.
/// </summary>
public struct Size
{
	private int width;
	public int Width
	{
		get { return width; }
		set { width = value; }
	}

	private int height;
	public int Height
	{
		get { return height; }
		set { height = value; }
	}
}
