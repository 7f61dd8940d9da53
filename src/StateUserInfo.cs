/*
 * Runs the user-information page. Start reads the user's map record, fills the header and top
 * labels, shows a random character from the user's deck, and loads the god list (tutorial or
 * full). It then either queues tutorial guide steps or, when a library reward is waiting, shows
 * the title-reward dialog. After that it fills the count, title and mission labels. Update spins
 * the character backdrop and swaps the current and accumulated count labels every second. All
 * buttons share one onPress flag, so only one action runs at a time; dialog callbacks and the
 * library request's callback clear it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gem;
using Prime31;
using Garveto;
using static State;

/// <summary>
/// State user info.
/// ユーザー情報ページの状態を管理するクラス
/// </summary>
public class StateUserInfo : SingletonMonoBehaviour<StateUserInfo> {

	[SerializeField]
	private UILabel topLabel;

	[SerializeField]
	private GameObject titleSprite;

	[SerializeField]
	private UILabel titleLabel;

	[SerializeField]
	private UISprite characterSprite;

	[SerializeField]
	private UISprite characterCircle;

	[SerializeField]
	private UILabel nowGodCountLabel;

	[SerializeField]
	private UILabel accumulatedGodCountLabel;

	[SerializeField]
	private UILabel nextGodMissionLabel;

	[SerializeField]
	private UILabel libraryCountLabel;

	[SerializeField]
	private UILabel nextLibraryMissionLabel;

	[SerializeField]
	private GameObject godButton;

	/// <summary>
	/// Cached at the start of Start; setCharacter reads its deckId, so it must be set before
	/// setCharacter runs.
	/// </summary>
	private UserMapModel.MapModel userMapModel;

	/// <summary>
	/// Its Count fills the current-count label and is compared against mission thresholds in
	/// setMission, so Start fills it before calling setMission.
	/// </summary>
	private Dictionary<string, UserGodListModel.UserGodModel> userGodListModel;
	/// <summary>
	/// Set only when tutorialProgress is 5. It chooses the tutorial god list and the guide steps,
	/// and it skips the pending-reward check.
	/// </summary>
	private bool isTutorial;

	/// <summary>
	/// Number of entries in the character history list, cached in Start so setMission can compare
	/// it with the library missions.
	/// </summary>
	private int libraryCount;

	// ボタン重複押下防止フラグ
	private bool onPress;

	// 図鑑とマスター表示切り替え用の経過時間
	private float time;

	/// <summary>
	/// Maximum length of the name.
	/// ユーザー名ラベルで一行に表示できる名前の文字数
	/// </summary>
	private int maxNameLength = 8;

	/// <summary>
	/// Awake this instance.
	/// シーンの初期化を行います。
	/// </summary>
	public void Awake()
	{
		// Any copy that is not the registered Instance destroys its own GameObject, leaving one
		// page controller.
		if (this != Instance) {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Start this instance.
	/// ページ遷移後の初期表示を行う処理を実行します。
	/// </summary>
	private void Start()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
		SingletonMonoBehaviour<StateFooter>.Instance.StopFooterAnimation();

		userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get();
		// チュートリアル終了前
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress == 5) {
			// Any other progress value leaves the flag at its default of false.
			this.isTutorial = true;
		}

		if (string.IsNullOrEmpty(userMapModel.name)) {
			topLabel.text = "ユーザーじょうほう";
			SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "あなたのじょうほうだよ";
		} else {
			// Names of up to maxNameLength (8) characters are shown whole. A 10-character name
			// keeps its first 8 characters and gets "..." appended. The header bar below always
			// gets the full name.
			if (userMapModel.name.Length <= maxNameLength) {
				topLabel.text = userMapModel.name + "のじょうほう";
			} else {
				topLabel.text = userMapModel.name.Substring(0, maxNameLength) + "...のじょうほう";
			}
			SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = userMapModel.name + "のじょうほうだよ";
		}

		// キャラクターの表示用セッティング処理を行います
		this.setCharacter();

		// マスターラベルに関する情報がネットワークを通さず取得できる情報
		if (this.isTutorial) {
			// Either list is a dictionary, so Count in the labels and in setMission works the same
			// for both sources.
			this.userGodListModel = SingletonMonoBehaviour<UserGodListModel>.Instance.GetTutorial();
		} else {
			this.userGodListModel = SingletonMonoBehaviour<UserGodListModel>.Instance.GetAll();
		}

		// チュートリアル中はこれ以上の処理は必要ない
		if (this.isTutorial) {
			// The tutorial branch skips the reward check entirely.
			this.setTutorial();
		}
		// 図鑑登録時のミッションが存在するかを確認します
		else if (SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel.missionId != 0) {
			// A nonzero stored missionId means connectLibrary stored an achieved mission on an
			// earlier visit. Its itemId is looked up in the item master to find the reward.
			MasterItemListModel.MasterItemModel masterItemModel;
			masterItemModel = SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel.itemId);
			// ミッション報酬がしょうごうの場合 → しょうごう獲得をお知らせするダイアログを表示します
			if(masterItemModel.type == 6){
				MasterTitleListModel.MasterTitleModel masterTitleModel;
				masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(masterItemModel.value);
				// Item type 6 rewards a title; its value is the title id. The dialog prefab is
				// spawned before its singleton fields are filled, and the amount label is blanked
				// because a title has no quantity.
				Instantiate(Resources.Load("UIDialogGet"));
				SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = masterTitleModel.description + "\nのしょうごうを手に入れた！";
				SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
				SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = masterTitleModel.name;
				SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
				// Closing the dialog replaces the stored mission with a newly constructed model,
				// so the same reward is not offered again on the next Start.
				SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate() {
					SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel = new MasterMissionListModel.MasterMissionModel();
				};
				
			}
		}

		// Update shows only one of these two labels at a time.
		nowGodCountLabel.text = "現在 : " + userGodListModel.Count;
		accumulatedGodCountLabel.text = "合計 : " + SingletonMonoBehaviour<UserGodHistoryListModel>.Instance.GetAll().Count;

		// Stored in a field before setMission runs, because setMission compares it against the
		// library missions.
		libraryCount = SingletonMonoBehaviour<UserCharacterHistoryListModel>.Instance.GetAll().Count;
		libraryCountLabel.text = libraryCount.ToString();

		// These run last because setMission needs both userGodListModel and libraryCount to be
		// filled.
		SetTitle();
		this.setMission();
	}

	/// <summary>
	/// Update this instance.
	/// 毎フレームの更新処理を実行します
	/// </summary>
	private void Update()
	{
		// キャラクター背景の回転演出
		characterCircle.gameObject.transform.Rotate(0, 0, 0.2f);

		// 図鑑とマスター表示切り替えタイマーロジック
		this.time += Time.deltaTime;
		// 図鑑とマスター表示切り替え演出
		this.nowGodCountLabel.gameObject.SetActive((int)(Mathf.Ceil(this.time) % 2) == 0);
		// Ceil(time) % 2 flips once per second. At time 0.5 the ceiling is 1 (odd), so the
		// accumulated label shows. At time 1.5 it is 2 (even), so the current label shows.
		this.accumulatedGodCountLabel.gameObject.SetActive((int)(Mathf.Ceil(this.time) % 2) != 0);
	}

	/// <summary>
	/// Queues two guide steps in order: an introductory message at the centre, then a pointer at
	/// the god button.
	/// </summary>
	private void setTutorial() {

		// The guide prefab is created when missing so StateGuide.Instance is available for
		// positionZ below.
		if(StateGuide.Instance == null)
		{
			Instantiate(Resources.Load("UIGuide"));
		}
			
		StateGuide.GuideModel guideModel;
		guideModel = new StateGuide.GuideModel();
		guideModel.pointPosition = new Vector3(0, 0, StateGuide.Instance.positionZ);
		guideModel.pointScale = new Vector3(100, 100, 100);
		guideModel.messagePosition = StateGuide.MessagePosition.Upper;
		guideModel.message = "ここではあなたの\nマスターとずかんの\nじょうほうを\n見ることができるよ";
		// The first step's callback raises by 300 the depth of every label and sprite under
		// godButton. In NGUI a higher depth draws over lower ones.
		guideModel.callback = delegate() {
						UILabel[] labels = this.godButton.GetComponentsInChildren<UILabel>();
			foreach (UILabel label in labels) {
				label.depth = label.depth + 300;
			}
			UISprite[] sprites = this.godButton.GetComponentsInChildren<UISprite>();
			foreach (UISprite spirte in sprites) {
				spirte.depth = spirte.depth + 300;
			}
		};
		StateGuide.GuideQueue.Enqueue(guideModel);

		// The second step reuses the same guideModel variable and overwrites its position, scale,
		// message and callback before enqueueing again.
		guideModel.pointPosition = new Vector3(-200, -142, StateGuide.Instance.positionZ);
		guideModel.pointScale = new Vector3(1, 1, 1);
		guideModel.messagePosition = StateGuide.MessagePosition.Upper;
		guideModel.message = "マスターのじょうほうを\n見てみよう！";
		guideModel.callback = delegate() {
		};
		StateGuide.GuideQueue.Enqueue(guideModel);
	}

	/// <summary>
	/// Sets the character.
	/// キャラクターをセットするメソッドです。
	/// </summary>
	private void setCharacter()
	{
		int characterId = 0;

		// デッキ内のキャラクター情報をランダムで取得しセットする処理。
		UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<UserDeckListModel>.Instance.Get(this.userMapModel.deckId);
		// Random.Range with int arguments excludes the upper bound, so randomNum is 1 to 4. Each
		// value picks one of the four deck slots, stockId1 to stockId4.
		int randomNum = Random.Range(1, 5);
		if(randomNum == 1)
		{
			UserCharacterListModel.UserCharacterModel userCharacterModel1;
			userCharacterModel1 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
			characterId = userCharacterModel1.characterId;
		}
		else if(randomNum == 2)
		{
			UserCharacterListModel.UserCharacterModel userCharacterModel2;
			userCharacterModel2 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
			characterId = userCharacterModel2.characterId;
		}
		else if(randomNum == 3)
		{
			UserCharacterListModel.UserCharacterModel userCharacterModel3;
			userCharacterModel3 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
			characterId = userCharacterModel3.characterId;
		}
		else if(randomNum == 4)
		{
			UserCharacterListModel.UserCharacterModel userCharacterModel4;
			userCharacterModel4 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
			characterId = userCharacterModel4.characterId;
		}

		// Cleared so no sprite shows until the download callback sets the atlas and the name
		// "<id>_big", for example "12_big" for character 12.
		characterSprite.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(characterId, delegate(UIAtlas atlas) {
			characterSprite.atlas = atlas;
			characterSprite.spriteName = characterId + "_big";
		});

		MasterCharacterListModel.MasterCharacterModel masterCharacterModel;
		// The master type picks the backdrop sprite; type 3 gives "CircleType_3".
		masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId);

		// キャラクターの種族によって背景の色を変更する処理です
		characterCircle.spriteName = "CircleType_" + masterCharacterModel.type;
	}

	/// <summary>
	/// Sets the mission.
	/// ミッションラベルをセットするメソッドです。
	/// </summary>
	private void setMission() 
	{
		// Both labels default to the completion text. Each loop then takes the first mission of
		// its type, in the dictionary's enumeration order, whose missionValue is above the current
		// count. With 7 gods and type-1 missions of 5, 10 and 20 in that order, the label reads
		// "Next... 10 マスター".
		nextGodMissionLabel.text = "ミッションコンプリート!";
		nextLibraryMissionLabel.text = "ミッションコンプリート!";
		Dictionary<int, MasterMissionListModel.MasterMissionModel> masterMissionModelList;
		masterMissionModelList = SingletonMonoBehaviour<MasterMissionListModel>.Instance.GetAll();

		// マスターに関するミッション進捗ラベルの書き換えを行う処理です
		foreach (MasterMissionListModel.MasterMissionModel masterMissionModel in masterMissionModelList.Values) {
			if (masterMissionModel.missionType == 1 && userGodListModel.Count < masterMissionModel.missionValue) {
				nextGodMissionLabel.text = "Next... " + masterMissionModel.missionValue + " マスター";
				break;
			}
		}

		// 図鑑に関するミッション進捗ラベルの書き換えを行う処理です
		foreach (MasterMissionListModel.MasterMissionModel masterMissionModel in masterMissionModelList.Values) {
			if (masterMissionModel.missionType == 2 && libraryCount < masterMissionModel.missionValue) {
				nextLibraryMissionLabel.text = "Next... " + masterMissionModel.missionValue + " 種類";
				break;
			}
		}
	}

	/// <summary>
	/// The title sprite shows when the user owns any title. A nonzero stored title id shows that
	/// title's name. Otherwise the label asks the user to choose a title, or reports having none
	/// when the list is empty.
	/// </summary>
	public void SetTitle()
	{
		int titleLength = SingletonMonoBehaviour<UserTitleListModel>.Instance.GetAll().Count;
		titleSprite.SetActive(0 < titleLength);
		int titleId = SingletonMonoBehaviour<LocalData>.Instance.GetTitleId();
		if (titleId != 0) {
			MasterTitleListModel.MasterTitleModel masterTitleModel;
			masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(titleId);

			// The title is shown on one line, as in TitleListItem and RankingListItem.
			string text = masterTitleModel.name.Replace("\n", string.Empty);
			titleLabel.text = text;
		} else {
			if (0 < titleLength) {
				titleLabel.text = "しょうごうをえらんでね";
			} else {
				titleLabel.text = "しょうごうなし";
			}
		}
	}

	/// <summary>
	/// title button event.
	/// UIのしょうごうを押下した際の処理
	/// </summary>
	public void TitleButtonEvent()
	{
		// A second tap is ignored until the title-list dialog's callback clears onPress.
		if (onPress) {
			return;
		}
		onPress = true;
		// SNSの拡張スプライトを閉じる
		SingletonMonoBehaviour<StateUserInfoSNS>.Instance.CloseArrowPressEvent();
		// The dialog is spawned first so its singleton exists when the callback is assigned.
		Instantiate(Resources.Load("UIDialogTitleList"));
		SingletonMonoBehaviour<StateDialogTitleList>.Instance.callback = delegate () {
			onPress = false;
		};
	}

	/// <summary>
	/// God button event.
	/// UIのマスターを押下した際の処理
	/// </summary>
	public void GodButtonEvent()
	{
		if (onPress) {
			return;
		}
		// onPress stays set because the page fades out to the god scene over 0.5 seconds.
		onPress = true;
		// SE - 決定音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		// State - ユーザー情報 -> マスター遷移
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(GameState.God, 0.5f);
	}

	/// <summary>
	/// Library button event.
	/// UIのずかんを押下した際の処理
	/// </summary>
	public void LibraryButtonEvent()
	{
		if (onPress) {
			return;
		}
		onPress = true;
		// SNSの拡張スプライトを閉じる
		SingletonMonoBehaviour<StateUserInfoSNS>.Instance.CloseArrowPressEvent();
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		// The loading indicator stays up until the Model callback in connectLibrary hides it.
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(connectLibrary());
	}

	/// <summary>
	/// Help button event.
	/// UIのマニュアルを押下した際の処理
	/// </summary>
	public void HelpButtonEvent()
	{
		if (onPress) {
			return;
		}
		onPress = true;
		// SNSの拡張スプライトを閉じる
		SingletonMonoBehaviour<StateUserInfoSNS>.Instance.CloseArrowPressEvent();
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		// The callback that clears onPress is set on the StateDialog instance after the prefab is
		// spawned.
		Instantiate(Resources.Load("UIDialogHowToPlay"));
		SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate () {
			onPress = false;
		};
	}

	/// <summary>
	/// Connects the library.
	/// ネットワークを通し、ずかんページに必要な情報を取得する処理。
	/// </summary>
	private IEnumerator connectLibrary()
	{
		// ネットワークに必要なデータを用意
		WWWForm param = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_start");

		// リクエスト先とパラメーターからWWWクラスを生成する
		WWW www = new WWW("https://game-server.example/lm/end_point.php", param);

		// 通信が完了するまで待つ
		yield return www;

		// SingletonMonoBehaviourのcallbackを定義する
		SingletonMonoBehaviour<Model>.Instance.callback = delegate () {
			// ローディング表示を非表示にする
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			// UIのずかんを表示する
			Instantiate(Resources.Load("UILibrary"));
			// This is the only place the library path clears onPress.
			onPress = false;
			// The stored mission is reset first. It is replaced only when the reply has
			// "mission_achievement". That value is parsed from a string to an int id, and the
			// mission found for it is what Start later checks for a title reward.
			SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel = new MasterMissionListModel.MasterMissionModel();
			// ネットワークレスポンステキストをデシリアライズ
			var dict = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;

			// ミッションの取得を行う処理です
			if(dict.ContainsKey("mission_achievement")){
				// ミッション条件を満たしている場合、ミッションidを取得
				int missionId = int.Parse( (string)dict["mission_achievement"]);
				// 取得したミッションidからミッション情報を取得する
				SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel = SingletonMonoBehaviour<MasterMissionListModel>.Instance.Get(missionId);
			}
		};

		// リクエストに失敗していたらネットワークエラーハンドリングを行う処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			// A resend starts this whole coroutine again, which builds a new form and request.
			StartCoroutine(connectLibrary());
		};
		// Both delegates are assigned before the reply text is handed to ParseResponse.
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	/// <summary>
	/// Raises the destroy event.
	/// 終了イベント
	/// </summary>
	private void OnDestroy()
	{
		// Releases assets left without references once the page is torn down.
		Resources.UnloadUnusedAssets();
	}
}
