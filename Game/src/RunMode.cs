/// <summary>
/// How the Game scene plays: against the computer, one local player, online, or watching.
/// </summary>
public enum RunMode
{
    AI,
    Standalone,
    Net,
    Watch,
}
