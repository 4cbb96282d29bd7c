/// <summary>
/// Plain holder of one ranked player's position, id, display fields and score.
/// </summary>
public class Ranker
{
    public int rank;
    public string PlayerId;
    public string thumbnailUrl;
    public string nickname;
    public long score;
    public string rawExtraInfo;
}
