/*
 * Shows a confirmation popup for the quest currently stocked in shared singleton models, and lets
 * the player start it or back out. Start reads the stocked location, quest, ranking, travel and
 * combo-challenge models and fills the serialized labels, sprites, textures and group objects;
 * ranking maps, combo challenges and travel each hide or replace parts of the normal display.
 * Update keeps the stamina cost colored against the header's current stamina. OkButtonEvent either
 * opens a dialog, sometimes leading to a crystal-for-stamina request in connectStamina, or hands
 * off to the deck popup and destroys itself. BackButtonEvent clears the stocked travel and
 * combo-challenge models and restores the screen underneath.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Popup controller registered as a SingletonMonoBehaviour, so other code reaches the live popup
/// through Instance.
/// </summary>
public class StateQuestConfirm : SingletonMonoBehaviour<StateQuestConfirm>
{
    [SerializeField]
    public Animation animations;
    [SerializeField]
    public UILabel locationName;
    [SerializeField]
    public UILabel questName;
    [SerializeField]
    public UITexture locationTexture;
    [SerializeField]
    public GameObject schedule;
    [SerializeField]
    public UILabel scheduleOpenLabel;
    [SerializeField]
    public UILabel scheduleCloseLabel;
    [SerializeField]
    public GameObject newSprite;
    [SerializeField]
    public UISprite bossCharacter;
    [SerializeField]
    public UISprite bossType;
    [SerializeField]
    public UILabel difficultyLabel;
    [SerializeField]
    public UILabel staminaLabel;
    [SerializeField]
    public GameObject weatherSunny;
    [SerializeField]
    public GameObject weatherCloudy;
    [SerializeField]
    public GameObject weatherRainy;
    [SerializeField]
    public GameObject weatherSnowy;
    [SerializeField]
    public GameObject timeZoneMorning;
    [SerializeField]
    public GameObject timeZoneEvening;
    [SerializeField]
    public GameObject timeZoneNight;
    [SerializeField]
    public GameObject hiScoreObjects;
    [SerializeField]
    public GameObject timeRecordObjects;
    [SerializeField]
    public UILabel timeRecordLabel;
    [SerializeField]
    public GameObject firstRewardObjects;
    [SerializeField]
    private GameObject stamp;
    [SerializeField]
    public GameObject character;
    [SerializeField]
    private UISprite characterImage;
    [SerializeField]
    private UISprite characterType;
    [SerializeField]
    private GameObject crystal;
    [SerializeField]
    private GameObject point;
    [SerializeField]
    private GameObject marker;
    [SerializeField]
    private GameObject title;
    [SerializeField]
    private UILabel titleLabel;
    [SerializeField]
    private GameObject searchTicket;
    [SerializeField]
    private UITexture searchTicketImage;
    [SerializeField]
    private UILabel amountLabel;
    [SerializeField]
    public GameObject eggObjects;
    [SerializeField]
    public GameObject godObjects;
    [SerializeField]
    public UILabel maxScore;
    [SerializeField]
    public UILabel godNameLabel;
    [SerializeField]
    public UILabel godDayLabel;
    [SerializeField]
    public UILabel godRewardSecondLabel;
    [SerializeField]
    public UILabel godScoreLabel;
    [SerializeField]
    public GameObject nextButton;
    [SerializeField]
    public GameObject backButton;
    [SerializeField]
    public GameObject rankingObjects;
    [SerializeField]
    public UILabel areaLabel;
    [SerializeField]
    public UILabel prefecturesLabel;
    [SerializeField]
    public GameObject comboChallengeObjects;
    /// <summary>
    /// Player's record for this location and quest, filled by setHiScore; a questId of 0 means the
    /// player has no record yet.
    /// </summary>
    private Garveto.UserQuestListModel.UserQuestModel userQuestModel;
    /// <summary>
    /// Read in Start by setCharacter and passed on to the deck popup in OkButtonEvent, so whoever
    /// instantiates this popup has to set it before Start runs.
    /// </summary>
    public int characterId;
    /// <summary>
    /// Stamina cost shown and checked by this popup. It comes from the stocked quest, or from the
    /// ranking quest when Start finds a matching one.
    /// </summary>
    private int stamina;
    /// <summary>
    /// Latch against repeated OK presses: set on the first press and cleared only by the callbacks
    /// of the dialogs that OkButtonEvent or connectStamina open.
    /// </summary>
    private bool onButtonPress;

    public void Awake()
    {
        // Destroys any second copy, so Instance keeps pointing at the first popup.
        if (this != SingletonMonoBehaviour<StateQuestConfirm>.Instance)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    private void Start()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
        // The location name gets a suffix so it reads as a lead-in to the quest name. During
        // travel the travel model's location name replaces it.
        locationName.text = SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().name + "の";
        if (SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
        {
            locationName.text = SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.locationName + "の";
        }
        questName.text = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().name;
        stamina = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().stamina;
        // On ranking maps the quest is looked up by ranking id and the stocked quest's difficulty.
        // A result with rankingId 0 means no match, and the ordinary quest's name and stamina stay
        // in place.
        if (SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap)
        {
            Garveto.MasterRankingQuestListModel.MasterRankingQuestModel masterRankingQuestModel = SingletonMonoBehaviour<Garveto.MasterRankingQuestListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.stockMasterRankingModel.rankingId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().difficulty);
            if (masterRankingQuestModel.rankingId != 0)
            {
                // A matched ranking quest is stored as the stock on its list model, and its own
                // quest name and stamina replace the stocked quest's.
                SingletonMonoBehaviour<Garveto.MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel = masterRankingQuestModel;
                questName.text = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.Get(masterRankingQuestModel.questId).name;
                stamina = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.Get(masterRankingQuestModel.questId).stamina;
            }
        }
        // Called once here so the label has text before the first Update call.
        setStaminaColor();
        // The street-view image arrives through the callback, so locationTexture stays unchanged
        // until the download finishes.
        SingletonMonoBehaviour<GoogleMapManager>.Instance.SetGoogleMap(GoogleMapManager.MapType.StreetView, SingletonMonoBehaviour<GoogleMapManager>.Instance.defaultPitch, delegate(Texture texture)
        {
            locationTexture.mainTexture = texture;
        });
        difficultyLabel.text = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().difficulty.ToString();
        // Order matters. setGod runs after setHiScore and decides whether hiScoreObjects stays
        // visible, and setTutorial runs last, after the tutorial values that setGod writes into
        // the master labels.
        setSchedule();
        setHiScore();
        setCondition();
        setCharacter();
        setGod();
        setRanking();
        setTimeRecord();
        // The combo-challenge group is visible only while a combo challenge is stocked, that is,
        // while its id is nonzero.
        comboChallengeObjects.SetActive(SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0);
        // When the map's tutorialProgress equals 2, guide steps are queued on top of the filled
        // popup.
        if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).tutorialProgress == 2)
        {
            setTutorial();
        }
    }

    private void Update()
    {
        setStaminaColor();
    }

    /// <summary>
    /// A quest closeAt of 0 is the case where the quest itself has no schedule. The block then
    /// stays hidden unless a ranking map or combo challenge supplies dates. If both apply, the
    /// combo challenge writes second, so its dates are the ones shown.
    /// </summary>
    private void setSchedule()
    {
        if (SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().closeAt == 0L)
        {
            schedule.SetActive(false);
            scheduleOpenLabel.text = string.Empty;
            scheduleCloseLabel.text = string.Empty;
            if (SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap)
            {
                schedule.SetActive(true);
                // Unix times are converted by TimeUtil and formatted as month, day and
                // hours:minutes.
                scheduleOpenLabel.text = TimeUtil.UnixTimeToDateTime(SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.stockMasterRankingModel.openAt).ToString("M月d日 HH:mm");
                scheduleCloseLabel.text = TimeUtil.UnixTimeToDateTime(SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.stockMasterRankingModel.closeAt).ToString("M月d日 HH:mm");
            }
            if (SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0)
            {
                schedule.SetActive(true);
                scheduleOpenLabel.text = TimeUtil.UnixTimeToDateTime(SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.openAt).ToString("M月d日 HH:mm");
                scheduleCloseLabel.text = TimeUtil.UnixTimeToDateTime(SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.closeAt).ToString("M月d日 HH:mm");
            }
        }
        else
        {
            // A quest with its own closeAt always shows its own open and close times, whatever
            // ranking or combo state is stocked.
            schedule.SetActive(true);
            scheduleOpenLabel.text = TimeUtil.UnixTimeToDateTime(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().openAt).ToString("M月d日 HH:mm");
            scheduleCloseLabel.text = TimeUtil.UnixTimeToDateTime(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().closeAt).ToString("M月d日 HH:mm");
        }
    }

    /// <summary>
    /// Wraps the cost in NGUI color markup: the first color when the header's current stamina is
    /// below the cost (for example stamina 3 and cost 5), the second otherwise. Update calls this
    /// every frame, so the color changes as soon as stamina recovers.
    /// </summary>
    private void setStaminaColor()
    {
        if (SingletonMonoBehaviour<StateHeader>.Instance.stamina < stamina)
        {
            staminaLabel.text = string.Format("[CD5962]{0}[-]", stamina);
        }
        else
        {
            staminaLabel.text = string.Format("[2E2210]{0}[-]", stamina);
        }
    }

    /// <summary>
    /// Hides the back button so the tutorial cannot be left from here, creates the guide popup if
    /// there is none, and queues four guide steps.
    /// </summary>
    private void setTutorial()
    {
        backButton.SetActive(false);
        // Guide steps read StateGuide.Instance.positionZ, so the guide prefab must exist before
        // any of the steps are built.
        if (SingletonMonoBehaviour<StateGuide>.Instance == null)
        {
            UnityEngine.Object.Instantiate(Resources.Load("UIGuide"));
        }
        StateGuide.GuideModel guideModel = new StateGuide.GuideModel();
        // Each step sets a highlight position and scale at the guide's depth, a message position
        // and a message, and Enqueue is called after each set of changes.
        guideModel.pointPosition = new Vector3(0f, -6f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
        guideModel.pointScale = new Vector3(100f, 1.7f, 1f);
        guideModel.messagePosition = StateGuide.MessagePosition.Under;
        guideModel.message = "キャラクターがいる\n場所の情報だよ！";
        StateGuide.GuideQueue.Enqueue(guideModel);
        guideModel.pointPosition = new Vector3(0f, -325f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
        guideModel.pointScale = new Vector3(100f, 0.5f, 1f);
        guideModel.messagePosition = StateGuide.MessagePosition.Upper;
        guideModel.message = "場所にはマスターが\nいることもあるよ！";
        StateGuide.GuideQueue.Enqueue(guideModel);
        // This step changes only the message, so it keeps the position, scale and placement of the
        // step before it.
        guideModel.message = "マスターは\nこの場所のぬしなんだ";
        StateGuide.GuideQueue.Enqueue(guideModel);
        guideModel.pointPosition = new Vector3(0f, -450f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
        guideModel.pointScale = new Vector3(100f, 0.4f, 1f);
        guideModel.messagePosition = StateGuide.MessagePosition.Upper;
        guideModel.message = "この場所に\nおでかけしてみよう！";
        // The last step's callback raises the depth of every label and sprite under nextButton by
        // 300, for example from 10 to 310, so NGUI draws the button above widgets with lower
        // depth.
        guideModel.callback = delegate
        {
            UILabel[] componentsInChildren = nextButton.GetComponentsInChildren<UILabel>();
            foreach (UILabel uilabel in componentsInChildren)
            {
                uilabel.depth += 300;
            }
            UISprite[] componentsInChildren2 = nextButton.GetComponentsInChildren<UISprite>();
            foreach (UISprite uisprite in componentsInChildren2)
            {
                uisprite.depth += 300;
            }
        };
        StateGuide.GuideQueue.Enqueue(guideModel);
    }

    /// <summary>
    /// Looks up the player's record by the stocked location id and quest id. With a record, the
    /// best total score is shown and the new marker is hidden; without one (questId 0), the marker
    /// shows with placeholder text.
    /// </summary>
    private void setHiScore()
    {
        userQuestModel = SingletonMonoBehaviour<Garveto.UserQuestListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId);
        if (userQuestModel.questId != 0)
        {
            newSprite.SetActive(false);
            maxScore.text = userQuestModel.totalHiScore.ToString();
        }
        else
        {
            newSprite.SetActive(true);
            maxScore.text = "なし";
        }
        // Ranking maps, combo challenges and travel each hide the new marker, whatever the record
        // lookup found.
        if (SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap)
        {
            newSprite.SetActive(false);
        }
        if (SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0)
        {
            newSprite.SetActive(false);
        }
        if (SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
        {
            newSprite.SetActive(false);
        }
    }

    /// <summary>
    /// Each weather and time-of-day icon is shown exactly when the matching flag on the stocked
    /// quest is true.
    /// </summary>
    private void setCondition()
    {
        weatherSunny.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().weatherSunny);
        weatherCloudy.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().weatherCloudy);
        weatherRainy.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().weatherRainy);
        weatherSnowy.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().weatherSnowy);
        timeZoneMorning.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().timeZoneMorning);
        timeZoneEvening.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().timeZoneEvening);
        timeZoneNight.SetActive(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().timeZoneNight);
    }

    /// <summary>
    /// Clears the sprite name first, so nothing from an earlier atlas shows while the large
    /// character atlas loads. The callback then sets the atlas, the sprite "&lt;id&gt;_big" (id 12
    /// gives "12_big") and the type icon named from the master character's type.
    /// </summary>
    private void setCharacter()
    {
        Garveto.MasterCharacterListModel.MasterCharacterModel master = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(characterId);
        bossCharacter.spriteName = string.Empty;
        SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterBig(characterId, delegate(UIAtlas atlas)
        {
            bossCharacter.atlas = atlas;
            bossCharacter.spriteName = characterId + "_big";
            bossType.spriteName = "TypeIcon_" + master.type;
        });
    }

    /// <summary>
    /// Ranking maps, combo challenges and travel each hide the egg, hi-score and master groups and
    /// return early, so none of the master labels are written in those modes.
    /// </summary>
    private void setGod()
    {
        if (SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap)
        {
            eggObjects.SetActive(false);
            hiScoreObjects.SetActive(false);
            godObjects.SetActive(false);
            return;
        }
        if (SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0)
        {
            eggObjects.SetActive(false);
            hiScoreObjects.SetActive(false);
            godObjects.SetActive(false);
            return;
        }
        if (SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
        {
            eggObjects.SetActive(false);
            hiScoreObjects.SetActive(false);
            godObjects.SetActive(false);
            return;
        }
        eggObjects.SetActive(true);
        hiScoreObjects.SetActive(true);
        godObjects.SetActive(true);
        godRewardSecondLabel.text = TimeUtil.GetGodRewardTime(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().godRewardSecond);
        // The quest's master is looked up by location and quest id. A locationId of 0 means no
        // master, and placeholder texts fill the three labels.
        Garveto.QuestGodListModel.QuestGodModel questGodModel = SingletonMonoBehaviour<Garveto.QuestGodListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId);
        if (questGodModel.locationId == 0)
        {
            godNameLabel.text = "マスター不在";
            godDayLabel.text = "-----";
            godScoreLabel.text = "-----";
        }
        else
        {
            Garveto.UserGodListModel.UserGodModel usermodel = SingletonMonoBehaviour<Garveto.UserGodListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId);
            // A user master record with locationId 0 means the player is not the master here, so
            // the quest master's own name is shown, with a fallback for an empty name.
            if (usermodel.locationId == 0)
            {
                if (string.IsNullOrEmpty(questGodModel.name))
                {
                    godNameLabel.text = "No Name";
                }
                else
                {
                    godNameLabel.text = questGodModel.name;
                }
                godDayLabel.text = TimeUtil.UnixTimeToDateTime(questGodModel.lastUpdatedAt).ToString("M月d日") + "から";
                godScoreLabel.text = questGodModel.totalScore.ToString();
            }
            else
            {
                // Otherwise the player holds this spot, and the player's map name is shown. The
                // date and score still come from questGodModel in both branches.
                Garveto.UserMapModel.MapModel mapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false);
                if (string.IsNullOrEmpty(mapModel.name))
                {
                    godNameLabel.text = "No Name";
                }
                else
                {
                    godNameLabel.text = mapModel.name;
                }
                godDayLabel.text = TimeUtil.UnixTimeToDateTime(questGodModel.lastUpdatedAt).ToString("M月d日") + "から";
                godScoreLabel.text = questGodModel.totalScore.ToString();
            }
        }
        // In the tutorial, fixed values overwrite whatever the branches above wrote: a fixed name,
        // today's date and a fixed score.
        if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).tutorialProgress == 2)
        {
            godNameLabel.text = "チュートリアルマスター";
            godDayLabel.text = TimeUtil.UnixTimeToDateTime(TimeUtil.GetUnixTimeNow()).ToString("M月d日") + "から";
            godScoreLabel.text = "998";
        }
    }

    /// <summary>
    /// Outside ranking maps the group is hidden and the area and prefecture labels are cleared. On
    /// ranking maps both names are looked up from the stocked ranking's areaId and prefecturesId.
    /// </summary>
    private void setRanking()
    {
        if (!SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap)
        {
            rankingObjects.SetActive(false);
            areaLabel.text = string.Empty;
            prefecturesLabel.text = string.Empty;
            return;
        }
        rankingObjects.SetActive(true);
        areaLabel.text = SingletonMonoBehaviour<Garveto.MasterAreaListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.stockMasterRankingModel.areaId).name;
        prefecturesLabel.text = SingletonMonoBehaviour<Garveto.MasterPrefecturesListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.stockMasterRankingModel.prefecturesId).name;
    }

    /// <summary>
    /// Only travel (nonzero travelId) shows the time record. A missing user travel record (travelId
    /// 0) shows a placeholder; otherwise TimeUtil formats the stored clearTime.
    /// </summary>
    private void setTimeRecord()
    {
        if (SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId == 0)
        {
            timeRecordObjects.SetActive(false);
            return;
        }
        timeRecordObjects.SetActive(true);
        Garveto.UserTravelListModel.UserTravelModel userTravelModel = SingletonMonoBehaviour<Garveto.UserTravelListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId);
        if (userTravelModel.travelId == 0)
        {
            timeRecordLabel.text = "-- : --";
        }
        else
        {
            timeRecordLabel.text = TimeUtil.GetProgressTime(userTravelModel.clearTime);
        }
        // The first-clear reward group starts hidden and is shown only when the quest names a
        // firstClearItemId. The stamp appears once the player has a clear record.
        firstRewardObjects.SetActive(false);
        if (SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().firstClearItemId != 0)
        {
            firstRewardObjects.SetActive(true);
            stamp.SetActive(userTravelModel.travelId != 0);
            Garveto.MasterItemListModel.MasterItemModel master = SingletonMonoBehaviour<Garveto.MasterItemListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().firstClearItemId);
            // The item's type picks which reward object is activated. Types 1 and 6 show no
            // amount, types 2 to 5 show "× amount", and any other type activates none of them and
            // leaves amountLabel unchanged.
            if (master.type == 1)
            {
                character.SetActive(true);
                // As in setCharacter, the sprite is blanked until the small atlas arrives, then
                // named "<value>_small". The frame sprite uses the master character's type.
                characterImage.spriteName = string.Empty;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(master.value, delegate(UIAtlas atlas)
                {
                    characterImage.atlas = atlas;
                    characterImage.spriteName = master.value + "_small";
                });
                Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(master.value);
                characterType.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                amountLabel.text = string.Empty;
                return;
            }
            if (master.type == 2)
            {
                crystal.SetActive(true);
                amountLabel.text = "× " + master.amount.ToString();
                return;
            }
            if (master.type == 3)
            {
                point.SetActive(true);
                amountLabel.text = "× " + master.amount.ToString();
                return;
            }
            if (master.type == 4)
            {
                marker.SetActive(true);
                amountLabel.text = "× " + master.amount.ToString();
                return;
            }
            if (master.type == 5)
            {
                // The texture is cleared before the download, so no earlier ticket image shows
                // while it loads.
                searchTicketImage.mainTexture = null;
                SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetSearchTicket(master.value, delegate(Texture texture)
                {
                    searchTicketImage.mainTexture = texture;
                });
                searchTicket.SetActive(true);
                amountLabel.text = "× " + master.amount.ToString();
                return;
            }
            if (master.type == 6)
            {
                title.SetActive(true);
                Garveto.MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<Garveto.MasterTitleListModel>.Instance.Get(master.value);
                titleLabel.text = masterTitleModel.name;
                amountLabel.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Checks the quest cost against maximum stamina first, because recovery cannot help there.
    /// With max 20 and cost 25 only the rank-up dialog opens. If the cost fits the maximum but not
    /// the current stamina, a dialog offers recovery; otherwise the deck popup opens.
    /// </summary>
    public void OkButtonEvent()
    {
        if (onButtonPress)
        {
            return;
        }
        onButtonPress = true;
        if (SingletonMonoBehaviour<StateHeader>.Instance.maxStamina < stamina)
        {
            UnityEngine.Object.Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "おでかけでランクを上げて\nスタミナ最大値を増やそう！";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                onButtonPress = false;
            };
            return;
        }
        if (SingletonMonoBehaviour<StateHeader>.Instance.stamina < stamina)
        {
            // Paid and free crystals are added together, so either kind allows the recovery offer.
            if (0 < SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).crystal + SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).crystalFree)
            {
                UnityEngine.Object.Instantiate(Resources.Load("UIDialogYesNo"));
                // The message shows current stamina and then maximum stamina, the value that
                // recovery restores.
                SingletonMonoBehaviour<StateDialogYesNo>.Instance.message.text = string.Concat(new object[]
                {
                    "クリスタル１個で\nスタミナを回復する？\n\n",
                    SingletonMonoBehaviour<StateHeader>.Instance.stamina,
                    " → ",
                    SingletonMonoBehaviour<StateHeader>.Instance.maxStamina
                });
                // Yes turns on the loading overlay and starts the server request. onButtonPress
                // stays set until the success dialog after the request is closed.
                SingletonMonoBehaviour<StateDialogYesNo>.Instance.yesCallback = delegate()
                {
                    SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
                    base.StartCoroutine(connectStamina());
                };
                SingletonMonoBehaviour<StateDialogYesNo>.Instance.noCallback = delegate()
                {
                    onButtonPress = false;
                };
            }
            else
            {
                UnityEngine.Object.Instantiate(Resources.Load("UIDialog"));
                SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルがあるとスタミナを回復できるよ！\nおみせで手に入れよう！";
                SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
                {
                    onButtonPress = false;
                };
            }
            return;
        }
        // With enough stamina the deck popup takes over, receives characterId, and this popup
        // destroys itself. onButtonPress is never reset on this path, because the object goes
        // away.
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        StateQuestConfirmDeck component = (UnityEngine.Object.Instantiate(Resources.Load("UIQuestConfirmDeck")) as GameObject).GetComponent<StateQuestConfirmDeck>();
        component.characterId = characterId;
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Hands control back to whichever screen is active: the map becomes tappable again, or the
    /// combo-challenge screen resets its press flag and refreshes its location.
    /// </summary>
    public void BackButtonEvent()
    {
        if (SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Map)
        {
            SingletonMonoBehaviour<StateMap>.Instance.isTappable = true;
        }
        else if (SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.ComboChallenge)
        {
            SingletonMonoBehaviour<StateComboChallenge>.Instance.onPress = false;
            SingletonMonoBehaviour<StateComboChallenge>.Instance.SetLocation();
        }
        // Resets the stocked combo-challenge and travel models to their defaults, whose ids are 0,
        // so the next popup does not treat the quest as a combo challenge or a travel.
        SingletonMonoBehaviour<Garveto.MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel = default(Garveto.MasterComboChallengeListModel.MasterComboChallengeModel);
        SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = false;
        // The home bar's web view is shown again only outside ranking maps and only if a home bar
        // exists.
        if (!SingletonMonoBehaviour<Garveto.MasterRankingListModel>.Instance.IsRankingMap && SingletonMonoBehaviour<StateHomeBar>.Instance != null)
        {
            SingletonMonoBehaviour<StateHomeBar>.Instance.webViewObject.SetVisibility(true);
        }
        SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel = default(Garveto.MasterTravelListModel.MasterTravelModel);
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // Only plays the closing animation here; this method does not destroy the popup.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    /// <summary>
    /// Turns on the loading overlay before the request; the overlay is turned off only in
    /// connectRanking's success callback.
    /// </summary>
    public void RankingButtonEvent()
    {
        SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
        base.StartCoroutine(connectRanking());
    }

    /// <summary>
    /// Posts the stamina_save action using the common form and waits for the response.
    /// Model.callback and resendCallback are assigned before ParseResponse, so both are in place
    /// when the response is handled.
    /// </summary>
    private IEnumerator connectStamina()
    {
        WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("stamina_save");
        WWW www = new WWW("https://game-api.example/lm/end_point.php", form);
        yield return www;
        SingletonMonoBehaviour<Model>.Instance.callback = delegate()
        {
            // On success the loading overlay is cleared and a confirmation dialog opens. Closing
            // it clears onButtonPress, so OK can be pressed again with the recovered stamina.
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            UnityEngine.Object.Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "スタミナ回復！";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                onButtonPress = false;
            };
        };
        SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
        {
            // A resend starts a fresh coroutine, which builds a new form and request.
            base.StartCoroutine(connectStamina());
        };
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
        yield break;
    }

    /// <summary>
    /// Same request pattern as connectStamina with the ranking_start action. On success it fades
    /// into the Ranking state over 0.5 seconds and plays the closing animation.
    /// </summary>
    private IEnumerator connectRanking()
    {
        WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("ranking_start");
        WWW www = new WWW("https://game-api.example/lm/end_point.php", form);
        yield return www;
        SingletonMonoBehaviour<Model>.Instance.callback = delegate()
        {
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Ranking, 0.5f);
            animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
        };
        SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
        {
            base.StartCoroutine(connectRanking());
        };
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
        yield break;
    }

    /// <summary>
    /// Destroys this popup's GameObject, which in turn triggers OnDestroy.
    /// </summary>
    private void destroy()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Once the popup is gone, unloads assets nothing references any more, such as textures that
    /// only this popup used.
    /// </summary>
    private void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }
}
