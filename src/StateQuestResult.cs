/*
 * Runs the quest result screen as a state machine that takes one step per frame. Start fills every
 * panel from the shared model singletons and parks each panel off screen at x = -1000. Update then
 * advances questResultSubState, sliding panels in at movingSpeedWeight units per second and
 * counting labels up by 10 per frame. While a dialog is open, Update idles in Wait until the
 * dialog's callback sets the next step. OnPress advances the steps that wait for a tap, and at End
 * it picks the next scene; for travel quests it first posts to the server through connectToHome.
 * As the experience gauges fill, the levels shown are raised in place on UserCharacterListModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garveto;
 /// <summary>
 /// The serialized fields are scene references that the code dereferences without null checks, so
 /// each one used by a step must be assigned in the Inspector.
 /// </summary>
 public class StateQuestResult : SingletonMonoBehaviour<StateQuestResult>
	{
	/// <summary>
	/// Start sets this heading first, then initializeRankingPoint and initializeTravel may replace
	/// it, so the last matching initializer decides the text.
	/// </summary>
	[SerializeField]
	private UILabel questLabel;
	/// <summary>
	/// Score panel: initializeScore hides it and parks it at x = -1000, and ScoreStart slides it to
	/// x = 0.
	/// </summary>
	[SerializeField]
	private GameObject scoreObject;
	[SerializeField]
	private UILabel scoreLabel;
	[SerializeField]
	private UILabel timeBonusLabel;
	[SerializeField]
	private UILabel comboBonusLabel;
	[SerializeField]
	private UILabel totalScoreLabel;
	/// <summary>
	/// Starts with the stored HiScore and is replaced by the new total only when that total beats
	/// it.
	/// </summary>
	[SerializeField]
	private UILabel hiScoreLabel;
	/// <summary>
	/// Ranking panel, used only when IsRankingMap is set; it slides in during RankingPointStart and
	/// out past x = 1000 in RankingEnd.
	/// </summary>
	[SerializeField]
	private GameObject rankingObjects;
	/// <summary>
	/// On ranking maps its texture arrives later, from the AssetDownload.SetRankingPoint callback.
	/// </summary>
	[SerializeField]
	private UITexture pointSprite;
	/// <summary>
	/// The four ranking labels double as animation counters: RankingPointAnimation reads their text
	/// back with int.Parse each frame, so they must always hold plain integers.
	/// </summary>
	[SerializeField]
	private UILabel basePointLabel;
	[SerializeField]
	private UILabel locationBonusLabel;
	[SerializeField]
	private UILabel characterBonusLabel;
	[SerializeField]
	private UILabel rankingPointLabel;
	/// <summary>
	/// Travel time panel; once it has slid in, it stays at x = 0 until OnPress.
	/// </summary>
	[SerializeField]
	private GameObject timeRecordObject;
	[SerializeField]
	private UILabel timeLabel;
	[SerializeField]
	private UILabel timeRecordLabel;
	/// <summary>
	/// Experience panel for the four deck slots below.
	/// </summary>
	[SerializeField]
	private GameObject characterExpObjects;
	[SerializeField]
	private UILabel expLabel;
	/// <summary>
	/// Deck slots 1 to 4 are filled from userCharacterQuestResultBeforeModel1 to 4, with matching
	/// numbers.
	/// </summary>
	[SerializeField]
	private UISprite deckCharacter1;
	[SerializeField]
	private UISprite deckCharacter2;
	[SerializeField]
	private UISprite deckCharacter3;
	[SerializeField]
	private UISprite deckCharacter4;
	[SerializeField]
	private UISprite deckCharacterType1;
	[SerializeField]
	private UISprite deckCharacterType2;
	[SerializeField]
	private UISprite deckCharacterType3;
	[SerializeField]
	private UISprite deckCharacterType4;
	/// <summary>
	/// The before labels keep the starting level; the after labels start with the same value and
	/// are raised one level at a time in updateCharacterExp.
	/// </summary>
	[SerializeField]
	private UILabel beforeLevelLabel1;
	[SerializeField]
	private UILabel beforeLevelLabel2;
	[SerializeField]
	private UILabel beforeLevelLabel3;
	[SerializeField]
	private UILabel beforeLevelLabel4;
	[SerializeField]
	private UILabel afterLevelLabel1;
	[SerializeField]
	private UILabel afterLevelLabel2;
	[SerializeField]
	private UILabel afterLevelLabel3;
	[SerializeField]
	private UILabel afterLevelLabel4;
	/// <summary>
	/// Gauge fillAmount runs from 0 to 1 within the current level and is reset to 0 on each level
	/// gained.
	/// </summary>
	[SerializeField]
	private UISprite deckCharacterGauge1;
	[SerializeField]
	private UISprite deckCharacterGauge2;
	[SerializeField]
	private UISprite deckCharacterGauge3;
	[SerializeField]
	private UISprite deckCharacterGauge4;
	/// <summary>
	/// Items panel, parked off screen until MarkerStart.
	/// </summary>
	[SerializeField]
	private GameObject itemObjects;
	/// <summary>
	/// Shown only after itemObjects reaches x = 0, and only when the map is not a ranking map.
	/// </summary>
	[SerializeField]
	private GameObject markerObject;
	[SerializeField]
	private UILabel markerLabel;
	/// <summary>
	/// Panel of characters gained in this quest; it becomes visible in CharacterStart.
	/// </summary>
	[SerializeField]
	private GameObject charactersObject;
	[SerializeField]
	private UILabel characterGetLabel;
	/// <summary>
	/// Ten gained-character slots; setCharacters hides all of them, then shows one per result entry
	/// in order, up to ten.
	/// </summary>
	[SerializeField]
	private GameObject characterObject1;
	[SerializeField]
	private GameObject characterObject2;
	[SerializeField]
	private GameObject characterObject3;
	[SerializeField]
	private GameObject characterObject4;
	[SerializeField]
	private GameObject characterObject5;
	[SerializeField]
	private GameObject characterObject6;
	[SerializeField]
	private GameObject characterObject7;
	[SerializeField]
	private GameObject characterObject8;
	[SerializeField]
	private GameObject characterObject9;
	[SerializeField]
	private GameObject characterObject10;
	[SerializeField]
	private UISprite character1;
	[SerializeField]
	private UISprite character2;
	[SerializeField]
	private UISprite character3;
	[SerializeField]
	private UISprite character4;
	[SerializeField]
	private UISprite character5;
	[SerializeField]
	private UISprite character6;
	[SerializeField]
	private UISprite character7;
	[SerializeField]
	private UISprite character8;
	[SerializeField]
	private UISprite character9;
	[SerializeField]
	private UISprite character10;
	[SerializeField]
	private UISprite characterType1;
	[SerializeField]
	private UISprite characterType2;
	[SerializeField]
	private UISprite characterType3;
	[SerializeField]
	private UISprite characterType4;
	[SerializeField]
	private UISprite characterType5;
	[SerializeField]
	private UISprite characterType6;
	[SerializeField]
	private UISprite characterType7;
	[SerializeField]
	private UISprite characterType8;
	[SerializeField]
	private UISprite characterType9;
	[SerializeField]
	private UISprite characterType10;
	/// <summary>
	/// Current step of the flow; Update reads it every frame, while OnPress and the dialog
	/// callbacks write it.
	/// </summary>
	public QuestResultSubState questResultSubState;
	/// <summary>
	/// Holds one entry per reward item; RankingRewardDialog shows the head, and the dialog callback
	/// dequeues it.
	/// </summary>
	private Queue<RankingRewardQueueModel> rankingRewardQueue = new Queue<RankingRewardQueueModel>();
	/// <summary>
	/// The ranking reward dialog now on screen; a new one is created only while this compares equal
	/// to null.
	/// </summary>
	private GameObject dialogGet;
	/// <summary>
	/// Slide speed in local units per second, multiplied by Time.deltaTime; a panel parked at -1000
	/// needs 0.5 s, about 30 frames at 60 fps.
	/// </summary>
	private float movingSpeedWeight = 2000f;
	/// <summary>
	/// score, clearTimeBonus and comboBonus are the displayed counters; they start at 0 and rise by
	/// 10 per frame up to the values in userQuestStockModel.
	/// </summary>
	private long score;
	private int clearTimeBonus;
	private int comboBonus;
	/// <summary>
	/// Fetched once in Start; its rank appears in the rank-up dialog.
	/// </summary>
	private UserMapModel.MapModel userMapModel;
	/// <summary>
	/// Source of the score, both bonuses and totalScore; when tutorialProgress is 4, Start
	/// overwrites these fields on the fetched value.
	/// </summary>
	private UserQuestStockModel.StockModel userQuestStockModel;
	/// <summary>
	/// Level models with the quest's characterExp added, built in initializeCharacterExp;
	/// updateCharacterExp uses them as the targets the gauges fill towards.
	/// </summary>
	private UserCharacterListModel.UserCharacterLevelModel afterUserCharacterLevelModel1;
	private UserCharacterListModel.UserCharacterLevelModel afterUserCharacterLevelModel2;
	private UserCharacterListModel.UserCharacterLevelModel afterUserCharacterLevelModel3;
	private UserCharacterListModel.UserCharacterLevelModel afterUserCharacterLevelModel4;

		/// <summary>
		/// One pending reward dialog: the point threshold parsed from the PointRewards key, and the
		/// item to show.
		/// </summary>
		public struct RankingRewardQueueModel
		{
			public int point;
			public MasterItemListModel.MasterItemModel masterItemModel;
		}

		/// <summary>
		/// Keeps one instance; any later copy destroys its own object. The screen is not kept
		/// across scene loads.
		/// </summary>
		public void Awake()
		{
			// Destroy takes effect at the end of the frame, and returning right away keeps the
			// duplicate from doing any more setup.
			if (this != SingletonMonoBehaviour<StateQuestResult>.Instance)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
		}

		private void Start()
		{
			// Clears the queued music list before the result track starts.
			SingletonMonoBehaviour<AssetDownload>.Instance.ClearMusicList();
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("quest_result");
			// Header and footer stay hidden on this screen; on ranking maps OnPress turns the
			// header's home button back on before leaving.
			SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
			SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
			// Both models are fetched once here and kept in fields for Update and the
			// initializers.
			this.userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);
			this.userQuestStockModel = SingletonMonoBehaviour<UserQuestStockModel>.Instance.Get();
			// At tutorialProgress 4 the fetched stock values are replaced by fixed ones: score and
			// total become 999 and both bonuses 0, so the bonus counters finish at once after the
			// score reaches 999.
			if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 4)
			{
				this.userQuestStockModel.score = 999L;
				this.userQuestStockModel.clearTimeBonus = 0;
				this.userQuestStockModel.comboBonus = 0;
				this.userQuestStockModel.totalScore = 999L;
			}
			// Default heading is the location name followed by the quest name; appending
			// string.Empty adds nothing.
			this.questLabel.text = SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().name + string.Empty + SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().name;
			// The order here matters for questLabel, because the ranking and travel initializers
			// can overwrite the heading set above. Every panel is hidden and parked before the
			// first Update step runs.
			this.initializeScore();
			this.initializeRankingPoint();
			this.initializeTravel();
			this.initializeCharacterExp();
			this.initializeItems();
			// The flow begins at FirstClear; Start runs before this component's first Update.
			this.questResultSubState = QuestResultSubState.FirstClear;
		}

		private void Update()
		{
			// Each case either waits, animates one frame, or sets the next step. Wait and
			// RankingPointAnimationEnd do nothing, and End has no case, so those steps hold until
			// a callback or OnPress moves them on.
			switch (this.questResultSubState)
			{
			case QuestResultSubState.Wait:
				break;
			case QuestResultSubState.FirstClear:
				// On a first clear a dialog opens, and Update idles in Wait until the dialog's
				// callback moves on to TravelFirstClear.
				if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.FirstClear)
				{
					SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
					UnityEngine.Object.Instantiate(Resources.Load("UIDialogFirstClear"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルGET!";
					// The callback is set on the StateDialog reached through Instance right after
					// the prefab is instantiated.
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
					{
						this.questResultSubState = QuestResultSubState.TravelFirstClear;
					};
					// Switching to Wait keeps this case from opening a second dialog on the next
					// frame.
					this.questResultSubState = QuestResultSubState.Wait;
				}
				else
				{
					this.questResultSubState = QuestResultSubState.TravelFirstClear;
				}
				break;
			case QuestResultSubState.TravelFirstClear:
				// A gift dialog appears only for a travel first clear whose quest has a non-zero
				// firstClearItemId; in every other case the flow goes straight to RankUp.
				if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.TravelFirstClear)
				{
					MasterQuestListModel.MasterQuestModel stock = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock();
					// A firstClearItemId of 0 means no gift, so no dialog is built.
					if (stock.firstClearItemId != 0)
					{
						SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
						UnityEngine.Object.Instantiate(Resources.Load("UIDialogGet"));
						SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = "初りょこうのお祝いGET!";
						MasterItemListModel masterItemListModel = SingletonMonoBehaviour<MasterItemListModel>.Instance;
						MasterQuestListModel.MasterQuestModel stock2 = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock();
						MasterItemListModel.MasterItemModel masterItemModel = masterItemListModel.Get(stock2.firstClearItemId);
						// The item type selects the part of the dialog shown: 1 character (value
						// is the character id), 2 crystal, 3 point, 4 marker, 5 search ticket
						// texture, 6 title. Any other type shows only the message.
						if (masterItemModel.type == 1)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.character.SetActive(true);
							// Clearing spriteName first leaves the image blank until the atlas
							// arrives; the callback then sets the sprite named after the id plus
							// "_small".
							SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.spriteName = string.Empty;
							SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterItemModel.value, delegate(UIAtlas atlas)
							{
								SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.atlas = atlas;
								SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.spriteName = masterItemModel.value + "_small";
							});
							// The type frame sprite name is built from the master character's
							// type, so it can be set without waiting for the download.
							MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(masterItemModel.value);
							SingletonMonoBehaviour<StateDialogGet>.Instance.characterType.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
						}
						else if (masterItemModel.type == 2)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.crystal.SetActive(true);
							// Types 2 to 5 show the master item's amount after a multiplication
							// sign.
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + masterItemModel.amount;
						}
						else if (masterItemModel.type == 3)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.point.SetActive(true);
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + masterItemModel.amount;
						}
						else if (masterItemModel.type == 4)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.marker.SetActive(true);
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + masterItemModel.amount;
						}
						else if (masterItemModel.type == 5)
						{
							// The texture is cleared first and set once SetSearchTicket delivers
							// it.
							SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.mainTexture = null;
							SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(masterItemModel.value, delegate(Texture texture)
							{
								SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.mainTexture = texture;
							});
							SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.gameObject.SetActive(true);
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + masterItemModel.amount;
						}
						else if (masterItemModel.type == 6)
						{
							// Titles show the master title's name and no amount.
							SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
							MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(masterItemModel.value);
							SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = masterTitleModel.name;
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
						}
						// When the gift dialog finishes, the flow resumes at RankUp.
						SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate()
						{
							this.questResultSubState = QuestResultSubState.RankUp;
						};
						this.questResultSubState = QuestResultSubState.Wait;
						// Leaving the method here skips the RankUp assignment below, which would
						// otherwise replace Wait in the same frame and skip waiting for the
						// dialog.
						return;
					}
				}
				this.questResultSubState = QuestResultSubState.RankUp;
				break;
			case QuestResultSubState.RankUp:
				if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.RankUp)
				{
					// While a StateDialog instance still exists, this step returns and tries again
					// next frame, so the rank-up dialog opens only after the earlier dialog is
					// gone.
					if (SingletonMonoBehaviour<StateDialog>.Instance != null)
					{
						return;
					}
					UnityEngine.Object.Instantiate(Resources.Load("UIDialogRankUp"));
					// The rank shown comes from userMapModel, which Start fetched.
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "ランクが" + this.userMapModel.rank + "にあがったよ！";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
					{
						this.questResultSubState = QuestResultSubState.ScoreStart;
					};
					this.questResultSubState = QuestResultSubState.Wait;
				}
				else
				{
					// Without a rank-up, the flow goes straight to the score panel.
					this.questResultSubState = QuestResultSubState.ScoreStart;
				}
				break;
			case QuestResultSubState.ScoreStart:
				// Each slide-in step adds deltaTime × 2000 to x until x is no longer negative.
				// Example: x = -10 with deltaTime 0.016 becomes 22, and the next frame takes the
				// else branch. Every step also sets z to 1.
				this.scoreObject.SetActive(true);
				if (this.scoreObject.transform.localPosition.x < 0f)
				{
					this.scoreObject.transform.localPosition = new Vector3(this.scoreObject.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.scoreObject.transform.localPosition.y, 1f);
				}
				else
				{
					// Snapping to exactly 0 removes the last step's overshoot before the count
					// starts.
					this.scoreObject.transform.localPosition = new Vector3(0f, this.scoreObject.transform.localPosition.y, 1f);
					this.questResultSubState = QuestResultSubState.ScoreAnimation;
				}
				break;
			case QuestResultSubState.ScoreAnimation:
				// Holding mouse button 0 jumps all three counters to their targets, so the chain
				// below finishes in this same frame.
				if (Input.GetMouseButton(0))
				{
					this.score = this.userQuestStockModel.score;
					this.clearTimeBonus = this.userQuestStockModel.clearTimeBonus;
					this.comboBonus = this.userQuestStockModel.comboBonus;
				}
				// The counters are chained: the time bonus starts only once the score is done, and
				// the combo bonus only after the time bonus. Each label shows the counter before
				// it rises, then the exact target once reached. Example: a target of 25 shows 0,
				// 10 and 20, then 25 on the fourth frame.
				if (this.score < this.userQuestStockModel.score)
				{
					this.scoreLabel.text = this.score.ToString();
					this.score += 10L;
				}
				else
				{
					// The exact target replaces the last counter value, which may have passed it
					// by up to 9.
					this.scoreLabel.text = this.userQuestStockModel.score.ToString();
					if (this.clearTimeBonus < this.userQuestStockModel.clearTimeBonus)
					{
						this.timeBonusLabel.text = this.clearTimeBonus.ToString();
						this.clearTimeBonus += 10;
					}
					else
					{
						this.timeBonusLabel.text = this.userQuestStockModel.clearTimeBonus.ToString();
						if (this.comboBonus < this.userQuestStockModel.comboBonus)
						{
							this.comboBonusLabel.text = this.comboBonus.ToString();
							this.comboBonus += 10;
						}
						else
						{
							this.comboBonusLabel.text = this.userQuestStockModel.comboBonus.ToString();
							// hiScoreLabel changes only when the new total beats the stored
							// HiScore; otherwise it keeps the value set in initializeScore.
							if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.HiScore < this.userQuestStockModel.totalScore)
							{
								this.hiScoreLabel.text = this.userQuestStockModel.totalScore.ToString();
							}
							this.totalScoreLabel.text = this.userQuestStockModel.totalScore.ToString();
							// Choice of the next panel: ranking maps come first, then travel
							// quests (non-zero travelId), and otherwise the flow goes straight to
							// character experience.
							if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
							{
								this.questResultSubState = QuestResultSubState.RankingPointStart;
							}
							else if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
							{
								this.questResultSubState = QuestResultSubState.TravelTimeRecord;
							}
							else
							{
								this.questResultSubState = QuestResultSubState.CharacterExpStart;
							}
						}
					}
				}
				break;
			case QuestResultSubState.RankingPointStart:
				this.rankingObjects.SetActive(true);
				if (this.rankingObjects.transform.localPosition.x < 0f)
				{
					this.rankingObjects.transform.localPosition = new Vector3(this.rankingObjects.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.rankingObjects.transform.localPosition.y, 1f);
				}
				else
				{
					this.rankingObjects.transform.localPosition = new Vector3(0f, this.rankingObjects.transform.localPosition.y, 1f);
					// The sound plays once, on the frame the panel settles at x = 0.
					SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("list");
					this.questResultSubState = QuestResultSubState.RankingPointAnimation;
				}
				break;
			case QuestResultSubState.RankingPointAnimation:
				// Holding mouse button 0 sets all four labels to their final values, so the chain
				// below ends this frame.
				if (Input.GetMouseButton(0))
				{
					this.basePointLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.BaseRankingPoint.ToString();
					this.locationBonusLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.LocationBonusPoint.ToString();
					this.characterBonusLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.CharacterBonusPoint.ToString();
					this.rankingPointLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.TotalRankingPoint.ToString();
				}
				// Same chained count as the score, but the running value lives in the label text
				// and is parsed again each frame. Each label rises by 10 and is set to its exact
				// total once it reaches or passes that total.
				if (int.Parse(this.basePointLabel.text) < SingletonMonoBehaviour<UserRankingListModel>.Instance.BaseRankingPoint)
				{
					this.basePointLabel.text = (int.Parse(this.basePointLabel.text) + 10).ToString();
				}
				else
				{
					this.basePointLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.BaseRankingPoint.ToString();
					if (int.Parse(this.locationBonusLabel.text) < SingletonMonoBehaviour<UserRankingListModel>.Instance.LocationBonusPoint)
					{
						this.locationBonusLabel.text = (int.Parse(this.locationBonusLabel.text) + 10).ToString();
					}
					else
					{
						this.locationBonusLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.LocationBonusPoint.ToString();
						if (int.Parse(this.characterBonusLabel.text) < SingletonMonoBehaviour<UserRankingListModel>.Instance.CharacterBonusPoint)
						{
							this.characterBonusLabel.text = (int.Parse(this.characterBonusLabel.text) + 10).ToString();
						}
						else
						{
							this.characterBonusLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.CharacterBonusPoint.ToString();
							if (int.Parse(this.rankingPointLabel.text) < SingletonMonoBehaviour<UserRankingListModel>.Instance.TotalRankingPoint)
							{
								this.rankingPointLabel.text = (int.Parse(this.rankingPointLabel.text) + 10).ToString();
							}
							else
							{
								// After the last label the flow holds in RankingPointAnimationEnd
								// until OnPress moves it to RankingReward.
								this.rankingPointLabel.text = SingletonMonoBehaviour<UserRankingListModel>.Instance.TotalRankingPoint.ToString();
								this.questResultSubState = QuestResultSubState.RankingPointAnimationEnd;
							}
						}
					}
				}
				break;
			case QuestResultSubState.RankingPointAnimationEnd:
				break;
			case QuestResultSubState.RankingReward:
				// Rewards are expanded into the queue only when PointRewards has entries; a null
				// or empty set goes straight to RankingEnd.
				if (SingletonMonoBehaviour<UserRankingListModel>.Instance.PointRewards != null && SingletonMonoBehaviour<UserRankingListModel>.Instance.PointRewards.Count != 0)
				{
					// Reward definitions for the stocked ranking, keyed by point threshold.
					Dictionary<int, MasterRankingRewardPointListModel.MasterRankingRewardPointModel> byRankingId = SingletonMonoBehaviour<MasterRankingRewardPointListModel>.Instance.GetByRankingId(SingletonMonoBehaviour<MasterRankingListModel>.Instance.stockMasterRankingModel.rankingId);
					foreach (string text in SingletonMonoBehaviour<UserRankingListModel>.Instance.PointRewards.Keys)
					{
						// Each key is a point threshold as a string. int.Parse throws
						// FormatException on non-numeric text, and the indexer throws
						// KeyNotFoundException if the threshold has no master entry.
						MasterRankingRewardPointListModel.MasterRankingRewardPointModel masterRankingRewardPointModel = byRankingId[int.Parse(text)];
						List<int> itemIds = masterRankingRewardPointModel.itemIds;
						// One queue entry per item id, each with the same point value, so a
						// threshold with three items yields three dialogs in a row.
						foreach (int id in itemIds)
						{
							MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(id);
							RankingRewardQueueModel item = default(RankingRewardQueueModel);
							item.point = int.Parse(text);
							item.masterItemModel = masterItemModel;
							this.rankingRewardQueue.Enqueue(item);
						}
					}
					// Expansion happens in a single frame; the dialogs are then shown one per
					// entry.
					this.questResultSubState = QuestResultSubState.RankingRewardDialog;
					break;
				}
				this.questResultSubState = QuestResultSubState.RankingEnd;
				break;
			case QuestResultSubState.RankingRewardDialog:
				// Shows the head of the queue in a dialog; when the queue is empty the flow moves
				// to RankingEnd.
				if (0 < this.rankingRewardQueue.Count)
				{
					// Unity's equality also treats a destroyed object as null, so this check lets
					// the next entry be shown after the previous dialog object is gone.
					if (this.dialogGet == null)
					{
						this.dialogGet = (UnityEngine.Object.Instantiate(Resources.Load("UIDialogGet")) as GameObject);
						SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = this.rankingRewardQueue.Peek().point + "pt イベントほうしゅうゲット！";
						// The amount is set first for every type; type 1 clears it again below.
						SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + this.rankingRewardQueue.Peek().masterItemModel.amount;
						if (this.rankingRewardQueue.Peek().masterItemModel.type == 1)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.character.SetActive(true);
							MasterCharacterListModel.MasterCharacterModel masterCharacterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(this.rankingRewardQueue.Peek().masterItemModel.value);
							// Here the atlas and sprite use the characterId of the master
							// character found through the item's value.
							SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel2.characterId, delegate(UIAtlas atlas)
							{
								SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.atlas = atlas;
								SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.spriteName = masterCharacterModel2.characterId + "_small";
							});
							SingletonMonoBehaviour<StateDialogGet>.Instance.characterType.spriteName = "CharacterTypeFrame_" + masterCharacterModel2.type;
							SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
						}
						else if (this.rankingRewardQueue.Peek().masterItemModel.type == 2)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.crystal.SetActive(true);
						}
						else if (this.rankingRewardQueue.Peek().masterItemModel.type == 3)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.point.SetActive(true);
						}
						else if (this.rankingRewardQueue.Peek().masterItemModel.type == 4)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.marker.SetActive(true);
						}
						else if (this.rankingRewardQueue.Peek().masterItemModel.type == 5)
						{
							// The ticket image is made visible before its texture arrives; it
							// stays empty until the callback sets it.
							SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.gameObject.SetActive(true);
							SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.mainTexture = null;
							SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(this.rankingRewardQueue.Peek().masterItemModel.value, delegate(Texture texture)
							{
								SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.mainTexture = texture;
							});
						}
						else if (this.rankingRewardQueue.Peek().masterItemModel.type == 6)
						{
							SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
							MasterTitleListModel.MasterTitleModel masterTitleModel2 = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(this.rankingRewardQueue.Peek().masterItemModel.value);
							SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = masterTitleModel2.name;
						}
						// The callback only dequeues; the step stays RankingRewardDialog, so a
						// later frame shows the next entry or moves to RankingEnd.
						SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate()
						{
							this.rankingRewardQueue.Dequeue();
						};
					}
				}
				else
				{
					this.questResultSubState = QuestResultSubState.RankingEnd;
				}
				break;
			case QuestResultSubState.RankingEnd:
				// Slide-out: x keeps rising until it reaches 1000, then the panel is left there
				// and the flow continues to character experience.
				if (this.rankingObjects.transform.localPosition.x < 1000f)
				{
					this.rankingObjects.transform.localPosition = new Vector3(this.rankingObjects.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.rankingObjects.transform.localPosition.y, 1f);
				}
				else
				{
					this.questResultSubState = QuestResultSubState.CharacterExpStart;
				}
				break;
			case QuestResultSubState.TravelTimeRecord:
				// Slides in, then stays at x = 0 on every frame; only OnPress moves on to
				// TravelTimeRecordEnd.
				this.timeRecordObject.SetActive(true);
				if (this.timeRecordObject.transform.localPosition.x < 0f)
				{
					this.timeRecordObject.transform.localPosition = new Vector3(this.timeRecordObject.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.timeRecordObject.transform.localPosition.y, 1f);
				}
				else
				{
					this.timeRecordObject.transform.localPosition = new Vector3(0f, this.timeRecordObject.transform.localPosition.y, 1f);
				}
				break;
			case QuestResultSubState.TravelTimeRecordEnd:
				// Same slide-out as RankingEnd, after which character experience begins.
				if (this.timeRecordObject.transform.localPosition.x < 1000f)
				{
					this.timeRecordObject.transform.localPosition = new Vector3(this.timeRecordObject.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.timeRecordObject.transform.localPosition.y, 1f);
				}
				else
				{
					this.questResultSubState = QuestResultSubState.CharacterExpStart;
				}
				break;
			case QuestResultSubState.CharacterExpStart:
				// Same slide-in as the score panel; the sound marks the frame it settles.
				this.characterExpObjects.SetActive(true);
				if (this.characterExpObjects.transform.localPosition.x < 0f)
				{
					this.characterExpObjects.transform.localPosition = new Vector3(this.characterExpObjects.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.characterExpObjects.transform.localPosition.y, 1f);
				}
				else
				{
					this.characterExpObjects.transform.localPosition = new Vector3(0f, this.characterExpObjects.transform.localPosition.y, 1f);
					SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("list");
					this.questResultSubState = QuestResultSubState.CharacterExp;
				}
				break;
			case QuestResultSubState.CharacterExp:
				// Runs every frame until OnPress moves on to CharacterExpEnd; the gauges never end
				// this step themselves.
				this.updateCharacterExp();
				break;
			case QuestResultSubState.CharacterExpEnd:
				if (this.characterExpObjects.transform.localPosition.x < 1000f)
				{
					this.characterExpObjects.transform.localPosition = new Vector3(this.characterExpObjects.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.characterExpObjects.transform.localPosition.y, 1f);
				}
				else
				{
					// Once the experience panel is past x = 1000, the items panel comes next.
					this.questResultSubState = QuestResultSubState.MarkerStart;
				}
				break;
			case QuestResultSubState.MarkerStart:
				this.itemObjects.SetActive(true);
				if (this.itemObjects.transform.localPosition.x < 0f)
				{
					this.itemObjects.transform.localPosition = new Vector3(this.itemObjects.transform.localPosition.x + Time.deltaTime * this.movingSpeedWeight, this.itemObjects.transform.localPosition.y, 1f);
				}
				else
				{
					this.itemObjects.transform.localPosition = new Vector3(0f, this.itemObjects.transform.localPosition.y, 1f);
					// Once at x = 0 the panel holds there, showing the marker only on non-ranking
					// maps, until OnPress.
					this.markerObject.SetActive(!SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap);
				}
				break;
			case QuestResultSubState.CharacterStart:
				// Activated again each frame until OnPress moves on to DayFirstClear.
				this.charactersObject.SetActive(true);
				break;
			case QuestResultSubState.DayFirstClear:
				// Daily bonus dialog with a fixed amount of one; its callback moves on to End,
				// which then waits for OnPress.
				if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.DayFirstClear)
				{
					UnityEngine.Object.Instantiate(Resources.Load("UIDialogGet"));
					SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = "今日はじめての\nおでかけボーナス！";
					SingletonMonoBehaviour<StateDialogGet>.Instance.crystal.SetActive(true);
					SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× 1";
					SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate()
					{
						this.questResultSubState = QuestResultSubState.End;
					};
					this.questResultSubState = QuestResultSubState.Wait;
				}
				else
				{
					// Without the daily bonus, End is reached at once and waits for the next tap.
					this.questResultSubState = QuestResultSubState.End;
				}
				break;
			}
		}

		/// <summary>
		/// Hides the score panel, parks it at x = -1000 so ScoreStart slides it in, and zeroes the
		/// labels; the high score label starts at the stored HiScore.
		/// </summary>
		private void initializeScore()
		{
			this.scoreObject.SetActive(false);
			this.scoreObject.transform.localPosition = new Vector3(-1000f, this.scoreObject.transform.localPosition.y, 1f);
			this.scoreLabel.text = "0";
			this.timeBonusLabel.text = "0";
			this.comboBonusLabel.text = "0";
			this.totalScoreLabel.text = "0";
			this.hiScoreLabel.text = SingletonMonoBehaviour<MasterQuestListModel>.Instance.HiScore.ToString();
		}

		/// <summary>
		/// Resets the ranking panel the same way. On ranking maps the heading uses the quest named
		/// by the stocked ranking quest's questId, and the point image arrives through the download
		/// callback.
		/// </summary>
		private void initializeRankingPoint()
		{
			this.rankingObjects.SetActive(false);
			this.rankingObjects.transform.localPosition = new Vector3(-1000f, this.rankingObjects.transform.localPosition.y, 1f);
			this.basePointLabel.text = "0";
			this.locationBonusLabel.text = "0";
			this.characterBonusLabel.text = "0";
			this.rankingPointLabel.text = "0";
			if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
			{
				this.questLabel.text = SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().name + string.Empty + SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel.questId).name;
				SingletonMonoBehaviour<AssetDownload>.Instance.SetRankingPoint(SingletonMonoBehaviour<MasterRankingListModel>.Instance.stockMasterRankingModel.pointImageId, delegate(Texture texture)
				{
					this.pointSprite.mainTexture = texture;
				});
			}
		}

		/// <summary>
		/// For travel quests (non-zero travelId) the heading uses the travel's location name.
		/// timeLabel shows this run's ClearTime, and timeRecordLabel shows the user's stored clear
		/// time for this travel and quest; TimeUtil.GetProgressTime formats both.
		/// </summary>
		private void initializeTravel()
		{
			this.timeRecordObject.SetActive(false);
			this.timeRecordObject.transform.localPosition = new Vector3(-1000f, this.timeRecordObject.transform.localPosition.y, 1f);
			if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
			{
				this.questLabel.text = SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.locationName + string.Empty + SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().name;
				this.timeLabel.text = TimeUtil.GetProgressTime(SingletonMonoBehaviour<MasterTravelListModel>.Instance.ClearTime);
				// The stored record is looked up by travel id together with the stocked quest's
				// questId.
				UserTravelListModel.UserTravelModel userTravelModel = SingletonMonoBehaviour<UserTravelListModel>.Instance.Get(SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId);
				this.timeRecordLabel.text = TimeUtil.GetProgressTime(userTravelModel.clearTime);
			}
		}

		/// <summary>
		/// Fills the four deck slots the same way: icon through an async atlas, type frame, both
		/// level labels at the starting level, and the gauge from the level model at +0 exp. The
		/// level model with the quest's characterExp added is stored for updateCharacterExp.
		/// </summary>
		private void initializeCharacterExp()
		{
			this.characterExpObjects.SetActive(false);
			this.characterExpObjects.transform.localPosition = new Vector3(-1000f, this.characterExpObjects.transform.localPosition.y, 1f);
			// Shows the experience every deck character gains from the stocked quest.
			this.expLabel.text = "+ " + SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().characterExp;
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1.characterId);
			this.deckCharacter1.spriteName = string.Empty;
			SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel.characterId, delegate(UIAtlas atlas)
			{
				this.deckCharacter1.atlas = atlas;
				this.deckCharacter1.spriteName = masterCharacterModel.characterId + "_small";
			});
			this.deckCharacterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
			this.beforeLevelLabel1.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1.level.ToString();
			this.afterLevelLabel1.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1.level.ToString();
			// The level model with 0 extra exp gives the gauge's starting fill.
			UserCharacterListModel.UserCharacterLevelModel userCharacterLevelModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1, 0);
			this.afterUserCharacterLevelModel1 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().characterExp);
			// Gauge fill = (exp - min) / (max - min); for example min 100, max 200 and exp 150
			// give 0.5. When min equals max the division is skipped: a max of int.MaxValue shows a
			// full bar and any other value an empty one.
			if (userCharacterLevelModel.fillAmountMinExp != userCharacterLevelModel.fillAmountMaxExp)
			{
				this.deckCharacterGauge1.fillAmount = (float)(userCharacterLevelModel.fillAmountExp - userCharacterLevelModel.fillAmountMinExp) / (float)(userCharacterLevelModel.fillAmountMaxExp - userCharacterLevelModel.fillAmountMinExp);
			}
			else if (userCharacterLevelModel.fillAmountMaxExp == 2147483647)
			{
				this.deckCharacterGauge1.fillAmount = 1f;
			}
			else
			{
				this.deckCharacterGauge1.fillAmount = 0f;
			}
			// Slots 2 to 4 repeat slot 1 with their own models, sprites, labels and gauges.
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2.characterId);
			this.deckCharacter2.spriteName = string.Empty;
			SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel2.characterId, delegate(UIAtlas atlas)
			{
				this.deckCharacter2.atlas = atlas;
				this.deckCharacter2.spriteName = masterCharacterModel2.characterId + "_small";
			});
			this.deckCharacterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel2.type;
			this.beforeLevelLabel2.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2.level.ToString();
			this.afterLevelLabel2.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2.level.ToString();
			UserCharacterListModel.UserCharacterLevelModel userCharacterLevelModel2 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2, 0);
			this.afterUserCharacterLevelModel2 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().characterExp);
			if (userCharacterLevelModel2.fillAmountMinExp != userCharacterLevelModel2.fillAmountMaxExp)
			{
				this.deckCharacterGauge2.fillAmount = (float)(userCharacterLevelModel2.fillAmountExp - userCharacterLevelModel2.fillAmountMinExp) / (float)(userCharacterLevelModel2.fillAmountMaxExp - userCharacterLevelModel2.fillAmountMinExp);
			}
			else if (userCharacterLevelModel2.fillAmountMaxExp == 2147483647)
			{
				this.deckCharacterGauge2.fillAmount = 1f;
			}
			else
			{
				this.deckCharacterGauge2.fillAmount = 0f;
			}
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel3 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3.characterId);
			this.deckCharacter3.spriteName = string.Empty;
			SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel3.characterId, delegate(UIAtlas atlas)
			{
				this.deckCharacter3.atlas = atlas;
				this.deckCharacter3.spriteName = masterCharacterModel3.characterId + "_small";
			});
			this.deckCharacterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel3.type;
			this.beforeLevelLabel3.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3.level.ToString();
			this.afterLevelLabel3.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3.level.ToString();
			UserCharacterListModel.UserCharacterLevelModel userCharacterLevelModel3 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3, 0);
			this.afterUserCharacterLevelModel3 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().characterExp);
			if (userCharacterLevelModel3.fillAmountMinExp != userCharacterLevelModel3.fillAmountMaxExp)
			{
				this.deckCharacterGauge3.fillAmount = (float)(userCharacterLevelModel3.fillAmountExp - userCharacterLevelModel3.fillAmountMinExp) / (float)(userCharacterLevelModel3.fillAmountMaxExp - userCharacterLevelModel3.fillAmountMinExp);
			}
			else if (userCharacterLevelModel3.fillAmountMaxExp == 2147483647)
			{
				this.deckCharacterGauge3.fillAmount = 1f;
			}
			else
			{
				this.deckCharacterGauge3.fillAmount = 0f;
			}
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel4 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4.characterId);
			this.deckCharacter4.spriteName = string.Empty;
			SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel4.characterId, delegate(UIAtlas atlas)
			{
				this.deckCharacter4.atlas = atlas;
				this.deckCharacter4.spriteName = masterCharacterModel4.characterId + "_small";
			});
			this.deckCharacterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel4.type;
			this.beforeLevelLabel4.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4.level.ToString();
			this.afterLevelLabel4.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4.level.ToString();
			UserCharacterListModel.UserCharacterLevelModel userCharacterLevelModel4 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4, 0);
			this.afterUserCharacterLevelModel4 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().characterExp);
			if (userCharacterLevelModel4.fillAmountMinExp != userCharacterLevelModel4.fillAmountMaxExp)
			{
				this.deckCharacterGauge4.fillAmount = (float)(userCharacterLevelModel4.fillAmountExp - userCharacterLevelModel4.fillAmountMinExp) / (float)(userCharacterLevelModel4.fillAmountMaxExp - userCharacterLevelModel4.fillAmountMinExp);
			}
			else if (userCharacterLevelModel4.fillAmountMaxExp == 2147483647)
			{
				this.deckCharacterGauge4.fillAmount = 1f;
			}
			else
			{
				this.deckCharacterGauge4.fillAmount = 0f;
			}
		}

		/// <summary>
		/// Raises each of the four gauges by 0.01 per frame, so a full bar takes 100 frames. Each
		/// slot's target fill comes from its after-model, as in initializeCharacterExp. Until the
		/// running level equals the after-model's nextLevel, the bar fills to 1, then resets to 0
		/// while the level rises by one. Once they match, the bar stops at the target.
		/// </summary>
		private void updateCharacterExp()
		{
			// num is the target fill in the final level; it stays 0 when min equals max and max is
			// not int.MaxValue.
			float num = 0f;
			if (this.afterUserCharacterLevelModel1.fillAmountMinExp != this.afterUserCharacterLevelModel1.fillAmountMaxExp)
			{
				num = (float)(this.afterUserCharacterLevelModel1.fillAmountExp - this.afterUserCharacterLevelModel1.fillAmountMinExp) / (float)(this.afterUserCharacterLevelModel1.fillAmountMaxExp - this.afterUserCharacterLevelModel1.fillAmountMinExp);
			}
			else if (this.afterUserCharacterLevelModel1.fillAmountMaxExp == 2147483647)
			{
				num = 1f;
			}
			// Stop condition: the level held on the model equals the after-model's nextLevel.
			if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1.level == this.afterUserCharacterLevelModel1.nextLevel)
			{
				if (this.deckCharacterGauge1.fillAmount < num)
				{
					this.deckCharacterGauge1.fillAmount += 0.01f;
				}
			}
			else if (this.deckCharacterGauge1.fillAmount < 1f)
			{
				this.deckCharacterGauge1.fillAmount += 0.01f;
			}
			else
			{
				this.deckCharacterGauge1.fillAmount = 0f;
				// This raises the level held by the UserCharacterListModel singleton itself, so
				// later readers of userCharacterQuestResultBeforeModel1 see the raised value.
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1.level++;
				this.afterLevelLabel1.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel1.level.ToString();
			}
			// Slots 2 to 4 repeat the same steps with their own models, gauges and labels.
			float num2 = 0f;
			if (this.afterUserCharacterLevelModel2.fillAmountMinExp != this.afterUserCharacterLevelModel2.fillAmountMaxExp)
			{
				num2 = (float)(this.afterUserCharacterLevelModel2.fillAmountExp - this.afterUserCharacterLevelModel2.fillAmountMinExp) / (float)(this.afterUserCharacterLevelModel2.fillAmountMaxExp - this.afterUserCharacterLevelModel2.fillAmountMinExp);
			}
			else if (this.afterUserCharacterLevelModel2.fillAmountMaxExp == 2147483647)
			{
				num2 = 1f;
			}
			if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2.level == this.afterUserCharacterLevelModel2.nextLevel)
			{
				if (this.deckCharacterGauge2.fillAmount < num2)
				{
					this.deckCharacterGauge2.fillAmount += 0.01f;
				}
			}
			else if (this.deckCharacterGauge2.fillAmount < 1f)
			{
				this.deckCharacterGauge2.fillAmount += 0.01f;
			}
			else
			{
				this.deckCharacterGauge2.fillAmount = 0f;
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2.level++;
				this.afterLevelLabel2.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel2.level.ToString();
			}
			float num3 = 0f;
			if (this.afterUserCharacterLevelModel3.fillAmountMinExp != this.afterUserCharacterLevelModel3.fillAmountMaxExp)
			{
				num3 = (float)(this.afterUserCharacterLevelModel3.fillAmountExp - this.afterUserCharacterLevelModel3.fillAmountMinExp) / (float)(this.afterUserCharacterLevelModel3.fillAmountMaxExp - this.afterUserCharacterLevelModel3.fillAmountMinExp);
			}
			else if (this.afterUserCharacterLevelModel3.fillAmountMaxExp == 2147483647)
			{
				num3 = 1f;
			}
			if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3.level == this.afterUserCharacterLevelModel3.nextLevel)
			{
				if (this.deckCharacterGauge3.fillAmount < num3)
				{
					this.deckCharacterGauge3.fillAmount += 0.01f;
				}
			}
			else if (this.deckCharacterGauge3.fillAmount < 1f)
			{
				this.deckCharacterGauge3.fillAmount += 0.01f;
			}
			else
			{
				this.deckCharacterGauge3.fillAmount = 0f;
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3.level++;
				this.afterLevelLabel3.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel3.level.ToString();
			}
			float num4 = 0f;
			if (this.afterUserCharacterLevelModel4.fillAmountMinExp != this.afterUserCharacterLevelModel4.fillAmountMaxExp)
			{
				num4 = (float)(this.afterUserCharacterLevelModel4.fillAmountExp - this.afterUserCharacterLevelModel4.fillAmountMinExp) / (float)(this.afterUserCharacterLevelModel4.fillAmountMaxExp - this.afterUserCharacterLevelModel4.fillAmountMinExp);
			}
			else if (this.afterUserCharacterLevelModel4.fillAmountMaxExp == 2147483647)
			{
				num4 = 1f;
			}
			if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4.level == this.afterUserCharacterLevelModel4.nextLevel)
			{
				if (this.deckCharacterGauge4.fillAmount < num4)
				{
					this.deckCharacterGauge4.fillAmount += 0.01f;
				}
			}
			else if (this.deckCharacterGauge4.fillAmount < 1f)
			{
				this.deckCharacterGauge4.fillAmount += 0.01f;
			}
			else
			{
				this.deckCharacterGauge4.fillAmount = 0f;
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4.level++;
				this.afterLevelLabel4.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterQuestResultBeforeModel4.level.ToString();
			}
		}

		/// <summary>
		/// Hides the item, marker and character panels, parks the items panel at x = -1000, and
		/// sets the marker count to the quest's difficulty before filling the character slots.
		/// </summary>
		private void initializeItems()
		{
			this.itemObjects.SetActive(false);
			this.markerObject.SetActive(false);
			this.charactersObject.SetActive(false);
			this.itemObjects.transform.localPosition = new Vector3(-1000f, this.itemObjects.transform.localPosition.y, 1f);
			this.markerLabel.text = "× " + SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty;
			this.setCharacters();
		}

		/// <summary>
		/// Fills the gained-character slots from GetQuestResultList.
		/// </summary>
		private void setCharacters()
		{
			// An empty result list blanks the label; the panel itself appears only in
			// CharacterStart, which OnPress skips when the list is empty.
			if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetQuestResultList().Count == 0)
			{
				this.characterGetLabel.text = string.Empty;
			}
			// All ten slots are hidden first, so slots past the list's length stay hidden.
			this.characterObject1.SetActive(false);
			this.characterObject2.SetActive(false);
			this.characterObject3.SetActive(false);
			this.characterObject4.SetActive(false);
			this.characterObject5.SetActive(false);
			this.characterObject6.SetActive(false);
			this.characterObject7.SetActive(false);
			this.characterObject8.SetActive(false);
			this.characterObject9.SetActive(false);
			this.characterObject10.SetActive(false);
			if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetQuestResultList().Count > 0)
			{
				// num is the 1-based slot number; each entry fills the slot with the same number,
				// and entries past the tenth match no branch and are not shown.
				int num = 1;
				foreach (UserCharacterListModel.UserCharacterModel current in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetQuestResultList().Values)
				{
					if (num == 1)
					{
						// The id is copied into a local inside the branch, so the download
						// callback that runs later uses this entry's id.
						int characterId = current.characterId;
						this.character1.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas)
						{
							this.character1.atlas = atlas;
							this.character1.spriteName = characterId + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId);
						this.characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
						this.characterObject1.SetActive(true);
					}
					if (num == 2)
					{
						int characterId2 = current.characterId;
						this.character2.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId2, delegate(UIAtlas atlas)
						{
							this.character2.atlas = atlas;
							this.character2.spriteName = characterId2 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId2);
						this.characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel2.type;
						this.characterObject2.SetActive(true);
					}
					if (num == 3)
					{
						int characterId3 = current.characterId;
						this.character3.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId3, delegate(UIAtlas atlas)
						{
							this.character3.atlas = atlas;
							this.character3.spriteName = characterId3 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel3 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId3);
						this.characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel3.type;
						this.characterObject3.SetActive(true);
					}
					if (num == 4)
					{
						int characterId4 = current.characterId;
						this.character4.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId4, delegate(UIAtlas atlas)
						{
							this.character4.atlas = atlas;
							this.character4.spriteName = characterId4 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel4 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId4);
						this.characterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel4.type;
						this.characterObject4.SetActive(true);
					}
					if (num == 5)
					{
						int characterId5 = current.characterId;
						this.character5.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId5, delegate(UIAtlas atlas)
						{
							this.character5.atlas = atlas;
							this.character5.spriteName = characterId5 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel5 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId5);
						this.characterType5.spriteName = "CharacterTypeFrame_" + masterCharacterModel5.type;
						this.characterObject5.SetActive(true);
					}
					if (num == 6)
					{
						int characterId6 = current.characterId;
						this.character6.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId6, delegate(UIAtlas atlas)
						{
							this.character6.atlas = atlas;
							this.character6.spriteName = characterId6 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel6 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId6);
						this.characterType6.spriteName = "CharacterTypeFrame_" + masterCharacterModel6.type;
						this.characterObject6.SetActive(true);
					}
					if (num == 7)
					{
						int characterId7 = current.characterId;
						this.character7.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId7, delegate(UIAtlas atlas)
						{
							this.character7.atlas = atlas;
							this.character7.spriteName = characterId7 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel7 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId7);
						this.characterType7.spriteName = "CharacterTypeFrame_" + masterCharacterModel7.type;
						this.characterObject7.SetActive(true);
					}
					if (num == 8)
					{
						int characterId8 = current.characterId;
						this.character8.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId8, delegate(UIAtlas atlas)
						{
							this.character8.atlas = atlas;
							this.character8.spriteName = characterId8 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel8 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId8);
						this.characterType8.spriteName = "CharacterTypeFrame_" + masterCharacterModel8.type;
						this.characterObject8.SetActive(true);
					}
					if (num == 9)
					{
						int characterId9 = current.characterId;
						this.character9.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId9, delegate(UIAtlas atlas)
						{
							this.character9.atlas = atlas;
							this.character9.spriteName = characterId9 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel9 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId9);
						this.characterType9.spriteName = "CharacterTypeFrame_" + masterCharacterModel9.type;
						this.characterObject9.SetActive(true);
					}
					if (num == 10)
					{
						int characterId10 = current.characterId;
						this.character10.spriteName = string.Empty;
						SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId10, delegate(UIAtlas atlas)
						{
							this.character10.atlas = atlas;
							this.character10.spriteName = characterId10 + "_small";
						});
						MasterCharacterListModel.MasterCharacterModel masterCharacterModel10 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId10);
						this.characterType10.spriteName = "CharacterTypeFrame_" + masterCharacterModel10.type;
						this.characterObject10.SetActive(true);
					}
					num++;
				}
			}
		}

		/// <summary>
		/// Tap handler for the steps that wait for input; in any other step it does nothing.
		/// TravelTimeRecord and MarkerStart first snap their panel to x = 0, so a tap during the
		/// slide still leaves the panel in place.
		/// </summary>
		public void OnPress()
		{
			if (this.questResultSubState == QuestResultSubState.RankingPointAnimationEnd)
			{
				// Starts turning the ranking rewards into dialogs.
				this.questResultSubState = QuestResultSubState.RankingReward;
			}
			else if (this.questResultSubState == QuestResultSubState.TravelTimeRecord)
			{
				this.timeRecordObject.transform.localPosition = new Vector3(0f, this.timeRecordObject.transform.localPosition.y, 1f);
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("list");
				this.questResultSubState = QuestResultSubState.TravelTimeRecordEnd;
			}
			else if (this.questResultSubState == QuestResultSubState.CharacterExp)
			{
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("list");
				// Ends the gauge animation wherever the bars stand and slides the panel out.
				this.questResultSubState = QuestResultSubState.CharacterExpEnd;
			}
			else if (this.questResultSubState == QuestResultSubState.MarkerStart)
			{
				this.itemObjects.transform.localPosition = new Vector3(0f, this.itemObjects.transform.localPosition.y, 1f);
				// The characters panel appears only when the quest gave characters; otherwise the
				// flow goes straight to the daily bonus.
				if (0 < SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetQuestResultList().Count)
				{
					this.questResultSubState = QuestResultSubState.CharacterStart;
				}
				else
				{
					this.questResultSubState = QuestResultSubState.DayFirstClear;
				}
			}
			else if (this.questResultSubState == QuestResultSubState.CharacterStart)
			{
				this.questResultSubState = QuestResultSubState.DayFirstClear;
			}
			else if (this.questResultSubState == QuestResultSubState.End)
			{
				// Switching to Wait first makes further taps during the scene change do nothing.
				this.questResultSubState = QuestResultSubState.Wait;
				if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
				{
					SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(true);
					SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
				}
				else if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
				{
					// Clears the stocked travel, so later screens see travelId 0, and shows the
					// loading overlay while connectToHome runs.
					SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel = default(MasterTravelListModel.MasterTravelModel);
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
					base.StartCoroutine(this.connectToHome());
				}
				else
				{
					// Plain quests return to the QuestGod scene with a 0.5 s fade.
					SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.QuestGod, 0.5f);
				}
			}
		}

		/// <summary>
		/// Posts a home_start request with the device latitude and longitude. Each coordinate is
		/// formatted with the invariant culture, so the decimal separator is '.' in every locale,
		/// then passed through Model.EncryptRJ256. After the request ends, the success and resend
		/// callbacks are set on Model before ParseResponse receives the response text.
		/// </summary>
		private IEnumerator connectToHome()
		{
			WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("home_start");
			wwwForm.AddField("latitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
			wwwForm.AddField("longitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
			WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
			yield return www;
			// Success path: parses the JSON with MiniJSON, copies one optional string key into
			// GameController when it is present, hides the loading overlay and fades to Home.
			SingletonMonoBehaviour<Model>.Instance.callback = delegate()
			{
				Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
				if (dictionary.ContainsKey("review_version"))
				{
					SingletonMonoBehaviour<GameController>.Instance.ReviewVersion = (string)dictionary["review_version"];
				}
				SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Home, 0.5f);
			};
			// A resend starts this whole coroutine again, so the form is rebuilt with fresh
			// coordinates.
			SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
			{
				base.StartCoroutine(this.connectToHome());
			};
			SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
			yield break;
		}

		/// <summary>
		/// Asks Unity to unload assets that nothing references any more once the result screen is
		/// destroyed.
		/// </summary>
		private void OnDestroy()
		{
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Steps of the result flow. Update and OnPress pick the next step directly, so the numeric
		/// order of the values does not drive the flow.
		/// </summary>
		public enum QuestResultSubState
		{
			Wait					= 0,
			FirstClear				= 1,
			TravelFirstClear		= 2,
			RankUp					= 3,
			ExpUpAnimation			= 4,
			ExpUpEnd				= 5,
			ScoreStart				= 6,
			ScoreAnimation			= 7,
			RankingPointStart		= 8,
			RankingPointAnimation	= 9,
			RankingPointAnimationEnd= 10,
			RankingReward			= 11,
			RankingRewardDialog		= 12,
			RankingEnd				= 13,
			TravelTimeRecord		= 14,
			TravelTimeRecordEnd		= 15,
			CharacterExpStart		= 16,
			CharacterExp			= 17,
			CharacterExpEnd			= 18,
			MarkerStart				= 19,
			CharacterStart			= 20,
			DayFirstClear			= 21,
			End						= 22,
		}
	}
