/*
 * Tracks the quest combo count and its display. AddCombo raises the count, up to 100, along with
 * the best count, writes up to three digit sprites and plays their animations plus StateQuest's
 * combo animation. ResetCombo sets the count and the digits back to zero. PlayComboSound and
 * FailureCombo load clips through AssetDownload and, only if the game is still in the Quest state
 * when a clip arrives, play it and update the attack multiplier label.
 */
using UnityEngine;
using Garveto;

public class StateQuestCombo : SingletonMonoBehaviour<StateQuestCombo>
{
	[SerializeField]
	private AudioSource audioSourceCombo;

	[SerializeField]
	private AudioSource audioSourceCombo2;

	[SerializeField]
	private Animation comboAnimation1;

	[SerializeField]
	private Animation comboAnimation10;

	[SerializeField]
	private Animation comboAnimation100;

	[SerializeField]
	private Animation comboLabelAnimation;

	[SerializeField]
	private UISprite comboSprite1;

	[SerializeField]
	private UISprite comboSprite10;

	[SerializeField]
	private UISprite comboSprite100;

	[SerializeField]
	private UILabel comboAttackWeightLabel;

	/// <summary>
	/// Current streak, from 0 to 100.
	/// </summary>
	private int combo = 0;

	/// <summary>
	/// Highest streak reached; ResetCombo does not clear it.
	/// </summary>
	private int comboMax = 0;

	public int ComboPosition = -1;

	void Start() {
		initializeComboSprite();
		InitializeComboAnimation();
	}

	void Update() {
	}

	private void initializeComboSprite() {
		comboSprite1.spriteName = "0";
		comboSprite10.spriteName = "0";
		comboSprite100.spriteName = "0";
	}

	public void InitializeComboAnimation() {
		comboAttackWeightLabel.text = string.Empty;
	}

	public void ResetCombo() {
		combo = 0;
		initializeComboSprite();
	}

	public void AddCombo() {
		// Caps the count at 100: once it reaches 100, further calls change nothing and play no
		// animation.
		if (99 < combo) {
			return;
		}

		combo++;
		if (comboMax < combo) {
			comboMax = combo;
		}

		// Splits the count into digit sprites, e.g. 47 sets the ones digit to 7 and the tens to 4,
		// and 100 sets 0, 0 and 1; each branch animates only the digits it writes.
		if (combo < 10) {
			comboSprite1.spriteName = combo.ToString();

			comboAnimation1.PlayQueued("QuestScoreNumber");
		} else if (combo < 100) {
			comboSprite1.spriteName = (combo % 10).ToString();
			comboSprite10.spriteName = (combo / 10).ToString();

			comboAnimation1.PlayQueued("QuestScoreNumber");
			comboAnimation10.PlayQueued("QuestScoreNumber");
		} else if (combo < 1000) {
			comboSprite1.spriteName = ((combo % 100) % 10).ToString();
			comboSprite10.spriteName = ((combo % 100) / 10).ToString();
			comboSprite100.spriteName = (combo / 100).ToString();

			comboAnimation1.PlayQueued("QuestScoreNumber");
			comboAnimation10.PlayQueued("QuestScoreNumber");
			comboAnimation100.PlayQueued("QuestScoreNumber");
		} else {
			comboSprite1.spriteName = "9";
			comboSprite10.spriteName = "9";
			comboSprite100.spriteName = "9";
		}

		SingletonMonoBehaviour<StateQuest>.Instance.animations.PlayQueued("QuestComboValue", QueueMode.PlayNow);
	}

	public int GetCombo() {
		return combo;
	}

	public int GetMaxCombo() {
		return comboMax;
	}

	/// <summary>
	/// Resets at once, but the failure clip, the label and the optional new numbers wait until the
	/// clip has loaded; with the combo now 0, the label reads Reset.
	/// </summary>
	public void FailureCombo(bool is_set_number) {
		ResetCombo();

		SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic(
			"failure",
			(AudioClip audioClip) => {
				// Skips playback if the game has left the Quest state while the clip was loading.
				if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null) {
					return;
				}

				audioSourceCombo.clip = audioClip;
				audioSourceCombo.Play();
				playComboAnimation();
				
				if(is_set_number) {
					StartCoroutine (SingletonMonoBehaviour<StateQuestNumber> .Instance.SetNewNumbers(1.0f));
				}
			}
		);
	}

	public void PlayComboSound() {
		// Folds the combo into an index from 0 to 14 by subtracting 7 while it is above 14, e.g.
		// 20 gives 13 and 22 gives 15 and then 8.
		int onkaiPitch = combo;
		while (14 < onkaiPitch) {
			onkaiPitch -= 7;
		}
		
		string onkaiName = "onkai" + onkaiPitch;
		
		// Above 7, two clips are blended: the lower one, at index minus 7, plays at volume
		// (index-7)/7 and the main clip plays at 1 minus that. For example, index 10 plays onkai3
		// at 3/7 and onkai10 at 4/7.
		if (7 < onkaiPitch) {
			string onkaiName2 = "onkai" + (onkaiPitch - 7);
			SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic(
				onkaiName2,
				(AudioClip audioClip) => {
					if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null) {
						return;
					}
					
					audioSourceCombo2.clip = audioClip;
					audioSourceCombo2.volume = (onkaiPitch - 7) / 7.0f;
					audioSourceCombo2.Play();
				}
			);
		}
		
		SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic(
			onkaiName,
			(AudioClip audioClip) => {
				if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null) {
					return;
				}
				
				audioSourceCombo.clip = audioClip;
				if (7 < onkaiPitch) {
					audioSourceCombo.volume = 1.0f - (onkaiPitch - 7) / 7.0f;
				} else {
					audioSourceCombo.volume = 1.0f;
				}
				audioSourceCombo.Play();
				playComboAnimation();
			}
		);
	}

	private void playComboAnimation() {
		// The multiplier is 1 plus 0.1 per combo, e.g. combo 5 gives x1.5; at 0 the text becomes
		// Reset instead.
		comboAttackWeightLabel.text = "> 攻撃 x" + (1.0f + combo * 0.1f);
		if (combo == 0) {
			comboAttackWeightLabel.text = "> Reset";
		}
		comboLabelAnimation.PlayQueued("QuestCombo", QueueMode.PlayNow);
	}
}
