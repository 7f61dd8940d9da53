/*
 * Runs the combo challenge result screen as two state machines stepped each frame in Update: one
 * plays the result sequence (balloon animation, sliding distance panel, reward dialogs, end) and
 * one scrolls three background images in a loop until the balloon animation ends. Start takes the
 * stocked user result and calls setLocation, which places the start and finish markers and moves
 * to BaloonAnimation either at once or when the boss character's atlas arrives.
 * BaloonAnimationEndEvent moves on to DisplayDistance and stops the background. Rewards are
 * expanded into one queue entry per item and shown one dialog at a time, each dialog's callback
 * removing its entry. Once End is reached, ComboChallengeResultEnd sends the home request and
 * loads Home from the response callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garveto;

/// <summary>
/// Scene singleton for the result screen, reached through
/// SingletonMonoBehaviour&lt;StateComboChallengeResult&gt;.Instance.
/// </summary>
public class StateComboChallengeResult : SingletonMonoBehaviour<StateComboChallengeResult>
{
    /// <summary>
    /// Steps of the result sequence; Wait does nothing and is used both before the balloon starts
    /// and while its animation plays.
    /// </summary>
    public enum ComboChallengeResultSubState
    {
        Wait,
        BaloonAnimation,
        DisplayDistance,
        ComboChallengeReward,
        ComboChallengeRewardDialog,
        End,
    }

    /// <summary>
    /// Which background image is next to wrap to the top; Wait hides all three.
    /// </summary>
    public enum BackgroundSubState
    {
        Background1,
        Background2,
        Background3,
        Wait,
    }
    
    [SerializeField]
    public Animation animations;

    [SerializeField]
    GameObject baloonAnimationObjects;

    [SerializeField]
    GameObject Background1;
    
    [SerializeField]
    GameObject Background2;
    
    [SerializeField]
    GameObject Background3;

    [SerializeField]
    UISprite baloonCharacterSprite;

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

    [SerializeField]
    GameObject distanceObject;
    
    [SerializeField]
    UILabel startLocationLabel;
    
    [SerializeField]
    UILabel finishLocationLabel;
    
    [SerializeField]
    UILabel comboLabel;
    
    [SerializeField]
    UILabel damageLabel;

    [SerializeField]
    UILabel distanceLabel;

    [SerializeField]
    UILabel bestDistanceLabel;
    
    [SerializeField]
    GameObject newObject;
    
    public ComboChallengeResultSubState comboChallengeResultSubState;

    public BackgroundSubState backgroundSubState;
    
    /// <summary>
    /// Reward dialog currently open; a new one is created only when this compares equal to null,
    /// which for a Unity object also holds after it has been destroyed.
    /// </summary>
    private GameObject dialogGet;
    
    /// <summary>
    /// Trail progress from start to finish, 0 to just over 1, as in the other combo challenge
    /// screen.
    /// </summary>
    private float time = 0.0f;
    
    /// <summary>
    /// Seconds spent scrolling; it is never reset, so each frame's scroll step keeps growing.
    /// </summary>
    private float backgroundTime = 0.0f;

    private UserMapModel.MapModel userMapModel;

    private UserComboChallengeListModel.UserComboChallengeModel userComboChallengeModel;

    /// <summary>
    /// One entry per reward item, filled once in ComboChallengeReward and drained by the dialog
    /// callbacks.
    /// </summary>
    private Queue<ComboChallengeRewardQueueModel> comboChallengeRewardQueue = new Queue<ComboChallengeRewardQueueModel>();
    
    /// <summary>
    /// Slide speed of the distance panel in units per second; from its start at x -1000 it reaches
    /// 0 in about one second.
    /// </summary>
    private float movingSpeedWeight = 1000.0f;

    /// <summary>
    /// Pairs a reward item with the distance threshold that earned it, for the dialog's message.
    /// </summary>
    public struct ComboChallengeRewardQueueModel
    {
        public long distance;
        public MasterItemListModel.MasterItemModel masterItemModel;
    }

    public void Awake()
    {
        // 複数起動禁止
        if(this != SingletonMonoBehaviour<StateComboChallengeResult>.Instance)
        {
            // A duplicate destroys its own object; the screen is not kept across scene loads.
            Destroy(gameObject);
            return;
        }
    }
    
    // Use this for initialization
    void Start()
    {
        // ダウンロード音楽リストを初期化
        SingletonMonoBehaviour<AssetDownload>.Instance.ClearMusicList();
        
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("combo_challenge_result");
        
        // ヘッダを表示
        SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
        
        // フッターを非表示
        SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
        
        // ヘッダテキスト
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "コンボチャレンジの結果だよ";

        // The stocked result is needed by setLocation and by the distance labels.
        userComboChallengeModel = SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.userComboChallengeStockModel;

        distanceObject.SetActive(false);
        newObject.SetActive(false);

        // Parks the distance panel at x -1000 so DisplayDistance can slide it in to 0.
        distanceObject.transform.localPosition = new Vector3(-1000.0f, distanceObject.transform.localPosition.y, 1.0f);
        
        // Wait must be set before setLocation, because setLocation may switch straight to
        // BaloonAnimation; in the reverse order that switch would be overwritten and the screen
        // would stay in Wait.
        comboChallengeResultSubState = ComboChallengeResultSubState.Wait;
        
        setLocation();

        // Background scrolling starts in the Background2 step of its cycle.
        backgroundSubState = BackgroundSubState.Background2;
    }
    
    void Update()
    {
        switch(comboChallengeResultSubState)
        {
        case ComboChallengeResultSubState.Wait:
            break;
        // Starts the animation once and returns to Wait so it is not restarted every frame; only
        // BaloonAnimationEndEvent moves the sequence on.
        case ComboChallengeResultSubState.BaloonAnimation:
            baloonAnimationObjects.SetActive(true);
            animations.PlayQueued("BaloonAnimation", QueueMode.PlayNow);
            comboChallengeResultSubState = ComboChallengeResultSubState.Wait;
            break;
        // Stays in this state for every frame of the slide, rewriting the labels each time.
        case ComboChallengeResultSubState.DisplayDistance:
            baloonAnimationObjects.SetActive(false);
            distanceObject.SetActive(true);
            startEffect.SetActive(true);
            finishEffect.SetActive(true);
            trailEffect.SetActive(true);
            finishLocationLabel.text = userComboChallengeModel.finishLocation;
            comboLabel.text = userComboChallengeModel.combo.ToString() + " コンボ";
            damageLabel.text = SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.LastDamage.ToString();
            distanceLabel.text = userComboChallengeModel.distance.ToString() + " m";
            bestDistanceLabel.text = SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.BestRecord.ToString() + " m";
            // If this run beats the stored best, the new marker is shown and the best label shows
            // this run's distance instead.
            if(SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.BestRecord < userComboChallengeModel.distance)
            {
                newObject.SetActive(true);
                bestDistanceLabel.text = userComboChallengeModel.distance.ToString() + " m";
            }
            // Moves the panel right by frame time times the speed until x reaches 0, then snaps it
            // to exactly 0 and moves on to the rewards.
            if(distanceObject.transform.localPosition.x < 0.0f)
            {
                distanceObject.transform.localPosition = new Vector3(distanceObject.transform.localPosition.x + Time.deltaTime * movingSpeedWeight, distanceObject.transform.localPosition.y, 1.0f);
            }
            else
            {
                distanceObject.transform.localPosition = new Vector3(0.0f, distanceObject.transform.localPosition.y, 1.0f);
                comboChallengeResultSubState = ComboChallengeResultSubState.ComboChallengeReward;
            }
            break;
        case ComboChallengeResultSubState.ComboChallengeReward:
            // With no rewards the dialog step is skipped and the screen goes straight to End.
            if(SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.Rewards == null || SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.Rewards.Count == 0)
            {
                comboChallengeResultSubState = ComboChallengeResultSubState.End;
            }
            else
            {
                // Reward definitions for the stocked challenge, keyed by distance.
                Dictionary<long, MasterComboChallengeRewardListModel.MasterComboChallengeRewardModel > model = SingletonMonoBehaviour<MasterComboChallengeRewardListModel>.Instance.GetByComboChallengeId(SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId);
                // Reward keys are strings and are parsed to long to match the master keys; each
                // item id becomes its own entry, so a distance with two items gives two dialogs in
                // a row.
                foreach(string distance in SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.Rewards.Keys)
                {
                    MasterComboChallengeRewardListModel.MasterComboChallengeRewardModel mcrm = model[long.Parse(distance)];
                    List<int> itemId = mcrm.itemIds;
                    foreach(int id in itemId)
                    {
                        MasterItemListModel.MasterItemModel masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(id);
                        ComboChallengeRewardQueueModel queueModel = new ComboChallengeRewardQueueModel();
                        queueModel.distance = long.Parse(distance);
                        queueModel.masterItemModel = masterItemModel;
                        comboChallengeRewardQueue.Enqueue(queueModel);
                    }
                }
                // The queue is built in a single frame; the next state only shows its entries.
                comboChallengeResultSubState = ComboChallengeResultSubState.ComboChallengeRewardDialog;
            }
            break;
        case ComboChallengeResultSubState.ComboChallengeRewardDialog:
            if (0 < comboChallengeRewardQueue.Count)
            {
                // The markers are hidden while reward dialogs are shown and come back in End.
                startEffect.SetActive(false);
                finishEffect.SetActive(false);
                trailEffect.SetActive(false);
                if (this.dialogGet == null)
                {
                    this.dialogGet = Instantiate(Resources.Load("UIDialogGet")) as GameObject;
                    // Peek leaves the entry in the queue; it is removed only when the dialog's
                    // callback runs.
                    SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = comboChallengeRewardQueue.Peek().distance + "m イベントほうしゅうゲット！";
                    SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + comboChallengeRewardQueue.Peek().masterItemModel.amount.ToString();
                    // The item type selects which element of the dialog is shown; for type 1 the
                    // item's value is a character master id, and the amount label is cleared.
                    if (comboChallengeRewardQueue.Peek().masterItemModel.type == 1)
                    {
                        SingletonMonoBehaviour<StateDialogGet>.Instance.character.SetActive(true);
                        MasterCharacterListModel masterCharacterListModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance;
                        MasterCharacterListModel.MasterCharacterModel masterCharacterModel = masterCharacterListModel.Get(comboChallengeRewardQueue.Peek().masterItemModel.value);
                        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(masterCharacterModel.characterId, delegate(UIAtlas atlas)
                        {
                            SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.atlas = atlas;
                            SingletonMonoBehaviour<StateDialogGet>.Instance.characterImage.spriteName = masterCharacterModel.characterId + "_small";
                        });
                        SingletonMonoBehaviour<StateDialogGet>.Instance.characterType.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
                        SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
                    }
                    else if (comboChallengeRewardQueue.Peek().masterItemModel.type == 2)
                    {
                        SingletonMonoBehaviour<StateDialogGet>.Instance.crystal.SetActive(true);
                    }
                    else if (comboChallengeRewardQueue.Peek().masterItemModel.type == 3)
                    {
                        SingletonMonoBehaviour<StateDialogGet>.Instance.point.SetActive(true);
                    }
                    else if (comboChallengeRewardQueue.Peek().masterItemModel.type == 4)
                    {
                        SingletonMonoBehaviour<StateDialogGet>.Instance.marker.SetActive(true);
                    }
                    else if (comboChallengeRewardQueue.Peek().masterItemModel.type == 5)
                    {
                        SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.gameObject.SetActive(true);
                        SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.mainTexture = null;
                        // The ticket image is cleared first and filled when the texture download
                        // calls back.
                        SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(comboChallengeRewardQueue.Peek().masterItemModel.value, delegate(Texture texture)
                        {
                            SingletonMonoBehaviour<StateDialogGet>.Instance.searchTicketImage.mainTexture = texture;
                        });
                    }
                    else if (comboChallengeRewardQueue.Peek().masterItemModel.type == 6)
                    {
                        SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
                        MasterTitleListModel masterTitleListModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance;
                        MasterTitleListModel.MasterTitleModel masterTitleModel = masterTitleListModel.Get(comboChallengeRewardQueue.Peek().masterItemModel.value);
                        SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = masterTitleModel.name;
                    }
                    // After the dequeue, a later frame builds the next dialog once dialogGet
                    // compares equal to null, or moves to End when the queue is empty.
                    SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate()
                    {
                        comboChallengeRewardQueue.Dequeue();
                    };
                }
            }
            else
            {
                comboChallengeResultSubState = ComboChallengeResultSubState.End;
            }
            break;
        // Markers are re-enabled every frame until ComboChallengeResultEnd leaves this state.
        case ComboChallengeResultSubState.End:
            startEffect.SetActive(true);
            finishEffect.SetActive(true);
            trailEffect.SetActive(true);
            break;
        default:
            break;
        }

        // Each scrolling state moves all three images down; when the named image drops below -500,
        // the image that has just scrolled off is moved 1022 above the others, giving the cycle
        // Background2, Background1, Background3, Background2.
        switch(backgroundSubState)
        {
        case BackgroundSubState.Background1:
            backgroundTime += Time.deltaTime;
            // The step is backgroundTime * 10, so after 2 seconds each frame moves the images 20
            // units.
            Background1.transform.localPosition = new Vector3(0.0f, Background1.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);
            Background2.transform.localPosition = new Vector3(0.0f, Background2.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);
            Background3.transform.localPosition = new Vector3(0.0f, Background3.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);

            if(Background1.transform.localPosition.y < -500.0f)
            {
                Background2.transform.localPosition = new Vector3(0.0f, Background3.transform.localPosition.y + 1022.0f, 0.0f);
                backgroundSubState = BackgroundSubState.Background3;
            }
            break;
        case BackgroundSubState.Background2:
            backgroundTime += Time.deltaTime;
            Background1.transform.localPosition = new Vector3(0.0f, Background1.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);
            Background2.transform.localPosition = new Vector3(0.0f, Background2.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);
            Background3.transform.localPosition = new Vector3(0.0f, Background3.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);

            if(Background2.transform.localPosition.y < -500.0f)
            {
                Background3.transform.localPosition = new Vector3(0.0f, Background1.transform.localPosition.y + 1022.0f, 0.0f);
                backgroundSubState = BackgroundSubState.Background1;
            }
            break;
        case BackgroundSubState.Background3:
            backgroundTime += Time.deltaTime;
            Background1.transform.localPosition = new Vector3(0.0f, Background1.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);
            Background2.transform.localPosition = new Vector3(0.0f, Background2.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);
            Background3.transform.localPosition = new Vector3(0.0f, Background3.transform.localPosition.y - (backgroundTime*10.0f), 0.0f);

            if(Background3.transform.localPosition.y < -500.0f)
            {
                Background1.transform.localPosition = new Vector3(0.0f, Background2.transform.localPosition.y + 1022.0f, 0.0f);
                backgroundSubState = BackgroundSubState.Background2;
            }
            break;
        // Set by BaloonAnimationEndEvent; hides all three images for the rest of the screen.
        case BackgroundSubState.Wait:
            Background1.SetActive(false);
            Background2.SetActive(false);
            Background3.SetActive(false);
            break;
        default:
            break;
        }
        
        // Same start-to-finish trail loop as the other combo challenge screen, running whenever
        // the trail is active.
        if(trailEffect.activeSelf)
        {
            time += Time.deltaTime;
            float x = startEffect.transform.localPosition.x + ( (finishEffect.transform.localPosition.x - startEffect.transform.localPosition.x) * time );
            float y = startEffect.transform.localPosition.y + ( (finishEffect.transform.localPosition.y - startEffect.transform.localPosition.y) * time );
            trailEffect.transform.localPosition = new Vector3(x, y, 0.0f);
            if(1.0f < time)
            {
                time = 0.0f;
                trailEffect.transform.localPosition = startEffect.transform.localPosition;
            }
        }
    }

    /// <summary>
    /// Only positions the markers; unlike the schedule screen it leaves them hidden, and
    /// DisplayDistance and End turn them on.
    /// </summary>
    void setLocation()
    {
        startEffect.SetActive(false);
        finishEffect.SetActive(false);
        trailEffect.SetActive(false);
        trailRenderer.sortingLayerName = "Foreground";

        if(userComboChallengeModel.startLatitude != 0)
        {
            startEffect.transform.localPosition = new Vector3((userComboChallengeModel.startLongitude-136.2f) * 35.0f, (userComboChallengeModel.startLatitude-38.0f) * 33.0f, 0.0f);
        }
        if(userComboChallengeModel.finishLatitude != 0)
        {
            finishEffect.transform.localPosition = new Vector3((userComboChallengeModel.finishLongitude-136.2f) * 35.0f, (userComboChallengeModel.finishLatitude-38.0f) * 33.0f, 0.0f);
        }
        if(userComboChallengeModel.startLatitude != 0 && userComboChallengeModel.finishLatitude != 0)
        {
            trailEffect.transform.localPosition = startEffect.transform.localPosition;

            // Uses the quest stocked by the combo challenge screen's button to find the boss
            // character.
            MasterQuestListModel.MasterQuestModel masterQuestModel = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId);
            int characterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId(masterQuestModel);
            
            baloonCharacterSprite.spriteName = string.Empty;
            // This download's callback is what starts the balloon animation, so the balloon plays
            // only once its sprite is ready.
            SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(characterId, delegate(UIAtlas atlas)
            {
                baloonCharacterSprite.atlas = atlas;
                baloonCharacterSprite.spriteName = characterId + "_big";
                comboChallengeResultSubState = ComboChallengeResultSubState.BaloonAnimation;
            });
            characterSprite.spriteName = string.Empty;
            SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(characterId, delegate(UIAtlas atlas)
            {
                characterSprite.atlas = atlas;
                characterSprite.spriteName = characterId + "_big";
            });
        }
        else
        {
            // Without both points no character is loaded and the balloon animation starts at once.
            comboChallengeResultSubState = ComboChallengeResultSubState.BaloonAnimation;
        }
    }

    /// <summary>
    /// Plays the result sound, moves on to the distance panel and stops the background scroll.
    /// </summary>
    public void BaloonAnimationEndEvent()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("quest_result");
        comboChallengeResultSubState = ComboChallengeResultSubState.DisplayDistance;
        backgroundSubState = BackgroundSubState.Wait;
    }

    // コンボチャレンジ結果終了
    public void ComboChallengeResultEnd()
    {
        // Acts only in End; switching back to Wait makes further presses do nothing while the
        // request is running.
        if(comboChallengeResultSubState == ComboChallengeResultSubState.End)
        {
            comboChallengeResultSubState = ComboChallengeResultSubState.Wait;

            // ローディング非表示
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);

            // setNowLoadingObject(false) runs before the request is sent, and again in its
            // response callback.
            StartCoroutine(connectToHome());
        }
    }
    
    // ホーム開始通信
    IEnumerator connectToHome()
    {
        // フォーム
        WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("home_start");
        
        // 暗号化した緯度・経度
        form.AddField("latitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
        // Latitude and longitude are sent encrypted and formatted with the invariant culture so
        // the decimal separator does not depend on the device locale.
        form.AddField("longitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
        
        // ミドルポイントアクセス
        string url = "https://game.example/lm/end_point.php";
        // The request is posted and the coroutine waits until it has finished.
        WWW www = new WWW(url, form);
        
        // 通信待機
        yield return www;
        
        // コールバック設定
        SingletonMonoBehaviour<Model>.Instance.callback = delegate()
        {
            // レビューバージョン
            Dictionary<string,object> results = MiniJSON.Json.Deserialize(www.text) as Dictionary<string,object>;
            // review_version is optional in the response and is stored only when present.
            if(results.ContainsKey("review_version")){
                SingletonMonoBehaviour<GameController>.Instance.ReviewVersion = (string)results["review_version"];
            }
            
            // ダストパーティクル表示
            SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
            
            // ローディング非表示
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
            
            // レベルロード
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Home, 0.5f);
        };
        
        // 再送処理時のコールバック設定
        SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
        {
            // コネクト再接続
            StartCoroutine(connectToHome());
        };
        
        // レスポンス解析
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
    }
    
    /// <summary>
    /// Frees assets no longer referenced once the result screen is gone.
    /// </summary>
    void OnDestroy()
    {
        // アンロードしてメモリ確保
        Resources.UnloadUnusedAssets();
    }
}
