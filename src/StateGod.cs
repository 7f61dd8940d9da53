/*
 * Drives a three-level drill-down screen: areas, then the prefectures of one area, then a paged
 * list of up to eight locations within one prefecture. Start loads the user's records (a tutorial
 * set or the full set) and tallies them by area and prefecture with setCount. Update runs a small
 * state machine: each *Start state triggers destroy animations on the previous level's spawned
 * objects, builds the next level, then settles in a resting state. areaId and prefectureId are
 * read here but assigned only from outside this class. In the location view, swipes and arrow
 * buttons change the page, and each row opens a detail dialog whose callbacks either refresh the
 * counts or leave the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Garveto;
using static State;

/// <summary>
/// Only one instance is kept alive (see Awake); all spawned Area and Prefecture objects are
/// parented under this object's transform, which is how the destroy methods find them again.
/// </summary>
public class StateGod : SingletonMonoBehaviour<StateGod>
{
	/// <summary>
	/// The *Start values are transitional: Update handles each one in a single frame and moves to
	/// the matching resting value. Wait has no handling in Update.
	/// </summary>
	public enum GodSubState
	{
		AreaStart = 0,
		Area = 1,
		PrefectureStart = 2,
		Prefecture = 3,
		LocationStart = 4,
		Location = 5,
		Wait = 6,
	}
	
	/// <summary>
	/// Holds the page-slide clips; LeftButtonEvent and RightButtonEvent do nothing while any clip
	/// on it is playing.
	/// </summary>
	[SerializeField] public Animation animations;
	[SerializeField] private GameObject leftArrow;
	[SerializeField] private GameObject rightArrow;
	[SerializeField] private UILabel locationTitleLabel;
	[SerializeField] private UILabel locationNoneLabel;
	[SerializeField] private UILabel pageLabel;
	[SerializeField] private GameObject locationList;
	/// <summary>
	/// Eight fixed row slots. Slot n shows item index n-1 of the current page, so listCount must
	/// stay 8 to match them.
	/// </summary>
	[SerializeField] private GameObject list1;
	[SerializeField] private GameObject list2;
	[SerializeField] private GameObject list3;
	[SerializeField] private GameObject list4;
	[SerializeField] private GameObject list5;
	[SerializeField] private GameObject list6;
	[SerializeField] private GameObject list7;
	[SerializeField] private GameObject list8;
	/// <summary>
	/// Per-row marker, turned on only for rows whose record passes the readiness test used in
	/// setCount.
	/// </summary>
	[SerializeField] private GameObject finishObject1;
	[SerializeField] private GameObject finishObject2;
	[SerializeField] private GameObject finishObject3;
	[SerializeField] private GameObject finishObject4;
	[SerializeField] private GameObject finishObject5;
	[SerializeField] private GameObject finishObject6;
	[SerializeField] private GameObject finishObject7;
	[SerializeField] private GameObject finishObject8;
	[SerializeField] private UILabel locationLabel1;
	[SerializeField] private UILabel locationLabel2;
	[SerializeField] private UILabel locationLabel3;
	[SerializeField] private UILabel locationLabel4;
	[SerializeField] private UILabel locationLabel5;
	[SerializeField] private UILabel locationLabel6;
	[SerializeField] private UILabel locationLabel7;
	[SerializeField] private UILabel locationLabel8;
	
	/// <summary>
	/// Record bound to each row and read by the matching ListNButtonEvent. These are only
	/// overwritten, never cleared, so a slot left empty on the current page still holds a record
	/// from an earlier build.
	/// </summary>
	private UserGodListModel.UserGodModel userGodModel1;
	private UserGodListModel.UserGodModel userGodModel2;
	private UserGodListModel.UserGodModel userGodModel3;
	private UserGodListModel.UserGodModel userGodModel4;
	private UserGodListModel.UserGodModel userGodModel5;
	private UserGodListModel.UserGodModel userGodModel6;
	private UserGodListModel.UserGodModel userGodModel7;
	private UserGodListModel.UserGodModel userGodModel8;
	public GodSubState godSubState;
	private UserMapModel.MapModel userMapModel;
	private Dictionary<string, UserGodListModel.UserGodModel> userGodListModel;
	/// <summary>
	/// areaId -&gt; prefectureId -&gt; number of records; userGodFinishArray has the same shape but
	/// counts only ready records.
	/// </summary>
	private Dictionary<int, Dictionary<int, int>> userGodArray;
	private Dictionary<int, Dictionary<int, int>> userGodFinishArray;
	/// <summary>
	/// Per-area totals of all records and of ready records; only areas with at least one record get
	/// a key.
	/// </summary>
	private Dictionary<int, int> userGodAreaCount;
	private Dictionary<int, int> userGodAreaFinishCount;
	/// <summary>
	/// Maps an area id to the prefecture id placed in the first grid cell of that area's prefecture
	/// layout. Keys 1 to 8 only.
	/// </summary>
	private Dictionary<int, int> firstPrefecturesIdList;
	public int areaId;
	public int prefectureId;
	/// <summary>
	/// One-based page index into the filtered location list; reset to 1 when backing out of the
	/// location view.
	/// </summary>
	private int page = 1;
	private int listCount = 8;
	/// <summary>
	/// Names longer than this are cut to this many characters plus "...".
	/// </summary>
	private int maxNameLength = 8;
	private bool isTutorial;
	/// <summary>
	/// Cleared while the tutorial guide runs and set again by the second guide message's callback;
	/// nothing in this class reads it.
	/// </summary>
	public bool isTappable = true;
	/// <summary>
	/// touchFlag and positionX track a single press in the location view so a release can be
	/// measured as a horizontal swipe.
	/// </summary>
	private bool touchFlag;
	private float positionX;
	/// <summary>
	/// Minimum horizontal travel, in mouse-position units, for a release to count as a page swipe.
	/// </summary>
	private float slideDistance = 50f;
	private GameObject dialogGodDetail;
	/// <summary>
	/// Blocks a second help dialog from opening; cleared by the web view's yes callback or by the
	/// detail dialog's plain callback.
	/// </summary>
	private bool onPress;

	public new void Awake()
	{
		// A second copy created by a scene reload destroys itself, leaving the existing singleton
		// in charge.
		if (this != Instance) {
			Destroy(gameObject);
			return;
		}
	}

	void Start()
	{
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);

		SingletonMonoBehaviour<StateFooter>.Instance.StopFooterAnimation();

		// Fetches the map model; a tutorialProgress of 5 switches the whole screen into tutorial
		// mode.
		userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 5) {
			isTutorial = true;
		}

		// The header greeting falls back to a nameless form when the user has no name.
		if (String.IsNullOrEmpty(userMapModel.name)) {
			SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "あなたのマスター・タマゴのじょうほうだよ";
		} else {
			SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = userMapModel.name + "のマスター・タマゴのじょうほうだよ";
		}

		// Hides arrows and the list until a state that needs them is reached.
		leftArrow.SetActive(false);
		rightArrow.SetActive(false);
		locationList.SetActive(false);

		locationTitleLabel.text = string.Empty;
		locationNoneLabel.text = string.Empty;
		pageLabel.text = string.Empty;

		if (isTutorial) {
			userGodListModel = SingletonMonoBehaviour<UserGodListModel>.Instance.GetTutorial();
		} else {
			userGodListModel = SingletonMonoBehaviour<UserGodListModel>.Instance.GetAll();
		}
		// The dictionaries must exist before setCount, which clears and refills them.
		userGodArray = new Dictionary<int, Dictionary<int, int>>();
		userGodFinishArray = new Dictionary<int, Dictionary<int, int>>();
		userGodAreaCount = new Dictionary<int, int>();
		userGodAreaFinishCount = new Dictionary<int, int>();

		setCount();

		// The first Update builds the area level.
		godSubState = GodSubState.AreaStart;

		// Guide messages are queued before the first frame.
		if (isTutorial) {
			setTutorial();
		}

		// Filled here, after Start, but only read when PrefectureStart runs in a later Update.
		setFirstPrefectures();
	}
	
	void Update()
	{
		switch (godSubState) {
			// Clears location-view controls and starts destroy animations on any prefecture
			// objects before spawning area objects. The same pattern is used for the prefecture
			// level below.
			case GodSubState.AreaStart:
				leftArrow.SetActive(false);
				rightArrow.SetActive(false);
				locationList.SetActive(false);
				pageLabel.text = string.Empty;
				
				destroyPrefectureObjects();
				setAreaObjects();

				godSubState = GodSubState.Area;
				break;
			case GodSubState.Area:
				break;
			case GodSubState.PrefectureStart:
				leftArrow.SetActive(false);
				rightArrow.SetActive(false);
				locationList.SetActive(false);
				pageLabel.text = string.Empty;

				destroyAreaObjects();
				setPrefecturesObjects();

				godSubState = GodSubState.Prefecture;
				break;
			case GodSubState.Prefecture:
				break;
			// Both grid levels are torn down and the fixed eight-row list is filled instead.
			case GodSubState.LocationStart:
				locationList.SetActive(true);

				destroyAreaObjects();
				destroyPrefectureObjects();
				setLocationList();

				godSubState = GodSubState.Location;
				break;
			case GodSubState.Location:
				// The x position is captured on press and compared on release. For example, a
				// press at 300 and a release at 380 moves +80, which exceeds 50, so the previous
				// page opens if the left arrow is shown. A release at 220 moves -80 and opens the
				// next page instead.
				if (Input.GetMouseButton(0) && !touchFlag) {
					touchFlag = true;
					positionX = Input.mousePosition.x;
				}
				if (!Input.GetMouseButton(0) && touchFlag) {
					touchFlag = false;
					if (slideDistance < Input.mousePosition.x - positionX && leftArrow.activeSelf) {
						LeftButtonEvent();
					}
					if (slideDistance < positionX - Input.mousePosition.x && rightArrow.activeSelf) {
						RightButtonEvent();
					}
				}

				break;
			case GodSubState.Wait:
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Queues two guide steps and blocks taps. The second step's callback re-enables tapping and
	/// puts the first Area child into its tutorial mode. The guide prefab is instantiated first if
	/// no guide exists, so Instance is usable on the following lines.
	/// </summary>
	private void setTutorial()
	{
		isTappable = false;
		
		if (SingletonMonoBehaviour<StateGuide>.Instance == null) {
			Instantiate(Resources.Load("UIGuide"));
		}
		
		var guideModel = new StateGuide.GuideModel();
		guideModel.pointPosition = new Vector3(0 , -0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3(100, 100, 1);
		guideModel.messagePosition = StateGuide.MessagePosition.Upper;
		guideModel.message = "ここではあなたの\nマスターとタマゴの\nじょうほうを\n見ることができるよ";
		StateGuide.GuideQueue.Enqueue(guideModel);
		
		guideModel.pointPosition = new Vector3(0 , -80, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale = new Vector3(100, 1.4f, 1);
		guideModel.messagePosition = StateGuide.MessagePosition.Upper;
		guideModel.message = "さきほどおでかけした\nちいきを選択しよう！";
		guideModel.callback = () =>
		{
			isTappable = true;
			
			var areas = gameObject.GetComponentInChildren<Area>();
			areas.SetTutorial();
		};
		StateGuide.GuideQueue.Enqueue(guideModel);
	}
	
	/// <summary>
	/// Raises every label and sprite under row 1 to depths 312 and 311; setTutorialDepthEnd puts
	/// them back.
	/// </summary>
	private void setTutorialDepthStart()
	{
		UILabel[] components = list1.GetComponentsInChildren<UILabel>();
		foreach (UILabel component in components) {
			component.depth = 312;
		}
		
		UISprite[] components2 = list1.GetComponentsInChildren<UISprite>();
		foreach (UISprite component2 in components2) {
			component2.depth = 311;
		}
	}
	
	/// <summary>
	/// Restores row 1 depths: labels to 52, the sprite named "Button" to 50, and all other sprites
	/// to 51.
	/// </summary>
	private void setTutorialDepthEnd()
	{
		UILabel[] components = list1.GetComponentsInChildren<UILabel>();
		foreach (UILabel component in components) {
			component.depth = 52;
		}
		
		UISprite[] components2 = list1.GetComponentsInChildren<UISprite>();
		foreach (UISprite component2 in components2) {
			if (component2.gameObject.name == "Button") {
				component2.depth = 50;
			} else {
				component2.depth = 51;
			}
		}
	}

	private void setFirstPrefectures()
	{
		firstPrefecturesIdList = new Dictionary<int, int>();
		
		firstPrefecturesIdList.Add(1, 1);
		firstPrefecturesIdList.Add(2, 2);
		firstPrefecturesIdList.Add(3, 8);
		firstPrefecturesIdList.Add(4, 15);
		firstPrefecturesIdList.Add(5, 24);
		firstPrefecturesIdList.Add(6, 31);
		firstPrefecturesIdList.Add(7, 36);
		firstPrefecturesIdList.Add(8, 40);
	}
	
	/// <summary>
	/// Recounts from userGodListModel. The method clears the dictionaries first, so it can be rerun
	/// after records change. A record is ready when lastUpdatedAt + godRewardSecond &lt;= now and
	/// it is not isGot. For example, with lastUpdatedAt 1000, godRewardSecond 600 and now 1700,
	/// 1600 &lt;= 1700, so the record is ready.
	/// </summary>
	private void setCount()
	{
		userGodArray.Clear();
		userGodFinishArray.Clear();
		userGodAreaCount.Clear();
		userGodAreaFinishCount.Clear();

		foreach (UserGodListModel.UserGodModel model in userGodListModel.Values)
		{
			var masterQuestmodel = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(model.questId);
			var masterLocationModel = SingletonMonoBehaviour<MasterLocationListModel>.Instance.Get(model.locationId);

			// Nested counter: a new area entry starts with this prefecture at 1, and later records
			// increment it.
			if (userGodArray.ContainsKey(masterLocationModel.areaId)) {
				if (userGodArray[masterLocationModel.areaId].ContainsKey(masterLocationModel.prefecturesId)) {
					userGodArray[masterLocationModel.areaId][masterLocationModel.prefecturesId]++;
				} else {
					userGodArray[masterLocationModel.areaId].Add(masterLocationModel.prefecturesId, 1);
				}
			} else {
				Dictionary<int, int> prefectures = new Dictionary<int, int>();
				prefectures.Add(masterLocationModel.prefecturesId, 1);
				userGodArray.Add(masterLocationModel.areaId, prefectures);
			}

			if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
				if (userGodFinishArray.ContainsKey(masterLocationModel.areaId)) {
					if (userGodFinishArray[masterLocationModel.areaId].ContainsKey(masterLocationModel.prefecturesId)) {
						userGodFinishArray[masterLocationModel.areaId][masterLocationModel.prefecturesId]++;
					} else {
						userGodFinishArray[masterLocationModel.areaId].Add(masterLocationModel.prefecturesId, 1);
					}
				} else {
					Dictionary<int, int> prefectures = new Dictionary<int, int>();
					prefectures.Add(masterLocationModel.prefecturesId, 1);
					userGodFinishArray.Add(masterLocationModel.areaId, prefectures);
				}
			}

			if (userGodAreaCount.ContainsKey(masterLocationModel.areaId)) {
				userGodAreaCount[masterLocationModel.areaId]++;
			} else {
				userGodAreaCount.Add(masterLocationModel.areaId, 1);
			}
			
			if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
				if (userGodAreaFinishCount.ContainsKey(masterLocationModel.areaId)) {
					userGodAreaFinishCount[masterLocationModel.areaId]++;
				} else {
					userGodAreaFinishCount.Add(masterLocationModel.areaId, 1);
				}
			}
		}
	}

	/// <summary>
	/// Spawns one Area object for each area that has records. If there are none, it shows the empty
	/// message and spawns nothing.
	/// </summary>
	private void setAreaObjects()
	{
		locationTitleLabel.text = "ちいきせんたく";

		if (userGodAreaCount.Count == 0) {
			locationNoneLabel.text = "せんたくできるちいきがないよ\nおでかけしてマスターになってね";
		}
		
		foreach (KeyValuePair<int, int> data in userGodAreaCount)
		{
			var masterAreaModel = SingletonMonoBehaviour<MasterAreaListModel>.Instance.Get(data.Key);

			GameObject areaObject = Instantiate(Resources.Load("UserInfo/Area")) as GameObject;
			areaObject.transform.parent = gameObject.transform;
			areaObject.transform.localScale = new Vector3(1, 1, 1);
			
			// Ids 1 to 4 form the top row and 5 to 8 the bottom row, 140 apart. Id 1 gives x -210,
			// id 4 gives 210, and id 5 gives (5-6.5)*140 = -210 at y -230.
			var x = masterAreaModel.areaId <= 4 ? (masterAreaModel.areaId - 2.5f) * 140 : (masterAreaModel.areaId - 6.5f) * 140;
			var y = masterAreaModel.areaId <= 4 ? -70 : -230;
			areaObject.transform.localPosition = new Vector3(x, y, 0);
			
			// Egg size grows with the record count: 0.5 up to 5, then 0.01 per record (45 records
			// gives 0.9), capped at 1.3 from 85.
			var scale = 1f;
			if (data.Value <= 5) {
				scale = 0.5f;
			} else if  (5 < data.Value && data.Value < 85) {
				scale = (0.5f + (data.Value - 5) * 0.01f);
			} else if (85 <= data.Value) {
				scale = 1.3f;
			}
			
			Area area = areaObject.GetComponent<Area>();
			area.eggSpriteObject.transform.localScale = new Vector3(scale, scale, 1);
			// In tutorial mode, each area gets a placeholder label and is centred at (0, -150).
			if (isTutorial) {
				area.areaLabel.text = "ひみつの地域";
				areaObject.transform.localPosition = new Vector3(0, -150, 0);
			} else {
				area.areaLabel.text = masterAreaModel.name;
			}
			area.areaId = data.Key;
			area.godCountLabel.text = data.Value.ToString();
			// The ready badge appears only when the area has at least one ready record.
			if (userGodAreaFinishCount.ContainsKey(data.Key)) {
				area.godFinishCountObject.SetActive(true);
				area.godFinishCountLabel.text = userGodAreaFinishCount[data.Key].ToString();
			} else {
				area.godFinishCountObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Builds the prefecture grid for areaId. Outside the tutorial, areaId must be a key of both
	/// userGodArray and firstPrefecturesIdList, or the lookups throw.
	/// </summary>
	private void setPrefecturesObjects()
	{
		locationNoneLabel.text = string.Empty;

		if (isTutorial) {
			locationTitleLabel.text = "ひみつの地域";
			
			// The tutorial shows a single fixed prefecture with count 1 and no badge; its
			// prefectureId is left unset.
			GameObject prefectureObject = Instantiate(Resources.Load("UserInfo/Prefecture")) as GameObject;
			prefectureObject.transform.parent = gameObject.transform;
			prefectureObject.transform.localScale = new Vector3(1, 1, 1);
			prefectureObject.transform.localPosition = new Vector3(0, -150, 0);
			
			Prefecture prefecture = prefectureObject.GetComponent<Prefecture>();
			
			prefecture.prefectureLabel.text = "ひみつの都道府県";
			prefecture.godCountLabel.text = "1";
			prefecture.eggSpriteObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			prefecture.godFinishCountObject.SetActive(false);
		} else {
			var masterAreaModel = SingletonMonoBehaviour<MasterAreaListModel>.Instance.Get(areaId);
			locationTitleLabel.text = masterAreaModel.name;
			
			foreach (KeyValuePair<int, int> data in userGodArray[areaId])
			{
				GameObject prefectureObject = Instantiate(Resources.Load("UserInfo/Prefecture")) as GameObject;
				prefectureObject.transform.parent = gameObject.transform;
				prefectureObject.transform.localScale = new Vector3(1, 1, 1);
				
				var firstPrefectureId = firstPrefecturesIdList[areaId];
				// The offset from the area's first prefecture picks the cell. Offsets 0 to 4 go on
				// the top row at x (offset-2)*100, and 5 or more on the bottom row. For area 3
				// (first id 8), prefecture 10 has offset 2, so it lands at x 0, y -70.
				var x = data.Key - firstPrefectureId + 1 <= 5 ? (data.Key - firstPrefectureId - 2) * 100 : (data.Key - firstPrefectureId - 7) * 100;
				var y = data.Key - firstPrefectureId + 1 <= 5 ? -70 : -230;
				prefectureObject.transform.localPosition = new Vector3(x, y, 0);
				
				var scale = 1f;
				if (data.Value <= 5) {
					scale = 0.5f;
				} else if  (5 < data.Value && data.Value < 85) {
					scale = (0.5f + (data.Value - 5) * 0.01f);
				} else if (85 <= data.Value) {
					scale = 1.3f;
				}
				
				Prefecture prefecture = prefectureObject.GetComponent<Prefecture>();
				prefecture.eggSpriteObject.transform.localScale = new Vector3(scale, scale, 1);
				var masterPrefecturesModel = SingletonMonoBehaviour<MasterPrefecturesListModel>.Instance.Get(data.Key);
				prefecture.prefectureLabel.text = masterPrefecturesModel.name;
				prefecture.prefectureId = data.Key;
				prefecture.godCountLabel.text = data.Value.ToString();
				if (userGodFinishArray.ContainsKey(areaId) && userGodFinishArray[areaId].ContainsKey(data.Key)) {
					prefecture.godFinishCountObject.SetActive(true);
					prefecture.godFinishCountLabel.text = userGodFinishArray[areaId][data.Key].ToString();
				} else {
					prefecture.godFinishCountObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the eight rows for the current page. All slots, badges and labels are reset first,
	/// so nothing from the previous page shows through.
	/// </summary>
	private void setLocationList()
	{
		locationNoneLabel.text = string.Empty;

		if (isTutorial) {
			locationTitleLabel.text = "ひみつの地域 > ひみつの都道府県";	
		} else {
			var masterAreaModel = SingletonMonoBehaviour<MasterAreaListModel>.Instance.Get(areaId);
			var masterPrefecturesModel = SingletonMonoBehaviour<MasterPrefecturesListModel>.Instance.Get(prefectureId);
			locationTitleLabel.text = masterAreaModel.name + " > " + masterPrefecturesModel.name;
		}
		
		list1.SetActive(false);
		list2.SetActive(false);
		list3.SetActive(false);
		list4.SetActive(false);
		list5.SetActive(false);
		list6.SetActive(false);
		list7.SetActive(false);
		list8.SetActive(false);
		
		finishObject1.SetActive(false);
		finishObject2.SetActive(false);
		finishObject3.SetActive(false);
		finishObject4.SetActive(false);
		finishObject5.SetActive(false);
		finishObject6.SetActive(false);
		finishObject7.SetActive(false);
		finishObject8.SetActive(false);
		
		locationLabel1.text = string.Empty;
		locationLabel2.text = string.Empty;
		locationLabel3.text = string.Empty;
		locationLabel4.text = string.Empty;
		locationLabel5.text = string.Empty;
		locationLabel6.text = string.Empty;
		locationLabel7.text = string.Empty;
		locationLabel8.text = string.Empty;
		
		// Counts records in the selected area and prefecture to size the page indicator. For
		// example, 19 records gives ceil(19/8) = 3, shown as "1 / 3" on page 1.
		int count = 0;
		foreach (UserGodListModel.UserGodModel model in userGodListModel.Values)
		{
			var masterLocationModel = SingletonMonoBehaviour<MasterLocationListModel>.Instance.Get(model.locationId);
			if (masterLocationModel.areaId != areaId) {
				continue;
			}
			if (masterLocationModel.prefecturesId != prefectureId) {
				continue;
			}
			count++;
		}
		
		pageLabel.text = page + " / " + Mathf.Ceil((float)(count) / listCount);
		
		if (page == 1) {
			leftArrow.SetActive(false);
		} else {
			leftArrow.SetActive(true);
		}
		// Hides the right arrow on the last page. With 16 records on page 2, 16/8 == 2 and the
		// remainder is 0, so it is hidden. With 19 records on page 3, 19/8 = 2 < 3 with remainder
		// 3, so it is hidden. With 19 records on page 2, it is shown.
		if (count / listCount == page && count % listCount == 0) {
			rightArrow.SetActive(false);
		} else if (count / listCount < page && count % listCount != 0) {
			rightArrow.SetActive(false);
		} else {
			rightArrow.SetActive(true);
		}

		// The tutorial binds row 1 to the fixed key "0_0", marks it ready, forces a single page
		// and lifts its depth.
		if (isTutorial) {
			userGodModel1 = userGodListModel["0_0"];
			
			leftArrow.SetActive(false);
			rightArrow.SetActive(false);
			list1.SetActive(true);
			finishObject1.SetActive(true);
			locationLabel1.text = "ひみつのばしょ";
			pageLabel.text = "1 / 1";
			setTutorialDepthStart();
		} else {
			// Rows follow the order returned by SortUserGodListModel. dataCount advances only for
			// records in the selected area and prefecture, so page = dataCount/8 + 1 and slot =
			// dataCount%8 + 1. On page 2, dataCount 10 fills slot 3.
			List<KeyValuePair<string, UserGodListModel.UserGodModel>> sortedList = SingletonMonoBehaviour<UserGodListModel>.Instance.SortUserGodListModel(userGodListModel);
			
			int dataCount = 0;
			foreach (KeyValuePair<string, UserGodListModel.UserGodModel> data in sortedList)
			{
				var model = data.Value;
				var masterQuestmodel = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(model.questId);
				var masterLocationModel = SingletonMonoBehaviour<MasterLocationListModel>.Instance.Get(model.locationId);

				if (masterLocationModel.areaId != areaId) {
					continue;
				}
				if (masterLocationModel.prefecturesId != prefectureId) {
					continue;
				}

				if (dataCount / listCount == page - 1 && dataCount % listCount == 0) {
					userGodModel1 = model;
					list1.SetActive(true);
					// A 10-character name shows as its first 8 characters plus "...".
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel1.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel1.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject1.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 1) {
					userGodModel2 = model;
					list2.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel2.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel2.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject2.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 2) {
					userGodModel3 = model;
					list3.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel3.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel3.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject3.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 3) {
					userGodModel4 = model;
					list4.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel4.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel4.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject4.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 4) {
					userGodModel5 = model;
					list5.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel5.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel5.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject5.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 5) {
					userGodModel6 = model;
					list6.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel6.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel6.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject6.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 6) {
					userGodModel7 = model;
					list7.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel7.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel7.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject7.SetActive(true);
					}
				}
				if (dataCount / listCount == page - 1 && dataCount % listCount == 7) {
					userGodModel8 = model;
					list8.SetActive(true);
					if (maxNameLength < masterLocationModel.name.Length) {
						locationLabel8.text = masterLocationModel.name.Substring(0, maxNameLength) + "...";
					} else {
						locationLabel8.text = masterLocationModel.name;
					}
					if (model.lastUpdatedAt + masterQuestmodel.godRewardSecond <= TimeUtil.GetUnixTimeNow() && !model.isGot) {
						finishObject8.SetActive(true);
					}
				}
				dataCount++;
			}
		}
	}
	
	/// <summary>
	/// Finds instantiated Area prefabs by their "(Clone)" name and starts their destroy animation;
	/// this method removes nothing itself.
	/// </summary>
	private void destroyAreaObjects()
	{
		for (int n = 0; n < gameObject.transform.childCount; n++) {
			string objectName = gameObject.transform.GetChild(n).name;
			if (objectName == "Area(Clone)") {
				Area area = gameObject.transform.GetChild(n).GetComponent<Area>();
				area.PlayDestroyAnimation();
			}
		}
	}

	private void destroyPrefectureObjects()
	{
		for (int n = 0; n < gameObject.transform.childCount; n++) {
			string objectName = gameObject.transform.GetChild(n).name;
			if (objectName == "Prefecture(Clone)") {
				Prefecture prefecture = gameObject.transform.GetChild(n).GetComponent<Prefecture>();
				prefecture.PlayDestroyAnimation();
			}
		}
	}

	/// <summary>
	/// Steps back one level. From the area level it leaves the scene; from the location view it
	/// also resets the page. Transitional states are ignored.
	/// </summary>
	public void BackPressEvent()
	{
		if (godSubState == GodSubState.Area) {
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(GameState.UserInfo, 0.5f);
		} else if (godSubState == GodSubState.Prefecture) {
			godSubState = GodSubState.AreaStart;
		} else if (godSubState == GodSubState.Location) {
			page = 1;
			godSubState = GodSubState.PrefectureStart;
		}
	}

	/// <summary>
	/// Checks the arrow as well as the animation, so swipes and button taps share the same guard.
	/// The page changes before setLocationList, so the labels and arrows reflect the new page.
	/// </summary>
	public void LeftButtonEvent()
	{
		if (animations.isPlaying) {
			return;
		}
		if (!leftArrow.activeSelf) {
			return;
		}
			
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

		page--;
		// CompleteOthers starts the clip only after all other clips on this Animation have
		// stopped.
		animations.PlayQueued("LocationSelectLeftStart", QueueMode.CompleteOthers);
		setLocationList();
	}
	
	public void LocationSelectLeftEndEvent()
	{
		animations.PlayQueued("LocationSelectLeftEnd", QueueMode.CompleteOthers);
	}
	
	public void RightButtonEvent()
	{
		if (animations.isPlaying) {
			return;
		}
		if (!rightArrow.activeSelf) {
			return;
		}
			
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

		page++;
		animations.PlayQueued("LocationSelectRightStart", QueueMode.CompleteOthers);
		setLocationList();
	}
	
	public void LocationSelectRightEndEvent()
	{
		animations.PlayQueued("LocationSelectRightEnd", QueueMode.CompleteOthers);
	}
	
	/// <summary>
	/// Snaps the list back to x 0 after a slide, keeping its y.
	/// </summary>
	public void MoveEndEvent()
	{
		Vector3 localPosition = new Vector3(0, locationList.transform.localPosition.y, 0);
		locationList.transform.localPosition = localPosition;
	}
	
	public void List1ButtonEvent()
	{
		// In the tutorial, tapping row 1 sets the finish flag and restores normal depths before
		// the dialog opens.
		if (isTutorial) {
			SingletonMonoBehaviour<UserMapModel>.Instance.TutorialFinishFlag = true;
			setTutorialDepthEnd();
		}
		setGodDialog(userGodModel1);
	}
	
	public void List2ButtonEvent()
	{
		setGodDialog(userGodModel2);
	}
	
	public void List3ButtonEvent()
	{
		setGodDialog(userGodModel3);
	}
	
	public void List4ButtonEvent()
	{
		setGodDialog(userGodModel4);
	}
	
	public void List5ButtonEvent()
	{
		setGodDialog(userGodModel5);
	}
	
	public void List6ButtonEvent()
	{
		setGodDialog(userGodModel6);
	}
	
	public void List7ButtonEvent()
	{
		setGodDialog(userGodModel7);
	}
	
	public void List8ButtonEvent()
	{
		setGodDialog(userGodModel8);
	}
	
	/// <summary>
	/// Opens the detail dialog for one record and wires its three outcomes. The plain callback
	/// releases onPress. Success shows the reward dialog, copying the reward sprite from the detail
	/// dialog. Failure shows a message whose callback closes the detail dialog and loads the map.
	/// </summary>
	private void setGodDialog(UserGodListModel.UserGodModel userGodModel)
	{
		dialogGodDetail = Instantiate(Resources.Load("UIDialogGodDetail")) as GameObject;
		SingletonMonoBehaviour<StateDialogGodDetail>.Instance.userGodModel = userGodModel;
		SingletonMonoBehaviour<StateDialogGodDetail>.Instance.callback = () => {
			onPress = false;
		};
		SingletonMonoBehaviour<StateDialogGodDetail>.Instance.successCallback = () => {
			// A record with questId 0 removes any remaining guide object on success.
			if (userGodModel.questId == 0 && SingletonMonoBehaviour<StateGuide>.Instance != null) {
				Destroy(SingletonMonoBehaviour<StateGuide>.Instance.gameObject);
			}
			
			SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
			
			Instantiate(Resources.Load("UIDialogGodGet"));
			SingletonMonoBehaviour<StateDialogGodGet>.Instance.messageLabel.text = "タマゴが ふか したよ！\nポストに送られたみたい";
			SingletonMonoBehaviour<StateDialogGodGet>.Instance.characterSprite.atlas = SingletonMonoBehaviour<StateDialogGodDetail>.Instance.rewardCharacter.atlas;
			SingletonMonoBehaviour<StateDialogGodGet>.Instance.characterSprite.spriteName = SingletonMonoBehaviour<StateDialogGodDetail>.Instance.rewardCharacter.spriteName;
			// After the reward dialog, the tutorial closes the detail dialog and calls the home
			// endpoint. Otherwise the screen reloads all records, recounts, and redraws the
			// current page.
			SingletonMonoBehaviour<StateDialogGodGet>.Instance.callback = () => {
				if (isTutorial) {
					if (dialogGodDetail != null) {
						Destroy(dialogGodDetail);
					}
					
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
					StartCoroutine(connectToHome());
				} else {
					SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");

					userGodListModel = SingletonMonoBehaviour<UserGodListModel>.Instance.GetAll();
					setCount();
					setLocationList();
				}
			};
		};
		SingletonMonoBehaviour<StateDialogGodDetail>.Instance.failureCallback = () => {
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "ふか する前に\nマスターをうばわれた・・・\nもう一度おでかけしよう！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
				if (dialogGodDetail != null) {
					Destroy(dialogGodDetail);
				}
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(GameState.Map, 0.5f);
			};
		};
	}
	
	/// <summary>
	/// Ignored while onPress is set. The web view's yes callback clears it again.
	/// </summary>
	public void HelpButtonEvent()
	{
		if (onPress) {
			return;
		}
		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game-server.example/lm/webview/how_to_play/egg.php";
		Instantiate(Resources.Load("UIDialogWebView"));
		SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
		SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "あそびかた";
		SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () => {
			onPress = false;
		};
	}
	
	/// <summary>
	/// Posts the current position and, once the request returns, moves to the Home scene.
	/// Coordinates use the invariant culture, so the decimal separator is always '.', before
	/// encryption.
	/// </summary>
	private IEnumerator connectToHome()
	{
		WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("home_start");
		form.AddField("latitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		form.AddField("longitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		WWW www = new WWW("https://game-server.example/lm/end_point.php", form);
		
		yield return www;
		
		// Both callbacks are assigned before ParseResponse runs, so they are in place for whatever
		// that call invokes. The resend callback starts a fresh request with the same position
		// reading.
		SingletonMonoBehaviour<Model>.Instance.callback = () => {
			var responseData = Json.Deserialize(www.text) as Dictionary<string, object>;
			// The key is optional; its string value is copied into GameController only when
			// present.
			if (responseData.ContainsKey("review_version")) {
				SingletonMonoBehaviour<GameController>.Instance.ReviewVersion = (string)responseData["review_version"];
			}

			SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(GameState.Home, 0.5f);
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = () => {
			StartCoroutine(connectToHome());
		};
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	void OnDestroy()
	{
		// Runs when this object is destroyed, unloading assets no longer referenced, including
		// prefabs loaded here through Resources.Load.
		Resources.UnloadUnusedAssets();
	}
}
