/*
 * Runs up to three enemy slots in a quest battle. SetEnemyStatus, called from Start, reads the
 * current wave from quest master data, fills each slot's model, hp, name and gauge, and fades the
 * slot in. During the player's turn a tap on an enemy sprite selects it as the target. During the
 * enemy turn, Update drives a chain of attack coroutines: each slot's coroutine signals the next
 * slot through the turn flags, and slot 3, or a dead slot 3, sets EnemyTurnEnd.
 * StateQuest.questSubState is the shared state that every phase reads and writes. In a subspecies
 * quest only slot 1 is used, with doubled hp and doubled damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garveto;

public class StateQuestEnemy : SingletonMonoBehaviour<StateQuestEnemy>
{
	/// <summary>
	/// Plays "QuestDamage" each time a normal enemy attack hits the player.
	/// </summary>
	[SerializeField]
	public Animation animations;
	[SerializeField]
	public GameObject enemyObjects;
	[SerializeField]
	public GameObject enemy1;
	[SerializeField]
	public GameObject enemy2;
	[SerializeField]
	public GameObject enemy3;
	[SerializeField]
	private UISprite enemySprite1;
	[SerializeField]
	private UISprite enemySprite2;
	[SerializeField]
	private UISprite enemySprite3;
	[SerializeField]
	private UISprite enemyType1;
	[SerializeField]
	private UISprite enemyType2;
	[SerializeField]
	private UISprite enemyType3;
	[SerializeField]
	private UILabel enemyName1;
	[SerializeField]
	private UILabel enemyName2;
	[SerializeField]
	private UILabel enemyName3;
	[SerializeField]
	public UISprite enemyHpGauge1;
	[SerializeField]
	public UISprite enemyHpGauge2;
	[SerializeField]
	public UISprite enemyHpGauge3;
	[SerializeField]
	private Animation enemySkillAnimation1;
	[SerializeField]
	private Animation enemySkillAnimation2;
	[SerializeField]
	private Animation enemySkillAnimation3;
	[SerializeField]
	private UILabel enemySkillLabel1;
	[SerializeField]
	private UILabel enemySkillLabel2;
	[SerializeField]
	private UILabel enemySkillLabel3;

	/// <summary>
	/// Target markers shown for one second after a slot is tapped.
	/// </summary>
	[SerializeField]
	private GameObject enemyTarget1;
	[SerializeField]
	private GameObject enemyTarget2;
	[SerializeField]
	private GameObject enemyTarget3;

	/// <summary>
	/// In a subspecies quest slot 1 shows this character instead of enemySprite1; SetEnemyStatus
	/// hides it otherwise.
	/// </summary>
	[SerializeField]
	public SubspeciesCharacter subspeciesCharacter;
	[SerializeField]
	public GameObject attackParticle1;
	[SerializeField]
	public GameObject attackParticle2;
	[SerializeField]
	public GameObject attackParticle3;
	[SerializeField]
	public GameObject attackParticle4;

	/// <summary>
	/// Per-slot master data, replaced by empty models at the start of every SetEnemyStatus so that
	/// slots with no enemy keep no old data.
	/// </summary>
	public MasterEnemyListModel.MasterEnemyModel masterEnemyModel1;
	public MasterEnemyListModel.MasterEnemyModel masterEnemyModel2;
	public MasterEnemyListModel.MasterEnemyModel masterEnemyModel3;
	/// <summary>
	/// Current hp per slot; a slot counts as alive for IsAlive, AppearEnemy and the turn chain only
	/// while its value is above zero.
	/// </summary>
	public int enemyHp1;
	public int enemyHp2;
	public int enemyHp3;

	/// <summary>
	/// Slot (1 to 3) last tapped by the player; SetEnemyStatus resets it to 1.
	/// </summary>
	public int targetEnemyPosition = 1;

	/// <summary>
	/// Flag 1 means slot 1 has already started this turn. Flags 2 and 3 work the other way: true is
	/// a go signal for that slot, cleared as soon as its attack starts.
	/// </summary>
	private bool enemyTurnFlag1;
	private bool enemyTurnFlag2;
	private bool enemyTurnFlag3;

	/// <summary>
	/// Holds only the most recent skill particle, so a new one replaces the reference and any later
	/// destroy removes whichever particle is current.
	/// </summary>
	private GameObject particleObjects;

	/// <summary>
	/// Damage multiplier for the next hit while the guard-up icon is shown; it is reset to 1 after
	/// that one hit.
	/// </summary>
	public float guardUpWeight = 1f;

	void Start ()
	{
		SetEnemyStatus ();
	}
	
	void Update ()
	{
		// A click is handled only in the MyTurn sub-state, and only when the first collider hit is
		// one of the three enemy sprites; any other hit is ignored.
		if (Input.GetMouseButtonDown (0) && SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.MyTurn) {
			Ray ray = new Ray ();
			RaycastHit hit = new RaycastHit ();
			
			ray = GameController.Instance.QuestCamera.ScreenPointToRay (Input.mousePosition);
			if (Physics.Raycast (ray.origin, ray.direction, out hit, Mathf.Infinity))
			{
				if (enemySprite1.gameObject == hit.collider.gameObject) {
					OnEnemy1Press ();
				} else if (enemySprite2.gameObject == hit.collider.gameObject) {
					OnEnemy2Press ();
				} else if (enemySprite3.gameObject == hit.collider.gameObject) {
					OnEnemy3Press ();
				}
			}
		}

		// This runs on every frame that the state stays EnemyTurnStart, so the chain always begins
		// with cleared labels and all flags false.
		if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.EnemyTurnStart) {
			InitializeEnemySkillLabel ();
			InitializeEnemyTurnFlag ();
		}

		// The chain runs slot 1, then 2, then 3. For example, with hp1 0 and hp2 50, on the first
		// frame flag1 becomes true and flag2 true, and the flag2 check below then starts slot 2's
		// attack in the same frame. When that coroutine ends it sets flag3.
		if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.EnemyTurn) {

			if (!enemyTurnFlag1) {
				enemyTurnFlag1 = true;

				if (0 < enemyHp1) {
					StartCoroutine(doEnemyAttack(1, 2f));
				} else {
					// Because the flag2 check follows in the same frame, a dead slot 1 hands over
					// to slot 2 without waiting a frame.
					enemyTurnFlag2 = true;	// 攻撃しない場合は常にTrue
				}
			}

			// Flag 2 is set either by the dead-slot branch above or at the end of slot 1's
			// coroutine, and is cleared at once so slot 2 attacks only once.
			if (enemyTurnFlag2) {
				enemyTurnFlag2 = false;

				if (0 < enemyHp2) {
					StartCoroutine(doEnemyAttack(2, 2f));
				} else {
					enemyTurnFlag3 = true;	// 攻撃しない場合は常にTrue
				}
			}

			if (enemyTurnFlag3) {
				enemyTurnFlag3 = false;

				if (0 < enemyHp3) {
					StartCoroutine(doEnemyAttack(3, 2f));
				} else {
					// With slot 3 dead the turn ends here; otherwise doEnemyAttack for slot 3 ends
					// it.
					SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.EnemyTurnEnd;
					InitializeEnemyTurnFlag ();
				}
			}
		} else if (SingletonMonoBehaviour<StateQuest>.Instance.questSubState == StateQuest.QuestSubState.Lose) {
			// On a loss, the labels and flags are cleared so a later enemy turn starts fresh.
			InitializeEnemySkillLabel ();
			InitializeEnemyTurnFlag ();
		}

		if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0) {
			// Integer arithmetic, multiplied before dividing. A combo of 50 gives 100 + 15000 /
			// 100 = 250, a combo of 1 gives 103, and a combo of 0 gives 100.
			enemySprite1.width = 100 + 300 * SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo () / 100;
			enemySprite1.height = 100 + 300 * SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo () / 100;
		}
	}

	/// <summary>
	/// All flags false means slot 1 starts on the next EnemyTurn frame.
	/// </summary>
	public void InitializeEnemyTurnFlag ()
	{
		enemyTurnFlag1 = false;
		enemyTurnFlag2 = false;
		enemyTurnFlag3 = false;
	}

	/// <summary>
	/// Resets only the gauges; the hp values are set by SetEnemyHP.
	/// </summary>
	public void InitializeEnemyHP ()
	{
		enemyHpGauge1.fillAmount = 1f;
		enemyHpGauge2.fillAmount = 1f;
		enemyHpGauge3.fillAmount = 1f;
	}

	/// <summary>
	/// Called before each attack, so only the acting slot's label and skill animation show.
	/// </summary>
	public void InitializeEnemySkillLabel ()
	{
		enemySkillLabel1.text = string.Empty;
		enemySkillLabel2.text = string.Empty;
		enemySkillLabel3.text = string.Empty;
		enemySkillAnimation1.gameObject.SetActive (false);
		enemySkillAnimation2.gameObject.SetActive (false);
		enemySkillAnimation3.gameObject.SetActive (false);
	}

	/// <summary>
	/// Builds the current wave. Every slot is first hidden and emptied, and then the slots named in
	/// the quest's enemy list are filled; slots with no entry stay inactive.
	/// </summary>
	public void SetEnemyStatus ()
	{
		// Alpha 0 keeps the enemies invisible until actionAppearEnemy fades them in.
		foreach (UISprite us in enemy1.GetComponentsInChildren<UISprite>()) {
			us.color = new Color (us.color.r, us.color.g, us.color.b, 0f);
		}
		foreach (UISprite us in enemy2.GetComponentsInChildren<UISprite>()) {
			us.color = new Color (us.color.r, us.color.g, us.color.b, 0f);
		}
		foreach (UISprite us in enemy3.GetComponentsInChildren<UISprite>()) {
			us.color = new Color (us.color.r, us.color.g, us.color.b, 0f);
		}

		InitializeEnemySkillLabel ();

		targetEnemyPosition = 1;

		masterEnemyModel1 = new MasterEnemyListModel.MasterEnemyModel ();
		masterEnemyModel2 = new MasterEnemyListModel.MasterEnemyModel ();
		masterEnemyModel3 = new MasterEnemyListModel.MasterEnemyModel ();
		enemy1.SetActive (false);
		enemy2.SetActive (false);
		enemy3.SetActive (false);
		subspeciesCharacter.gameObject.SetActive (false);
		InitializeEnemyHP ();

		enemyTarget1.SetActive (false);
		enemyTarget2.SetActive (false);
		enemyTarget3.SetActive (false);

		// The enemy list comes from the stocked quest, or, on a ranking map, from the quest that
		// the stocked ranking quest points to.
		List<MasterQuestListModel.EnemyObject> enemyObjects = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock ().enemyObject;
		if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
			enemyObjects = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get (SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel.questId).enemyObject;

		// A subspecies quest is one wave with one enemy in slot 1.
		if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies) {
			SingletonMonoBehaviour<StateQuest>.Instance.battleCountMax = 1;
			int preEnemyCount = 1;
			// Each skipped entry raises the counter by one, and an entry is used only when its
			// enemyOrder is at most the counter. For orders 1, 2, 3 in that sequence, only the
			// first entry is used.
			foreach ( MasterQuestListModel.EnemyObject model in enemyObjects) {
				//２番目以降の亜種の対応　初回は１番目の亜種が出てくる
				if(preEnemyCount < model.enemyOrder) {
					preEnemyCount++;
					continue;
				}
				// Entries for positions 2 and 3 are ignored here, and each used position-1 entry
				// overwrites slot 1.
				if (model.enemyPosition == 1) {
					masterEnemyModel1 = SingletonMonoBehaviour<MasterEnemyListModel>.Instance.Get (model.enemyId);
					enemy1.SetActive (true);
					subspeciesCharacter.gameObject.SetActive (true);
					subspeciesCharacter.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
					subspeciesCharacter.characterSprite.depth = 7;
					subspeciesCharacter.particlesLayer.depth = 5;
					subspeciesCharacter.sphereLayer.depth = 6;
					// The fade starts at once here, because the subspecies character needs no
					// atlas download.
					StartCoroutine (actionAppearEnemy (1));
					enemySprite1.spriteName = string.Empty;
					subspeciesCharacter.characterId = masterEnemyModel1.characterId;
					// SetEnemyHP doubles slot 1's hp in a subspecies quest.
					SetEnemyHP (1);
					// 敵情報を表示する
					MasterCharacterListModel.MasterCharacterModel masterCharacterModel1 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterEnemyModel1.characterId);
					enemyName1.text = masterCharacterModel1.name;
					enemyType1.spriteName = "GaugeBase_" + masterCharacterModel1.type;
				}
			}
      }
		else {
		foreach (MasterQuestListModel.EnemyObject model in enemyObjects) {
				// battleCountMax is only raised here, to the highest enemyOrder in the list, and
				// never lowered.
				if (SingletonMonoBehaviour<StateQuest>.Instance.battleCountMax < model.enemyOrder) {
					SingletonMonoBehaviour<StateQuest>.Instance.battleCountMax = model.enemyOrder;
				}

				// Only entries for the current wave (battleCount) fill a slot.
				if (SingletonMonoBehaviour<StateQuest>.Instance.battleCount == model.enemyOrder) {
					if (model.enemyPosition == 1) {
						masterEnemyModel1 = SingletonMonoBehaviour<MasterEnemyListModel>.Instance.Get (model.enemyId);
						enemy1.SetActive (true);
						// The sprite name is cleared so no earlier image shows while the atlas
						// downloads; the fade-in starts only in the callback, once the atlas is
						// set.
						enemySprite1.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig (masterEnemyModel1.characterId, (UIAtlas atlas) => {
							enemySprite1.atlas = atlas;
							enemySprite1.spriteName = masterEnemyModel1.characterId + "_big";
							StartCoroutine (actionAppearEnemy (1));
						});
						// Hp and gauge are set right away, before the atlas arrives.
						SetEnemyHP (1);

						// 敵情報を表示する
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel1 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterEnemyModel1.characterId);
						enemyName1.text = masterCharacterModel1.name;
						enemyType1.spriteName = "GaugeBase_" + masterCharacterModel1.type;
					}

					if (model.enemyPosition == 2) {
						// Same steps as slot 1, for position 2; this slot's hp is never doubled.
						masterEnemyModel2 = SingletonMonoBehaviour<MasterEnemyListModel>.Instance.Get (model.enemyId);
						enemy2.SetActive (true);
						enemySprite2.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig (masterEnemyModel2.characterId, (UIAtlas atlas) => {
							enemySprite2.atlas = atlas;
							enemySprite2.spriteName = masterEnemyModel2.characterId + "_big";
							StartCoroutine (actionAppearEnemy (2));
						});
						SetEnemyHP (2);

						// 敵情報を表示する
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterEnemyModel2.characterId);
						enemyName2.text = masterCharacterModel2.name;
						enemyType2.spriteName = "GaugeBase_" + masterCharacterModel2.type;
					}

					if (model.enemyPosition == 3) {
						// Same steps for position 3.
						masterEnemyModel3 = SingletonMonoBehaviour<MasterEnemyListModel>.Instance.Get (model.enemyId);
						enemy3.SetActive (true);
						enemySprite3.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig (masterEnemyModel3.characterId, (UIAtlas atlas) => {
							enemySprite3.atlas = atlas;
							enemySprite3.spriteName = masterEnemyModel3.characterId + "_big";
							StartCoroutine (actionAppearEnemy (3));
						});
						SetEnemyHP (3);

						// 敵情報を表示する
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel3 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (masterEnemyModel3.characterId);
						enemyName3.text = masterCharacterModel3.name;
						enemyType3.spriteName = "GaugeBase_" + masterCharacterModel3.type;
					}
				}
			}
		}

	}

	/// <summary>
	/// True while any of the three hp values is above zero; ActionKnockDown uses it to decide a
	/// win.
	/// </summary>
	public bool IsAlive ()
	{
		return (0 < enemyHp1) || (0 < enemyHp2) || (0 < enemyHp3);
	}

	/// <summary>
	/// Tells whether a raycast hit one of the three enemy sprites.
	/// </summary>
	public bool IsEnemyObject (GameObject ray_object)
	{
		return (enemySprite1.gameObject == ray_object || enemySprite2.gameObject == ray_object || enemySprite3.gameObject == ray_object);
	}

	/// <summary>
	/// Sets the slot's starting hp from master data and picks the gauge sprite by character type;
	/// an order outside 1 to 3 changes nothing.
	/// </summary>
	public void SetEnemyHP (int order)
	{
		if (order == 1) {
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel1 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.characterId);
			enemyHp1 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.hp;
			if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies) {
				// Adding hp to itself doubles slot 1 in a subspecies quest, which matches
				// GetMaxEnemyHP1, so the gauge starts full.
				enemyHp1 += SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.hp;
			}
			enemyHpGauge1.spriteName = "Gauge_" + masterCharacterModel1.type;
		} else if (order == 2) {
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.characterId);
			enemyHp2 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.hp;
			enemyHpGauge2.spriteName = "Gauge_" + masterCharacterModel2.type;
		} else if (order == 3) {
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel3 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.characterId);
			enemyHp3 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.hp;
			enemyHpGauge3.spriteName = "Gauge_" + masterCharacterModel3.type;
		}
	}

	/// <summary>
	/// The maximum hp of slot 1: the master hp value, doubled in a subspecies quest.
	/// </summary>
	public int GetMaxEnemyHP1 ()
	{
		int maxHp1 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel1.hp;
		if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies) {
			maxHp1 *= 2;
		}
		return maxHp1;
	}

	/// <summary>
	/// A negative plus_hp deals damage. The result is clamped to the range 0 to the maximum hp,
	/// which is the master hp value, doubled for slot 1 in a subspecies quest, and the gauge is
	/// set to the ratio of the two. For example, hp 40 out of 200 gives a
	/// fill of 0.2.
	/// </summary>
	public void PlusEnemyHP (int order, int plus_hp)
	{
		if (order == 1) {
			enemyHp1 += plus_hp;

			// 最大値との比較
			int maxHp1 = GetMaxEnemyHP1 ();
			if (maxHp1 < enemyHp1) {
				enemyHp1 = maxHp1;
			}

			// マイナス補正
			if (enemyHp1 < 0) {
				enemyHp1 = 0;
			}

			enemyHpGauge1.fillAmount = (float)enemyHp1 / (float)maxHp1;
		} else if (order == 2) {
			enemyHp2 += plus_hp;

			// 最大値との比較
			if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.hp < enemyHp2) {
				enemyHp2 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.hp;
			}

			// マイナス補正
			if (enemyHp2 < 0) {
				enemyHp2 = 0;
			}

			enemyHpGauge2.fillAmount = (float)enemyHp2 / (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel2.hp;
		} else if (order == 3) {
			enemyHp3 += plus_hp;

			// 最大値との比較
			if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.hp < enemyHp3) {
				enemyHp3 = SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.hp;
			}

			// マイナス補正
			if (enemyHp3 < 0) {
				enemyHp3 = 0;
			}

			enemyHpGauge3.fillAmount = (float)enemyHp3 / (float)SingletonMonoBehaviour<StateQuestEnemy>.Instance.masterEnemyModel3.hp;
		}
	}

	/// <summary>
	/// Shows living slots at full alpha at once, without fading; dead slots keep their current
	/// alpha.
	/// </summary>
	public void AppearEnemy ()
	{
		if (0 < enemyHp1) {
			foreach (UISprite us in enemy1.GetComponentsInChildren<UISprite>()) {
				us.color = new Color (us.color.r, us.color.g, us.color.b, 1f);
			}
		}

		if (0 < enemyHp2) {
			foreach (UISprite us in enemy2.GetComponentsInChildren<UISprite>()) {
				us.color = new Color (us.color.r, us.color.g, us.color.b, 1f);
			}
		}
		
		if (0 < enemyHp3) {
			foreach (UISprite us in enemy3.GetComponentsInChildren<UISprite>()) {
				us.color = new Color (us.color.r, us.color.g, us.color.b, 1f);
			}
		}
	}

	/// <summary>
	/// enemy_order must be 1, 2 or 3 and the slot needs at least one UISprite child, because the
	/// loop reads the first sprite.
	/// </summary>
	private IEnumerator actionAppearEnemy (int enemy_order)
	{
		UISprite[] enemySprites = null;
		if (enemy_order == 1) {
			enemySprites = enemy1.GetComponentsInChildren<UISprite> ();
		} else if (enemy_order == 2) {
			enemySprites = enemy2.GetComponentsInChildren<UISprite> ();
		} else if (enemy_order == 3) {
			enemySprites = enemy3.GetComponentsInChildren<UISprite> ();
		}

		foreach (UISprite enemySprite in enemySprites) {
			enemySprite.color = new Color (enemySprite.color.r, enemySprite.color.g, enemySprite.color.b, 0f);
		}

		// Alpha rises by 0.05 each frame, so the fade from 0 takes about 20 frames; the first
		// sprite alone decides when it stops.
		while (enemySprites[0].color.a < 1f) {
			foreach (UISprite enemySprite in enemySprites) {
				enemySprite.color = new Color (enemySprite.color.r, enemySprite.color.g, enemySprite.color.b, enemySprite.color.a + 0.05f);
			}

			yield return null;
		}

		// Sets exactly 1 to remove any float overshoot or drift from the repeated additions.
		foreach (UISprite enemySprite in enemySprites) {
			enemySprite.color = new Color (enemySprite.color.r, enemySprite.color.g, enemySprite.color.b, 1f);
		}
	}

	/// <summary>
	/// Fades a defeated slot out and may end the battle as a win.
	/// </summary>
	public IEnumerator ActionKnockDown (int enemy_order)
	{
		// The sound loads asynchronously; if the game has left the Quest state by the time it
		// arrives, the callback does nothing.
		SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic ("quest_knock_down", (AudioClip audioClip) => {
			// 次のクエストシーンへの遷移中
			if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || this.gameObject == null) {
				return;
			}

			SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.clip = audioClip;
			SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.Play ();
		});
		UISprite[] enemySprites = null;
		if (enemy_order == 1) {
			enemySprites = enemy1.GetComponentsInChildren<UISprite> ();
		} else if (enemy_order == 2) {
			enemySprites = enemy2.GetComponentsInChildren<UISprite> ();
		} else if (enemy_order == 3) {
			enemySprites = enemy3.GetComponentsInChildren<UISprite> ();
		}

		// Alpha falls by 0.05 per frame until the first sprite reaches 0 or below.
		while (0f < enemySprites[0].color.a) {
			foreach (UISprite enemySprite in enemySprites) {
				enemySprite.color = new Color (enemySprite.color.r, enemySprite.color.g, enemySprite.color.b, enemySprite.color.a - 0.05f);
			}

			yield return null;
		}

		// 全滅したらWin
		if (!SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsAlive () && SingletonMonoBehaviour<StateQuest>.Instance.questSubState != StateQuest.QuestSubState.Wait) {
			SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.Win;
		}
	}

	/// <summary>
	/// One slot's whole enemy action: camera move, attack choice, damage and the wait. It then
	/// passes the turn on, by setting the next flag or, for slot 3, EnemyTurnEnd.
	/// </summary>
	private IEnumerator doEnemyAttack (int enemy_order, float wait_time)
	{
		// An inactive slot skips its attack, but the hand-over below still runs so the chain keeps
		// moving.
		if ((enemy_order == 1 && enemy1.activeSelf) || (enemy_order == 2 && enemy2.activeSelf) || (enemy_order == 3 && enemy3.activeSelf)) {
			InitializeEnemySkillLabel ();
		
			// 敵に近づく
			if (enemy_order == 1) {
				// The camera moves halfway toward the enemy in y and z, with per-slot offsets. An
				// enemy at (0, 0, 0) with the camera's default at (0, 300, -600) gives (250, 250,
				// -200).
				Vector3 cameraPosition = new Vector3 (enemy1.gameObject.transform.localPosition.x + 250f, 100f + enemy1.gameObject.transform.localPosition.y + (StateQuestCamera.Instance.DefaultPosition.y - enemy1.gameObject.transform.localPosition.y) / 2f, 100f + enemy1.gameObject.transform.localPosition.z + (StateQuestCamera.Instance.DefaultPosition.z - enemy1.gameObject.transform.localPosition.z) / 2f);
				StateQuestCamera.Instance.MoveToPosition (cameraPosition);
			} else if (enemy_order == 2) {
				Vector3 cameraPosition = new Vector3 (enemy2.gameObject.transform.localPosition.x + 275f, 100f + enemy2.gameObject.transform.localPosition.y + (StateQuestCamera.Instance.DefaultPosition.y - enemy2.gameObject.transform.localPosition.y) / 2f, enemy2.gameObject.transform.localPosition.z + (StateQuestCamera.Instance.DefaultPosition.z - enemy2.gameObject.transform.localPosition.z) / 2f);
				StateQuestCamera.Instance.MoveToPosition (cameraPosition);
			} else if (enemy_order == 3) {
				Vector3 cameraPosition = new Vector3 (enemy3.gameObject.transform.localPosition.x + 225f, 100f + enemy3.gameObject.transform.localPosition.y + (StateQuestCamera.Instance.DefaultPosition.y - enemy3.gameObject.transform.localPosition.y) / 2f, 200f + enemy3.gameObject.transform.localPosition.z + (StateQuestCamera.Instance.DefaultPosition.z - enemy3.gameObject.transform.localPosition.z) / 2f);
				StateQuestCamera.Instance.MoveToPosition (cameraPosition);
			}
		
			// The one-second pause lets the camera arrive before the attack shows.
			yield return new WaitForSeconds (1f);
		
			// Each slot picks from its own master attack list.
			MasterEnemyAttackListModel.MasterEnemyAttackModel masterEnemyAttackModel = new MasterEnemyAttackListModel.MasterEnemyAttackModel ();
			if (enemy_order == 1) {
				masterEnemyAttackModel = decideEnemyAttack (masterEnemyModel1);
			} else if (enemy_order == 2) {
				masterEnemyAttackModel = decideEnemyAttack (masterEnemyModel2);
			} else if (enemy_order == 3) {
				masterEnemyAttackModel = decideEnemyAttack (masterEnemyModel3);
			}
		
			// 通常攻撃
			if (masterEnemyAttackModel.enemySkillId == 0) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic ("quest_enemy_attack", (AudioClip audioClip) => {
					// 次のクエストシーンへの遷移中
					if (SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest || this.gameObject == null) {
						return;
					}

					SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.clip = audioClip;
					SingletonMonoBehaviour<StateQuest>.Instance.audioSourceDamage.Play ();
				});

				if (enemy_order == 1) {
					enemySkillLabel1.text = "つうじょうこうげき";
					enemySkillAnimation1.gameObject.SetActive (true);
					enemySkillAnimation1.PlayQueued ("QuestEnemySkill1", QueueMode.CompleteOthers);

					// Damage is the attack value times a random 0.95 to 1.05, rounded up. An
					// attack of 100 and a roll of 1.02 give 102, doubled to 204 in a subspecies
					// quest.
					int damage = (int)Mathf.Ceil (masterEnemyModel1.attack * Random.Range (0.95f, 1.05f));
					if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies) {
						damage *= 2;
					}
					//ガードアップ加算
					if (SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.activeSelf) {
						damage = Mathf.CeilToInt(damage * guardUpWeight);
						guardUpWeight = 1f;
						SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.SetActive(false);
					}
					SingletonMonoBehaviour<StateQuestHP>.Instance.MinusHP (damage);
				} else if (enemy_order == 2) {
					enemySkillLabel2.text = "つうじょうこうげき";
					enemySkillAnimation2.gameObject.SetActive (true);
					enemySkillAnimation2.PlayQueued ("QuestEnemySkill1", QueueMode.CompleteOthers);

					int damage = (int)Mathf.Ceil (masterEnemyModel2.attack * Random.Range (0.95f, 1.05f));

					//ガードアップ加算
					if (SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.activeSelf) {
						damage = Mathf.CeilToInt(damage * guardUpWeight);
						guardUpWeight = 1f;
						SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.SetActive(false);
					}
					SingletonMonoBehaviour<StateQuestHP>.Instance.MinusHP (damage);
				} else if (enemy_order == 3) {
					enemySkillLabel3.text = "つうじょうこうげき";
					enemySkillAnimation3.gameObject.SetActive (true);
					enemySkillAnimation3.PlayQueued ("QuestEnemySkill1", QueueMode.CompleteOthers);
					int damage = (int)Mathf.Ceil (masterEnemyModel3.attack * Random.Range (0.95f, 1.05f));

					//ガードアップ加算
					if (SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.activeSelf) {
						damage = Mathf.CeilToInt(damage * guardUpWeight);
						guardUpWeight = 1f;
						SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.SetActive(false);
					}
					SingletonMonoBehaviour<StateQuestHP>.Instance.MinusHP (damage);
				}
				animations.PlayQueued ("QuestDamage", QueueMode.PlayNow);
			} else {
				doEnemySkill (enemy_order, masterEnemyAttackModel.enemySkillId);
			}
		
			// wait_time, 2 seconds from Update, covers the attack effects before the next slot
			// acts.
			yield return new WaitForSeconds (wait_time);
		}

		// 敵のパーティクルの削除
		if (particleObjects != null) {
			GameObject.Destroy (particleObjects);
		}

		if (enemy_order == 1) {
			enemyTurnFlag2 = true;
		}

		if (enemy_order == 2) {
			enemyTurnFlag3 = true;
		}

		if (enemy_order == 3) {
			SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.EnemyTurnEnd;
			InitializeEnemyTurnFlag ();
		}
	}

	/// <summary>
	/// Weighted random choice. With weights 60, 30 and 10 the total is 100 and the roll is 0 to 99.
	/// A roll of 75 fails against the running sum 60 and passes at 90, so the second attack is
	/// chosen.
	/// </summary>
	private MasterEnemyAttackListModel.MasterEnemyAttackModel decideEnemyAttack (MasterEnemyListModel.MasterEnemyModel master_enemy_model)
	{
		int totalWeight = 0;
		foreach (int enemyAttackId in master_enemy_model.enemyAttackIds) {
			MasterEnemyAttackListModel.MasterEnemyAttackModel masterEnemyAttackModel = SingletonMonoBehaviour<MasterEnemyAttackListModel>.Instance.Get (enemyAttackId);
			totalWeight += masterEnemyAttackModel.weight;
		}

		int randam = Random.Range (0, totalWeight);
		int allWeight = 0;
		foreach (int enemyAttackId in master_enemy_model.enemyAttackIds) {
			MasterEnemyAttackListModel.MasterEnemyAttackModel masterEnemyAttackModel = SingletonMonoBehaviour<MasterEnemyAttackListModel>.Instance.Get (enemyAttackId);
			allWeight += masterEnemyAttackModel.weight;

			if (randam < allWeight) {
				return masterEnemyAttackModel;
			}
		}

		// With an empty list or all weights 0 no entry matches, so master attack id 1 is returned.
		return SingletonMonoBehaviour<MasterEnemyAttackListModel>.Instance.Get (1);
	}

	/// <summary>
	/// Shows the skill name with the same animation as a normal attack, then applies the effect by
	/// skill type; unknown types only show the name.
	/// </summary>
	private void doEnemySkill (int enemy_order, int enemy_skill_id)
	{
		MasterEnemySkillListModel.MasterEnemySkillModel masterEnemySkillModel = SingletonMonoBehaviour<MasterEnemySkillListModel>.Instance.Get (enemy_skill_id);
		if (enemy_order == 1) {
			enemySkillLabel1.text = masterEnemySkillModel.name;
			enemySkillAnimation1.gameObject.SetActive (true);
			enemySkillAnimation1.PlayQueued ("QuestEnemySkill1", QueueMode.CompleteOthers);
		} else if (enemy_order == 2) {
			enemySkillLabel2.text = masterEnemySkillModel.name;
			enemySkillAnimation2.gameObject.SetActive (true);
			enemySkillAnimation2.PlayQueued ("QuestEnemySkill1", QueueMode.CompleteOthers);
		} else if (enemy_order == 3) {
			enemySkillLabel3.text = masterEnemySkillModel.name;
			enemySkillAnimation3.gameObject.SetActive (true);
			enemySkillAnimation3.PlayQueued ("QuestEnemySkill1", QueueMode.CompleteOthers);
		}
	
		// スキルタイプによって効果を付与
		switch (masterEnemySkillModel.skillType) {
		// Fixed damage value1, doubled in a subspecies quest and reduced by guard-up the same way
		// as a normal attack, but with no random spread.
		case 1:// 攻撃
			setEnemySkillParticle (enemy_order, 1);
			int damage = masterEnemySkillModel.value1;
			if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies) {
				damage *= 2;
			}
			//ガードアップ加算
			if (SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.activeSelf) {
				damage = Mathf.CeilToInt(damage * guardUpWeight);
				guardUpWeight = 1f;
				SingletonMonoBehaviour<StateQuestSkill>.Instance.iconGuardUp.SetActive(false);
			}
			SingletonMonoBehaviour<StateQuestHP>.Instance.MinusHP (damage);
			break;
		// The enemy heals value1, clamped by PlusEnemyHP to its maximum.
		case 2:// HP渡し
			setEnemySkillParticle (enemy_order, 2);
			PlusEnemyHP (enemy_order, masterEnemySkillModel.value1);
			break;
		// The enemy loses value1 hp, clamped at 0; no particle is shown.
		case 3:// 自爆
			PlusEnemyHP (enemy_order, -masterEnemySkillModel.value1);
			break;
		// The player loses a share of current HP, rounded down: HP 500 with value2 0.5 costs 250.
		case 4:// HP半減
			setEnemySkillParticle (enemy_order, 4);
			int minusHp = Mathf.FloorToInt (SingletonMonoBehaviour<StateQuestHP>.Instance.GetHP () * masterEnemySkillModel.value2);
			SingletonMonoBehaviour<StateQuestHP>.Instance.MinusHP (minusHp);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Grays out the map, plays the magic sound and attaches a particle to the acting slot. The
	/// gray-out is lifted two seconds later.
	/// </summary>
	private void setEnemySkillParticle (int enemy_order, int enemy_skill_type)
	{
		SingletonMonoBehaviour<StateQuestMap>.Instance.SetGrayOut ();
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("magic");
		// The prefab is loaded by skill type, so types 1, 2 and 4 each need a matching
		// Particles/EnemySkill_ resource.
		particleObjects = Instantiate (Resources.Load ("Particles/EnemySkill_" + enemy_skill_type)) as GameObject;
		if (enemy_order == 1) {
			particleObjects.transform.SetParent (enemy1.gameObject.transform);
		} else if (enemy_order == 2) {
			particleObjects.transform.SetParent (enemy2.gameObject.transform);
		} else if (enemy_order == 3) {
			particleObjects.transform.SetParent (enemy3.gameObject.transform);
		}
		// Placed at z -100 relative to the slot.
		particleObjects.transform.localPosition = new Vector3 (0f, 0f, -100f);
		particleObjects.transform.localScale = Vector3.one;
	
		StartCoroutine (destroySkillParticle ());
	}

	/// <summary>
	/// Destroys whichever particle is current after two seconds, not always the one that started
	/// this timer, and lifts the gray-out.
	/// </summary>
	private IEnumerator destroySkillParticle ()
	{
		yield return new WaitForSeconds (2f);
		SingletonMonoBehaviour<StateQuestMap>.Instance.ResetGrayOut ();
		GameObject.Destroy (particleObjects);
	}
	
	/// <summary>
	/// Removes the current particle at once without lifting the gray-out.
	/// </summary>
	public void DestroySkillParticle ()
	{
		GameObject.Destroy (particleObjects);
	}

	/// <summary>
	/// Marks slot 1 as the target and shows its marker for one second.
	/// </summary>
	public void OnEnemy1Press ()
	{
		enemyTarget1.SetActive (true);
		targetEnemyPosition = 1;
		StartCoroutine (ActionTarget1 ());
	}

	private IEnumerator ActionTarget1 ()
	{
		yield return new WaitForSeconds (1f);
		enemyTarget1.SetActive (false);
	}

	/// <summary>
	/// Same as OnEnemy1Press, for slot 2.
	/// </summary>
	public void OnEnemy2Press ()
	{
		enemyTarget2.SetActive (true);
		targetEnemyPosition = 2;
		StartCoroutine (ActionTarget2 ());
	}

	private IEnumerator ActionTarget2 ()
	{
		yield return new WaitForSeconds (1f);
		enemyTarget2.SetActive (false);
	}

	/// <summary>
	/// Same as OnEnemy1Press, for slot 3.
	/// </summary>
	public void OnEnemy3Press ()
	{
		enemyTarget3.SetActive (true);
		targetEnemyPosition = 3;
		StartCoroutine (ActionTarget3 ());
	}

	private IEnumerator ActionTarget3 ()
	{
		yield return new WaitForSeconds (1f);
		enemyTarget3.SetActive (false);
	}
}
