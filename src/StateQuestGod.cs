/*
 * Runs the screen where the player bets markers to challenge, or add to, the area master of the
 * currently stocked location and quest. Start loads the map, score and master models and fills the
 * location, quest and reward panel. It then turns on exactly one of three panels: none when there
 * is no master yet, challenge when a master exists and the quest is not cleared (this panel is
 * also forced in the tutorial), or increase when the quest is already cleared. The plus and minus
 * handlers keep the shared amount between zero and the user's marker count and refresh whichever
 * panel is active. The challenge handler posts the bet through connect, whose response callback
 * opens a win, result or lose dialog and returns to the map. Update animates the background
 * cut-in, the blinking bet label and the tutorial tap hint every frame, while onPress blocks
 * overlapping button actions until a dialog closes or Start runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StateQuestGod : SingletonMonoBehaviour<StateQuestGod> {

  /// <summary>
  /// Update's cut-in timer drives this sprite's alpha. Only the alpha channel is rewritten, so the
  /// RGB colour set in the scene is kept.
  /// </summary>
  [SerializeField]
  UISprite shadowBackground;
  [SerializeField]
  UILabel locationLabel;
  [SerializeField]
  UILabel questLabel;
  [SerializeField]
  public UITexture locationTexture;
  [SerializeField]
  UILabel rewardLabel;
  [SerializeField]
  UISprite rewardCharacter;
  [SerializeField]
  GameObject OKButton;
  [SerializeField]
  GameObject cancelButton;
  [SerializeField]
  UISprite OKButtonSprite;
  [SerializeField]
  UILabel OKButtonLabel;
  /// <summary>
  /// Start makes this hint fully transparent, and Update pulses it only while isTutorialFinger is
  /// set. Once amount equals 1 it is deactivated, and this code never activates it again.
  /// </summary>
  [SerializeField]
  UISprite tutorialFingerSprite;

  /// <summary>
  /// Panel group used when a master exists and the quest is not yet cleared, and always during the
  /// tutorial. Its God widgets show the current master; the others show the player and the bet.
  /// </summary>
  [SerializeField]
  GameObject stateChallengeObjects;
  [SerializeField]
  UILabel stateChallengeGodNameLabel;
  [SerializeField]
  UILabel stateChallengeGodDayLabel;
  [SerializeField]
  UISprite stateChallengeGodCharacter1;
  [SerializeField]
  UISprite stateChallengeGodCharacter2;
  [SerializeField]
  UISprite stateChallengeGodCharacter3;
  [SerializeField]
  UISprite stateChallengeGodCharacter4;
  [SerializeField]
  UISprite stateChallengeGodCharacterType1;
  [SerializeField]
  UISprite stateChallengeGodCharacterType2;
  [SerializeField]
  UISprite stateChallengeGodCharacterType3;
  [SerializeField]
  UISprite stateChallengeGodCharacterType4;
  [SerializeField]
  UILabel stateChallengeGodScoreLabel;
  [SerializeField]
  UILabel stateChallengeNameLabel;
  [SerializeField]
  UISprite stateChallengeCharacter1;
  [SerializeField]
  UISprite stateChallengeCharacter2;
  [SerializeField]
  UISprite stateChallengeCharacter3;
  [SerializeField]
  UISprite stateChallengeCharacter4;
  [SerializeField]
  UISprite stateChallengeCharacterType1;
  [SerializeField]
  UISprite stateChallengeCharacterType2;
  [SerializeField]
  UISprite stateChallengeCharacterType3;
  [SerializeField]
  UISprite stateChallengeCharacterType4;
  [SerializeField]
  UILabel stateChallengeScoreLabel;
  [SerializeField]
  UILabel stateChallengeAmountLabel;
  [SerializeField]
  UILabel stateChallengeAmountMaxLabel;
  [SerializeField]
  UILabel stateChallengeTotalScoreLabel;
  /// <summary>
  /// A tutorial guide callback raises this sprite's depth to 320, and the first plus tap in the
  /// tutorial drops it back to 99. This changes its draw order against other widgets during those
  /// guide steps.
  /// </summary>
  [SerializeField]
  UISprite stateChallengeUpperButtonSprite;

  /// <summary>
  /// Panel group used when the location and quest have no master. It has no master widgets, only
  /// the player's name, score, bet, limit and deck.
  /// </summary>
  [SerializeField]
  GameObject stateNoneObjects;
  [SerializeField]
  UILabel stateNoneNameLabel;
  [SerializeField]
  UISprite stateNoneCharacter1;
  [SerializeField]
  UISprite stateNoneCharacter2;
  [SerializeField]
  UISprite stateNoneCharacter3;
  [SerializeField]
  UISprite stateNoneCharacter4;
  [SerializeField]
  UISprite stateNoneCharacterType1;
  [SerializeField]
  UISprite stateNoneCharacterType2;
  [SerializeField]
  UISprite stateNoneCharacterType3;
  [SerializeField]
  UISprite stateNoneCharacterType4;
  [SerializeField]
  UILabel stateNoneScoreLabel;
  [SerializeField]
  UILabel stateNoneAmountLabel;
  [SerializeField]
  UILabel stateNoneAmountMaxLabel;
  [SerializeField]
  UILabel stateNoneTotalScoreLabel;

  /// <summary>
  /// Panel group for a quest that is already cleared. Its total adds the markers bet earlier
  /// (remainMarker) to the new amount.
  /// </summary>
  [SerializeField]
  GameObject stateIncreaseObjects;
  [SerializeField]
  UILabel stateIncreaseNameLabel;
  [SerializeField]
  UILabel stateIncreaseDayLabel;
  [SerializeField]
  UISprite stateIncreaseCharacter1;
  [SerializeField]
  UISprite stateIncreaseCharacter2;
  [SerializeField]
  UISprite stateIncreaseCharacter3;
  [SerializeField]
  UISprite stateIncreaseCharacter4;
  [SerializeField]
  UISprite stateIncreaseCharacterType1;
  [SerializeField]
  UISprite stateIncreaseCharacterType2;
  [SerializeField]
  UISprite stateIncreaseCharacterType3;
  [SerializeField]
  UISprite stateIncreaseCharacterType4;
  [SerializeField]
  UILabel stateIncreaseScoreLabel;
  /// <summary>
  /// Update toggles this label and stateIncreaseAmountLabel in opposite phases every second, so the
  /// earlier bet and the new bet take turns being visible.
  /// </summary>
  [SerializeField]
  UILabel stateIncreaseDefaultAmountLabel;
  [SerializeField]
  UILabel stateIncreaseAmountLabel;
  [SerializeField]
  UILabel stateIncreaseAmountMaxLabel;
  [SerializeField]
  UILabel stateIncreaseTotalScoreLabel;

  // マスター自身のスコア
  long stockScore;

  // 経過時間
  float time;

  // frameを数える
  int flame;

  // ベットしているマーカー数
  int amount;

  // チュートリアルのフラグ
  bool isTutorialFinger;

  // キャラクターのID
  int rewardCharacterId;

  // カットイン
  float cutinTime;
  
  /// <summary>
  /// マップのモデル
  /// </summary>
  Garveto.UserMapModel.MapModel userMapModel;
  
  /// <summary>
  /// エリアマスターのモデル
  /// </summary>
  Garveto.QuestGodListModel.QuestGodModel questGodModel;
  
  /// <summary>
  /// スコアのモデル
  /// </summary>
  Garveto.UserGodListModel.UserGodModel userGodModel;

  /// <summary>
  /// 重複タップ防止フラグ
  /// </summary>
  bool onPress;

  /// <summary>
  /// チュートリアルフラグ
  /// </summary>
  bool isTutorial;

  // Use this for initialization
  public void Awake () {

    // If another StateQuestGod already holds the singleton slot, Destroy(this) removes only this
    // component. Its GameObject and other components stay in place.
    if(this != SingletonMonoBehaviour<StateQuestGod>.Instance) {
      Destroy(this);
      return;
    }
  }
  
  // Use this for initialization
  void Start () {
    
    // サウンド再生
    SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("quest_god");
    
    // ヘッダーをセット
    SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
    SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
    
    // ホームボタンを無効化
    SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(false);
    SingletonMonoBehaviour<StateHeader>.Instance.SetNameSprite(false);
    SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "マスターになれるかも・・・！";
    
    // データを取得
    userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get();
    // This is the user's own master record for this location and quest. A locationId of 0 on it is
    // read below as "quest not cleared", both for choosing stockScore and for choosing the panel.
    userGodModel = SingletonMonoBehaviour<Garveto.UserGodListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId);
    
    // locationIdが0だったらクエストをクリアしてないということ
    if (userGodModel.locationId == 0) {
      // When the quest is not cleared, the score comes from the stocked quest run's total;
      // otherwise it comes from the user's stored master record. Every panel total multiplies this
      // value by the bet.
      stockScore = SingletonMonoBehaviour<Garveto.UserQuestStockModel>.Instance.Get().totalScore;
    } else {
      stockScore = userGodModel.totalScore;
    }
    
    // ロケーション名・クエスト名
    locationLabel.text = SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().name;
    questLabel.text = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().name;
    
    // 報酬キャラクター
    setRewardCharacter();

    // 報酬キャラクターの動画視聴時間
    rewardLabel.text = TimeUtil.GetGodRewardTime(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().godRewardSecond);

    // クエストマスターのデータを取得する
    questGodModel = SingletonMonoBehaviour<Garveto.QuestGodListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId, SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId);
    
    // フラグ初期化
    onPress = false;

    // ボタンを有効化
    OKButton.SetActive(true);
    // connect's response callback hides both buttons, and a "retry" result calls Start again. So
    // the buttons are reactivated here (and onPress is cleared above) to make the screen usable
    // again after that reload.
    cancelButton.SetActive(true);
    
    // ステート初期化
    stateChallengeObjects.SetActive(false);
    // All three panels are switched off first, so when Start reruns only the panel chosen below
    // stays active. PlusPressEvent and MinusPressEvent pick which labels to update by checking
    // which panel is active.
    stateNoneObjects.SetActive(false);
    stateIncreaseObjects.SetActive(false);
    
    // タップ指示を透明化
    tutorialFingerSprite.color = new Color(tutorialFingerSprite.color.r, tutorialFingerSprite.color.g, tutorialFingerSprite.color.b, 0.0f);
    
    // チュートリアル挑戦中かを判定
    if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get().tutorialProgress == 4) {
      // Tutorial progress 4 marks this step. The user record is replaced by the tutorial record
      // under key "0_0" and its score becomes stockScore. The challenge panel is then shown
      // whatever questGodModel holds, and the guide queue is filled.
      isTutorial = true;
      
      userGodModel = SingletonMonoBehaviour<Garveto.UserGodListModel>.Instance.GetTutorial()["0_0"];
      stockScore = userGodModel.totalScore;
      
      setStateChallenge();
      
      // チュートリアルガイドを表示
      setTutorialGuide();
      // Returning here stops the normal three-way choice below from activating a second panel on
      // top of the tutorial's challenge panel.
      return;
    }
    
    // Order matters here. A missing master (questGodModel.locationId 0) is checked first, so a
    // user with a cleared quest but no master still gets the none panel. Only when a master exists
    // does the user's cleared state choose between challenge and increase.
    if (questGodModel.locationId == 0) {
      // マスターが存在していない
      setStateNone();
    } else if (userGodModel.locationId == 0) {
      // クエストをクリアしていない状態で挑戦
      setStateChallenge();
    } else {
      // クエストをクリアして再挑戦
      setStateIncrease();
    }
  }
  
  // Update is called once per frame
  void Update () {
    
    // ベットマーカーを点滅させる
    time += Time.deltaTime;
    // The two labels alternate on whole-second boundaries of the elapsed time. For example, time
    // 0.5 rounds up to 1 (odd), so the earlier-bet label shows; time 1.5 rounds up to 2 (even), so
    // the new amount shows. This runs in every panel, but the labels only appear when the increase
    // panel is active.
    stateIncreaseAmountLabel.gameObject.SetActive(Mathf.Ceil(time) % 2 == 0);
    stateIncreaseDefaultAmountLabel.gameObject.SetActive(Mathf.Ceil(time) % 2 != 0);

    // 背景を何秒か表示
    cutinTime += Time.deltaTime;
    // The cut-in fades in, holds, then fades out. Alpha rises at 6 per second until 0.17 s (about
    // 1.02), stays 1 until 1.83 s, falls as (2 − t) × 6 to 0 at 2.0 s, and stays 0 after that.
    // Start does not reset cutinTime, so a rerun after a retry does not replay the cut-in.
    if (cutinTime < 0.17f) {
      shadowBackground.color = new Color(shadowBackground.color.r, shadowBackground.color.g, shadowBackground.color.b, cutinTime * 6.0f);
    } else if (0.17f <= cutinTime && cutinTime <= 1.83f) {
      shadowBackground.color = new Color(shadowBackground.color.r, shadowBackground.color.g, shadowBackground.color.b, 1.0f);
    } else if (cutinTime <= 2.0f) {
      shadowBackground.color = new Color(shadowBackground.color.r, shadowBackground.color.g, shadowBackground.color.b, (2.0f - cutinTime) * 6.0f);
    } else {
      shadowBackground.color = new Color(shadowBackground.color.r, shadowBackground.color.g, shadowBackground.color.b, 0.0f);
    }
    
    // チュートリアルのタップ指示
    if (isTutorialFinger) {
      // After the player bets exactly one marker, the hint object is turned off. Later changes to
      // amount do not turn it back on.
      if (amount == 1) {
        tutorialFingerSprite.gameObject.SetActive(false);
      } else {
        // The pulse is counted in frames, not seconds. For flame 0–49 the alpha is 0.02 × flame,
        // reaching 1.0. For 50–99 it is 2.0 − 0.02 × flame, falling from 0.98 to 0 at 100.
        if (flame < 50) {
          flame++;
          tutorialFingerSprite.color = new Color(tutorialFingerSprite.color.r, tutorialFingerSprite.color.g, tutorialFingerSprite.color.b, 0.02f * flame);
        } else if (50 <= flame && flame < 100) {
          flame++;
          tutorialFingerSprite.color = new Color(tutorialFingerSprite.color.r, tutorialFingerSprite.color.g, tutorialFingerSprite.color.b, 2.0f - 0.02f * flame);
        } else {
          // flame resets on the frame after it reaches 100, so one pulse lasts 101 frames and its
          // speed follows the frame rate.
          flame = 0;
        }
      }
    }
  }
  
  /// <summary>
  /// チュートリアルガイドの表示を行います。
  /// </summary>
  void setTutorialGuide () {
    
    // The guide UI is created from the "UIGuide" resource only when no instance exists. Every
    // positionZ read below goes through that singleton, so the guide must exist before the queue
    // is built.
    if (SingletonMonoBehaviour<StateGuide>.Instance == null) {
      Instantiate (Resources.Load ("UIGuide"));
    }

    // １つ目のガイドキュー
    StateGuide.GuideModel guideModel = new StateGuide.GuideModel();
    
    // 表示位置
    guideModel.pointPosition = new Vector3(0.0f, 0.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
    
    // 表示スケール
    guideModel.pointScale = new Vector3(100.0f, 100.0f, 100.0f);
    
    // メッセージの表示位置
    guideModel.messagePosition = StateGuide.MessagePosition.Under;

    // メッセージを表示する
    guideModel.message = "おでかけ成功すると\nちいきのマスターと";
    // Guide entries are shown in the order they are queued. Each pairs a pointer position and
    // scale with a message, and the first two use the centred pointer with the message placed
    // under it.
    StateGuide.GuideQueue.Enqueue(guideModel);

    // メッセージを表示する
    guideModel.message = "マスターの座を\n競うことができるんだ！";
    StateGuide.GuideQueue.Enqueue(guideModel);
    
    // 表示座標を変更する
    guideModel.pointPosition = new Vector3(0.0f, -192.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
    
    // 表示スケールを変更する
    guideModel.pointScale = new Vector3(100.0f, 0.3f, 1.0f);

    // メッセージの表示位置
    guideModel.messagePosition = StateGuide.MessagePosition.Upper;

    // メッセージを表示する
    guideModel.message = "[スコア]\n×\nベットする[マーカー]\nの値が";
    // From this entry on, the pointer moves down (y −192) with a flat 100 by 0.3 scale, and the
    // message sits above it.
    StateGuide.GuideQueue.Enqueue(guideModel);
    
    // 表示座標を変更する
    guideModel.pointPosition = new Vector3(0.0f, -55.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
    
    // 表示スケールを変更する
    guideModel.pointScale = new Vector3(100.0f, 0.3f, 1.0f);

    // メッセージを表示する
    guideModel.message = "マスターより大きいと\nマスターになれるよ！";
    // This callback lifts the marker counter sprite to depth 320 for the next step. The first plus
    // tap in the tutorial sets it back to 99.
    guideModel.callback = () => {
      
      // 関数マーカー数を表示するオブジェクトを上げる
      stateChallengeUpperButtonSprite.depth = 320;
    };
    StateGuide.GuideQueue.Enqueue(guideModel);
    
    // 表示座標を変更する
    guideModel.pointPosition = new Vector3(0.0f, -120.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
    
    // 表示スケールを変更する
    guideModel.pointScale = new Vector3(0.5f, 0.5f, 1.0f);

    // メッセージを表示する
    guideModel.message = "ためしにマーカーを\nベットしてみよう！";
    // The final entry's callback turns on isTutorialFinger, which lets Update start pulsing the
    // tap hint, and clears the StateGuide callback.
    guideModel.callback = () => {
      
      isTutorialFinger = true;
      SingletonMonoBehaviour<StateGuide>.Instance.callback = null;
    };
    StateGuide.GuideQueue.Enqueue(guideModel);
    
  }

  /// <summary>
  /// 報酬キャラクターを設定する
  /// </summary>
  void setRewardCharacter () {

    // クエストのデータを取得
    Garveto.MasterQuestListModel.MasterQuestModel questModel = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock();

    // Both the street-view request and the reward sprite download finish through callbacks. The
    // texture and sprite therefore appear whenever their loads complete, not necessarily before
    // Start ends.
    SingletonMonoBehaviour<GoogleMapManager>.Instance.SetGoogleMap(GoogleMapManager.MapType.StreetView, SingletonMonoBehaviour<GoogleMapManager>.Instance.defaultPitch, (Texture texture) => {
      locationTexture.mainTexture = texture;
    });

    // クエストから最終キャラクターのIDを取得
    rewardCharacterId = SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetBossCharacterId(questModel);

    // The sprite name is blanked first so no old sprite shows while the big atlas loads; the
    // callback then sets the atlas and the "<id>_big" name. rewardCharacterId is stored in a field
    // because connect's win dialogs look up the character's name with it.
    rewardCharacter.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterBig(rewardCharacterId, (UIAtlas atlas) => {
      rewardCharacter.atlas = atlas;
      rewardCharacter.spriteName = rewardCharacterId + "_big";
    });
  }

  /// <summary>
  /// エリアマスターにチャレンジステートの項目を設定
  /// （Myスコアにマーカーを掛け算してチャレンジする）
  /// </summary>
  void setStateChallenge () {

    // 有効化
    stateChallengeObjects.SetActive(true);
    
    // エリアマスター名
    stateChallengeGodNameLabel.text = questGodModel.name;
    
    // 名前がなければ
    if (string.IsNullOrEmpty(questGodModel.name)) {
      stateChallengeGodNameLabel.text = "No Name";
    }

    // 日付を表示
    stateChallengeGodDayLabel.text = TimeUtil.UnixTimeToDateTime(questGodModel.lastUpdatedAt).ToString("yyyy年M月d日") + "から";
    
    // スコア
    stateChallengeGodScoreLabel.text = questGodModel.totalScore.ToString();
    
    // マーカー自身のスコアを表示
    stateChallengeNameLabel.text = userMapModel.name;
    
    // 名前がなければ
    if (string.IsNullOrEmpty(userMapModel.name)) {
      stateChallengeNameLabel.text = "No Name";
    }
    
    // マーカー自身のスコア
    stateChallengeScoreLabel.text = stockScore.ToString();
    
    // ベットするマーカー数
    stateChallengeAmountLabel.text = amount.ToString();
    
    // マーカー数の上限
    stateChallengeAmountMaxLabel.text = "/ " + userMapModel.marker.ToString();
    
    // マーカー数 × マーカー自身のスコア
    stateChallengeTotalScoreLabel.text = (stockScore * amount).ToString();

    // エリアマスターのキャラクターを表示
    setStateChallengeGodCharacters();
    
    // ユーザーキャラクターを表示
    setStateChallengeCharacters();
  }

  /// <summary>
  /// 初めてエリアマスターにチャレンジステートの項目を設定
  /// </summary>
  void setStateNone () {

    // 有効化
    stateNoneObjects.SetActive(true);
    
    // マーカー自身のスコアを表示
    stateNoneNameLabel.text = userMapModel.name;
    
    // 名前がなければ
    if (string.IsNullOrEmpty(userMapModel.name)) {
      stateNoneNameLabel.text = "No Name";
    }
    
    // マーカー自身のスコア
    stateNoneScoreLabel.text = stockScore.ToString();
    
    // ベットするマーカー数
    stateNoneAmountLabel.text = amount.ToString();
    
    // マーカー数の上限
    stateNoneAmountMaxLabel.text = "/ " + userMapModel.marker.ToString();
    
    // マーカー数 × マーカー自身のスコア
    stateNoneTotalScoreLabel.text = (stockScore * amount).ToString();
    
    // 初めてなのでユーザーのキャラクターを表示
    setStateNoneCharacters();
  }

  /// <summary>
  /// エリアマスターにチャレンジ中ステートの項目を設定
  /// </summary>
  void setStateIncrease () {
    
    // 有効化
    stateIncreaseObjects.SetActive(true);
    
    // マーカー自身のスコアを表示
    stateIncreaseNameLabel.text = userMapModel.name;
    
    // 名前がなければ
    if (string.IsNullOrEmpty(userMapModel.name)) {
      stateIncreaseNameLabel.text = "No Name";
    }
    
    // 日付を表示
    stateIncreaseDayLabel.text = TimeUtil.UnixTimeToDateTime(questGodModel.lastUpdatedAt).ToString("yyyy年M月d日") + "から";
    
    // 前に掛けたマーカー
    stateIncreaseDefaultAmountLabel.text = "+ " + userGodModel.remainMarker.ToString();
    
    // 今回掛けるマーカー
    stateIncreaseAmountLabel.text = amount.ToString();
    
    // マーカー数の上限
    stateIncreaseAmountMaxLabel.text = "/ " + userMapModel.marker.ToString();
    
    // 判定に使用するスコアをセット
    if (stockScore < questGodModel.totalScore) {
      // The increase panel scores with the larger of the user's score and the master's. Its total
      // is that score × (amount + remainMarker). For example, stockScore 300, master 500, amount 2
      // and remainMarker 1 show 500 and 1500; when the scores are equal, either branch gives the
      // same result.
      stateIncreaseScoreLabel.text = questGodModel.totalScore.ToString();
      stateIncreaseTotalScoreLabel.text = (questGodModel.totalScore * (amount + userGodModel.remainMarker)).ToString();
    } else {
      stateIncreaseScoreLabel.text = stockScore.ToString();
      stateIncreaseTotalScoreLabel.text = (stockScore * (amount + userGodModel.remainMarker)).ToString();
    }

    // ユーザーキャラクターを表示
    setStateIncreaseCharacters();
  }
  
  /// <summary>
  /// エリアマスターのキャラクターを設定
  /// </summary>
  void setStateChallengeGodCharacters () {
    
    // Each of the four master slots follows the same steps: blank the sprite, request the small
    // atlas with a callback that sets the atlas and "<id>_small", then set the type frame
    // immediately from the master character model. The frame can therefore appear before the
    // portrait.
    stateChallengeGodCharacter1.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(questGodModel.characterId1, (UIAtlas atlas) => {
      stateChallengeGodCharacter1.atlas = atlas;
      stateChallengeGodCharacter1.spriteName = questGodModel.characterId1 + "_small";
    });
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel1 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(questGodModel.characterId1);
    stateChallengeGodCharacterType1.spriteName = "CharacterTypeFrame_" + masterModel1.type;
    
    stateChallengeGodCharacter2.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(questGodModel.characterId2, (UIAtlas atlas) => {
      stateChallengeGodCharacter2.atlas = atlas;
      stateChallengeGodCharacter2.spriteName = questGodModel.characterId2 + "_small";
    });
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel2 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(questGodModel.characterId2);
    stateChallengeGodCharacterType2.spriteName = "CharacterTypeFrame_" + masterModel2.type;
    
    stateChallengeGodCharacter3.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(questGodModel.characterId3, (UIAtlas atlas) => {
      stateChallengeGodCharacter3.atlas = atlas;
      stateChallengeGodCharacter3.spriteName = questGodModel.characterId3 + "_small";
    });
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel3 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(questGodModel.characterId3);
    stateChallengeGodCharacterType3.spriteName = "CharacterTypeFrame_" + masterModel3.type;
    
    stateChallengeGodCharacter4.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(questGodModel.characterId4, (UIAtlas atlas) => {
      stateChallengeGodCharacter4.atlas = atlas;
      stateChallengeGodCharacter4.spriteName = questGodModel.characterId4 + "_small";
    });
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel4 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(questGodModel.characterId4);
    stateChallengeGodCharacterType4.spriteName = "CharacterTypeFrame_" + masterModel4.type;
  }
  
  /// <summary>
  /// ユーザーのキャラクターを設定
  /// </summary>
  void setStateChallengeCharacters () {
    
    // ユーザーの保存しているデッキを取得
    int deckId = userMapModel.deckId;
    // The three user-character methods all read the deck saved on the map model. They map its four
    // stock ids to owned characters, then to master character data, and differ only in which
    // panel's sprites they fill.
    Garveto.UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.Get(deckId);
    
    // キャラクターIDを取得
    Garveto.UserCharacterListModel.UserCharacterModel userModel1 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
    Garveto.UserCharacterListModel.UserCharacterModel userModel2 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
    Garveto.UserCharacterListModel.UserCharacterModel userModel3 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
    Garveto.UserCharacterListModel.UserCharacterModel userModel4 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
    // All eight lookups run before any sprite is touched, so each deck slot's owned and master
    // character data are resolved up front.
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel1 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel1.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel2 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel2.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel3 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel3.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel4 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel4.characterId);
    
    stateChallengeCharacter1.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel1.characterId, (UIAtlas atlas) => {
      stateChallengeCharacter1.atlas = atlas;
      stateChallengeCharacter1.spriteName = userModel1.characterId + "_small";
    });
    stateChallengeCharacterType1.spriteName = "CharacterTypeFrame_" + masterModel1.type;    
    
    stateChallengeCharacter2.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel2.characterId, (UIAtlas atlas) => {
      stateChallengeCharacter2.atlas = atlas;
      stateChallengeCharacter2.spriteName = userModel2.characterId + "_small";
    });
    stateChallengeCharacterType2.spriteName = "CharacterTypeFrame_" + masterModel2.type;    
    
    stateChallengeCharacter3.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel3.characterId, (UIAtlas atlas) => {
      stateChallengeCharacter3.atlas = atlas;
      stateChallengeCharacter3.spriteName = userModel3.characterId + "_small";
    });
    stateChallengeCharacterType3.spriteName = "CharacterTypeFrame_" + masterModel3.type;    
    
    stateChallengeCharacter4.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel4.characterId, (UIAtlas atlas) => {
      stateChallengeCharacter4.atlas = atlas;
      stateChallengeCharacter4.spriteName = userModel4.characterId + "_small";
    });
    stateChallengeCharacterType4.spriteName = "CharacterTypeFrame_" + masterModel4.type;
  }

  /// <summary>
  /// ユーザーのキャラクターを設定 (NONE)
  /// </summary>
  void setStateNoneCharacters () {
    
    // ユーザーの保存しているデッキを取得
    int deckId = userMapModel.deckId;
    Garveto.UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.Get(deckId);
    
    // キャラクターIDを取得
    Garveto.UserCharacterListModel.UserCharacterModel userModel1 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
    Garveto.UserCharacterListModel.UserCharacterModel userModel2 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
    Garveto.UserCharacterListModel.UserCharacterModel userModel3 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
    Garveto.UserCharacterListModel.UserCharacterModel userModel4 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel1 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel1.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel2 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel2.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel3 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel3.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel4 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel4.characterId);
    
    stateNoneCharacter1.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel1.characterId, (UIAtlas atlas) => {
      stateNoneCharacter1.atlas = atlas;
      stateNoneCharacter1.spriteName = userModel1.characterId + "_small";
    });
    stateNoneCharacterType1.spriteName = "CharacterTypeFrame_" + masterModel1.type;
    
    stateNoneCharacter2.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel2.characterId, (UIAtlas atlas) => {
      stateNoneCharacter2.atlas = atlas;
      stateNoneCharacter2.spriteName = userModel2.characterId + "_small";
    });
    stateNoneCharacterType2.spriteName = "CharacterTypeFrame_" + masterModel2.type;
    
    stateNoneCharacter3.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel3.characterId, (UIAtlas atlas) => {
      stateNoneCharacter3.atlas = atlas;
      stateNoneCharacter3.spriteName = userModel3.characterId + "_small";
    });
    stateNoneCharacterType3.spriteName = "CharacterTypeFrame_" + masterModel3.type;
    
    stateNoneCharacter4.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel4.characterId, (UIAtlas atlas) => {
      stateNoneCharacter4.atlas = atlas;
      stateNoneCharacter4.spriteName = userModel4.characterId + "_small";
    });
    stateNoneCharacterType4.spriteName = "CharacterTypeFrame_" + masterModel4.type;
  }

  /// <summary>
  /// ユーザーのキャラクターの設定 (INCREASE)
  /// </summary>
  void setStateIncreaseCharacters () {
    
    // ユーザーの保存しているデッキを取得
    int deckId = userMapModel.deckId;
    Garveto.UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<Garveto.UserDeckListModel>.Instance.Get(deckId);
    
    // キャラクターIDを取得
    Garveto.UserCharacterListModel.UserCharacterModel userModel1 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
    Garveto.UserCharacterListModel.UserCharacterModel userModel2 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
    Garveto.UserCharacterListModel.UserCharacterModel userModel3 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
    Garveto.UserCharacterListModel.UserCharacterModel userModel4 = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel1 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel1.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel2 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel2.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel3 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel3.characterId);
    Garveto.MasterCharacterListModel.MasterCharacterModel masterModel4 = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(userModel4.characterId);
    
    stateIncreaseCharacter1.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel1.characterId, (UIAtlas atlas) => {
      stateIncreaseCharacter1.atlas = atlas;
      stateIncreaseCharacter1.spriteName = userModel1.characterId + "_small";
    });
    stateIncreaseCharacterType1.spriteName = "CharacterTypeFrame_" + masterModel1.type;
    
    stateIncreaseCharacter2.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel2.characterId, (UIAtlas atlas) => {
      stateIncreaseCharacter2.atlas = atlas;
      stateIncreaseCharacter2.spriteName = userModel2.characterId + "_small";
    });
    stateIncreaseCharacterType2.spriteName = "CharacterTypeFrame_" + masterModel2.type;
    
    stateIncreaseCharacter3.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel3.characterId, (UIAtlas atlas) => {
      stateIncreaseCharacter3.atlas = atlas;
      stateIncreaseCharacter3.spriteName = userModel3.characterId + "_small";
    });
    stateIncreaseCharacterType3.spriteName = "CharacterTypeFrame_" + masterModel3.type;
    
    stateIncreaseCharacter4.spriteName = string.Empty;
    SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(userModel4.characterId, (UIAtlas atlas) => {
      stateIncreaseCharacter4.atlas = atlas;
      stateIncreaseCharacter4.spriteName = userModel4.characterId + "_small";
    });
    stateIncreaseCharacterType4.spriteName = "CharacterTypeFrame_" + masterModel4.type;
  }

  /// <summary>
  /// マーカー数を増やす
  /// </summary>
  public void PlusPressEvent () {

    // マーカー数の上限を超えなければマーカーを増やす
    if (amount < userMapModel.marker) {
      // amount never goes above userMapModel.marker. With 3 markers, taps go 0, 1, 2, 3 and
      // further taps change nothing. In the challenge and none panels the total is stockScore ×
      // amount, for example 1200 × 3 = 3600.
      amount++;
      if (stateChallengeObjects.activeSelf == true) {
        // マーカー数
        stateChallengeAmountLabel.text = amount.ToString();
        stateChallengeTotalScoreLabel.text = (stockScore * amount).ToString();
        
      } else if (stateNoneObjects.activeSelf == true) {
        // マーカー数
        stateNoneAmountLabel.text = amount.ToString();
        stateNoneTotalScoreLabel.text = (stockScore * amount).ToString();

      } else if (stateIncreaseObjects.activeSelf == true) {
        // マーカー数
        stateIncreaseAmountLabel.text = amount.ToString();
        if (stockScore < questGodModel.totalScore) {
          // This uses the same larger-score rule as setStateIncrease, so the increase total always
          // includes the earlier remainMarker.
          stateIncreaseTotalScoreLabel.text = (questGodModel.totalScore * (amount + userGodModel.remainMarker)).ToString();
        } else {
          stateIncreaseTotalScoreLabel.text = (stockScore * (amount + userGodModel.remainMarker)).ToString();
        } 
      }
    }

    // チュートリアル止める
    if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get().tutorialProgress == 4) {

      // タップ指示をオフにする
      isTutorialFinger = false;
      // This tutorial check runs on every plus tap, even when amount is already at the limit. Each
      // tap during tutorial progress 4 therefore hides the hint, calls TapEvent, resets the depths
      // and queues another challenge guide.
      tutorialFingerSprite.color = new Color(tutorialFingerSprite.color.r, tutorialFingerSprite.color.g, tutorialFingerSprite.color.b, 0.0f);

      // チュートリアルガイドを破棄
      SingletonMonoBehaviour<StateGuide>.Instance.TapEvent();

      // 関数マーカー数を表示するオブジェクトを下げる
      stateChallengeUpperButtonSprite.depth = 99;

      // ボタンの文字を表示する
      OKButtonLabel.depth = 320;
      // The OK button's sprite and label take depth 320, the value the marker counter had during
      // the previous step, while the new guide entry points near the bottom at (12, −510).
      OKButtonSprite.depth = 320;

      // ２つ目のガイドキュー
      StateGuide.GuideModel guideModel = new StateGuide.GuideModel();

      // 表示座標を変更する
      guideModel.pointPosition = new Vector3(12.0f, -510.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
      
      // 表示スケールを変更する
      guideModel.pointScale = new Vector3(1.4f, 0.5f, 1.0f);
      
      // メッセージの表示位置
      guideModel.messagePosition = StateGuide.MessagePosition.Upper;

      // メッセージを表示する
      guideModel.message = "マスターに\nチャレンジ！";
      StateGuide.GuideQueue.Enqueue(guideModel);

    }
  }

  /// <summary>
  /// マーカー数を減らす
  /// </summary>
  public void MinusPressEvent () {

    // マーカー数が０以上ならマーカーを減らす
    if (0 < amount) {
      // amount never drops below 0. Unlike PlusPressEvent, this handler has no tutorial step.
      amount--;
      if (stateChallengeObjects.activeSelf == true) {
        // マーカー数
        stateChallengeAmountLabel.text = amount.ToString();
        stateChallengeTotalScoreLabel.text = (stockScore * amount).ToString();

      } else if (stateNoneObjects.activeSelf == true) {
        // マーカー数
        stateNoneAmountLabel.text = amount.ToString();
        stateNoneTotalScoreLabel.text = (stockScore * amount).ToString();

      } else if (stateIncreaseObjects.activeSelf == true) {
        // マーカー数
        stateIncreaseAmountLabel.text = amount.ToString();
        if (stockScore < questGodModel.totalScore) {
          stateIncreaseTotalScoreLabel.text = (questGodModel.totalScore * (amount + userGodModel.remainMarker)).ToString();
        } else {
          stateIncreaseTotalScoreLabel.text = (stockScore * (amount + userGodModel.remainMarker)).ToString();
        }
      }
    }
  }

  /// <summary>
  /// チャレンジボタンが押された後の処理を記述します。
  /// </summary>
  public void ChallengePressEvent () {
    
    // The challenge, cancel and help handlers all share onPress, so one action in progress blocks
    // the others. The dialog callbacks and Start clear it; it stays set while connect is running.
    if (onPress == true) {
      return;
    }
    onPress = true;
    
    // A zero bet is refused with a dialog whose close callback re-enables taps. The request is
    // only sent when at least one marker is bet.
    if (amount == 0) {

      // ダイアログを表示
      Instantiate(Resources.Load("UIDialog"));
      SingletonMonoBehaviour<StateDialog>.Instance.message.text = "マーカー数を決めてね";
      SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
        onPress = false;
      };

    } else {
      
      // 決定SE
      SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
      
      // チャレンジ開始
      StartCoroutine(connect());
    }
  }
  
  /// <summary>
  /// 戻るボタンが押された後の処理を記述します。
  /// </summary>
  public void CancelPressEvent () {

    // onPress is left set on this path, because the handler ends by loading the map state and this
    // screen does not need further taps.
    if (onPress == true) {
      return;
    }
    onPress = true;
        
    // キャンセルSEを再生
    SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("cancel");
    
    // ホームボタンを有効化
    SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(true);
    
    // マップへ遷移
	SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
  }
  
  /// <summary>
  /// おあそびかたの処理を記述します。
  /// </summary>
  public void HelpButtonEvent() {
    
    // After this point, only the web-view dialog's yesCallback re-enables taps.
    if (onPress == true) {
      return;
    }
    onPress = true;
    
    // 決定SEを再生
    SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

    // 遊び方のWebViewを表示
    SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game-server.example/lm/webview/how_to_play/master.php";
    Instantiate(Resources.Load("UIDialogWebView"));
    SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
    SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "あそびかた";
    SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () => {
      onPress = false;
    };
  }
  
  /// <summary>
  /// HTTP通信
  /// </summary>
  IEnumerator connect () {
    
    // クエストモデルのWWWFormを取得
    WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("quest_god");
    // Each value is converted to a string and passed through EncryptRJ256. The master's
    // lastUpdatedAt is sent along with the location, quest and bet amount.
    form.AddField("quest_god_last_updated_at", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(questGodModel.lastUpdatedAt.ToString()));
    form.AddField("location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().locationId.ToString()));
    form.AddField("quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<Garveto.MasterQuestListModel>.Instance.GetStock().questId.ToString()));
    form.AddField("marker", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(amount.ToString()));
    
    // POST通信を行う。
    WWW www = new WWW("https://game-server.example/lm/end_point.php", form);
    // Yielding the WWW suspends the coroutine until the request finishes, so the code below runs
    // only once the response text is available.
    yield return www;
    
    // アプリからのコールバックを設定
    SingletonMonoBehaviour<Model>.Instance.callback = () => {
      
      // ボタンを無効化
      OKButton.SetActive(false);
      // Both buttons are hidden as soon as the callback runs, so every outcome below continues
      // through dialogs only. Start shows the buttons again if the result is "retry".
      cancelButton.SetActive(false);

      SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
      
			// MiniJSON parses the response into a string-keyed dictionary, and only its "result"
			// entry is read below.
			Dictionary<string, object> response = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
      
      // チュートリアル中だったら
      if (isTutorial == true) {
        
        // The tutorial path ignores the result and always shows the win dialog. It removes the
        // guide object if one exists, then chains into the tutorial completion dialog before
        // returning to the map. The return keeps the normal result handling from running.
        if (SingletonMonoBehaviour<StateGuide>.Instance != null) {
          Destroy(SingletonMonoBehaviour<StateGuide>.Instance.gameObject);
        }

        // チュートリアル中なのでサウンドを止める
        SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
        
        Instantiate(Resources.Load("UIDialogQuestGodWin"));
        
        // キャラクターのデータを取得
        Garveto.MasterCharacterListModel.MasterCharacterModel masterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(rewardCharacterId);
        
        // タイトルを表示する
        SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.title.text = "あなたがこの地域の\nマスターになったよ";
        
        // メッセージを表示する
        SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.message.text = masterModel.name + "のタマゴを手に入れた";
        
        // close時の関数を設定
        SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.callback = () => {
          
          // 完了ダイアログを表示する
          Instantiate(Resources.Load("UIDialogTutorialProgress"));
          // Play4thComplete runs on the completion dialog. Its static callback restores the home
          // button and loads the map.
          SingletonMonoBehaviour<StateDialogTutorialProgress>.Instance.Play4thComplete();
          StateDialogTutorialProgress.callback = () => {
            SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(true);
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
          };
        };

        return;
      }
      
      if (response.ContainsKey("result") == true) {
        // Only "retry", "success" and "failure" are handled; a missing key or any other value
        // opens no dialog.
        if (response["result"].ToString() == "retry") {
          
          // 再取得
          Instantiate(Resources.Load("UIDialog"));
          SingletonMonoBehaviour<StateDialog>.Instance.message.text = "マスターが変わったから\nもう一度読み込むよ";
          SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
            // Start is called directly to rebuild the screen. It re-reads the models, clears
            // onPress, shows the buttons and reactivates one panel. amount and the timers keep
            // their values, so the previous bet stays on screen.
            Start();
          };
        } else if (response["result"].ToString() == "success") {
          
          // クエストをまだクリアしていない判定
          if (questGodModel.locationId == 0 || userGodModel.locationId == 0) {
            
            // 勝ったときはサウンドを止める
            SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
            
            Instantiate(Resources.Load("UIDialogQuestGodWin"));
            
            // キャラクターのデータを取得
            Garveto.MasterCharacterListModel.MasterCharacterModel masterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(rewardCharacterId);
            
            // 名前があれば
            if (string.IsNullOrEmpty(userMapModel.name) == false) {
              // When the map model has a name, the title names both the user and the stocked
              // location; otherwise it names only the location.
              SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.title.text = userMapModel.name + "が" + SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().name + "の\nマスターになったよ";
            } else {
              SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.title.text = SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().name + "の\nマスターになったよ";
            }
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.message.text = masterModel.name + "の\nたまごを手に入れた";
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.callback = () => {
              
              SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(true);
              SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
            };
          } else {
            
            // 勝ったときはサウンドを止める
            SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
            
            // すでにクリアした人（マーカーを掛けられる）
            Instantiate(Resources.Load("UIDialogQuestGodResult"));
            // The increase case shows a before-and-after marker count. The after value is computed
            // here as userGodModel.marker + amount; for example, marker 5 and amount 3 show 5 and
            // 8.
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.title.text = "のこりマーカー";
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.message.text = string.Empty;
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.messageBefore.text = userGodModel.marker.ToString();
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.messageAfter.text = (userGodModel.marker + amount).ToString();
            SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.callback = () => {
              SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(true);
              SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
            };
          }
        } else if (response["result"].ToString() == "failure") {
          
          // 負けの時はサウンドを止める
          SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
          // The failure effect is played here, and musicName hands "failure" to the lose dialog.
          // Its callback returns to the map like the other outcomes.
          SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("failure");
          
          Instantiate(Resources.Load("UIDialogQuestGodLose"));
          SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.musicName = "failure";
          SingletonMonoBehaviour<StateDialogQuestGodResult>.Instance.callback = () => {
            SingletonMonoBehaviour<StateHeader>.Instance.homeButton.SetActive(true);
            SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
          };
        }
      }
    };
    
    // リトライ設定
    SingletonMonoBehaviour<Model>.Instance.resendCallback = () => {
      // resendCallback restarts the whole coroutine, rebuilding the form from the current amount
      // and models. Both callbacks are assigned before ParseResponse receives the text, so they
      // are in place whenever Model calls them.
      StartCoroutine(connect());
    };
    
    // アプリからのコールバックを実行
    SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
  }
  
  void OnDestroy () {
    // Unloading here lets assets this screen loaded, such as the street-view texture and character
    // atlases, be freed if nothing else still references them.
    Resources.UnloadUnusedAssets();
  }
}
