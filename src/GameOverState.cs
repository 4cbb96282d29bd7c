/// <summary>
/// The three ways a game can end: win, lose or draw.
/// </summary>
public enum GameOverState
{
    WIN,
    LOSE,
    DRAW
}
