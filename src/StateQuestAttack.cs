/*
 * Runs the party's queued tap attacks against up to three enemies and handles the heal, damage,
 * sound, animation, score and HP-gauge effects of each one. SetAttackModelQueue adds an
 * AttackModel to the queue and, when asked, starts the Attack coroutine. That coroutine works
 * through a snapshot of the queue one entry per second, then clears the queue and runs a callback.
 * For each entry it starts particle and damage-label coroutines. About two seconds later the
 * damage label raises a per-enemy flag. Update then drains that enemy's gauge toward its new HP
 * share and, once an emptied enemy's gauge settles, starts its knock-down. AttackFlag and the
 * three gauge flags together tell IsAttackNow whether an attack is still in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using Garveto;

/// <summary>
/// The enemy HP values, gauges, particles and target slot live on the StateQuestEnemy singleton.
/// This class reads and writes them directly, so both objects must exist in the scene during a
/// quest.
/// </summary>
public class StateQuestAttack : SingletonMonoBehaviour<StateQuestAttack>
{
    #region Definition
    public const int NUMBER_TYPE = -1;

    /// <summary>
    /// One queued action from one character. A numberType slot equal to 0 heals, and any non-zero
    /// slot makes the entry attack. Each slot that equals characterType boosts the attack. Combo
    /// adds 10% per step to both heal and attack. When isFixing is true, the whole calculation is
    /// skipped and the attack value is dealt as it is.
    /// </summary>
    public struct AttackModel
    {

        public int attack;
        public int heal;
        public int characterPosition;
        public int characterType;
        public int numberType1;
        public int numberType2;
        public int combo;

        public float skillAttackWeight;
        public float skillHealWeight;

        public bool isFixing;

    }


    /// <summary>
    /// Passed to Attack and invoked after the queue has been cleared. SetAttackModelQueue uses it
    /// to lower AttackFlag.
    /// </summary>
    public delegate void Callback();
    #endregion

    #region SerializeField
    /// <summary>
    /// One animation per party slot (1–4). Attack plays a clip named by slot and target enemy, for
    /// example "Attack2ToEnemy3".
    /// </summary>
    [SerializeField]
    Animation attackAnimation1;
    [SerializeField]
    Animation attackAnimation2;
    [SerializeField]
    Animation attackAnimation3;
    [SerializeField]
    Animation attackAnimation4;

    /// <summary>
    /// Two sprites per party slot are renamed to "Blink1_" and "Blink2_" plus the attacker's
    /// characterType before the slot's animation plays.
    /// </summary>
    [SerializeField]
    UISprite attackAnimationSprite1_1;
    [SerializeField]
    UISprite attackAnimationSprite1_2;
    [SerializeField]
    UISprite attackAnimationSprite2_1;
    [SerializeField]
    UISprite attackAnimationSprite2_2;
    [SerializeField]
    UISprite attackAnimationSprite3_1;
    [SerializeField]
    UISprite attackAnimationSprite3_2;
    [SerializeField]
    UISprite attackAnimationSprite4_1;
    [SerializeField]
    UISprite attackAnimationSprite4_2;

    /// <summary>
    /// Shows the skill and type text built in Attack. ActionDamageLabel updates it only when that
    /// text is non-empty.
    /// </summary>
    [SerializeField]
    Animation effectiveAnimation;
    [SerializeField]
    UILabel effectiveLabel;

    // 敵ゲージ減少用
    bool enemy1FillAmountFlag;
    /// <summary>
    /// Target fill for enemy 1. It is recomputed every frame while its flag is up and equals
    /// enemyHp1 divided by the max HP.
    /// </summary>
    float enemy1FillAmountAfter;
    /// <summary>
    /// Each flag is raised by ActionDamageLabel after its second wait and lowered by
    /// checkEnemyHPGauge once the gauge reaches its target. While any flag is up, IsAttackNow
    /// returns true.
    /// </summary>
    bool enemy2FillAmountFlag;
    float enemy2FillAmountAfter;
    bool enemy3FillAmountFlag;
    float enemy3FillAmountAfter;

    /// <summary>
    /// Damage dealt by the most recent damaging entry that took the calculated path. Fixed-damage
    /// entries and zero-attack entries leave it unchanged.
    /// </summary>
    int lastDamage;
    #endregion


    #region Variable
    /// <summary>
    /// Pending tap actions. Attack reads a copy of this queue and clears the original when it
    /// finishes.
    /// </summary>
    Queue<AttackModel> attackQueue = new Queue<AttackModel>();

    // キャラ1の攻撃補正値
    public float character1AttackWeight = 1f;
    // キャラ2の攻撃補正値
    public float character2AttackWeight = 1f;
    // キャラ3の攻撃補正値
    public float character3AttackWeight = 1f;
    // キャラ4の攻撃補正値
    public float character4AttackWeight = 1f;

    // 攻撃中かどうか:スキル切り替え用
    public bool AttackFlag = false;
    #endregion
    #region Function

    /// <summary>
    /// Hides the four attack animations and blanks the effectiveness text, so nothing shows until
    /// an attack turns them on.
    /// </summary>
    void Start()
    {
        attackAnimation1.gameObject.SetActive(false);
        attackAnimation2.gameObject.SetActive(false);
        attackAnimation3.gameObject.SetActive(false);
        attackAnimation4.gameObject.SetActive(false);

        effectiveLabel.text = string.Empty;
    }

    /// <summary>
    /// Runs the gauge drain every frame. The drain does nothing while all three gauge flags are
    /// down.
    /// </summary>
    void Update()
    {
        checkEnemyHPGauge();
    }

    /// <summary>
    /// 攻撃補正値初期化
    /// </summary>
    public void InitializeAttackWeight()
    {
        // Puts all four per-character weights back to the neutral factor 1.
        character1AttackWeight = 1f;
        character2AttackWeight = 1f;
        character3AttackWeight = 1f;
        character4AttackWeight = 1f;
    }

    /// <summary>
    /// 攻撃補正値セット
    /// </summary>
    /// <param name="order"></param>
    /// <param name="value"></param>
    public void SetAttackWeight(int order, float value)
    {
        // Order selects the character slot 1–4. Any other order is silently ignored and changes
        // nothing.
        if (order == 1)
        {
            character1AttackWeight = value;
        }
        else if (order == 2)
        {
            character2AttackWeight = value;
        }
        else if (order == 3)
        {
            character3AttackWeight = value;
        }
        else if (order == 4)
        {
            character4AttackWeight = value;
        }
    }

    /// <summary>
    /// 最後に与えたダメージを取得する
    /// </summary>
    /// <returns></returns>
    public int GetLastDamage()
    {
        // Returns the stored value as is, so after a fixed-damage entry it still holds the
        // previous calculated damage.
        return lastDamage;
    }

    /// <summary>
    /// 敵のHPゲージ減少チェック
    /// </summary>
    void checkEnemyHPGauge()
    {
        if (enemy1FillAmountFlag == true)
        {
            // The gauge target is the share of HP still left: 1 − (max − current) / max. Example:
            // max 1000 and hp 250 give 0.25; the max is doubled in a subspecies quest. The gauge
            // drains at 2 per second until it reaches the target. Knock-down starts only after the
            // drain ends, so the bar empties before the enemy falls.
            int maxHp1 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.GetMaxEnemyHP1();
            enemy1FillAmountAfter = 1f - (float)((float)maxHp1 - (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1) / (float)maxHp1;
            // In the tutorial the target for enemy 1 is forced to 0, so its gauge drains all the
            // way regardless of remaining HP.
            if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
            {
                enemy1FillAmountAfter = 0f;
            }
            // The gauge loses 2 fill per second, so a drop from 1.0 to 0.25 takes about 0.375 s.
            // The last frame can overshoot the target by up to one frame's step, because the check
            // happens before subtracting.
            if (enemy1FillAmountAfter < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHpGauge1.fillAmount)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHpGauge1.fillAmount -= Time.deltaTime * 2f;
            }
            else
            {
                // Reached on the first frame the fill is at or below target. The flag is lowered
                // here, so knock-down is started once per damage label that raised the flag.
                if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 <= 0)
                {
                    StartCoroutine(SingletonMonoBehaviour<StateQuestEnemy>.Instance.ActionKnockDown(1));
                }
                enemy1FillAmountFlag = false;
            }
        }

        if (enemy2FillAmountFlag == true)
        {
            // Same share as enemy 1, hp / max. For example, 300 left of 1200 gives 0.25. Here the
            // max comes straight from masterEnemyModel2.hp, and there is no tutorial override.
            enemy2FillAmountAfter = 1f - (float)((float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.hp - (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2) / (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.hp;
            if (enemy2FillAmountAfter < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHpGauge2.fillAmount)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHpGauge2.fillAmount -= Time.deltaTime * 2f;
            }
            else
            {
                if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 <= 0)
                {
                    StartCoroutine(SingletonMonoBehaviour<StateQuestEnemy>.Instance.ActionKnockDown(2));
                }
                enemy2FillAmountFlag = false;
            }
        }

        if (enemy3FillAmountFlag == true)
        {
            // Enemy 3 follows the enemy 2 rule, using masterEnemyModel3.hp as the max.
            enemy3FillAmountAfter = 1f - (float)((float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.hp - (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3) / (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.hp;
            if (enemy3FillAmountAfter < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHpGauge3.fillAmount)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHpGauge3.fillAmount -= Time.deltaTime * 2f;
            }
            else
            {
                if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 <= 0)
                {
                    StartCoroutine(SingletonMonoBehaviour<StateQuestEnemy>.Instance.ActionKnockDown(3));
                }
                enemy3FillAmountFlag = false;
            }
        }

    }

    /// <summary>
    /// 攻撃中かどうかのチェック
    /// </summary>
    public bool IsAttackNow()
    {
        // True from the moment SetAttackModelQueue starts an attack until the Attack callback
        // runs, and also while any enemy gauge is still draining after the last hit.
        if (AttackFlag == true)
        {
            return true;
        }
        if (enemy1FillAmountFlag == true)
        {
            return true;
        }
        if (enemy2FillAmountFlag == true)
        {
            return true;
        }
        if (enemy3FillAmountFlag == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// タップしたキャラクターの攻撃ArrayListに追加
    /// </summary>
    public void SetAttackModelQueue(AttackModel attack_model, bool is_attack = false)
    {
        // Every model is enqueued, but only a call with is_attack true starts processing. Models
        // added with false wait for the next run to pick them up in its snapshot.
        attackQueue.Enqueue(attack_model);

        // 攻撃の反映は最初の要素のみ
        if (is_attack == true)
        {
            // AttackFlag is raised before the coroutine starts, so IsAttackNow is already true in
            // the same frame. The delegate lowers it only after Attack has cleared the queue.
            AttackFlag = true;
            try
            {
				StartCoroutine(Attack(delegate()
					{
						AttackFlag = false;
					}
				));
            }
            catch
            {
                // On an exception, only the queue size and the enemy alive state are logged.
                // AttackFlag stays raised in that case, because the callback never ran.
                Debug.LogError("count" + attackQueue.Count + "alive" + SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsAlive());
            }
        }
    }
    /// <summary>
    /// タップしたキャラの攻撃を反映
    /// </summary>
    /// <returns></returns>
    public IEnumerator Attack(Callback callback)
    {
        // 攻撃されている最中に倒れたら待機処理されているタップの攻撃をキャンセル
        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsAlive() == true && 0 < attackQueue.Count)
        {
            // Entries run only if an enemy is alive and the queue is non-empty; otherwise the
            // coroutine goes straight to ResetQueue and the callback. The loop walks a copy, so
            // later enqueues do not alter this iteration. Those later entries are cleared by
            // ResetQueue without being run. Alive is checked only here, so the remaining entries
            // still play after a kill.
            Queue<AttackModel> attackQueueRun = new Queue<AttackModel>(attackQueue.ToArray());
            foreach (var attackModel in attackQueueRun)
            {
                // Totals are per entry and restart at zero for each model. A fixed-damage entry
                // therefore reaches the score step with userAttack still 0.
                int userAttack = 0;
                int userHeal = 0;

                // Collects the skill and type notes for this entry. An empty result means
                // ActionDamageLabel shows no effectiveness text.
                string addText = string.Empty;

                // The calculated path applies heal, combo, slot match, skill weight, enemy type,
                // defense and the tutorial override. The else branch deals attackModel.attack
                // unmodified.
                if (attackModel.isFixing == false)
                {
                    // 回復は敵の強さに依存しない
                    // ナンバー、スキルによる攻撃強化
                    if (attackModel.numberType1 == 0)
                    {
                        // Each zero slot heals separately with the combo bonus. For example, heal
                        // 10 with combo 3 gives ceil(10 × 1.3) = 13 per slot.
                        userHeal += Mathf.CeilToInt(attackModel.heal * (1f + attackModel.combo * 0.1f));
                    }
                    if (attackModel.numberType2 == 0)
                    {
                        userHeal += Mathf.CeilToInt(attackModel.heal * (1f + attackModel.combo * 0.1f));
                    }
                    // skillHealWeight scales the sum by its exact value and the result is rounded
                    // up. Example: heal 10, combo 3 on both slots gives 13 + 13 = 26, and with
                    // weight 1.2 the result is ceil(26 × 1.2) = 32.
                    userHeal = Mathf.CeilToInt(userHeal * attackModel.skillHealWeight);

                    // The heal is applied only when positive, so entries with no zero slot do not
                    // call PlusHP.
                    if (0 < userHeal)
                    {
                        SingletonMonoBehaviour<StateQuestHP>.Instance.PlusHP(userHeal);
                    }

                    // ナンバー、スキルによる攻撃強化
                    if (attackModel.numberType1 != 0 || attackModel.numberType2 != 0)
                    {
                        // Attack is added once, however many non-zero slots there are. For
                        // example, attack 100 with combo 5 gives ceil(100 × 1.5) = 150.
                        userAttack += Mathf.CeilToInt(attackModel.attack * (1f + attackModel.combo * 0.1f));

                    }
                    // The two slots are checked independently against characterType, so two
                    // matches compound to about ×1.5625 of the combo-boosted value.
                    if (attackModel.numberType1 == attackModel.characterType)
                    {
                        // Each match multiplies the running total by 1.25. Example: ceil(150 × 1.25)
                        // = 188, and a second match gives ceil(188 × 1.25) = 235.
                        userAttack = Mathf.CeilToInt(userAttack * 1.25f);
                    }
                    if (attackModel.numberType2 == attackModel.characterType)
                    {
                        userAttack = Mathf.CeilToInt(userAttack * 1.25f);
                    }

                    // A zero attack (both slots 0, or an attack stat of 0) only plays the
                    // "quest_attack" sound. Continue then skips the damage, the score and the
                    // one-second wait, so the next entry starts in the same frame.
                    if (userAttack == 0)
                    {
                        SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("quest_attack", delegate(AudioClip audioClip)
                        {

                            // The sound callback does nothing if the game has left the quest state
                            // or this object no longer exists when the clip arrives.
                            if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null)
                            {
                                return;
                            }

                            SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.clip = audioClip;
                            SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.Play();
                        });
                        continue;
                    }
                    // The skill weight applies before type and defense. For example, 235 × 1.2
                    // gives 282. The skill note is added only when the weight is not exactly 1.
                    userAttack = Mathf.CeilToInt(userAttack * attackModel.skillAttackWeight);
                    if (attackModel.skillAttackWeight != 1f)
                    {
                        addText += "スキル ×" + attackModel.skillAttackWeight;
                    }



                    // A damaging entry plays "quest_enemy_attack" through the same audio source,
                    // with the same guard as the zero-attack sound.
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("quest_enemy_attack", delegate(AudioClip audioClip)
                    {


                        if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null)
                        {
                            return;
                        }

                        SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.clip = audioClip;
                        SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.Play();
                    });
                    // 属性による有利、不利判定＋レベルによるダメージ計算
                    // 攻撃対象確認
                    // 倒したキャラによって攻撃対象は移動する

                    // 攻撃対象１
                    if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 1)
                    {
                        // The enemy's type comes from the character master via its characterId. By
                        // the two type tables, at most one of ×1.5 or ×0.5 applies. Its text is
                        // appended directly after any skill text, with no separator.
                        MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.characterId);
                        if (attackTypeWeightDouble(attackModel.characterType, masterCharacterModel.type) == true)
                        {

                            userAttack = Mathf.CeilToInt(userAttack * 1.5f);

                            addText += "Effective! ×1.5";
                        }

                        if (attackTypeWeightHalf(attackModel.characterType, masterCharacterModel.type) == true)
                        {

                            userAttack = Mathf.CeilToInt(userAttack * 0.5f);

                            addText += "Ineffective ×0.5";
                        }


                        // Only the enemy-1 path has this ±5% variance. For example, 300 becomes a
                        // value between 285 and 315 after rounding up.
                        userAttack = Mathf.CeilToInt(userAttack * UnityEngine.Random.Range(0.95f, 1.05f));

                        // Defense is subtracted only when it is below the damage, otherwise the
                        // hit becomes 1. For example, 120 against 50 gives 70, while 40 against 50
                        // gives 1.
                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.defense < userAttack)
                        {
                            userAttack -= SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.defense;

                        }
                        else
                        {
                            userAttack = 1;
                        }

                        // チュートリアルの場合
                        if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
                        {
                            // In the tutorial every enemy-1 hit is exactly 1230, whatever the
                            // earlier steps produced.
                            userAttack = 1230;
                        }


                        // Recorded before the HP change, so GetLastDamage reflects this hit even
                        // if it kills the enemy.
                        lastDamage = userAttack;

                        // Plays the attacker's slot animation toward enemy 1. A characterPosition
                        // outside 1–4 plays nothing, but the damage below still applies.
                        if (attackModel.characterPosition == 1)
                        {
                            attackAnimationSprite1_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite1_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation1.gameObject.SetActive(true);
                            attackAnimation1.PlayQueued("Attack1ToEnemy1", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 2)
                        {
                            attackAnimationSprite2_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite2_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation2.gameObject.SetActive(true);
                            attackAnimation2.PlayQueued("Attack2ToEnemy1", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 3)
                        {
                            attackAnimationSprite3_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite3_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation3.gameObject.SetActive(true);
                            attackAnimation3.PlayQueued("Attack3ToEnemy1", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 4)
                        {
                            attackAnimationSprite4_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite4_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation4.gameObject.SetActive(true);
                            attackAnimation4.PlayQueued("Attack4ToEnemy1", QueueMode.PlayNow);
                        }

                        // The particle and the label both wait one second first, so they appear
                        // together with the animation's hit.
                        StartCoroutine(doAttackParticle(1, attackModel.characterType));
                        StartCoroutine(ActionDamageLabel(1, attackModel, userAttack.ToString(), addText));

                        // HP drops immediately, but the gauge only starts draining about two
                        // seconds later, when ActionDamageLabel raises the enemy's flag.
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 -= userAttack;

                        // HP is clamped to 0, and the target moves to enemy 2, or else enemy 3, if
                        // one is still alive. If neither is, the target stays 1, and later entries
                        // in this run keep hitting it at 0.
                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 <= 0)
                        {
                            SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 = 0;
                            if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 2;
                            }
                            else if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 3;
                            }
                        }
                    }
                    // 攻撃対象２
                    else if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 2)
                    {
                        // Same steps as enemy 1, but with no random variance and no tutorial
                        // override.
                        MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.characterId);
                        if (attackTypeWeightDouble(attackModel.characterType, masterCharacterModel.type) == true)
                        {

                            userAttack = Mathf.CeilToInt(userAttack * 1.5f);
                            addText += "Effective! ×1.5";
                        }

                        if (attackTypeWeightHalf(attackModel.characterType, masterCharacterModel.type) == true)
                        {

                            userAttack = Mathf.CeilToInt(userAttack * 0.5f);
                            addText += "Ineffective ×0.5";
                        }

                        // The defense floor works as for enemy 1: damage at or below defense
                        // becomes 1.
                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.defense < userAttack)
                        {
                            userAttack -= SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.defense;

                        }
                        else
                        {
                            userAttack = 1;
                        }

                        // Updated here as in the enemy-1 path, after defense is applied.
                        lastDamage = userAttack;

                        if (attackModel.characterPosition == 1)
                        {
                            attackAnimationSprite1_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite1_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation1.gameObject.SetActive(true);
                            attackAnimation1.PlayQueued("Attack1ToEnemy2", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 2)
                        {
                            attackAnimationSprite2_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite2_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation2.gameObject.SetActive(true);
                            attackAnimation2.PlayQueued("Attack2ToEnemy2", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 3)
                        {
                            attackAnimationSprite3_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite3_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation3.gameObject.SetActive(true);
                            attackAnimation3.PlayQueued("Attack3ToEnemy2", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 4)
                        {
                            attackAnimationSprite4_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite4_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation4.gameObject.SetActive(true);
                            attackAnimation4.PlayQueued("Attack4ToEnemy2", QueueMode.PlayNow);
                        }

                        // Index 2 places the particle at the left position and parents the label
                        // under enemy2.
                        StartCoroutine(doAttackParticle(2, attackModel.characterType));
                        StartCoroutine(ActionDamageLabel(2, attackModel, userAttack.ToString(), addText));

                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 -= userAttack;

                        // When enemy 2 falls, the target moves to enemy 1 first, then enemy 3.
                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 <= 0)
                        {
                            SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 = 0;
                            if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 1;
                            }
                            else if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 3;
                            }
                        }
                    }
                    // 攻撃対象３
                    else if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 3)
                    {
                        // Same steps as enemy 2, using enemy 3's master data.
                        MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.characterId);
                        if (attackTypeWeightDouble(attackModel.characterType, masterCharacterModel.type) == true)
                        {

                            userAttack = Mathf.CeilToInt(userAttack * 1.5f);
                            addText += "Effective! ×1.5";
                        }

                        if (attackTypeWeightHalf(attackModel.characterType, masterCharacterModel.type) == true)
                        {

                            userAttack = Mathf.CeilToInt(userAttack * 0.5f);
                            addText += "Ineffective ×0.5";
                        }

                        // The defense floor is the same as for the other targets.
                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.defense < userAttack)
                        {
                            userAttack -= SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.defense;

                        }
                        else
                        {
                            userAttack = 1;
                        }

                        lastDamage = userAttack;

                        if (attackModel.characterPosition == 1)
                        {
                            attackAnimationSprite1_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite1_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation1.gameObject.SetActive(true);
                            attackAnimation1.PlayQueued("Attack1ToEnemy3", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 2)
                        {
                            attackAnimationSprite2_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite2_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation2.gameObject.SetActive(true);
                            attackAnimation2.PlayQueued("Attack2ToEnemy3", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 3)
                        {
                            attackAnimationSprite3_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite3_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation3.gameObject.SetActive(true);
                            attackAnimation3.PlayQueued("Attack3ToEnemy3", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 4)
                        {
                            attackAnimationSprite4_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite4_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation4.gameObject.SetActive(true);
                            attackAnimation4.PlayQueued("Attack4ToEnemy3", QueueMode.PlayNow);
                        }

                        // Index 3 places the particle at the right position and parents the label
                        // under enemy3.
                        StartCoroutine(doAttackParticle(3, attackModel.characterType));
                        StartCoroutine(ActionDamageLabel(3, attackModel, userAttack.ToString(), addText));

                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 -= userAttack;

                        // When enemy 3 falls, the target moves to enemy 1 first, then enemy 2.
                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 <= 0)
                        {
                            SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 = 0;
                            if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 1;
                            }
                            else if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 2;
                            }
                        }
                    }
                }
                else
                {
                    // Fixed damage skips heal, combo, slot match, skill, type, variance and
                    // defense. addText stays empty, so no effectiveness text appears. lastDamage
                    // and userAttack are not touched, so the score step adds 0 for this entry.
                    SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("quest_enemy_attack", delegate(AudioClip audioClip)
                    {

                        if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null)
                        {
                            return;
                        }

                        SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.clip = audioClip;
                        SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.Play();
                    });

                    // 攻撃対象１
                    if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 1)
                    {
                        if (attackModel.characterPosition == 1)
                        {
                            attackAnimationSprite1_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite1_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation1.gameObject.SetActive(true);
                            attackAnimation1.PlayQueued("Attack1ToEnemy1", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 2)
                        {
                            attackAnimationSprite2_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite2_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation2.gameObject.SetActive(true);
                            attackAnimation2.PlayQueued("Attack2ToEnemy1", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 3)
                        {
                            attackAnimationSprite3_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite3_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation3.gameObject.SetActive(true);
                            attackAnimation3.PlayQueued("Attack3ToEnemy1", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 4)
                        {
                            attackAnimationSprite4_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite4_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation4.gameObject.SetActive(true);
                            attackAnimation4.PlayQueued("Attack4ToEnemy1", QueueMode.PlayNow);
                        }

                        // The visuals and timing match the calculated path. Only the number shown
                        // and subtracted differs.
                        StartCoroutine(doAttackParticle(1, attackModel.characterType));
                        StartCoroutine(ActionDamageLabel(1, attackModel, attackModel.attack.ToString(), addText));

                        // The raw attack is subtracted. Retargeting after a kill follows the same
                        // order as the calculated path.
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 -= attackModel.attack;

                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 <= 0)
                        {
                            SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 = 0;
                            if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 2;
                            }
                            else if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 3;
                            }
                        }
                    }
                    // 攻撃対象２
                    else if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 2)
                    {
                        if (attackModel.characterPosition == 1)
                        {
                            attackAnimationSprite1_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite1_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation1.gameObject.SetActive(true);
                            attackAnimation1.PlayQueued("Attack1ToEnemy2", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 2)
                        {
                            attackAnimationSprite2_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite2_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation2.gameObject.SetActive(true);
                            attackAnimation2.PlayQueued("Attack2ToEnemy2", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 3)
                        {
                            attackAnimationSprite3_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite3_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation3.gameObject.SetActive(true);
                            attackAnimation3.PlayQueued("Attack3ToEnemy2", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 4)
                        {
                            attackAnimationSprite4_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite4_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation4.gameObject.SetActive(true);
                            attackAnimation4.PlayQueued("Attack4ToEnemy2", QueueMode.PlayNow);
                        }

                        StartCoroutine(doAttackParticle(2, attackModel.characterType));
                        StartCoroutine(ActionDamageLabel(2, attackModel, attackModel.attack.ToString(), addText));

                        // On enemy 2, the raw attack is subtracted, and a kill retargets to enemy
                        // 1 first, then enemy 3.
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 -= attackModel.attack;

                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 <= 0)
                        {
                            SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 = 0;
                            if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 1;
                            }
                            else if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 3;
                            }
                        }
                    }
                    // 攻撃対象３
                    else if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 3)
                    {
                        if (attackModel.characterPosition == 1)
                        {
                            attackAnimationSprite1_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite1_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation1.gameObject.SetActive(true);
                            attackAnimation1.PlayQueued("Attack1ToEnemy3", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 2)
                        {
                            attackAnimationSprite2_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite2_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation2.gameObject.SetActive(true);
                            attackAnimation2.PlayQueued("Attack2ToEnemy3", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 3)
                        {
                            attackAnimationSprite3_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite3_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation3.gameObject.SetActive(true);
                            attackAnimation3.PlayQueued("Attack3ToEnemy3", QueueMode.PlayNow);
                        }
                        else if (attackModel.characterPosition == 4)
                        {
                            attackAnimationSprite4_1.spriteName = "Blink1_" + attackModel.characterType;
                            attackAnimationSprite4_2.spriteName = "Blink2_" + attackModel.characterType;
                            attackAnimation4.gameObject.SetActive(true);
                            attackAnimation4.PlayQueued("Attack4ToEnemy3", QueueMode.PlayNow);
                        }

                        StartCoroutine(doAttackParticle(3, attackModel.characterType));
                        StartCoroutine(ActionDamageLabel(3, attackModel, attackModel.attack.ToString(), addText));

                        // On enemy 3, the raw attack is subtracted, and a kill retargets to enemy
                        // 1 first, then enemy 2.
                        SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 -= attackModel.attack;

                        if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 <= 0)
                        {
                            SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 = 0;
                            if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 1;
                            }
                            else if (0 < SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2)
                            {
                                SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition = 2;
                            }
                        }

                    }

                }




                // Score is the dealt damage times (combo + 1) divided by 10, rounded up. For
                // example, 282 with combo 3 gives ceil(112.8) = 113. No score is added in the
                // tutorial.
                if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial() == false)
                {
                    SingletonMonoBehaviour<StateQuestScore>.Instance.AddScore(Mathf.CeilToInt((float)userAttack * (float)(attackModel.combo + 1) / 10f));
                }


                // Paces entries one second apart, so each attack's animation, particle and label
                // play in turn.
                yield return new WaitForSeconds(1f);
            }


        }
        // Runs on both the normal and the skipped path, so the queue is always empty before the
        // callback.
        ResetQueue();
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// 攻撃専用パーティクル
    /// </summary>
    /// <param name="order"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    IEnumerator doAttackParticle(int order, int type)
    {
        // The first wait matches ActionDamageLabel's, so the particle appears with the damage
        // number.
        yield return new WaitForSeconds(1.0f);

        // Type chooses which of four particles to use, and order chooses its position: above the
        // centre enemy for 1, left for 2, right for 3. A type outside 1–4 shows nothing.
        if (type == 1)
        {
            if (order == 1)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle1.transform.localPosition = new Vector3(0, 280, 0);
            }
            else if (order == 2)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle1.transform.localPosition = new Vector3(-200, 300, 0);
            }
            else if (order == 3)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle1.transform.localPosition = new Vector3(200, 300, 0);
            }
            SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle1.SetActive(true);
        }
        if (type == 2)
        {
            if (order == 1)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle2.transform.localPosition = new Vector3(0, 280, 0);
            }
            else if (order == 2)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle2.transform.localPosition = new Vector3(-200, 300, 0);
            }
            else if (order == 3)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle2.transform.localPosition = new Vector3(200, 300, 0);
            }
            SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle2.SetActive(true);
        }
        if (type == 3)
        {
            if (order == 1)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle3.transform.localPosition = new Vector3(0, 280, 0);
            }
            else if (order == 2)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle3.transform.localPosition = new Vector3(-200, 300, 0);
            }
            else if (order == 3)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle3.transform.localPosition = new Vector3(200, 300, 0);
            }
            SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle3.SetActive(true);
        }
        if (type == 4)
        {
            if (order == 1)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle4.transform.localPosition = new Vector3(0, 280, 0);
            }
            else if (order == 2)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle4.transform.localPosition = new Vector3(-200, 300, 0);
            }
            else if (order == 3)
            {
                SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle4.transform.localPosition = new Vector3(200, 300, 0);
            }
            SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle4.SetActive(true);
        }
        // After two more seconds all four particles are hidden, including any that an overlapping
        // call has just turned on.
        yield return new WaitForSeconds(2.0f);
        SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle1.SetActive(false);
        SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle2.SetActive(false);
        SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle3.SetActive(false);
        SingletonMonoBehaviour<StateQuestEnemy>.Instance.attackParticle4.SetActive(false);
    }

    public void ResetQueue()
    {
        // Drops every pending entry. Attack calls this at the end of each run.
        attackQueue.Clear();
    }

    /// <summary>
    /// ダメージを与えた時の表示
    /// </summary>
    /// <param name="enemy_target"></param>
    /// <param name="attack_model"></param>
    /// <param name="text"></param>
    /// <param name="effective_text"></param>
    /// <returns></returns>
    IEnumerator ActionDamageLabel(int enemy_target, AttackModel attack_model, string text, string effective_text)
    {
        yield return new WaitForSeconds(1f);

        // The label prefab is chosen by attacker type, so each type needs a "Number/DamageLabel"
        // resource with a DamageLabelScript component.
        GameObject damageLabelObject = Instantiate(Resources.Load("Number/DamageLabel" + attack_model.characterType)) as GameObject;
        DamageLabelScript damageLabelScript = damageLabelObject.GetComponent<DamageLabelScript>();

        if (enemy_target == 1)
        {
            // The label is parented to the hit enemy's object. An enemy_target outside 1–3 leaves
            // it unparented.
            damageLabelObject.transform.parent = SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemy1.transform;
        }
        else if (enemy_target == 2)
        {
            damageLabelObject.transform.parent = SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemy2.transform;
        }
        else if (enemy_target == 3)
        {
            damageLabelObject.transform.parent = SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemy3.transform;
        }

        // Assigning transform.parent keeps the world scale, so the local scale is reset to 1 to
        // match the enemy's space.
        damageLabelObject.transform.localScale = new Vector3(1f, 1f, 1f);
        damageLabelScript.damageLabel.text = text;
        damageLabelScript.animations.Play();

        // The label plays for one second before the gauge flag goes up, so HP drains only after
        // the number has appeared.
        yield return new WaitForSeconds(1f);


        if (enemy_target == 1)
        {
            enemy1FillAmountFlag = true;
        }
        else if (enemy_target == 2)
        {
            enemy2FillAmountFlag = true;
        }
        else if (enemy_target == 3)
        {
            enemy3FillAmountFlag = true;
        }

        // The text is shown only for entries that produced skill or type notes, prefixed with ">>>
        // ".
        if (String.IsNullOrEmpty(effective_text) == false)
        {
            effectiveLabel.text = ">>> " + effective_text;
            effectiveAnimation.PlayQueued("QuestEffective", QueueMode.PlayNow);
        }


    }

    /// <summary>
    /// 攻撃タイプ判定　Effective
    /// </summary>
    /// <param name="user_type"></param>
    /// <param name="enemy_type"></param>
    /// <returns></returns>
    bool attackTypeWeightDouble(int user_type, int enemy_type)
    {
        // 炎向け
        if (user_type == 1 && enemy_type == 3)
        {
            // Gives ×1.5 when the attacker beats the enemy: types 1 > 3 > 4 > 2 > 1 form a cycle,
            // and 5 and 6 each beat the other.
            return true;
        }

        // 水向け
        if (user_type == 2 && enemy_type == 1)
        {
            return true;
        }

        // 木向け
        if (user_type == 3 && enemy_type == 4)
        {
            return true;
        }

        // 風向け
        if (user_type == 4 && enemy_type == 2)
        {
            return true;
        }

        // 光向け
        if (user_type == 5 && enemy_type == 6)
        {
            return true;
        }

        // 闇向け
        if (user_type == 6 && enemy_type == 5)
        {
            return true;
        }


        // Any other pair, including a type outside 1–6, gets no bonus.
        return false;
    }

    /// <summary>
    /// 攻撃タイプ判定　弱点 not very effective 
    /// </summary>
    /// <param name="user_type"></param>
    /// <param name="enemy_type"></param>
    /// <returns></returns>
    bool attackTypeWeightHalf(int user_type, int enemy_type)
    {
        // 炎
        if (enemy_type == 1 && user_type == 3)
        {
            // Gives ×0.5 for the reverse of the four-type cycle: 3 against 1, 1 against 2, 4
            // against 3, 2 against 4. Types 5 and 6 are halved only against their own type.
            return true;
        }

        // 水
        if (enemy_type == 2 && user_type == 1)
        {
            return true;
        }

        // 木
        if (enemy_type == 3 && user_type == 4)
        {
            return true;
        }

        // 風
        if (enemy_type == 4 && user_type == 2)
        {
            return true;
        }

        //光他
        if (enemy_type == 5 && user_type == 5)
        {
            return true;
        }

        // 闇
        if (enemy_type == 6 && user_type == 6)
        {
            return true;
        }

        // Other pairs keep full damage. No pair appears in both tables, so the bonus and the
        // penalty never combine.
        return false;
    }
    #endregion
}
