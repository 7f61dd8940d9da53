/*
 * Tracks the party's combined hit points during a quest and animates a fill gauge and its "hp /
 * max" label toward the current value. InitializeHP sums four characters' hp into both the current
 * and maximum totals; the gauge ratio in Update divides by that maximum. PlusHP and MinusHP change
 * the value at once, show a "+"/"-" label that a coroutine blanks one second later, and raise a
 * flag. Update then moves the gauge by Time.deltaTime each frame until it matches the new value.
 * When the draining gauge reaches zero during the enemy's turn, Update sets the shared StateQuest
 * sub-state to Lose.
 */
using System.Collections;
using UnityEngine;

public class StateQuestHP : SingletonMonoBehaviour<StateQuestHP> {
    [SerializeField]
    private UISprite userHpGauge;
    [SerializeField]
    private UILabel userHpLabel;
    [SerializeField]
    private UILabel userHpPlusLabel;
    [SerializeField]
    private UILabel userHpMinusLabel;

    private int userHp;
    private int userHpMax;

    private bool hpMinusStartFlag;
    private bool hpPlusStartFlag;

    private void Start() {
        userHpPlusLabel.text = string.Empty;
        userHpMinusLabel.text = string.Empty;
    }

    private void Update() {
        if (hpPlusStartFlag) {
            // The target fill is userHp / userHpMax, so 300 of 400 gives 0.75. Adding deltaTime
            // each frame fills a whole gauge in about one second, and the label shows the hp
            // matching the current fill.
            float confirmHpGauge = 1f - (float)(userHpMax - userHp) / userHpMax;
            if (userHpGauge.fillAmount < confirmHpGauge) {
                userHpGauge.fillAmount += Time.deltaTime;
                userHpLabel.text = (int)(userHpMax * userHpGauge.fillAmount) + " / " + userHpMax;
            } else {
                // A frame's step can overshoot the target, so the fill snaps to the exact target
                // here and the label shows the real value.
                userHpGauge.fillAmount = confirmHpGauge;
                userHpLabel.text = userHp + " / " + userHpMax;
                hpPlusStartFlag = false;
            }
        }

		if (hpMinusStartFlag) {
			float confirmHpGauge = 1f - (float)(userHpMax - userHp) / userHpMax;
			if (confirmHpGauge < userHpGauge.fillAmount) {
				// Mathf.Max stops the drain at the target. For example, a fill of 0.5, a target of
				// 0.45 and a deltaTime of 0.1 give 0.45, not 0.4.
				userHpGauge.fillAmount = Mathf.Max(userHpGauge.fillAmount - Time.deltaTime, confirmHpGauge);
				userHpLabel.text = (int)(userHpMax * userHpGauge.fillAmount) + " / " + userHpMax;
                // Losing is only triggered while the sub-state is EnemyTurn, so reaching zero in
                // any other sub-state leaves the state unchanged.
                if (userHpGauge.fillAmount <= 0f) {
                    userHpLabel.text = userHp + " / " + userHpMax;
                    if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.EnemyTurn) {
                        SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.Lose;
                    }
                }
			} else {
				userHpLabel.text = userHp + " / " + userHpMax;
                if (userHpGauge.fillAmount <= 0f && SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.EnemyTurn) {
                    SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.Lose;
                }
				hpMinusStartFlag = false;
			}
		} else {
            if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.Lose) {
                hpMinusStartFlag = false;
            }
        }

    }

    public void InitializeHP() {
        // The maximum and the current value are both the same four-character sum, so the quest
        // starts at full hp.
        userHpMax =
            StateQuestCharacter.Instance.userCharacterModel1.hp +
            StateQuestCharacter.Instance.userCharacterModel2.hp +
            StateQuestCharacter.Instance.userCharacterModel3.hp +
            StateQuestCharacter.Instance.userCharacterModel4.hp;

        userHp =
            StateQuestCharacter.Instance.userCharacterModel1.hp +
            StateQuestCharacter.Instance.userCharacterModel2.hp +
            StateQuestCharacter.Instance.userCharacterModel3.hp +
            StateQuestCharacter.Instance.userCharacterModel4.hp;

        userHpLabel.text = userHp + " / " + userHpMax;
        userHpGauge.fillAmount = 1f;
    }

    public bool IsLose() {
        // This checks the stored value, which changes immediately, not the gauge, which may still
        // be animating.
        if (userHp <= 0) {
            return true;
        } else {
            return false;
        }
    }

    public int GetHP() {
        return userHp;
    }

    public void PlusHP(int plus_hp) {
        // The result is clamped to the maximum. For example, max 400, hp 350 and +100 give 400,
        // while the label still shows "+ 100".
        if (userHpMax < userHp + plus_hp) {
            userHp = userHpMax;
        } else {
            userHp += plus_hp;
        }

        userHpPlusLabel.text = "+ " + plus_hp;
        hpPlusStartFlag = true;
        StartCoroutine(displayPlusLabel());
    }

    private IEnumerator displayPlusLabel() {
        yield return new WaitForSeconds(1f);
        userHpPlusLabel.text = string.Empty;
    }

    public void MinusHP(int minus_hp) {
        // The label shows the full damage even when the hp is clamped to zero below.
        userHp -= minus_hp;
        userHpMinusLabel.text = "- " + minus_hp;

        if (userHp <= 0) {
            userHp = 0;
        }
        hpMinusStartFlag = true;
        StartCoroutine(displayMinusLabel());
    }

    private IEnumerator displayMinusLabel() {
        yield return new WaitForSeconds(1f);
        userHpMinusLabel.text = string.Empty;
    }
}
