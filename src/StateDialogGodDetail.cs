using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garveto;

public class StateDialogGodDetail : SingletonMonoBehaviour<StateDialogGodDetail>
{
	[SerializeField]
	public Animation animations;
	[SerializeField]
	public UILabel locationLabel;
	[SerializeField]
	public GameObject scheduleObject;
	[SerializeField]
	public UILabel scheduleOpenLabel;
	[SerializeField]
	public UILabel scheduleCloseLabel;
	[SerializeField]
	public UILabel remainTimeLabel;
	[SerializeField]
	public UITexture locationTexture;
	[SerializeField]
	public UISprite rewardCharacter;
	[SerializeField]
	public UISprite rewardCharacterType;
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
	public UILabel godNameLabel;
	[SerializeField]
	public UILabel startDate;
	[SerializeField]
	public UILabel remainMarkerLabel;
	[SerializeField]
	public UILabel scoreLabel;
	[SerializeField]
	public GameObject OKButton;
	[SerializeField]
	public UISprite OKButtonSprite;
	[SerializeField]
	public UILabel OKButtonLabel;

	// instance value
	public UserGodListModel.UserGodModel userGodModel;
	MasterQuestListModel.MasterQuestModel masterQuestModel;

	// callback
	public Callback callback;
	public Callback successCallback;
	public Callback failureCallback;
	public delegate void Callback ();

	// using
	private bool onPress = false;

	public void Awake ()
	{
		if (this != SingletonMonoBehaviour<StateDialogGodDetail>.Instance) {
			Destroy (this.gameObject);
			return;
		}
	}

	void Start ()
	{
#if UNITY_EDITOR
		Debug.Log ("name : StateDialogGodDetail");
#endif

		MasterLocationListModel.MasterLocationModel masterLocationModel = SingletonMonoBehaviour<MasterLocationListModel>.Instance.Get (this.userGodModel.locationId);
		this.masterQuestModel = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get (this.userGodModel.questId);

		this.locationLabel.text = masterLocationModel.name + "マスター";

		// 期間
		this.setSchedule ();

		this.setRemainTime ();

		// キャラクター
		this.setCharacter ();

		// 出現条件
		this.setCondition ();

		// 神様情報
		this.setGodStatus ();

		// OKButton
		this.setOKButton ();

		this.OKButton.SetActive (this.checkReward ());

		if (this.userGodModel.locationId == 0 && this.userGodModel.questId == 0) {
			this.setTutorial ();
		}
	}

	void Update ()
	{
		this.setRemainTime ();
	}

	private void setTutorial ()
	{
		if (SingletonMonoBehaviour<StateGuide>.Instance == null) {
			Instantiate (Resources.Load ("UIGuide"));
		}

		StateGuide.GuideModel guideModel;

		guideModel = new StateGuide.GuideModel ();
		guideModel.pointPosition = new Vector3 (0.0f, 25.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3 (1.5f, 1.5f, 1.0f);
		guideModel.messagePosition = StateGuide.MessagePosition.Upper;
		guideModel.message = "さきほどのおでかけで\n手に入れたタマゴだよ";
		StateGuide.GuideQueue.Enqueue (guideModel);

		guideModel.pointPosition = new Vector3 (0.0f, -295.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3 (100.0f, 0.75f, 1.0f);
		guideModel.message = "ほかのプレイヤーが\nこの場所のマスターになると\nタマゴを取られてしまうんだ";
		StateGuide.GuideQueue.Enqueue (guideModel);

		guideModel.pointPosition = new Vector3 (210.0f, 110.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3 (1.0f, 1.0f, 1.0f);
		guideModel.message = "ふか までに\nプレイヤーにタマゴを\n取られないように";
		StateGuide.GuideQueue.Enqueue (guideModel);

		guideModel.message = "おでかけして\nマーカーを追加して\nたまごを守ってね";
		StateGuide.GuideQueue.Enqueue (guideModel);

		guideModel.message = "ベットしたマーカーは\n1日に1つ\n減っていくよ";
		StateGuide.GuideQueue.Enqueue (guideModel);

		guideModel.pointPosition = new Vector3 (13.0f, -450.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3 (1.5f, 0.4f, 1.0f);
		guideModel.message = "どうやらタマゴが\n ふか したみたい";
		guideModel.callback = () => {
			UILabel[] labels = this.OKButton.GetComponentsInChildren<UILabel> ();
			foreach (UILabel label in labels) {
				label.depth += 300;
			}
			
			UISprite[] sprites = this.OKButton.GetComponentsInChildren<UISprite> ();
			foreach (UISprite sprite in sprites) {
				sprite.depth += 300;
			}
		};
		StateGuide.GuideQueue.Enqueue (guideModel);
	}

	private void setTutorialGet ()
	{
		if (SingletonMonoBehaviour<StateGuide>.Instance == null) {
			Instantiate (Resources.Load ("UIGuide"));
		}

		StateGuide.GuideModel guideModel;

		guideModel = new StateGuide.GuideModel ();
		guideModel.pointPosition = new Vector3 (0.0f, 0.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3 (100.0f, 100.0f, 1.0f);
		guideModel.messagePosition = StateGuide.MessagePosition.Upper;
		guideModel.message = "おめでとう！\nタマゴが ふか したよ！";
		StateGuide.GuideQueue.Enqueue (guideModel);
	}

	private void setSchedule ()
	{
		if (this.masterQuestModel.closeAt == 0) {
			this.scheduleObject.SetActive (false);
			this.scheduleOpenLabel.text = string.Empty;
			this.scheduleCloseLabel.text = string.Empty;
		} else {
			this.scheduleObject.SetActive (true);

			this.scheduleOpenLabel.text = TimeUtil.UnixTimeToDateTime (this.masterQuestModel.openAt).ToString ("M月d日 HH:mm");
			this.scheduleCloseLabel.text = TimeUtil.UnixTimeToDateTime (this.masterQuestModel.closeAt).ToString ("M月d日 HH:mm");
		}
	}

	private void setRemainTime ()
	{
		long second;

		if (this.userGodModel.isGot) {
			this.remainTimeLabel.text = "--";
		} else {
			second = this.userGodModel.lastUpdatedAt + this.masterQuestModel.godRewardSecond - TimeUtil.GetUnixTimeNow ();

			if (second < 0) {
				second = 0;
			}

			this.remainTimeLabel.text = TimeUtil.GetGodRewardTime (second).ToString ();
		}
	}

	private void setCharacter ()
	{
		// マスター獲得場所のストリートビュー
		SingletonMonoBehaviour<MasterLocationListModel>.Instance.SetStock (this.userGodModel.locationId);
		SingletonMonoBehaviour<GoogleMapManager>.Instance.SetGoogleMap (GoogleMapManager.MapType.StreetView, SingletonMonoBehaviour<GoogleMapManager>.Instance.defaultPitch, (Texture texture) => {
			this.locationTexture.mainTexture = texture;
		});

		// たまごキャラ
		int bossCharacterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId (this.masterQuestModel);
		MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (bossCharacterId);
		this.rewardCharacter.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig (bossCharacterId, (UIAtlas atlas) => {
			this.rewardCharacter.atlas = atlas;
			this.rewardCharacter.spriteName = bossCharacterId + "_big";
			this.rewardCharacterType.spriteName = "TypeIcon_" + masterCharacterModel.type;
		});
	}

	private void setCondition ()
	{
		this.difficultyLabel.text = this.masterQuestModel.difficulty.ToString ();

		this.staminaLabel.text = this.masterQuestModel.stamina.ToString ();

		this.weatherSunny.SetActive (this.masterQuestModel.weatherSunny);
		this.weatherCloudy.SetActive (this.masterQuestModel.weatherCloudy);
		this.weatherRainy.SetActive (this.masterQuestModel.weatherRainy);
		this.weatherSnowy.SetActive (this.masterQuestModel.weatherSnowy);

		this.timeZoneMorning.SetActive (this.masterQuestModel.timeZoneMorning);
		this.timeZoneEvening.SetActive (this.masterQuestModel.timeZoneEvening);
		this.timeZoneNight.SetActive (this.masterQuestModel.timeZoneNight);
	}

	private void setGodStatus ()
	{
		if (string.IsNullOrEmpty (SingletonMonoBehaviour<UserMapModel>.Instance.Get (false).name)) {
			this.godNameLabel.text = "No Name";
		} else {
			this.godNameLabel.text = SingletonMonoBehaviour<UserMapModel>.Instance.Get (false).name;
		}

		this.startDate.text = TimeUtil.UnixTimeToDateTime (this.userGodModel.lastUpdatedAt).ToString ("M月d日") + "から";
		this.remainMarkerLabel.text = this.userGodModel.remainMarker.ToString ();
		this.scoreLabel.text = this.userGodModel.totalScore.ToString ();
	}

	private void setOKButton ()
	{
		if (this.userGodModel.isGot) {
			this.OKButtonSprite.color = Color.gray;
			this.OKButtonLabel.color = Color.gray;
		}
	}

	private bool checkReward ()
	{
		if (this.userGodModel.lastUpdatedAt + this.masterQuestModel.godRewardSecond <= TimeUtil.GetUnixTimeNow ()) {
			return true;
		} else {
			return false;
		}
	}

	public void BackButtonEvent ()
	{
		if (this.callback != null) {
			this.callback ();
		}

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_end");
		this.animations.PlayQueued ("PopupEnd", QueueMode.CompleteOthers);
	}

	public void OkButtonEvent ()
	{
		if (this.onPress) {
			return;
		}
		this.onPress = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("decide");

		if (this.userGodModel.isGot) {
			Instantiate (Resources.Load ("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "すでに ふか したよ！\nもう一度おでかけすると\nまたタマゴを手に入れられるよ！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {this.onPress = false;};
		} else {
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (true);
			StartCoroutine (connect ());
		}
	}

	private void destroy ()
	{
		Destroy (this.gameObject);
	}

	private IEnumerator connect ()
	{
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm ("user_info_save");
		wwwForm.AddField ("location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256 (this.userGodModel.locationId.ToString ()));
		wwwForm.AddField ("quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256 (this.userGodModel.questId.ToString ()));

		WWW www = new WWW ("https://game.example/lm/end_point.php", wwwForm);
		yield return www;

		SingletonMonoBehaviour<Model>.Instance.callback = () => {
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (false);

			Dictionary<string, object> responseDictionary = MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;
			if (responseDictionary.ContainsKey ("result")) {
				string jsonResult = responseDictionary ["result"].ToString ();
				if (jsonResult == "success") {
					if (this.successCallback != null) {
						this.successCallback ();
					}

					if (this.userGodModel.locationId == 0 && this.userGodModel.questId == 0) {
						UILabel[] labels = this.OKButton.GetComponentsInChildren<UILabel> ();
						foreach (UILabel label in labels) {
							label.depth = 114;
						}
						
						UISprite[] sprites = this.OKButton.GetComponentsInChildren<UISprite> ();
						foreach (UISprite sprite in sprites) {
							sprite.depth = 113;
						}
						
						this.setTutorialGet ();
					}

					Destroy (this.gameObject);
				} else if (jsonResult == "failure") {
					if (this.failureCallback != null) {
						this.failureCallback ();
					}
				}
			}
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = () => {
			StartCoroutine (connect ());
		};
		SingletonMonoBehaviour<Model>.Instance.ParseResponse (www.text);
	}

	void OnDestroy ()
	{
		Resources.UnloadUnusedAssets ();
	}
}
