/*
 * Shows the combo challenge that is currently in schedule and the player's result for it, plots
 * the run's start and finish points on a map, and opens the quest, reward list or help screens.
 * Start reads the in-schedule master record and stops with a return-to-map dialog when its id is
 * 0; otherwise it fills the labels from the user record and calls SetLocation. SetLocation
 * positions the start and finish markers from stored coordinates, and when both exist Update
 * slides the trail marker from start to finish, once per second. The three button handlers share
 * the onPress flag, so a press is ignored until a dialog callback clears it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Garveto;

/// <summary>
/// Scene singleton for the combo challenge screen; other objects reach it through
/// SingletonMonoBehaviour&lt;StateComboChallenge&gt;.Instance.
/// </summary>
public class StateComboChallenge : SingletonMonoBehaviour<StateComboChallenge>
{
    [SerializeField]
    UILabel scheduleOpenLabel; // スケジュール開始テキスト

    [SerializeField]
    UILabel scheduleCloseLabel; // スケジュール終了テキスト

    [SerializeField]
    UILabel comboLabel;

    [SerializeField]
    UILabel distanceLabel;

    [SerializeField]
    GameObject startEffect;

    [SerializeField]
    GameObject finishEffect;

    [SerializeField]
    GameObject trailEffect;

    [SerializeField]
    TrailRenderer trailRenderer;

    [SerializeField]
    UISprite characterSprite;

    public MasterComboChallengeListModel.MasterComboChallengeModel masterComboChallengeModel; // マスタースケジュールモデル

    public UserComboChallengeListModel.UserComboChallengeModel userComboChallengeModel; // ユーザースケジュールモデル

    /// <summary>
    /// Set by each button handler and cleared only by the reward and help dialog callbacks; the
    /// quest button leaves it set.
    /// </summary>
    public bool onPress = false; // 連打防止

    /// <summary>
    /// Boss character of the challenge's quest, resolved in SetLocation and handed to the quest
    /// confirm screen.
    /// </summary>
    int characterId;
    /// <summary>
    /// Progress of the trail marker along the start-to-finish line, advanced by frame time and
    /// reset to 0 once it passes 1.
    /// </summary>
    float time = 0.0f;
    
    public void Awake()
    {
        // 複数起動禁止
        if(this != SingletonMonoBehaviour<StateComboChallenge>.Instance)
        {
            Destroy(gameObject);
            return;
        }
    }
    
    // Use this for initialization
    void Start ()
    {
        // ヘッダテキスト
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "コンボチャレンジの成績を確認しよう";

        // マスタースケジュールモデルを取得
        masterComboChallengeModel = SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.GetInSchedule();

        // An id of 0 means no challenge is in schedule; returning here skips the label and map
        // setup, which both read fields of the master record.
        if(masterComboChallengeModel.comboChallengeId == 0)
        {
            Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クレーン開催期間が終わったよ\n\nリロードしてね";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
            {
                SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
            };
            return;
        }

        // ユーザースケジュールモデルを取得
        userComboChallengeModel = SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.Get();

        // 開始日時
        scheduleOpenLabel.text = TimeUtil.UnixTimeToDateTime(masterComboChallengeModel.openAt).ToString("M月d日 HH:mm:ss");
        
        // 終了日時
        scheduleCloseLabel.text = TimeUtil.UnixTimeToDateTime(masterComboChallengeModel.closeAt).ToString("M月d日 HH:mm:ss");

        // A user record with id 0 has no result yet, so placeholder text is shown instead of combo
        // and distance.
        if(userComboChallengeModel.comboChallengeId == 0)
        {
            // コンボ数
            comboLabel.text = " -- コンボ";
            
            // 距離
            distanceLabel.text = " -- m";
        }
        else
        {
            // コンボ数
            comboLabel.text = userComboChallengeModel.combo + " コンボ";
            
            // 距離
            distanceLabel.text = userComboChallengeModel.distance + " m";
        }

        // Runs last because it needs the quest id from the master record and the coordinates from
        // the user record.
        SetLocation();
    }
    
    // Update is called once per frame
    void Update ()
    {
        // The trail is active only when SetLocation found both a start and a finish point.
        if(trailEffect.activeSelf)
        {
            time += Time.deltaTime;
            // Linear interpolation start + (finish - start) * time; with start x 0, finish x 70
            // and time 0.5 the trail sits at x 35.
            float x = startEffect.transform.localPosition.x + ( (finishEffect.transform.localPosition.x - startEffect.transform.localPosition.x) * time );
            float y = startEffect.transform.localPosition.y + ( (finishEffect.transform.localPosition.y - startEffect.transform.localPosition.y) * time );
            trailEffect.transform.localPosition = new Vector3(x, y, 0.0f);
            // Past 1 the marker jumps back to the start, so the run repeats about once per second.
            if(1.0f < time)
            {
                time = 0.0f;
                trailEffect.transform.localPosition = startEffect.transform.localPosition;
            }
        }
    }

    /// <summary>
    /// Hides every marker first so that a missing coordinate leaves its marker hidden; it is also
    /// called again when the reward dialog closes to show the markers once more.
    /// </summary>
    public void SetLocation()
    {
        startEffect.SetActive(false);
        finishEffect.SetActive(false);
        trailEffect.SetActive(false);
        trailRenderer.sortingLayerName = "Foreground";
        MasterQuestListModel.MasterQuestModel masterQuestModel = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(masterComboChallengeModel.questId);
        characterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId(masterQuestModel);

        // A latitude of exactly 0 is treated as no recorded point. Example of the mapping:
        // longitude 137.2 and latitude 39.0 give local position (35, 33).
        if(userComboChallengeModel.startLatitude != 0)
        {
            startEffect.SetActive(true);
            startEffect.transform.localPosition = new Vector3((userComboChallengeModel.startLongitude-136.2f) * 35.0f, (userComboChallengeModel.startLatitude-38.0f) * 33.0f, 0.0f);
        }
        if(userComboChallengeModel.finishLatitude != 0)
        {
            finishEffect.SetActive(true);
            finishEffect.transform.localPosition = new Vector3((userComboChallengeModel.finishLongitude-136.2f) * 35.0f, (userComboChallengeModel.finishLatitude-38.0f) * 33.0f, 0.0f);
        }
        if(userComboChallengeModel.startLatitude != 0 && userComboChallengeModel.finishLatitude != 0)
        {
            trailEffect.SetActive(true);
            trailEffect.transform.localPosition = startEffect.transform.localPosition;
            // The sprite is blanked while the atlas downloads so no previous image shows; the
            // callback then sets characterId + "_big".
            characterSprite.spriteName = string.Empty;
            SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(characterId, delegate(UIAtlas atlas)
            {
                characterSprite.atlas = atlas;
                characterSprite.spriteName = characterId + "_big";
            });
        }
        else
        {
            characterSprite.spriteName = string.Empty;
        }
    }

    /// <summary>
    /// Picks a random map location, stores the challenge and its quest for the following screens,
    /// and opens the quest confirm dialog.
    /// </summary>
    public void ComboChallengeButtonEvent()
    {
        if(onPress)
        {
            return;
        }
        onPress = true;

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        Dictionary<int, MasterLocationListModel.MasterLocationModel> masterLocationAll = SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetMapAll();
        
        if(0 < masterLocationAll.Count)
        {
            // The integer Random.Range excludes its maximum, so rnd is 0..Count-1; the loop counts
            // through Values because a Dictionary has no positional access.
            int rnd = UnityEngine.Random.Range(0, masterLocationAll.Count);
            
            int count = 0;
            foreach(MasterLocationListModel.MasterLocationModel model in masterLocationAll.Values)
            {
                if(count == rnd)
                {
                    SingletonMonoBehaviour<MasterLocationListModel>.Instance.SetStock(model.locationId);
                    break;
                }
                count ++;
            }
        }
        else
        {
            // With no locations, a location id of 0 is stocked.
            SingletonMonoBehaviour<MasterLocationListModel>.Instance.SetStock(0);
        }

        startEffect.SetActive(false);
        finishEffect.SetActive(false);
        trailEffect.SetActive(false);
        // The result screen reads this stocked record to look up the challenge's reward
        // definitions.
        SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel = masterComboChallengeModel;
        SingletonMonoBehaviour<MasterQuestListModel>.Instance.SetStock(masterComboChallengeModel.questId);
        GameObject uiQuestConfirm = Instantiate(Resources.Load("UIQuestConfirm")) as GameObject;
        StateQuestConfirm stateQuestConfirm = uiQuestConfirm.GetComponent<StateQuestConfirm>();
        stateQuestConfirm.characterId = characterId;
    }
    
    /// <summary>
    /// Hides the markers while the reward list is open; its callback clears onPress and calls
    /// SetLocation to restore them.
    /// </summary>
    public void ComboChallengeRewardButtonEvent()
    {
        if(onPress)
        {
            return;
        }
        onPress = true;

        startEffect.SetActive(false);
        finishEffect.SetActive(false);
        trailEffect.SetActive(false);

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        Instantiate(Resources.Load("UIDialogComboChallengeRewardList"));
        
        // コールバック
        SingletonMonoBehaviour<StateDialogComboChallengeRewardList>.Instance.callback = delegate()
        {
            onPress = false;
            SetLocation();
        };
    }

    /// <summary>
    /// Opens the how-to-play web view with one button, whose callback clears onPress.
    /// </summary>
    public void HelpButtonEvent()
    {
        if(onPress)
        {
            return;
        }
        onPress = true;
        
        // SE
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game.example/lm/webview/how_to_play/combo_challenge.php";
        Instantiate(Resources.Load("UIDialogWebView"));
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "あそびかた";
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = delegate()
        {
            onPress = false;
        };
    }
    
    /// <summary>
    /// Frees assets no longer referenced once this screen is gone.
    /// </summary>
    void OnDestroy()
    {
        // アンロードしてメモリ確保
        Resources.UnloadUnusedAssets();
    }
}
