/*
 * Shows a quest score as seven digit sprites, one per decimal place from ones to millions, each
 * with its own animation. AddScore raises Score at once, scaled by ScoreWeight and rounded up, and
 * sets a flag. Update then counts tmpScore up by 10 per frame until it reaches Score, and only
 * then calls SetScore to rewrite the digits and queue their animations. Start sets every digit to
 * "0". Totals of ten million or more show all nines.
 */
using UnityEngine;

public class StateQuestScore : SingletonMonoBehaviour<StateQuestScore> {

	// ScoreAnimation
	[SerializeField]
	Animation scoreAnimation1 = null;
	[SerializeField]
	Animation scoreAnimation10 = null;
	[SerializeField]
	Animation scoreAnimation100 = null;
	[SerializeField]
	Animation scoreAnimation1000 = null;
	[SerializeField]
	Animation scoreAnimation10000 = null;
	[SerializeField]
	Animation scoreAnimation100000 = null;
	[SerializeField]
	Animation scoreAnimation1000000 = null;

	// Score
	[SerializeField]
	UISprite scoreSprite1 = null;
	[SerializeField]
	UISprite scoreSprite10 = null;
	[SerializeField]
	UISprite scoreSprite100 = null;
	[SerializeField]
	UISprite scoreSprite1000 = null;
	[SerializeField]
	UISprite scoreSprite10000 = null;
	[SerializeField]
	UISprite scoreSprite100000 = null;
	[SerializeField]
	UISprite scoreSprite1000000 = null;
	[SerializeField]
	UILabel scoreLabel = null;
	/// <summary>
	/// Never displayed; it only delays the refresh, e.g. an add of 50 takes five steps of 10, so
	/// SetScore runs on the sixth frame.
	/// </summary>
	int tmpScore;
	/// <summary>
	/// Direct writes to this public field change the total but leave the digits unchanged until a
	/// later AddScore ends its count.
	/// </summary>
	public int Score;
	bool scoreStartFlag = false;

	/// <summary>
	/// Multiplies each added amount before rounding up, e.g. 15 at weight 1.5 gives 22.5, so 23 is
	/// added.
	/// </summary>
	public float ScoreWeight = 1f;

	// Use this for initialization
	void Start () {
		scoreSprite1.spriteName = "0";
		scoreSprite10.spriteName = "0";
		scoreSprite100.spriteName = "0";
		scoreSprite1000.spriteName = "0";
		scoreSprite10000.spriteName = "0";
		scoreSprite100000.spriteName = "0";
		scoreSprite1000000.spriteName = "0";
	
	}
	
	// Update is called once per frame
	void Update () {
		if (scoreStartFlag) {
			// An add of zero or less leaves tmpScore not below Score, so the digits refresh on the
			// next frame.
			if (tmpScore < Score) {
				tmpScore += 10;
			} else {
				SetScore();
				scoreStartFlag = false;
			}
		}
	}

	public void AddScore (int score_plus) {
		// Restarting the count from the old total on each call means quick repeated adds push the
		// refresh back until the last count finishes.
		tmpScore = Score;
		Score += Mathf.CeilToInt(score_plus * ScoreWeight);
		scoreStartFlag = true;
	}

	void SetScore () {
		// The branch is picked by digit count. Only places up to the top digit are rewritten and
		// animated, so higher digits keep their earlier sprite names.
		if (Score < 10) {
			scoreSprite1.spriteName = Score.ToString();
			scoreAnimation1.PlayQueued("QuestScoreNumber");
		} else if (Score < 100) {
			scoreSprite1.spriteName = (Score % 10).ToString();
			scoreSprite10.spriteName = (Score / 10).ToString();
			scoreAnimation1.PlayQueued("QuestScoreNumber");
			scoreAnimation10.PlayQueued("QuestScoreNumber");
		} else if (Score < 1000) {
			// For 472: 472 % 100 % 10 = 2, 472 % 100 / 10 = 7, 472 / 100 = 4.
			scoreSprite1.spriteName = (Score % 100 % 10).ToString();
			scoreSprite10.spriteName = (Score % 100 / 10).ToString();
			scoreSprite100.spriteName = (Score / 100).ToString();
			scoreAnimation1.PlayQueued("QuestScoreNumber");
			scoreAnimation10.PlayQueued("QuestScoreNumber");
			scoreAnimation100.PlayQueued("QuestScoreNumber");
		} else if (Score < 10000) {
			scoreSprite1.spriteName = (Score % 1000 % 100 % 10).ToString();
			scoreSprite10.spriteName = (Score % 1000 % 100 / 10).ToString();
			scoreSprite100.spriteName = (Score % 1000 / 100).ToString();
			scoreSprite1000.spriteName = (Score / 1000).ToString();
			// PlayQueued waits for any clip already playing on that digit, so close refreshes
			// stack rather than cut one another off.
			scoreAnimation1.PlayQueued("QuestScoreNumber");
			scoreAnimation10.PlayQueued("QuestScoreNumber");
			scoreAnimation100.PlayQueued("QuestScoreNumber");
			scoreAnimation1000.PlayQueued("QuestScoreNumber");
		} else if (Score < 100000) {
			scoreSprite1.spriteName = (Score % 10000 % 1000 % 100 % 10).ToString();
			scoreSprite10.spriteName = (Score % 10000 % 1000 % 100 / 10).ToString();
			scoreSprite100.spriteName = (Score % 10000 % 1000 / 100).ToString();
			scoreSprite1000.spriteName = (Score % 10000 / 1000).ToString();
			scoreSprite10000.spriteName = (Score / 10000).ToString();
			scoreAnimation1.PlayQueued("QuestScoreNumber");
			scoreAnimation10.PlayQueued("QuestScoreNumber");
			scoreAnimation100.PlayQueued("QuestScoreNumber");
			scoreAnimation1000.PlayQueued("QuestScoreNumber");
			scoreAnimation10000.PlayQueued("QuestScoreNumber");
		} else if (Score < 1000000) {
			scoreSprite1.spriteName = (Score % 100000 % 10000 % 1000 % 100 % 10).ToString();
			scoreSprite10.spriteName = (Score % 100000 % 10000 % 1000 % 100 / 10).ToString();
			scoreSprite100.spriteName = (Score % 100000 % 10000 % 1000 / 100).ToString();
			scoreSprite1000.spriteName = (Score % 100000 % 10000 / 1000).ToString();
			scoreSprite10000.spriteName = (Score % 100000 / 10000).ToString();
			scoreSprite100000.spriteName = (Score / 100000).ToString();
			scoreAnimation1.PlayQueued("QuestScoreNumber");
			scoreAnimation10.PlayQueued("QuestScoreNumber");
			scoreAnimation100.PlayQueued("QuestScoreNumber");
			scoreAnimation1000.PlayQueued("QuestScoreNumber");
			scoreAnimation10000.PlayQueued("QuestScoreNumber");
			scoreAnimation100000.PlayQueued("QuestScoreNumber");
		} else if (Score < 10000000) {
			scoreSprite1.spriteName = (Score % 1000000 % 100000 % 10000 % 1000 % 100 % 10).ToString();
			scoreSprite10.spriteName = (Score % 1000000 % 100000 % 10000 % 1000 % 100 / 10).ToString();
			scoreSprite100.spriteName = (Score % 1000000 % 100000 % 10000 % 1000 / 100).ToString();
			scoreSprite1000.spriteName = (Score % 1000000 % 100000 % 10000 / 1000).ToString();
			scoreSprite10000.spriteName = (Score % 1000000 % 100000 / 10000).ToString();
			scoreSprite100000.spriteName = (Score % 1000000 / 100000).ToString();
			scoreSprite1000000.spriteName = (Score / 1000000).ToString();
			scoreAnimation1.PlayQueued("QuestScoreNumber");
			scoreAnimation10.PlayQueued("QuestScoreNumber");
			scoreAnimation100.PlayQueued("QuestScoreNumber");
			scoreAnimation1000.PlayQueued("QuestScoreNumber");
			scoreAnimation10000.PlayQueued("QuestScoreNumber");
			scoreAnimation100000.PlayQueued("QuestScoreNumber");
			scoreAnimation1000000.PlayQueued("QuestScoreNumber");
		} else {
			// At 10,000,000 or more every digit is set to "9" and no animation is queued.
			scoreSprite1.spriteName = "9";
			scoreSprite10.spriteName = "9";
			scoreSprite100.spriteName = "9";
			scoreSprite1000.spriteName = "9";
			scoreSprite10000.spriteName = "9";
			scoreSprite100000.spriteName = "9";
			scoreSprite1000000.spriteName = "9";
		}
	}
}
