/*
 * Fills one leaderboard row's text fields with a ranker's rank, nickname and score, turning the
 * numbers into text with ToString.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public Text rank;
    public Image profile;
    public Text nickname;
    public Text subInfo;
    public Text score;

    public void SetRanker(Ranker ranker)
    {
        rank.text = ranker.rank.ToString();
        nickname.text = ranker.nickname;
        score.text = ranker.score.ToString();
    }
}
