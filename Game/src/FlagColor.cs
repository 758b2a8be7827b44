/// <summary>
/// Flag colours in prefab order (TileController.PlaceFlag) and sprite order (GainScoreDlg);
/// None lies past the five colours.
/// </summary>
public enum FlagColor
{
    Blue = 0,
    Purple = 1,
    Red = 2,
    Yellow = 3,
    Green = 4,
    None = 5,
}
