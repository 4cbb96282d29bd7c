/// <summary>
/// Kind of game being played: single-player or multiplayer match.
/// </summary>
public enum GameType
{
    SinglePlay,
    Multiplayer
}
