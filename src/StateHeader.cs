/*
 * Drives the top header bar. It shows rank, experience, stamina with a recovery countdown,
 * currency totals, weather, time-of-day backgrounds, badge counts for unclaimed items, and a
 * scrolling ticker label. Most values come from the cached UserMapModel snapshot, which
 * UpdateByUserMap re-reads. The name, shop, point shop and home buttons share one gate: no dialog
 * is open, no search press is in progress, and the shared OnPressHeaderAndFooter flag in State is
 * clear. Each of them sets that flag before acting. The name and home paths then post a request in
 * a coroutine and hand Model a success callback and a resend callback before ParseResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateHeader : SingletonMonoBehaviour<StateHeader> {

	//----- 背景 -----
	[SerializeField]
	private GameObject backgroundMorning;
	[SerializeField]
	private GameObject backgroundEvening;
	[SerializeField]
	private GameObject backgroundNight;

	//----- ネーム欄 -----
	[SerializeField]
	private GameObject nameObjects;
	[SerializeField]
	public GameObject nameButton;
	[SerializeField]
	private GameObject nameSprite;

	[SerializeField]
	private UILabel nameLabel;
	[SerializeField]
	private UILabel nameNoButtonLabel;

	[SerializeField]
	private GameObject godCount;
	[SerializeField]
	private UILabel godCountLabel;
	[SerializeField]
	private UILabel rankLabel;
	[SerializeField]
	private UILabel expLabel;
	[SerializeField]
	private UISprite expGauge;
	[SerializeField]
	private GameObject godCountSprite;

	//----- その他欄 -----
	[SerializeField]
	private GameObject weatherSunny;
	[SerializeField]
	private GameObject weatherCloudy;
	[SerializeField]
	private GameObject weatherRainy;
	[SerializeField]
	private GameObject weatherSnowy;

	[SerializeField]
	private GameObject timezoneMorning;
	[SerializeField]
	private GameObject timezoneEvening;
	[SerializeField]
	private GameObject timezoneNight;

	[SerializeField]
	private UILabel staminaLabel;
	[SerializeField]
	private UILabel staminaRemainLabel;
	[SerializeField]
	private UISprite staminaGauge;

	[SerializeField]
	private UILabel crystalAmountLabel;
	[SerializeField]
	private UILabel pointAmountLabel;
	[SerializeField]
	private UILabel markerAmountLabel;

	//----- トップバー -----
	[SerializeField]
	public UILabel topBarLabel;

	//----- Homeボタン -----
	[SerializeField]
	public GameObject homeButton;

	//----- プレゼント内のアイテム数表示ラベル -----
	[SerializeField]
	private  GameObject presentCount;
	[SerializeField]
	private UILabel presentCountLabel;

	public int stamina;
	public int maxStamina;
	/// <summary>
	/// Stays at int.MaxValue until Start reads the master constant. The setStamina calls from
	/// OnEnable run before Start, so they see zero recovered stamina for any elapsed time below
	/// that many seconds.
	/// </summary>
	int staminaRecoveryTime = int.MaxValue;
	Garveto.UserMapModel.MapModel userMapModel;

	public void Awake () {
		if (this != SingletonMonoBehaviour<StateHeader>.Instance) {
			// Unlike the other singletons here, this destroys only the duplicate component,
			// leaving its GameObject in place.
			Destroy (this);
			return;
		}
		// Cached here because OnEnable runs before Start, and setRank reads userMapModel right
		// away.
		userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false);
	}//Awake()

	void OnEnable () {
		setRank ();
		SetWeather ();
		setTimeZone ();
		UpdateByUserMap ();
		SetPresent ();
	}//OnEnable()

	void Start () {
		// Seconds needed to recover one stamina point. Every later setStamina divides by it.
		staminaRecoveryTime = SingletonMonoBehaviour<Garveto.MasterConstantsListModel>.Instance.Get ("stamina_recovery_time").value;
		SetNameAndGod ();
		setStamina ();
	}//Start()

	void Update () {
		// Recomputed every frame from the clock, so the countdown and gauge advance without any
		// server data changing.
		setStamina ();
		updateTopBarLabel ();
	}//Update()

	/// <summary>
	/// Refreshes the header from the user map model.
	/// </summary>
	public void UpdateByUserMap () {
		// Refreshes the cached snapshot first, so every following setter and label uses the same
		// data.
		userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false);
		setRank ();
		setStamina ();
		SetNameAndGod ();
		// The shown crystal total is the sum of the two crystal fields.
		crystalAmountLabel.text = (userMapModel.crystal + userMapModel.crystalFree).ToString ();
		pointAmountLabel.text = userMapModel.point.ToString();
		markerAmountLabel.text = userMapModel.marker.ToString();
	}

	public void SetNameAndGod () {
		int godNum = SingletonMonoBehaviour<Garveto.UserGodListModel>.Instance.GetIsNotGotCount ();
		// A zero or negative count hides the badge. Counts above 99 show as "99+", so 150 displays
		// "99+" and 42 displays "42".
		if (godNum <= 0) {
			godCount.SetActive (false);
			godCountLabel.text = string.Empty;
		} else {
			godCount.SetActive (true);
			godCountLabel.text = godNum.ToString ();
			if (99 < godNum) {
				godCountLabel.text = 99 + "+";
			}
		}
		// An empty or null name shows fallback text on both labels, which NameButtonEvent also
		// treats as the trigger for the naming dialog.
		if (!string.IsNullOrEmpty(userMapModel.name)) {
			nameLabel.text = userMapModel.name;
			nameNoButtonLabel.text = userMapModel.name;
		} else {
			nameLabel.text = "ユーザーじょうほう";
			nameNoButtonLabel.text = "No Name";
		}
	}

	private void setRank () {
		rankLabel.text = userMapModel.rank.ToString ();
		expLabel.text = userMapModel.nowExp + " / " + userMapModel.needExp;
		// Float division gives the gauge fraction, so 30 of 120 fills 0.25.
		expGauge.fillAmount = (float)userMapModel.nowExp / (float)userMapModel.needExp;
	}

	private void setStamina () {
		// Maximum grows by one per rank above 1, so rank 1 gives 30 and rank 5 gives 34.
		maxStamina = 30 + (userMapModel.rank - 1);

		DateTime dt = DateTime.Now.ToUniversalTime();
		// Seconds since the Unix epoch in UTC, compared against staminaUpdatedAt, which is taken
		// to be in the same units.
		TimeSpan ts = dt - new DateTime(1970, 1, 1, 0, 0, 0, 0);

		long nowTime = (long)ts.TotalSeconds;

		// Both operands are integers, so the division already truncates before Floor. With a
		// 300-second recovery and 1000 seconds elapsed, 3 points have recovered.
		int stockStamina = (int)Mathf.Floor ((nowTime - userMapModel.staminaUpdatedAt) / staminaRecoveryTime);
		// At or above the cap, stamina is clamped, the gauge is full and the countdown shows zero.
		if (userMapModel.lastStamina + stockStamina >= maxStamina) {
			stamina = maxStamina;
			staminaLabel.text = maxStamina.ToString () + " / " + maxStamina.ToString ();
			staminaRemainLabel.text = "あと 0:00";
			staminaGauge.fillAmount = 1;
		} else {
			stamina = userMapModel.lastStamina + stockStamina;
			staminaLabel.text = (userMapModel.lastStamina + stockStamina).ToString () + " / " + maxStamina.ToString (); 
			staminaGauge.fillAmount = (float)(userMapModel.lastStamina + stockStamina) / (float)maxStamina;
			// Seconds until the next point: 300 - (1000 % 300) = 200, shown as "3:20".
			// Single-digit seconds get a zero pad, so 125 shows "2:05".
			int remainSeconds = staminaRecoveryTime - (int)((nowTime - userMapModel.staminaUpdatedAt) % staminaRecoveryTime);
			if (remainSeconds % 60 < 10) {
				staminaRemainLabel.text = "あと " + (int)Mathf.Floor (remainSeconds / 60) + ":0" + remainSeconds % 60; 
			} else {
				staminaRemainLabel.text = "あと " + (int)Mathf.Floor (remainSeconds / 60) + ":" + remainSeconds % 60;
			}
		}
	}

	public void SetWeather () {
		// Ids 1 to 4 map to the four icons. Any other id hides all of them.
		weatherSunny.SetActive (SingletonMonoBehaviour<GameController>.Instance.weatherId == 1);
		weatherCloudy.SetActive (SingletonMonoBehaviour<GameController>.Instance.weatherId == 2);
		weatherRainy.SetActive (SingletonMonoBehaviour<GameController>.Instance.weatherId == 3);
		weatherSnowy.SetActive (SingletonMonoBehaviour<GameController>.Instance.weatherId == 4);
	}

	private void setTimeZone () {
		// Background and time-zone icon are switched together, so exactly one of each set is
		// visible for the three zone types.
		TimeUtil.TimeZoneType timeZoneType = TimeUtil.GetTimeZone ();
		backgroundMorning.SetActive (timeZoneType == TimeUtil.TimeZoneType.Morning);
		backgroundEvening.SetActive (timeZoneType == TimeUtil.TimeZoneType.Evening);
		backgroundNight.SetActive (timeZoneType == TimeUtil.TimeZoneType.Night);
		timezoneMorning.SetActive (timeZoneType == TimeUtil.TimeZoneType.Morning);
		timezoneEvening.SetActive (timeZoneType == TimeUtil.TimeZoneType.Evening);
		timezoneNight.SetActive (timeZoneType == TimeUtil.TimeZoneType.Night);
	}

	/// <summary>
	/// Present内のアイテムの数を更新
	/// </summary>
	public void SetPresent () {
		// The badge follows the same rule as the god count: hidden at zero and capped at "99+"
		// above 99.
		int itemCount = SingletonMonoBehaviour<Garveto.UserPresentListModel>.Instance.GetAll().Count;
		if (0 < itemCount) {
			presentCount.SetActive(true);
			if (itemCount <= 99) {
				presentCountLabel.text = itemCount.ToString();
			} else {
				presentCountLabel.text = 99 + "+";
			}
		} else {
			presentCount.SetActive(false);
		}
	}

	private void updateTopBarLabel () {
		// Scrolls the ticker left at 50 units per second. Once the point 320 units right of the
		// label passes the left screen edge (-width / 2), it jumps back to the right edge. With a
		// width of 640 the reset happens when x falls to -640 or below.
		if (-SingletonMonoBehaviour<GameController>.Instance.GetWidth () / 2 < topBarLabel.transform.localPosition.x + 320) {
			topBarLabel.transform.localPosition = new Vector3 (topBarLabel.transform.localPosition.x - 50  * Time.deltaTime, topBarLabel.transform.localPosition.y, topBarLabel.transform.localPosition.z);
		} else {
			topBarLabel.transform.localPosition = new Vector3 (SingletonMonoBehaviour<GameController>.Instance.GetWidth () / 2, topBarLabel.transform.localPosition.y, topBarLabel.transform.localPosition.z);
		}
	}

	public void NameButtonEvent() {
		// Only responds while the name sprite object itself is active.
		if (!nameSprite.activeSelf) {
			return;
		}
		// Any open dialog, present screen or transaction dialog blocks the header buttons.
		if (SingletonMonoBehaviour<StateDialog>.Instance != null || SingletonMonoBehaviour<StateDialogYesNo>.Instance != null || SingletonMonoBehaviour<StateDialogWebView>.Instance != null || SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null || SingletonMonoBehaviour<StatePresent>.Instance != null || SingletonMonoBehaviour<StateDialogTransaction>.Instance != null) {
			return;
		}
		if (State.GameState.Search == SingletonMonoBehaviour<State>.Instance.CurrentState && SingletonMonoBehaviour<StateSearch>.Instance.onPress) {
			return;
		}
		// The shared flag stops a second header or footer press from starting while one is in
		// progress. It is set just below and cleared again in connectToUserInfo's success callback
		// or in the naming dialog callback when no name was entered.
		if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) {
			return;
		}

		SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;

		if (SingletonMonoBehaviour<StateQuestConfirm>.Instance != null) {
			// An open quest confirmation is removed before leaving for user info.
			Destroy (SingletonMonoBehaviour<StateQuestConfirm>.Instance.gameObject);
		}

		// At tutorial progress 5 the name button's raised depths are restored before going to user
		// info.
		if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get (false).tutorialProgress == 5) {
			SetTutorialFinishNameButtonDepth ();

			SingletonMonoBehaviour<SoundManager> .Instance.PlaySoundEffect ("decide");
			SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.SetActive (false);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (true);
			StartCoroutine (connectToUserInfo ());
		} else if (string.IsNullOrEmpty (userMapModel.name)) {
			if (SingletonMonoBehaviour<StateHomeBar>.Instance != null) {
				SingletonMonoBehaviour<StateHomeBar>.Instance.webViewObject.SetVisibility (false);
			}
			// No name yet: the web view is hidden and the naming UI is spawned. Its callback runs
			// after the dialog, re-reads the model, and either continues to user info or releases
			// the press flag so the button works again.
			Instantiate (Resources.Load ("UIName"));
			SingletonMonoBehaviour<StateName>.Instance.callback = delegate () {
				if (SingletonMonoBehaviour<StateHomeBar>.Instance != null) {
					SingletonMonoBehaviour<StateHomeBar>.Instance.webViewObject.SetVisibility (true);
				}
				userMapModel = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get (false);
				if (!string.IsNullOrEmpty(userMapModel.name)) {
					nameLabel.text = userMapModel.name;
					nameNoButtonLabel.text = userMapModel.name;
					SingletonMonoBehaviour<SoundManager> .Instance.PlaySoundEffect ("decide");
					SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.SetActive (false);
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (true);
					StartCoroutine (connectToUserInfo ());
				}else{
					nameLabel.text = "ユーザーじょうほう";
					nameNoButtonLabel.text = "No Name";
					SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = false;
				}
			};
		} else {
			SingletonMonoBehaviour<SoundManager> .Instance.PlaySoundEffect ("decide");
			SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.SetActive (false);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (true);
			StartCoroutine (connectToUserInfo ());
		}
	}

	/// <summary>
	/// Lifts the name button and god-count badge to depths 400 to 403, keeping labels above their
	/// sprites and the badge above the button.
	/// </summary>
	public void SetTutorialNameButtonDepth () {
		UILabel[] nameLabels = nameButton.GetComponentsInChildren<UILabel> ();
		foreach (UILabel label in nameLabels) {
			label.depth = 401;
		}
		UISprite[] namerSprites = nameButton.GetComponentsInChildren<UISprite> ();
		foreach (UISprite sprite in namerSprites) {
			sprite.depth = 400;
		}
		UILabel[] godLabels = godCount.GetComponentsInChildren<UILabel> ();
		foreach (UILabel label in godLabels) {
			label.depth = 403;
		}
		UISprite[] godSprites = godCount.GetComponentsInChildren<UISprite> ();
		foreach (UISprite godSprite in godSprites) {
			godSprite.depth = 402;
		}
	}

	/// <summary>
	/// Same layering as the tutorial version, returned to depths 60 to 63.
	/// </summary>
	public void SetTutorialFinishNameButtonDepth () {
		UILabel[] nameLabels = nameButton.GetComponentsInChildren<UILabel> ();
		foreach (UILabel label in nameLabels) {
			label.depth = 61;
		}
		UISprite[] namerSprites = nameButton.GetComponentsInChildren<UISprite> ();
		foreach (UISprite sprite in namerSprites) {
			sprite.depth = 60;
		}
		UILabel[] godLabels = godCount.GetComponentsInChildren<UILabel> ();
		foreach (UILabel label in godLabels) {
			label.depth = 63;
		}
		UISprite[] godSprites = godCount.GetComponentsInChildren<UISprite> ();
		foreach (UISprite godSprite in godSprites) {
			godSprite.depth = 62;
		}
	}

	/// <summary>
	/// The button and the plain name objects are shown mutually exclusively.
	/// </summary>
	public void SetNameSprite (bool is_visible) {
		nameButton.SetActive (is_visible);
		nameObjects.SetActive (!is_visible);
	}

	public void ShopButtonEvent() {

		if (SingletonMonoBehaviour<StateDialog>.Instance != null 
			       || SingletonMonoBehaviour<StateDialogYesNo>.Instance != null 
			       || SingletonMonoBehaviour<StateDialogWebView>.Instance != null 
			       || SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null 
				|| SingletonMonoBehaviour<StatePresent>.Instance != null
			|| SingletonMonoBehaviour<StateDialogTransaction>.Instance != null) {
			return;
		}
		if (State.GameState.Search == SingletonMonoBehaviour<State>.Instance.CurrentState && SingletonMonoBehaviour<StateSearch>.Instance.onPress) {
			return;
		}
		if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) {
			return;
		}

		SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
		setTimeZone ();
		// If LoadLevel refuses the transition, the method returns before playing the sound or
		// moving the footer arrow.
		if(!SingletonMonoBehaviour<FadeManager> .Instance.LoadLevel(State.GameState.Shop, 0.5f)) {
			return;
		}
		SingletonMonoBehaviour<SoundManager> .Instance.PlaySoundEffect ("decide");
        SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.SetActive(true);
        // Moves the footer selection arrow to x = -239, keeping its y and z.
        SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition = new Vector3(-239, SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition.y, SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition.z);
    }

	public void PointShopButtonEvent() {

		if (SingletonMonoBehaviour<StateDialog>.Instance != null 
			|| SingletonMonoBehaviour<StateDialogYesNo>.Instance != null 
			|| SingletonMonoBehaviour<StateDialogWebView>.Instance != null 
			|| SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null 
			|| SingletonMonoBehaviour<StatePresent>.Instance != null
			|| SingletonMonoBehaviour<StateDialogTransaction>.Instance != null) {
			return;
		}
		if (State.GameState.Search == SingletonMonoBehaviour<State>.Instance.CurrentState && SingletonMonoBehaviour<StateSearch>.Instance.onPress) {
			return;
		}
		if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) {
			return;
		}

		SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
		setTimeZone ();
		if(!SingletonMonoBehaviour<FadeManager> .Instance.LoadLevel(State.GameState.Point, 0.5f)) {
			return;
		}
		SingletonMonoBehaviour<SoundManager> .Instance.PlaySoundEffect ("decide");
	}

	public void HomeButtonEvent () {
		if (SingletonMonoBehaviour<StateDialog>.Instance != null 
			|| SingletonMonoBehaviour<StateDialogYesNo>.Instance != null 
			|| SingletonMonoBehaviour<StateDialogWebView>.Instance != null 
			|| SingletonMonoBehaviour<StateDialogGodDetail>.Instance != null 
			|| SingletonMonoBehaviour<StatePresent>.Instance != null
			|| SingletonMonoBehaviour<StateDialogTransaction>.Instance != null) {
			return;
		}
		if (State.GameState.Search == SingletonMonoBehaviour<State>.Instance.CurrentState && SingletonMonoBehaviour<StateSearch>.Instance.onPress) {
			return;
		}
		if (SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter) {
			return;
		}
		
		SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = true;
		SingletonMonoBehaviour<SoundManager> .Instance.PlaySoundEffect ("decide");
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (true);
		StartCoroutine (connectToHome());
	}

	private IEnumerator connectToHome () {
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("home_start");
		// Coordinates use the invariant culture, so the decimal separator is always a dot
		// regardless of device locale, and each is passed through EncryptRJ256 before being added.
		wwwForm.AddField("latitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		wwwForm.AddField("longitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return www;
		// Both delegates are assigned before ParseResponse is called on the response text. The
		// resend delegate restarts this coroutine, which builds and posts a fresh request.
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			var dicResponce = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
			if (dicResponce.ContainsKey("review_version")) {
				SingletonMonoBehaviour<GameController>.Instance.ReviewVersion = (string)dicResponce["review_version"];
			}
			// Dust particles are turned on and the loading overlay is hidden before the fade to
			// Home begins.
			SingletonMonoBehaviour<GameController>.Instance.IsDustParticle (true);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Home, 0.5f);
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine (connectToHome());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse (www.text);
	}

	private IEnumerator connectToUserInfo () {
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("user_info_start");
		WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return www;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.UserInfo, 0.5f);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (false);
			SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter = false;
			// Reset to an empty mission first, so an earlier stored achievement does not carry
			// over when the response has none.
			SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel = new Garveto.MasterMissionListModel.MasterMissionModel();
			var dicResponce = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
			if (dicResponce.ContainsKey("mission_achievement")) {
				// The achievement id arrives as a string and is parsed to an int before the
				// mission lookup.
				int achievementMissionId = int.Parse((string)dicResponce["mission_achievement"]);
				SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.stockMasterMissionModel = SingletonMonoBehaviour<Garveto.MasterMissionListModel>.Instance.Get(achievementMissionId);
			}
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine (connectToUserInfo());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse (www.text);
	}

	/// <summary>
	/// Unloads assets left unreferenced once the header goes away.
	/// </summary>
	void OnDestroy () {
		Resources.UnloadUnusedAssets ();
	}
}//StateHeader
