/*
 * Runs the home screen's bottom bar. Start sets up the banner web view, the ad button, the present
 * badge and the event balloons from the scheduled master data, then leaves the compass waiting.
 * Button handlers open dialogs, the travel menu or server requests. Most of them share the
 * isPressed flag against double taps and hide the native web view, clearing the flag and restoring
 * the view in the dialog's callback. The three coroutines post to one endpoint and assign
 * Model.callback and resendCallback before handing the response to ParseResponse.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A single home-bar instance is reached through the Instance property, which other handlers here
/// also use to reach webViewObject.
/// </summary>
public class StateHomeBar : SingletonMonoBehaviour<StateHomeBar> {
	
	[SerializeField]
	public Animation barAnimation;
	
	[SerializeField]
	GameObject webviewButton;

	[SerializeField]
	public WebViewObject webViewObject;
	
	[SerializeField]
	GameObject compassObject;
	
	[SerializeField]
	GameObject presentButton;
	
	[SerializeField]
	GameObject presentCount;
	
	[SerializeField]
	UILabel presentCountLabel;
	
	[SerializeField]
	GameObject eventButton;
	
	[SerializeField]
	GameObject eventButtonAdballoon;
	
	[SerializeField]
	GameObject rankingAdballoon;
	
	[SerializeField]
	GameObject adButton;
	
	[SerializeField]
	GameObject comboChallengeAdballoon;
	
	[SerializeField]
	GameObject travelAdballoon;
	
	[SerializeField]
	GameObject arrowParent;
	
	[SerializeField]
	GameObject backgroundParent;
	
	[SerializeField]
	GameObject travelObject1;
	
	[SerializeField]
	GameObject travelObject2;
	
	[SerializeField]
	GameObject travelObject3;
	
	[SerializeField]
	TravelParent travelParent1;

	[SerializeField]
	TravelParent travelParent2;
	
	[SerializeField]
	TravelParent travelParent3;

	[SerializeField]
	public GameObject arrowChild1;
	
	[SerializeField]
	public GameObject arrowChild2;
	
	[SerializeField]
	public GameObject arrowChild3;
	
	[SerializeField]
	public GameObject travelChildObject1;
	
	[SerializeField]
	public GameObject travelChildObject2;
	
	[SerializeField]
	public GameObject travelChildObject3;
	
	[SerializeField]
	public GameObject travelChildObject4;
	
	[SerializeField]
	public GameObject travelChildObject5;
	
	[SerializeField]
	public TravelChild travelChild1;
	
	[SerializeField]
	public TravelChild travelChild2;
	
	[SerializeField]
	public TravelChild travelChild3;
	
	[SerializeField]
	public TravelChild travelChild4;
	
	[SerializeField]
	public TravelChild travelChild5;
	
	/// <summary>
	/// Chooses which angle Update eases the compass toward. Wait leaves it alone, Normal turns it
	/// upright and Event turns it upside down.
	/// </summary>
	SubState subState;
	
	/// <summary>
	/// None means the travel menu is closed. While it is Parent or Children, the compass and travel
	/// buttons do nothing, and TravelBackEvent closes the menu.
	/// </summary>
	public TravelSubState travelSubState;
	
	/// <summary>
	/// Scheduled travel entries. They are reloaded in setEventButtons and again on each travel tap.
	/// </summary>
	Dictionary<int, Garveto.MasterTravelListModel.MasterTravelModel> masterTravelListModel;
	
	float longitude;
	
	/// <summary>
	/// Set when a handler opens a dialog or request, so repeated taps are ignored. It is cleared by
	/// that dialog's callback or by the event animation-end methods.
	/// </summary>
	bool isPressed;
	
	public bool isTappable = true;
	
	public void Awake()
	{
		if (this != SingletonMonoBehaviour<StateHomeBar>.Instance)
		{
			return;
		}
	}
	
	void Start()
	{
		this.setInformationBanner ();
		this.setAdButton ();
		this.SetPresentCount ();
		this.setEventButtons ();
		
		subState = SubState.Wait;
		
		travelSubState = TravelSubState.None;
		
		// Puts the compass at half the screen width and 50 units down. Its rotation is eased later
		// in Update.
		compassObject.transform.position = new Vector3 (GameController.Instance.GetWidth () / 2, -50, 0);
	}
	
	void Update()
	{
		switch (subState)
		{
		case SubState.Wait:
			break;
		case SubState.Normal:
			// A Slerp factor of deltaTime * 5 closes a fixed share of the remaining angle each
			// frame. At 60 fps that is about 0.083, so the compass eases in and slows near the
			// target.
			compassObject.transform.rotation = Quaternion.Slerp (compassObject.transform.rotation, Quaternion.Euler (0, 0, 0), Time.deltaTime * 5);
			break;
		case SubState.Event:
			compassObject.transform.rotation = Quaternion.Slerp (compassObject.transform.rotation, Quaternion.Euler (0, 0, 180), Time.deltaTime * 5);
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Hides the whole travel menu: the arrow, the backdrop and all three entry slots.
	/// </summary>
	void initializeTravelParent()
	{
		arrowParent.SetActive(false);
		backgroundParent.SetActive(false);
		travelObject1.SetActive(false);
		travelObject2.SetActive(false);
		travelObject3.SetActive(false);
	}
	
	public void InitializeTravelChild()
	{
		arrowChild1.SetActive(false);
		arrowChild2.SetActive(false);
		arrowChild3.SetActive(false);
		travelChildObject1.SetActive(false);
		travelChildObject2.SetActive(false);
		travelChildObject3.SetActive(false);
		travelChildObject4.SetActive(false);
		travelChildObject5.SetActive(false);
	}
	
	/// <summary>
	/// Shows the banner page in the native web view. When the page sends the message
	/// "InformationBanner", the information dialog opens, just as it does from the button.
	/// </summary>
	void setInformationBanner()
	{
		GameController.Instance.webViewUrl = "https://server.example/lm/webview/banner.php";
		
		webViewObject.Init ((string msg) => {
			
			if(msg == "InformationBanner")
			{
				this.InformationPressEvent();
			}
			
		}, false, "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53", null, false);
		
		webViewObject.LoadURL (GameController.Instance.webViewUrl);
		
		// Fits the web view over webviewButton on a 1136-pixel-high reference layout, with a
		// 220x110 banner scaled by Screen.height/1136. Example at 640x1136 with the button at
		// y=100: top = (1136-110)/2 - 100 = 413 and bottom = 513 + 100 = 613, which leaves 110
		// pixels of height.
		int topMargin = (Screen.height - 110 * Screen.height / 1136)/2 - (int)(webviewButton.transform.localPosition.y) * Screen.height / 1136;
		int bottomMargin = (Screen.height - 110 * Screen.height / 1136)/2 + (int)(webviewButton.transform.localPosition.y) * Screen.height / 1136;
		
		// The horizontal size also scales by Screen.height, so the banner keeps its aspect ratio.
		// The value passed first to SetMargins grows as x grows.
		int rightMargin = (Screen.width - 220 * Screen.height / 1136)/2 + (int)(webviewButton.transform.localPosition.x) * Screen.height / 1136;
		int leftMargin = (Screen.width - 220 * Screen.height / 1136)/2 - (int)(webviewButton.transform.localPosition.x) * Screen.height / 1136;
		
		webViewObject.SetMargins(rightMargin, topMargin, leftMargin, bottomMargin);
	}
	
	void setAdButton()
	{
		// The ad button shows only if no ad bonus has been saved today. connectAd stores the time,
		// and EventButtonEndAnimationEnd checks it again.
		long lastAdTime = LocalData.Instance.GetLastAdTime();
		
		bool result = TimeUtil.IsSameDay(lastAdTime);
		
		if(result == true)
		{
			adButton.SetActive(false);
		}	
		else
		{
			adButton.SetActive(true);
		}
	}
	
	public void SetPresentCount()
	{
		// Shows the badge only when there is at least one present. Counts above 99 are capped: 150
		// shows as "99+", and 0 hides the badge.
		int count = Garveto.UserPresentListModel.Instance.GetAll().Count;
		if (count > 0)
		{
			presentCount.SetActive(true);
			
			if (count <= 99)
			{
				presentCountLabel.text = count+"";
			}
			else
			{
				presentCountLabel.text = 99+"+";
			}
		}
		else
		{
			presentCount.SetActive(false);
		}
	}
	
	void setEventButtons()
	{
		// Each balloon's state is computed here, and the event balloon then reads activeSelf, so
		// these SetActive calls must run first.
		masterTravelListModel = Garveto.MasterTravelListModel.Instance.GetInSchedule();
		travelAdballoon.SetActive(false);
		
		initializeTravelParent();
		InitializeTravelChild();
		
		Garveto.MasterRankingListModel.MasterRankingModel masterRankingModel = Garveto.MasterRankingListModel.Instance.GetInSchedule();
		
		// A rankingId of 0 means no ranking is scheduled.
		if (masterRankingModel.rankingId == 0)
		{
			rankingAdballoon.SetActive(false);
		}
		else
		{
			rankingAdballoon.SetActive(true);
		}
		// Stores the scheduled ranking model, even when its id is 0, so later code can read it.
		Garveto.MasterRankingListModel.Instance.stockMasterRankingModel = masterRankingModel;
		
		// Resets the stored combo challenge model to a new, empty instance; this method never
		// stores the scheduled one.
		Garveto.MasterComboChallengeListModel.Instance.stockMasterComboChallengeModel = new Garveto.MasterComboChallengeListModel.MasterComboChallengeModel();
		
		Garveto.MasterComboChallengeListModel.MasterComboChallengeModel masterComboChallengeModel = Garveto.MasterComboChallengeListModel.Instance.GetInSchedule();
		if (masterComboChallengeModel.comboChallengeId == 0)
		{
			comboChallengeAdballoon.SetActive(false);
		}
		else
		{
			// A scheduled combo challenge still gets no balloon while IsRankingMap is true.
			if(Garveto.MasterRankingListModel.Instance.IsRankingMap == true)
			{
				comboChallengeAdballoon.SetActive(false);
			}
			else
			{
				comboChallengeAdballoon.SetActive(true);
			}
		}
		
		if(masterTravelListModel.Count == 0)
		{
			travelAdballoon.SetActive(false);
		}
		else
		{
			travelAdballoon.SetActive(true);
		}
		
		// The event button's balloon is shown when any of the ranking, combo or travel balloons is
		// on.
		if(rankingAdballoon.activeSelf == true || comboChallengeAdballoon.activeSelf == true || travelAdballoon.activeSelf == true)
		{
			eventButtonAdballoon.SetActive(true);
		}
		else
		{
			eventButtonAdballoon.SetActive(false);
		}
	}
	
	/// <summary>
	/// Runs when the event menu's open animation ends. It keeps the compass on Event and hides the
	/// event balloon while the menu is open.
	/// </summary>
	public void EventButtonStartAnimationEnd()
	{
		subState = SubState.Event;
		eventButtonAdballoon.SetActive(false);
		isPressed = false;
	}
	
	/// <summary>
	/// Undoes the open state: it rechecks the ad button, shows the bar widgets and web view again,
	/// and closes any travel menu visuals.
	/// </summary>
	public void EventButtonEndAnimationEnd()
	{
		this.setAdButton ();
		
		// On closing the event menu ranking, combo challenge and travel are checked for the event
		// balloon, as in setEventButtons.
		if(rankingAdballoon.activeSelf == true || comboChallengeAdballoon.activeSelf == true || travelAdballoon.activeSelf == true)
		{
			eventButtonAdballoon.SetActive(true);
		}
		else
		{
			eventButtonAdballoon.SetActive(false);
		}
		presentButton.SetActive(true);
		webviewButton.SetActive(true);
		webViewObject.SetVisibility(true);
		arrowParent.SetActive(false);
		backgroundParent.SetActive(false);
		isPressed = false;
	}
	
	//MARK:情報
	public void InformationPressEvent()
	{
		// Ignored while a StateDialog or StateName instance exists, as well as while isPressed is
		// set.
		if(StateDialog.Instance != null || StateName.Instance != null)
		{
			return;
		}
		if(isPressed == true)
		{
			return;
		}
		isPressed = true;
		SoundManager.Instance.PlaySoundEffect("decide");
		
		webViewObject.SetVisibility(false);
		
		// The shared URL is switched to the information page before the web-view dialog is
		// created.
		GameController.Instance.webViewUrl = "https://server.example/lm/webview/information.php";
		
		Instantiate(Resources.Load("UIDialogWebView"));
		// Instantiate runs the prefab's Awake at once, so StateDialogWebView.Instance can be used
		// on the next line.
		StateDialogWebView.Instance.buttonNumber = 1;
		StateDialogWebView.Instance.message.text = "お知らせ";
		
		StateDialogWebView.Instance.yesCallback = delegate() {
			webViewObject.SetVisibility(true);
			isPressed = false;
		};
	}
	
	//MARK:ホーム
	public void CompassPressEvent()
	{
		// Has no effect while the travel menu is open. Otherwise it turns the compass back
		// upright.
		if(travelSubState != TravelSubState.None)
		{
			return;
		}
		
		SoundManager.Instance.PlaySoundEffect("list");
		
		subState = SubState.Normal;
	}
	
	//MARK:プレゼント
	public void PresentPressEvent()
	{
		// Uses the same guards as the information button, and the present screen's callback
		// restores the web view and clears isPressed.
		if(StateDialog.Instance != null || StateName.Instance != null)
		{
			return;
		}
		if(isPressed == true)
		{
			return;
		}
		isPressed = true;
		
		webViewObject.SetVisibility(false);
		
		Instantiate(Resources.Load("UIPresent"));
		
		StatePresent.Instance.callback = delegate() {
			webViewObject.SetVisibility(true);
			isPressed = false;
		};
	}
	
	//MARK:広告バルーン
	public void AdButtonEvent()
	{
		// The action is handed to the ads manager before the rewarded ad is shown. The loading
		// overlay and the save request start only when the manager runs it.
		System.Action action = delegate()
		{
			GameController.Instance.setNowLoadingObject(true);
			StartCoroutine(connectAd());
		};
		GameController.Instance.UnityAdsManager.action = action;
		GameController.Instance.UnityAdsManager.ShowRewardedAd();
	}
	
	//MARK:イベント
	public void EventButtonEvent()
	{
		// No isPressed guard here: it only plays a sound and turns the compass.
		SoundManager.Instance.PlaySoundEffect("decide");
		
		subState = SubState.Event;
	}
	
	//MARK:ご当地バルーン
	public void RankingDetailButtonEvent()
	{
		// The sound plays before the isPressed check, so a blocked tap still plays it. An inactive
		// ranking balloon means nothing is scheduled, and a notice dialog opens instead of the
		// request.
		SoundManager.Instance.PlaySoundEffect("decide");
		
		if(isPressed == true)
		{
			return;
		}
		isPressed = true;
		if(rankingAdballoon.activeSelf == false)
		{
			StateHomeBar.Instance.webViewObject.SetVisibility (false);
			Instantiate(Resources.Load("UIDialog"));
			StateDialog.Instance.message.text = "次回のご当地イベントをお楽しみに！";
			
			StateDialog.Instance.callback = delegate() {
				StateHomeBar.Instance.webViewObject.SetVisibility (true);
				isPressed = false;
			};
		}
		else
		{
			GameController.Instance.setNowLoadingObject(true);
			StartCoroutine(connectToRanking());
		}
	}
	
	//MARK:コンボ
	public void ComboChallengeButtonEvent()
	{
		// Works like the ranking button, but uses the combo balloon and the combo request.
		SoundManager.Instance.PlaySoundEffect("decide");
		
		if(isPressed == true)
		{
			return;
		}
		isPressed = true;
		if(comboChallengeAdballoon.activeSelf == false)
		{
			StateHomeBar.Instance.webViewObject.SetVisibility (false);
			Instantiate(Resources.Load("UIDialog"));
			StateDialog.Instance.message.text = "次回のコンボチャレンジをお楽しみに！";
			
			StateDialog.Instance.callback = delegate() {
				StateHomeBar.Instance.webViewObject.SetVisibility (true);
				isPressed = false;
			};
		}
		else
		{
			GameController.Instance.setNowLoadingObject(true);
			StartCoroutine(connectToComboChallenge());
		}
	}
	
	//MARK:旅行
	public void TravelButtonEvent()
	{
		// The schedule is reloaded before the state check, so the stored dictionary is refreshed
		// even when the tap is ignored.
		masterTravelListModel = Garveto.MasterTravelListModel.Instance.GetInSchedule();
		
		if(travelSubState != TravelSubState.None)
		{
			return;
		}
		
		if(masterTravelListModel.Count == 0)
		{
			StateHomeBar.Instance.webViewObject.SetVisibility (false);
			Instantiate(Resources.Load("UIDialog"));
			StateDialog.Instance.message.text = "次回のりょこうをお楽しみに！";
			
			StateDialog.Instance.callback = delegate() {
				StateHomeBar.Instance.webViewObject.SetVisibility (true);
				isPressed = false;
			};
			return;
		}
		else
		{
			int i = 0;
			// Fills at most three slots in the dictionary's enumeration order, and entries after
			// the third are skipped. Example: with two entries, slots 1 and 2 get models and
			// orders 1 and 2, and slot 3 is not touched here.
			foreach(var temp in masterTravelListModel.Values)
			{
				i++;
				if(i == 1)
				{
					travelObject1.SetActive(true);
					travelParent1.masterTravelModel = temp;
					travelParent1.order = 1;
				}
				if(i == 2)
				{
					travelObject2.SetActive(true);
					travelParent2.masterTravelModel = temp;
					travelParent2.order = 2;
				}
				if(i == 3)
				{
					travelObject3.SetActive(true);
					travelParent3.masterTravelModel = temp;
					travelParent3.order = 3;
				}
			}
		}
		
		SoundManager.Instance.PlaySoundEffect("list");
		
		arrowParent.SetActive(true);
		
		backgroundParent.SetActive(true);
		
		// QueueMode.PlayNow starts the open animation right away instead of waiting for a running
		// clip.
		barAnimation.PlayQueued("TravelParentStart", QueueMode.PlayNow);
		
		travelSubState = TravelSubState.Parent;
	}
	
	public void TravelBackEvent()
	{
		// Both open states close the same way, but Children also hides the child entries first.
		// When the menu is already closed, nothing happens.
		if(travelSubState == TravelSubState.Parent)
		{
			SoundManager.Instance.PlaySoundEffect("list");
			
			barAnimation.PlayQueued("TravelParentEnd", QueueMode.PlayNow);
			
			arrowParent.SetActive(false);
			
			backgroundParent.SetActive(false);
			
			travelSubState = TravelSubState.None;
		}
		else if (travelSubState == TravelSubState.Children)
		{
			SoundManager.Instance.PlaySoundEffect("list");
			
			InitializeTravelChild();
			
			barAnimation.PlayQueued("TravelParentEnd", QueueMode.PlayNow);
			
			arrowParent.SetActive(false);
			
			backgroundParent.SetActive(false);
			
			travelSubState = TravelSubState.None;
		}
		else
		{
			return;
		}
	}
	
	IEnumerator connectAd()
	{
		// Posts the common form with the action "home_ad_save" and waits for the response before
		// going on.
		WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("home_ad_save");
		WWW www = new WWW("https://server.example/lm/end_point.php", form);
		yield return www;
		
		// Assigned before ParseResponse is called, so it is in place when the response is handled.
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			
			// These defaults stand when a key is missing. A response with no "result" object at
			// all counts as a success with type 0 and amount 0.
			bool result = true;
			int type = 0;
			int amount = 0;
			
			var dict = MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;
			
			if (dict.ContainsKey("result") == true)
			{
				try
				{
					Dictionary<string,object> resultData = ( Dictionary<string,object> )dict["result"];
					if (resultData.ContainsKey("result") == true)
					{
						result = bool.Parse( resultData["result"].ToString( ) );
					}
					if (resultData.ContainsKey("type") == true)
					{
						type = int.Parse( resultData["type"].ToString( ) );
					}
					if (resultData.ContainsKey("amount") == true)
					{
						amount = int.Parse( resultData["amount"].ToString( ) );
					}
				}
				catch
				{
					return;
				}
				
				// A false result means the server refused the bonus for today. The "already
				// watched" dialog opens, and the ad time is not saved.
				if(result == false)
				{
					webViewObject.SetVisibility(false);
					Instantiate(Resources.Load("UIDialog"));
					StateDialog.Instance.message.text = "今日はすでに広告を見たよ！";
					StateDialog.Instance.callback = delegate() {
						webViewObject.SetVisibility(true);
					};
					GameController.Instance.setNowLoadingObject(false);
					return;
				}
			}
			
			//クールタイムリセット
			LocalData.Instance.SetLastAdTime(TimeUtil.GetUnixTimeNow());
			
			//通信成功ダイアログを出す
			webViewObject.SetVisibility(false);
			Instantiate(Resources.Load("UIDialogGet"));
			StateDialogGet.Instance.message.text = "広告ボーナスゲット！";
			StateDialogGet.Instance.amountLabel.text = "× "+amount;
			
			//画像変更
			if(type == 2)
			{
				StateDialogGet.Instance.crystal.SetActive(true);
			}
			else if(type == 3)
			{
				StateDialogGet.Instance.point.SetActive(true);
			}
			else if(type == 4)
			{
				StateDialogGet.Instance.marker.SetActive(true);
			}
			
			StateDialogGet.Instance.callback = delegate() {
				webViewObject.SetVisibility(true);
			};
			
			GameController.Instance.setNowLoadingObject(false);
		};
		
		// A resend starts the whole coroutine again, with a new request and new callbacks.
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine(connectAd());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	
	IEnumerator connectToRanking()
	{
		WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("ranking_start");
		// The title id is sent encrypted with EncryptRJ256 in the field title_id.
		form.AddField("title_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(LocalData.Instance.GetTitleId().ToString()));
		WWW www = new WWW("https://server.example/lm/end_point.php", form);
		yield return www;
		
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			//成功時、にサーバー接続の御もーダルを閉じる
			GameController.Instance.setNowLoadingObject(false);
			// On success, the overlay is hidden and the Ranking scene loads with a 0.5-second
			// fade.
			FadeManager.Instance.LoadLevel(State.GameState.Ranking, 0.5f);
		};
		
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine(connectToRanking());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	
	IEnumerator connectToComboChallenge()
	{
		// Uses the same flow as connectToRanking, with no extra fields, and ends in the
		// ComboChallenge scene.
		WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("combo_challenge_start");
		WWW www = new WWW("https://server.example/lm/end_point.php", form);
		yield return www;
		
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			//成功時、にサーバー接続の御もーダルを閉じる
			GameController.Instance.setNowLoadingObject(false);
			FadeManager.Instance.LoadLevel(State.GameState.ComboChallenge, 0.5f);
		};
		
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine(connectToComboChallenge());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	
	/// <summary>
	/// Drives only the compass rotation in Update.
	/// </summary>
	enum SubState
	{
		Wait,
		Normal,
		Event
	}
	
	/// <summary>
	/// Public so other code can read and set the travel menu state, which is also used by
	/// InitializeTravelChild's child entries.
	/// </summary>
	public enum TravelSubState
	{
		None,
		Parent,
		Children
	}
}
