/// <summary>
/// Marks a game screen manager.
/// </summary>
public interface IGameSceneManager
{
}
