/// <summary>
/// Kind of a flag spot, as FlagPosInfo.type holds it: 1=temple 2=field 3=road 4=city.
/// </summary>
public enum FlagPosType
{
    Temple = 1,
    Grass = 2,
    Road = 3,
    City = 4,
}
