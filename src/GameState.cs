/// <summary>
/// Whether a run is being played or has ended.
/// </summary>
public enum GameState
{
    ingame,
    end
}
