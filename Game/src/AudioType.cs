//音效类型
public enum AudioType
{
    /// <summary>
    /// Values run from zero in declaration order, so btn_click is 0.
    /// </summary>
    btn_click,
    put_tile,
    put_flag,
    game_lose,
    game_win,
    game_start,
    your_round,
    count_down,
    settle_account,
}

//背景音乐类型
public enum BgAudioType
{
    unknow,
    hall,
    game,
}
