/// <summary>
/// Price of unlocking a game, in gold and in stone, with their discounts (a multiplier in [0,1)).
/// </summary>
public class GameUnlockCostData
{
    public string discountcontent;
    public int goldprice;
    public double golddiscount;
    public int stoneprice;
    public double stonediscount;
}
