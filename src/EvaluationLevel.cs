/// <summary>
/// The computer's strength; the presenter maps it to a search depth.
/// </summary>
public enum EvaluationLevel
{
    EASY,
    MEDIUM,
    HARD
}
