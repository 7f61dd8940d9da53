/*
 * Runs the four character-slot skills during a quest: the recharge counters and their labels, the
 * press handlers that fire a ready skill, the cut-in presentation, and the effect each skill type
 * applies. Each call to UpdateSkillCount lowers the counters, and a slot that reaches zero shows
 * OK and a ring animation. A press during the player's turn on a ready slot plays the cut-in,
 * applies the effect through DoSkill, and restarts that slot's counter from the skill's turn count
 * and level. The onPress flag blocks further presses until Update finishes the two-second shadow
 * fade or a dialog callback clears it. Effects write into other quest singletons: attack weights,
 * turn time, heal weights, board numbers, score weight, enemy guard and the attack queue.
 */
using UnityEngine;
using System.Collections;
using Garveto;
/// <summary>
/// Slot state is kept in four parallel sets of fields and four copies of each handler, numbered 1
/// to 4 to match the character positions used with StateQuestCharacter and StateQuestAttack.
/// </summary>
public class StateQuestSkill : SingletonMonoBehaviour<StateQuestSkill>
{	
    /// <summary>
    /// Per-slot recharge state: -1 means the slot has no skill, 0 means the skill is ready, and a
    /// positive value is the number of remaining UpdateSkillCount calls before it is ready.
    /// </summary>
    public int skillCount1;
    public int skillCount2;
    public int skillCount3;
    public int skillCount4;
    /// <summary>
    /// Ring animation for each slot. Start hides it, PlaySkillOKAnimation shows it when the slot
    /// becomes ready, and StopSkillOKAnimation hides it again after the skill is used.
    /// </summary>
    [SerializeField]
    Animation skillOKAnimation1;
    [SerializeField]
    Animation skillOKAnimation2;
    [SerializeField]
    Animation skillOKAnimation3;
    [SerializeField]
    Animation skillOKAnimation4;
    /// <summary>
    /// Root of the cut-in. It stays hidden until the cut-in sound clip is delivered in
    /// PlaySkillAnimation.
    /// </summary>
    [SerializeField]
    GameObject skillAnimationObject;
    [SerializeField]
    Animation skillCutinAnimation;
    /// <summary>
    /// Character portrait in the cut-in. Its sprite name is cleared before each cut-in, and the
    /// atlas download callback fills it in.
    /// </summary>
    [SerializeField]
    UISprite skillAnimationSprite;
    /// <summary>
    /// Both type sprites draw from the atlas clone held in skillBackgroundType.
    /// </summary>
    [SerializeField]
    UISprite skillAnimationTypeSprite1;
    [SerializeField]
    UISprite skillAnimationTypeSprite2;
    [SerializeField]
    UILabel skillAnimationLabel;
    /// <summary>
    /// Attack-up icons, one for each value1 from 1 to 6 of a type-1 skill, in the order declared
    /// here. They stay on until InitializeSkillIcon hides them.
    /// </summary>
    [SerializeField]
    GameObject iconAttackUpHi;
    [SerializeField]
    GameObject iconAttackUpMizu;
    [SerializeField]
    GameObject iconAttackUpKusa;
    [SerializeField]
    GameObject iconAttackUpKaminari;
    [SerializeField]
    GameObject iconAttackUpYami;
    [SerializeField]
    GameObject iconAttackUpSei;
    /// <summary>
    /// Played two seconds after a type-2 skill, through playTimeUpAnimation.
    /// </summary>
    [SerializeField]
    Animation skillAnimationTimeUp;
    [SerializeField]
    GameObject skillIconHealUp;
    /// <summary>
    /// Shown while a type-7 score boost is active, and hidden again by scoreWeightTime.
    /// </summary>
    [SerializeField]
    Animation skillScoreUpAnimation;
    [SerializeField]
    public GameObject iconGuardUp;
    /// <summary>
    /// Atlas clone made for the current cut-in's type background. This component owns it and
    /// destroys it before loading the next one.
    /// </summary>
    private UIAtlas skillBackgroundType;
    /// <summary>
    /// Particle object from the most recent setSkillParticle run, destroyed two seconds after it is
    /// created.
    /// </summary>
    private GameObject particleObjects;
    /// <summary>
    /// Input lock shared by all four press handlers. It is set on a press and cleared by Update at
    /// the end of the shadow fade or by a dialog's close callback.
    /// </summary>
    private bool onPress;
    /// <summary>
    /// isStart enables the shadow fade in Update once the cut-in begins, and time is the seconds
    /// elapsed in that fade.
    /// </summary>
    private bool isStart;
    private float time;
    
    // Initialize
    void Start()
    {
        // The cut-in and all four rings start hidden, so nothing shows until a slot becomes ready
        // or a skill fires.
        skillAnimationObject.SetActive(false);
        skillOKAnimation1.gameObject.SetActive(false);
        skillOKAnimation2.gameObject.SetActive(false);
        skillOKAnimation3.gameObject.SetActive(false);
        skillOKAnimation4.gameObject.SetActive(false);
        InitializeSkillIcon();
    }

    // Called every frame
    void Update()
    {
        // Fades the alpha of the StateQuest shadow background in, holds it, and fades it out over
        // two seconds, keeping its RGB unchanged.
        if (isStart)
        {
            time += Time.deltaTime;
            // Fade-in: alpha is time*6. At 0.1 s the alpha is 0.6, and it reaches about 1 near
            // 0.17 s.
            if (time < 0.17f)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color = new Color(SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.r, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.g, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.b, time * 6);
            }
            else if (time >= 0.17f && time <= 1.83f)
            {
                // Held fully opaque from 0.17 s through 1.83 s.
                SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color = new Color(SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.r, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.g, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.b, 1);
            }
            else if (time <= 2)
            {
                // Fade-out: alpha is (2 - time)*6. At 1.9 s the alpha is 0.6, and it falls to 0 at
                // 2 s.
                SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color = new Color(SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.r, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.g, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.b, (2 - time) * 6);
            }
            else
            {
                // After two seconds the fade stops and resets. Clearing onPress here is what lets
                // the player press a slot again after a skill fires.
                onPress = false;
                isStart = false;
                time = 0;
                SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color = new Color(SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.r, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.g, SingletonMonoBehaviour<StateQuest>.Instance.shadowBackground.color.b, 0);
            }
        }
    }

    /// <summary>
    /// Hides every buff icon (six attack-up, heal-up and guard-up). It does not reset the weights
    /// those skills changed in other components.
    /// </summary>
    public void InitializeSkillIcon()
    {
        iconAttackUpHi.SetActive(false);
        iconAttackUpMizu.SetActive(false);
        iconAttackUpKusa.SetActive(false);
        iconAttackUpKaminari.SetActive(false);
        iconAttackUpYami.SetActive(false);
        iconAttackUpSei.SetActive(false);
        skillIconHealUp.SetActive(false);			
        iconGuardUp.SetActive(false);
    }

    /// <summary>
    /// Reports only the cut-in Animation. Before the cut-in sound clip arrives, the cut-in has not
    /// been played, so this returns false.
    /// </summary>
    public bool IsPlayingSkillAnimation()
    {
        return skillCutinAnimation.isPlaying;
    }
    
    /// <summary>
    /// Advances every slot by one step. For example, a counter of 3 shows 2, then 1, then becomes 0
    /// with "OK" and the ring animation.
    /// </summary>
    public void UpdateSkillCount()
    {
        // -1 marks a slot with no skill, so the slot is left untouched.
        if (skillCount1 != -1)
        {
            // A slot whose label holds this fixed text is frozen: its counter neither moves nor
            // becomes ready.
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel1.text != "禁止")
            {
                // Counts down only while above 1, so the step from 1 goes straight to the ready
                // state below.
                if (skillCount1 > 1)
                {
                    skillCount1--;
                    SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel1.text = skillCount1.ToString();
                }
                else
                {
                    // Any value of 1 or less other than -1 ends here and is set to 0. A slot
                    // already at 0 stays at 0 and gets its ring queued again.
                    skillCount1 = 0;
                    SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel1.text = "OK";
                    PlaySkillOKAnimation(1);
                }
            }
        }

        if (skillCount2 != -1)
        {
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel2.text != "禁止")
            {
                if (skillCount2 > 1)
                {
                    skillCount2--;
                    SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel2.text = skillCount2.ToString();
                }
                else
                {
                    skillCount2 = 0;
                    SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel2.text = "OK";
                    PlaySkillOKAnimation(2);
                }
            }
        }

        if (skillCount3 != -1)
        {
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel3.text != "禁止")
            {
                if (skillCount3 > 1)
                {
                    skillCount3--;
                    SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel3.text = skillCount3.ToString();
                }
                else
                {
                    skillCount3 = 0;
                    SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel3.text = "OK";
                    PlaySkillOKAnimation(3);
                }
            }
        }
		
	if (skillCount4 != -1)
	{
	    if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel4.text != "禁止")
	    {
	        if (skillCount4 > 1)
	        {
	            skillCount4--;
	            SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel4.text = skillCount4.ToString();
	        }
	        else
	        {
	            skillCount4 = 0;
	            SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel4.text = "OK";
	            PlaySkillOKAnimation(4);
	        }
	    }
	}
    }

    /// <summary>
    /// order picks the slot from 1 to 4, and any other value does nothing. QueueMode.CompleteOthers
    /// makes the ring start only after the other animations on that component finish, so repeated
    /// calls queue it rather than restart it.
    /// </summary>
    public void PlaySkillOKAnimation(int order)
    {
        if (order == 1)
        {
            skillOKAnimation1.gameObject.SetActive(true);
            skillOKAnimation1.PlayQueued("QuestSkillCharacterCircle", QueueMode.CompleteOthers);
        }
        else if (order == 2)
        {
            skillOKAnimation2.gameObject.SetActive(true);
            skillOKAnimation2.PlayQueued("QuestSkillCharacterCircle", QueueMode.CompleteOthers);
        }
        else if (order == 3)
        {
            skillOKAnimation3.gameObject.SetActive(true);
            skillOKAnimation3.PlayQueued("QuestSkillCharacterCircle", QueueMode.CompleteOthers);
        }
	else if (order == 4)
	{
	    skillOKAnimation4.gameObject.SetActive(true);
	    skillOKAnimation4.PlayQueued("QuestSkillCharacterCircle", QueueMode.CompleteOthers);
	}
    }

    /// <summary>
    /// Stops the slot's ring and deactivates its object. order values outside 1 to 4 do nothing.
    /// </summary>
    public void StopSkillOKAnimation(int order)
    {
        if (order == 1)
        {
            skillOKAnimation1.Stop();
            skillOKAnimation1.gameObject.SetActive(false);
        }
        else if (order == 2)
        {
            skillOKAnimation2.Stop();
            skillOKAnimation2.gameObject.SetActive(false);
        }
        else if (order == 3)
        {
            skillOKAnimation3.Stop();
            skillOKAnimation3.gameObject.SetActive(false);
        }
	else if (order == 4)
	{
	    skillOKAnimation4.Stop();
	    skillOKAnimation4.gameObject.SetActive(false);
	}
    }

    /// <summary>
    /// Builds and starts the cut-in for a skill. The character's type selects the background atlas
    /// and sprites, and the portrait and sound arrive asynchronously through AssetDownload
    /// callbacks.
    /// </summary>
    public void PlaySkillAnimation(int skill_id, MasterCharacterListModel.MasterCharacterModel master_character_model)
    {
        // Destroys the clone from the previous cut-in, so at most one clone is held at a time.
        if (skillBackgroundType != null)
        {
            Destroy(skillBackgroundType.gameObject);
        }
			
        MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(skill_id);
        skillAnimationLabel.text = skillModel.name;
        // The type becomes part of the resource path. For example, type 3 loads
        // "Atlas/QuestSkill3Atlas" and uses sprites "SkillCutinBack_3" and "SkillCutinFront_3".
        string atlasPath = "Atlas/QuestSkill" + master_character_model.type + "Atlas";
        skillBackgroundType = Instantiate(Resources.Load(atlasPath, typeof(UIAtlas))) as UIAtlas;
        skillAnimationTypeSprite1.atlas = skillBackgroundType;
        skillAnimationTypeSprite2.atlas = skillBackgroundType;
        skillAnimationTypeSprite1.spriteName = "SkillCutinBack_" + master_character_model.type;
        skillAnimationTypeSprite2.spriteName = "SkillCutinFront_" + master_character_model.type;
        // Clears the portrait so the previous character does not show while the new portrait atlas
        // is still loading.
        skillAnimationSprite.spriteName = string.Empty;
        // When the portrait atlas is delivered, the sprite is set to the characterId followed by
        // "_big".
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(master_character_model.characterId, delegate (UIAtlas atlas)
        {
            skillAnimationSprite.atlas = atlas;
            skillAnimationSprite.spriteName = master_character_model.characterId + "_big";
        });
        // The cut-in, its sound and the shadow fade all begin only when the clip arrives, so their
        // timing depends on delivery.
        SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("quest_skill_cutin", delegate (AudioClip audioClip)
        {
            // Skips everything if the game has left the Quest state or this object has been
            // destroyed by the time the clip arrives.
            if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || gameObject == null)
            {
                return;
            }
				
            SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.clip = audioClip;
            SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.Play();
            // Activating the root before Play lets the animation run. isStart then hands the
            // two-second shadow fade to Update.
            skillAnimationObject.SetActive(true);
            skillCutinAnimation.Play();
            isStart = true;
        });
    }

    /// <summary>
    /// Applies a skill's effect by skillType. value1 and value2 in the skill record mean different
    /// things in each case. character_position is the 1-to-4 slot that used the skill.
    /// </summary>
    public void DoSkill(int character_position, UserCharacterListModel.UserCharacterModel user_character_model)
    {
        MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(user_character_model.skillId);
		
        switch (skillModel.skillType)
        {
        // Type 1: each slot whose character type equals value1 gets its attack weight set to
        // value2, and the icon for value1 is shown.
        case 1:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackWeight(1, skillModel.value2);
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackWeight(2, skillModel.value2);
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackWeight(3, skillModel.value2);
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackWeight(4, skillModel.value2);
            }
            if (skillModel.value1 == 1)
            {
                iconAttackUpHi.SetActive(true);
            }
            if (skillModel.value1 == 2)
            {
                iconAttackUpMizu.SetActive(true);
            }
            if (skillModel.value1 == 3)
            {
                iconAttackUpKusa.SetActive(true);
            }
            if (skillModel.value1 == 4)
            {
                iconAttackUpKaminari.SetActive(true);
            }
            if (skillModel.value1 == 5)
            {
                iconAttackUpYami.SetActive(true);
            }
            if (skillModel.value1 == 6)
            {
                iconAttackUpSei.SetActive(true);
            }
            break;
        // Type 2: each slot of type value1 lowers turnTime by ceil(time * (value2 - 1) /
        // difficulty²). For example, time 10, value2 1.5 and difficulty 2 give 10*0.5/4 = 1.25,
        // which rounds up to 2. Matching slots each subtract their own amount.
        case 2:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            StartCoroutine(playTimeUpAnimation());
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.turnTime -= Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.time * (skillModel.value2 - 1) / (SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty * SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty));
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.turnTime -= Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.time * (skillModel.value2 - 1) / (SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty * SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty));
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.turnTime -= Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.time * (skillModel.value2 - 1) / (SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty * SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty));
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.turnTime -= Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.time * (skillModel.value2 - 1) / (SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty * SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty));
            }
            break;
        // Type 3: slots of type value1 get their heal weight replaced by value2.
        case 3:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            // The heal icon is shown even when no slot's type matches value1.
            skillIconHealUp.SetActive(true);
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.character1HealWeight = skillModel.value2;
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.character2HealWeight = skillModel.value2;
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.character3HealWeight = skillModel.value2;
            }
            if (SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4.type == skillModel.value1)
            {
                SingletonMonoBehaviour<StateQuest>.Instance.character4HealWeight = skillModel.value2;
            }
            break;
        // Type 4: changes board numbers to type value1, up to value2 of them, loading the material
        // "Number/Number" + value1 + "Material".
        case 4:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            int numberCountMax1 = (int)skillModel.value2;
            int numberCount1 = 0;
            // Numbers are visited in GetComponentsInChildren order, which by default leaves out
            // inactive objects.
            Number[] numbers1 = SingletonMonoBehaviour<StateQuestCamera>.Instance.gameObject.GetComponentsInChildren<Number>();
            foreach (Number number in numbers1)
            {
                if (number.type != skillModel.value1)
                {
                    Material material = Resources.Load("Number/Number" + skillModel.value1 + "Material") as Material;
                    number.numberMeshRenderer.material = material;
                    number.type = skillModel.value1;
                    StartCoroutine(number.PlayNumberChangeAnimation(2));
                    numberCount1++;
                }
						
                // Numbers that already have the type are not counted. The loop stops once the
                // count of changed numbers reaches the limit, so value2 = 3 changes the first
                // three that differ.
                if (numberCountMax1 <= numberCount1)
                {
                    break;
                }
            }
            break;
        // Type 5: sets the value of up to value2 board numbers to value1, changing only numbers
        // whose value differs.
        case 5:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            int numberCountMax2 = (int)skillModel.value2;
            int numberCount2 = 0;
            Number[] numbers2 = SingletonMonoBehaviour<StateQuestCamera>.Instance.gameObject.GetComponentsInChildren<Number>();
            foreach (Number number in numbers2)
            {
                if (number.number != skillModel.value1)
                {
                    number.numberTextLabel.text = skillModel.value1.ToString();
                    number.number = skillModel.value1;
                    StartCoroutine(number.PlayNumberChangeAnimation(2));
                    numberCount2++;
						
                    // The limit is checked only after a change, so the loop stops right after the
                    // value2-th number is changed.
                    if (numberCountMax2 <= numberCount2)
                    {
                        break;
                    }
                }
            }
            break;
        // Type 6: queues an extra attack from this slot's character, scaled by value2.
        case 6:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            StateQuestAttack.AttackModel attackModel = new StateQuestAttack.AttackModel();
            // For example, attack 1200 and value2 1.5 give 1800. The result is rounded up.
            attackModel.attack = Mathf.CeilToInt(user_character_model.attack * skillModel.value2);
            attackModel.heal = user_character_model.heal;
            attackModel.characterPosition = character_position;
            // -1 for both number types marks an attack that no board number triggered.
            attackModel.numberType1 = -1;
            attackModel.numberType2 = -1;
            attackModel.combo = SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo();
            if (character_position == 1)
            {
                attackModel.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1.type;
                // The slot's current attack weight is copied in, so a boost from an earlier type-1
                // skill also applies to this attack.
                attackModel.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character1AttackWeight;
            }
            else if (character_position == 2)
            {
                attackModel.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2.type;
                attackModel.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character2AttackWeight;
            }
            else if (character_position == 3)
            {
                attackModel.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3.type;
                attackModel.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character3AttackWeight;
            }
            else if (character_position == 4)
            {
                attackModel.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4.type;
                attackModel.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character4AttackWeight;
            }
            attackModel.isFixing = false;
            attackModel.skillHealWeight = 1;
            // The attack is handed to StateQuestAttack's queue, with the second argument true.
            SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackModelQueue(attackModel, true);
            break;
        // Type 7: multiplies score by value2 for value1 seconds, after which scoreWeightTime sets
        // the weight back to 1.
        case 7:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            SingletonMonoBehaviour<StateQuestScore>.Instance.ScoreWeight = skillModel.value2;
            skillScoreUpAnimation.gameObject.SetActive(true);
            skillScoreUpAnimation.Play();
            StartCoroutine(scoreWeightTime(skillModel.value1));
            break;
        // Type 8: sets the enemy guard weight to value2 and shows the guard icon. Nothing here
        // resets that weight.
        case 8:
            StartCoroutine(setSkillParticle(skillModel.skillType));
            SingletonMonoBehaviour<StateQuestEnemy>.Instance.guardUpWeight = skillModel.value2;
            iconGuardUp.SetActive(true);
            break;
        // Type 9: queues an attack equal to a fraction value2 of the targeted enemy's current HP.
        case 9:
            // Reuses the type-6 particle effect rather than loading one for type 9.
            StartCoroutine(setSkillParticle(6));
            StateQuestAttack.AttackModel attackModel0 = new StateQuestAttack.AttackModel();
            // For example, 5000 HP and value2 0.3 give an attack of 1500. A target position
            // outside 1 to 3 leaves the attack at its default value.
            if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 1)
            {
                attackModel0.attack = Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp1 * skillModel.value2);
            }
            else if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 2)
            {
                attackModel0.attack = Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp2 * skillModel.value2);
            }
            else if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.targetEnemyPosition == 3)
            {
                attackModel0.attack = Mathf.CeilToInt(SingletonMonoBehaviour<StateQuestEnemy>.Instance.enemyHp3 * skillModel.value2);
            }
            attackModel0.characterPosition = character_position;
            attackModel0.numberType1 = -1;
            attackModel0.numberType2 = -1;
            if (character_position == 1)
            {
                attackModel0.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1.type;
                attackModel0.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character1AttackWeight;
            }
            else if (character_position == 2)
            {
                attackModel0.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2.type;
                attackModel0.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character2AttackWeight;
            }
            else if (character_position == 3)
            {
                attackModel0.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3.type;
                attackModel0.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character3AttackWeight;
            }
            else if (character_position == 4)
            {
                attackModel0.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4.type;
                attackModel0.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character4AttackWeight;
            }
            // The attack is marked fixed, unlike the type-6 attack, which is queued with isFixing
            // false.
            attackModel0.isFixing = true;
            SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackModelQueue(attackModel0, true);
            break;
        // Unknown skill types apply no effect and spawn no particles.
        default:
            break;
        }
    }

    /// <summary>
    /// Waits the boost duration in seconds, then hides the score-up animation and restores a score
    /// weight of 1.
    /// </summary>
    IEnumerator scoreWeightTime(float score_weight_time)
    {
        yield return new WaitForSeconds(score_weight_time);
        skillScoreUpAnimation.Stop();
        skillScoreUpAnimation.gameObject.SetActive(false);
        SingletonMonoBehaviour<StateQuestScore>.Instance.ScoreWeight = 1;
    }

    /// <summary>
    /// The two-second delay matches the particle delay in setSkillParticle, so the time-up
    /// animation plays as the effect appears.
    /// </summary>
    IEnumerator playTimeUpAnimation()
    {
        yield return new WaitForSeconds(2f);
        skillAnimationTimeUp.Play();
    }

    /// <summary>
    /// Waits two seconds for the cut-in, then plays the "magic" sound and spawns "Particles/Skill_"
    /// + skill_type as a child of this object for two seconds.
    /// </summary>
    IEnumerator setSkillParticle(int skill_type)
    {
        yield return new WaitForSeconds(2f);
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("magic");
        particleObjects = Instantiate(Resources.Load("Particles/Skill_" + skill_type)) as GameObject;
        // Parenting to this object, then setting local position zero and unit scale, places the
        // effect at this object's origin at its scale.
        particleObjects.transform.SetParent(gameObject.transform);
        particleObjects.transform.localPosition = new Vector3(0, 0, 0);
        particleObjects.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(2f);
        Destroy(particleObjects);
    }

    /// <summary>
    /// Press handler for slot 1, which fires a ready skill or opens a dialog. Slots 2 to 4 repeat
    /// this with their own fields.
    /// </summary>
    public void OnCharacter1Press()
    {
        // Ignored outside the player's turn.
        if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState != StateQuest.QuestSubState.MyTurn)
        {
            return;
        }
		
        // Ignored while an earlier press is still being handled: during the cut-in fade or while a
        // dialog is open.
        if (onPress)
        {
            return;
        }
		
        // Locked before branching. Each branch then depends on something else to release the lock:
        // Update's fade or the dialog callback.
        onPress = true;
        if (skillCount1 == 0)
        {
            // The cut-in is started before the effect is applied. Both look up the same skill by
            // skillId.
            PlaySkillAnimation(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.skillId, SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1);
            DoSkill(1, SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1);
            MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.skillId);
            // The recharge is the skill's base turns minus the skill level. For example, 8 turns
            // at level 3 give a count of 5. A level at or above the base turns gives 0,
            // which shows right away and is treated as ready on the next turn.
            skillCount1 = Mathf.Max(0, skillModel.turn - SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.skillLevel);
            // Shows the new counter and removes the ready ring.
            SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel1.text = skillCount1.ToString();
            StopSkillOKAnimation(1);
        }
        else if (skillCount1 == -1)
        {
            // The slot has no skill, so a plain message dialog opens. StateDialog's fields are set
            // right after the prefab is created.
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialog")) as GameObject;
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "スキルを持っていない！";
            // Closing the dialog releases the press lock and clears the dialog reference.
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
        else
        {
            // The skill is still recharging: the skill dialog receives the remaining turns, the
            // skill id and the skill level.
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialogSkill")) as GameObject;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.turn = skillCount1;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillId = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.skillId;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillLevel = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.skillLevel;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
    }

    /// <summary>
    /// Slot 2 handler, with the same gates, branches and lock release as slot 1.
    /// </summary>
    public void OnCharacter2Press()
    {
        if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState != StateQuest.QuestSubState.MyTurn)
        {
            return;
        }
		
        if (onPress)
        {
            return;
        }
		
        onPress = true;
        if (skillCount2 == 0)
        {
            PlaySkillAnimation(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.skillId, SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2);
            DoSkill(2, SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2);
            MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.skillId);
            // Same recharge formula as slot 1: base turns minus skill level, never below 0.
            skillCount2 = Mathf.Max(0, skillModel.turn - SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.skillLevel);
            SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel2.text = skillCount2.ToString();
            StopSkillOKAnimation(2);
        }
        else if (skillCount2 == -1)
        {
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialog")) as GameObject;
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "スキルを持っていない！";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
        else
        {
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialogSkill")) as GameObject;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.turn = skillCount2;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillId = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.skillId;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillLevel = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.skillLevel;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
    }

    /// <summary>
    /// Slot 3 handler, with the same gates, branches and lock release as slot 1.
    /// </summary>
    public void OnCharacter3Press()
    {
        if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState != StateQuest.QuestSubState.MyTurn)
        {
            return;
        }
		
        if (onPress)
        {
            return;
        }
		
        onPress = true;
        if (skillCount3 == 0)
        {
            PlaySkillAnimation(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.skillId, SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3);
            DoSkill(3, SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3);
            MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.skillId);
            skillCount3 = Mathf.Max(0, skillModel.turn - SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.skillLevel);
            SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel3.text = skillCount3.ToString();
            StopSkillOKAnimation(3);
        }
        else if (skillCount3 == -1)
        {
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialog")) as GameObject;
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "スキルを持っていない！";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
        else
        {
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialogSkill")) as GameObject;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.turn = skillCount3;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillId = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.skillId;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillLevel = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.skillLevel;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
    }
    
    /// <summary>
    /// Slot 4 handler, with the same gates, branches and lock release as slot 1.
    /// </summary>
    public void OnCharacter4Press()
    {
        if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState != StateQuest.QuestSubState.MyTurn)
        {
            return;
        }
        
        if (onPress)
        {
            return;
        }
        
        onPress = true;
        if (skillCount4 == 0)
        {
            PlaySkillAnimation(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.skillId, SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4);
            DoSkill(4, SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4);
            MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.skillId);
            skillCount4 = Mathf.Max(0, skillModel.turn - SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.skillLevel);
            SingletonMonoBehaviour<StateQuestCharacter>.Instance.skillCountLabel4.text = skillCount4.ToString();
            StopSkillOKAnimation(4);
        }
        else if (skillCount4 == -1)
        {
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialog")) as GameObject;
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "スキルを持っていない！";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
        else
        {
            SingletonMonoBehaviour<StateQuest>.Instance.Dialog = Instantiate(Resources.Load("UIDialogSkill")) as GameObject;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.turn = skillCount4;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillId = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.skillId;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.skillLevel = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.skillLevel;
            SingletonMonoBehaviour<StateDialogSkill>.Instance.callback = delegate()
            {
                onPress = false;
                SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
            };
        }
    }
}
