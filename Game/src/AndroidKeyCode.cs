/// <summary>
/// Android key codes the web view reports.
/// </summary>
public enum AndroidKeyCode
{
    BACK = 4,
}
