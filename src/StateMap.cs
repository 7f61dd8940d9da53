/*
 * Builds the outing map screen. It sets up the header and footer and requests a static map
 * texture, and only once that texture arrives does it post the device's latitude and longitude to
 * the server. The response handler places up to ten location characters around the player, one of
 * which may be flagged as a subspecies by a timed weighted lottery. In one tutorial step it places
 * a single fixed character instead, and after placement it queues the tutorial guides.
 * characterPositionList, subspeciesStartTime and subspeciesAppearTime are shared by setCharacter,
 * decideSubspeciesLocationId and Update, which keeps the subspecies countdown label current. The
 * ranking button runs a separate request that leads to the ranking screen.
 */
using Garveto;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateMap : SingletonMonoBehaviour<StateMap>
{

	[SerializeField]
	private GameObject mapLoadingObjects;
	[SerializeField]
	public UITexture mapTexture;
	[SerializeField]
	private GameObject mapPosition;
	[SerializeField]
	private GameObject rankingButton;
	[SerializeField]
	private GameObject subspeciesObjects;
	[SerializeField]
	private UILabel subspeciesRemainTimeLabel;
	private float latitude;
	private float longitude;
	/// <summary>
	/// Local positions of characters already placed in the current batch. setCharacter rejects a
	/// new position that lands within a sprite width of any of these.
	/// </summary>
	private List<Vector3> characterPositionList = new List<Vector3>();
	/// <summary>
	/// False from loadMap until the server response has been handled and all characters and guides
	/// are in place.
	/// </summary>
	public bool IsFinishGetLocation = false;
	//タップ可能
	public bool isTappable = true;
	/// <summary>
	/// Set only in the first-tutorial-step branch of connect. The guide callback checks it for null
	/// before changing its sprite depth.
	/// </summary>
	private MapCharacter mapTutorialCharacter;
	/// <summary>
	/// Unix time when the current subspecies appearance started, taken from LocalData or reset to
	/// now in setCharacter.
	/// </summary>
	public long subspeciesStartTime;
	/// <summary>
	/// Length of one subspecies appearance, read from the subspecies_appear_time constant in
	/// initialize. Start time plus this value gives the end time that Update counts down to.
	/// </summary>
	public long subspeciesAppearTime;

	public void Awake()
	{
		if (this != Instance) { return; }
	}

	private void Start()
	{
		// initialize must run first: it reads subspeciesAppearTime and hides the objects that
		// loadMap's callback and setCharacter show later.
		initialize();
		loadMap();
		// A disabled location service only triggers a notice dialog, and map loading continues
		// anyway. The notice is skipped during the two tutorial steps whose guides this screen
		// shows.
		if (!Input.location.isEnabledByUser)
		{
			if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress != StateDialogTutorialProgress.StepTutorial.ST_FIRST_02 && SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress != StateDialogTutorialProgress.StepTutorial.ST_SECOND_03)
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text = "端末のGPS設定をONにすると" + "\n" + "おでかけできるせかいが広がるよ！";
			}
		}
    }

    private void Update()
    {
		// subspeciesObjects is active only after setCharacter has placed a subspecies, so the
		// countdown is recomputed every frame from start time plus appear time.
		if (subspeciesObjects.activeSelf)
		{
			subspeciesRemainTimeLabel.text = TimeUtil.GetRemainTime(subspeciesStartTime + subspeciesAppearTime);
		}
    }

	private void initialize()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home");
		//ヘッダー、フッターの表示、更新、非表示
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		SingletonMonoBehaviour<StateHeader>.Instance.SetNameSprite(true);
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "マップのキャラクターをえらんでおでかけしよう";
		SingletonMonoBehaviour<StateFooter>.Instance.SetHomeAnimation(true);
		SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.SetActive(true);
		SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition = new Vector3(0, SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition.y, SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition.z);
		// Hidden here and shown again by setCharacter only when a subspecies is placed; connect's
		// notification sound checks this state.
		subspeciesObjects.SetActive(false);
		//おでかけ前にモデルを初期化する
		SingletonMonoBehaviour<UserCharacterListModel>.Instance.ClearSortUserCharacterListModel();
		subspeciesAppearTime = SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Get("subspecies_appear_time").value;
		subspeciesRemainTimeLabel.text = String.Empty;
		// The ranking button is visible only on a ranking map.
		rankingButton.SetActive(SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap);
		// Kept hidden until the map texture has loaded, because the characters are parented under
		// this object.
		mapPosition.SetActive(false);
	}

	/// <summary>
	/// 地図を表示する
	/// </summary>
	private void loadMap()
	{
		// Clears the finished flag and the old texture so nothing reads stale state while the new
		// map is fetched.
		IsFinishGetLocation = false;
		mapTexture.mainTexture = null;
		// The server request in connect starts only inside this callback, so characters are placed
		// after the map image is showing.
		SingletonMonoBehaviour<GoogleMapManager>.Instance.SetGoogleMap(GoogleMapManager.MapType.StaticMap, SingletonMonoBehaviour<GoogleMapManager>.Instance.defaultPitch, delegate(Texture texture)
		{
			mapTexture.mainTexture = texture;
			mapPosition.SetActive(true);
			StartCoroutine(connect());
		});
	}

	private void setTutorial()
	{
		//おでかけ後にチュートリアル進行情報を更新する
		if (SingletonMonoBehaviour<UserMapModel>.Instance.TutorialFinishFlag)
		{
			// The flag is cleared first so the completion dialog plays only once. Any leftover
			// guide queue and guide object are discarded before the dialog appears.
			SingletonMonoBehaviour<UserMapModel>.Instance.TutorialFinishFlag = false;
			StateGuide.GuideQueue.Clear();
			if (SingletonMonoBehaviour<StateGuide>.Instance != null) { Destroy(SingletonMonoBehaviour<StateGuide>.Instance.gameObject); }
			Instantiate(Resources.Load("UIDialogTutorialProgress"));
			SingletonMonoBehaviour<StateDialogTutorialProgress>.Instance.Play5thComplete();
			StateDialogTutorialProgress.callback = delegate()
			{
			};
		}

		// First tutorial step: three guide entries are queued. Tapping stays disabled until the
		// second entry's callback raises the tutorial character's sprite depth by 300 and turns
		// taps back on.
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress == StateDialogTutorialProgress.StepTutorial.ST_FIRST_02)
		{
			isTappable = false;
			Instantiate(Resources.Load("UIGuide"));
			StateGuide.GuideModel model = new StateGuide.GuideModel();
			model.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
			model.pointScale = new Vector3(100, 100, 100);
			model.messagePosition = StateGuide.MessagePosition.Under;
			model.message = "ここがあなたのいる" + "\n" + "マップだよ";
			model.callback = delegate()
			{
			};
			StateGuide.GuideQueue.Enqueue(model);

			model.pointPosition = new Vector3(8, -80, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
			model.pointScale = new Vector3(1, 1, 1);
			model.message = "マップのなかに" + "\n" + "キャラクターを発見！";
			model.callback = delegate()
			{
				if (mapTutorialCharacter != null)
				{
					mapTutorialCharacter.characterSprite.depth += 300;
				}
				isTappable = true;
			};
			StateGuide.GuideQueue.Enqueue(model);

			model.message = "タッチしてみよう！";
			StateGuide.GuideQueue.Enqueue(model);

		}

		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress == StateDialogTutorialProgress.StepTutorial.ST_SECOND_03)
		{
			// Creates a guide object only if none exists, unlike the first step, which always
			// instantiates one.
			if (SingletonMonoBehaviour<StateGuide>.Instance == null)
			{
				Instantiate(Resources.Load("UIGuide"));
			}
			StateGuide.GuideModel model = new StateGuide.GuideModel();
			model.pointPosition = new Vector3(0, 0, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
			model.pointScale = new Vector3(100, 100, 100);
			model.messagePosition = StateGuide.MessagePosition.None;
			model.message = string.Empty;
			model.callback = delegate()
			{
			};
			StateGuide.GuideQueue.Enqueue(model);

			model.pointPosition = new Vector3(-115, 495, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
			model.pointScale = new Vector3(1, 0.3f, 1);
			model.messagePosition = StateGuide.MessagePosition.Under;
			model.message = "あなたのじょうほうは" + "\n" + "ここから確認できるよ";
			model.callback = delegate ()
			{
				SingletonMonoBehaviour<StateHeader>.Instance.SetTutorialNameButtonDepth();
			};
			StateGuide.GuideQueue.Enqueue(model);
		}
	}

	/// <summary>
	/// Places one map character for a location if its quest condition passes. The character is
	/// parented under mapPosition at an offset derived from the GPS position plus random jitter,
	/// retried until it overlaps nothing. It is dimmed and marked out of range when it ends up
	/// farther than 350 units from the reference point.
	/// </summary>
	private void setCharacter(MasterLocationListModel.MasterLocationModel master_location_model, bool is_subspecies = false)
	{
        //塔クエストの場所でLvが低いクエストがあっても一番高難易度のクエストで判定する
		MasterQuestListModel.MasterQuestModel master_quest_model = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(master_location_model.questId);
		// A location whose quest condition fails gets no character and adds nothing to
		// characterPositionList.
		if (!SingletonMonoBehaviour<MasterQuestListModel>.Instance.checkQuestCondition(master_quest_model))
		{
			return;
        }
		//塔クエストならボス情報をとってくる
		int characterId = 0;
		// On a ranking map, the quest is swapped for the ranking quest of the same difficulty. If
		// no ranking is stocked, or no ranking quest matches, characterId stays 0.
		if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
		{
			if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.stockMasterRankingModel.rankingId != 0)
			{
				MasterRankingQuestListModel.MasterRankingQuestModel ranking_quest_model = SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.Get(SingletonMonoBehaviour<MasterRankingListModel>.Instance.stockMasterRankingModel.rankingId, master_quest_model.difficulty);
				if (ranking_quest_model.rankingId != 0)
				{
					master_quest_model = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(ranking_quest_model.questId);
					characterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId(master_quest_model);
				}
			}
		}
		else
		{
			characterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId(master_quest_model);
		}

        //マップキャラクターのPrefub生成、設定
		GameObject character = Instantiate(Resources.Load("Character/MapCharacter")) as GameObject;
		MapCharacter mapCharacter = character.GetComponent<MapCharacter>();
		mapCharacter.characterId = characterId;
		mapCharacter.locationId = master_location_model.locationId;
		character.transform.parent = mapPosition.transform;
		character.transform.localScale = new Vector3(1, 1, 1);

		if(is_subspecies)
		{
			mapCharacter.IsSubspecies = true;
			// The stored start time is kept only when the stored location matches and its
			// appearance has not ended; otherwise both are rewritten with the current time.
			// Example: appear time 3600, stored time 1000 at this location, now 5000. Since 1000 +
			// 3600 < 5000, a new appearance starts at 5000.
			MasterLocationListModel.SubspeciesOccurrenceModel subspecies_occurrence_model = SingletonMonoBehaviour<LocalData>.Instance.GetSubspeciesTime();
			subspeciesStartTime = subspecies_occurrence_model.time;
			if (master_location_model.locationId != subspecies_occurrence_model.locationId)
			{
				SingletonMonoBehaviour<LocalData>.Instance.SetSubspeciesTime(master_location_model.locationId, TimeUtil.GetUnixTimeNow());
				subspeciesStartTime = TimeUtil.GetUnixTimeNow();
			}
			else if (subspecies_occurrence_model.time + subspeciesAppearTime < TimeUtil.GetUnixTimeNow())
			{
				SingletonMonoBehaviour<LocalData>.Instance.SetSubspeciesTime(master_location_model.locationId, TimeUtil.GetUnixTimeNow());
				subspeciesStartTime = TimeUtil.GetUnixTimeNow();
			}

			subspeciesObjects.SetActive(true);
			// Pins the countdown panel 100 units in from the left edge of the screen.
			subspeciesObjects.transform.localPosition = new Vector3(-SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2 + 100, subspeciesObjects.transform.localPosition.y, 0);
		}

        //重ならないように位置情報をずらす
		//本体から真上にずらしてあるのは、地図中央のキャラクターがタップしやすくするため
		int height = 150;
		int random = 100;
		while (true)
		{
            //マップキャラクターをランダムで移動
			int randomVectorUpDown = UnityEngine.Random.Range(-random, random);
			int randomVectorHealthSide = UnityEngine.Random.Range(-random + height, random + height);
			// Offsets are 220000 units per degree away from the device position, so a location
			// 0.001 degrees east sits about 220 units to the right, plus jitter. With random 100
			// and height 150, x jitter runs from -100 to 99 and y jitter from 50 to 249, because
			// the integer Range excludes its maximum.
			character.transform.localPosition = new Vector3((220000f * (master_location_model.longitude - SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude())) + randomVectorUpDown, (220000f * (master_location_model.latitude - SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude())) + randomVectorHealthSide, 0);

            //重なっていたらやり直し
			bool isDuplication = false;
			//中心位置から少し上にずらした位置(にいる見た目のキャラクター周辺)かどうか
			if (Vector3.Distance(mapCharacter.gameObject.transform.localPosition, new Vector3(0, height, 1)) < 10)
			{
                isDuplication = true;
			}
            //重なっているかどうか
			foreach (Vector3 vector3 in characterPositionList)
			{
				// Uses the sprite width as the minimum spacing from every earlier character; a
				// single close neighbour forces a retry.
				if (Vector3.Distance(mapCharacter.gameObject.transform.localPosition, vector3) < mapCharacter.characterSprite.width)
				{
                    isDuplication = true;
				}
			}

			if (isDuplication)
			{
				random++;//指定範囲が狭いと重なりやすくなるので、やり直すたびに指定範囲を広げる
				continue;
			}
			characterPositionList.Add(mapCharacter.gameObject.transform.localPosition);
            break;
		}

        //おでかけ圏外かどうか
		if (350f < Vector3.Distance(mapCharacter.gameObject.transform.localPosition, new Vector3(0, height, 1)))
		{
			mapCharacter.characterSprite.color = new Color(0.2f, 0.2f, 0.2f, 0.8f);
			mapCharacter.IsInRange = false;
		}
	}

	/// <summary>
	/// Returns the location id where a subspecies should appear, or 0 for none. Ranking maps always
	/// return 0.
	/// </summary>
	private int decideSubspeciesLocationId(Dictionary<int, MasterLocationListModel.MasterLocationModel> master_location_list_model)
	{
		if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
		{
			return 0;
		}

		MasterLocationListModel.SubspeciesOccurrenceModel subspecies_occurrence_model = SingletonMonoBehaviour<LocalData>.Instance.GetSubspeciesTime();
		MasterConstantsListModel.MasterConstantsModel subspecies_interval_time_model = SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Get("subspecies_interval_time");
		int subspeciesIntervalTime = subspecies_interval_time_model.value;
		//出現中
		if (TimeUtil.GetUnixTimeNow() < subspecies_occurrence_model.time + subspeciesAppearTime)
		{
			return subspecies_occurrence_model.locationId;
		}
		//出現間隔時間中
		else if (TimeUtil.GetUnixTimeNow() < subspecies_occurrence_model.time + subspeciesIntervalTime)
		{
			return 0;
		}

		//どのマップに出るか抽選
		int randomNum = UnityEngine.Random.Range(0, 100);
		MasterConstantsListModel.MasterConstantsModel subspecies_weight_model = SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Get("subspecies_weight");
		int occurrenceProbability = subspecies_weight_model.value;//出現確率(データは100で指定)
		MasterConstantsListModel.MasterConstantsModel subspecies_weight_heart_model = SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Get("subspecies_weight_heart");
		int occurrenceProbabilityHeart = subspecies_weight_heart_model.value;//キャラクターに対する愛情ある場所に出現する確率(データは100で指定)
		int weightSum = 0;
		foreach(MasterLocationListModel.MasterLocationModel master_location_model in master_location_list_model.Values)
		{

            //マップのボスキャラクターIDを取得
			MasterQuestListModel.MasterQuestModel master_quest_model = SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(master_location_model.questId);
			int weight = 1;
			int characterId = SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetBossCharacterId(master_quest_model);
			// Looks up the title at 1000 plus the boss character id. A non-zero titleId multiplies
			// the location's weight by the heart constant.
			UserTitleListModel.UserTitleModel user_title_model = SingletonMonoBehaviour<UserTitleListModel>.Instance.Get(1000 + characterId);
			if (user_title_model.titleId != 0)
			{
                //愛情ある場所の場合
				weight *= occurrenceProbabilityHeart;
			}
			weightSum += occurrenceProbability * weight;
			// The dictionary's enumeration order decides which location owns which slice of the
			// draw.
			if (randomNum < weightSum)
			{
				return master_location_model.locationId;
			}
		}
		return 0;
	}

	//ボタンイベント
	public void RankingButtonEvent()
	{
		// The loading overlay stays up until the success callback in connectToRanking hides it.
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(connectToRanking());
	}

	private IEnumerator connect()
	{

        //アクセスして、情報をもらう
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("map_start");
		// Coordinates are formatted with the invariant culture so the decimal separator is a
		// period before encryption.
		wwwForm.AddField("latitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		wwwForm.AddField("longitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return www;
        //情報を解析して、反映する
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			//天気情報を取得して、文字列で出力する。
            SingletonMonoBehaviour<StateHeader>.Instance.SetWeather();

			//本体
			if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress == StateDialogTutorialProgress.StepTutorial.ST_FIRST_02)
			{
				// The first tutorial step shows one fixed character at the map origin instead of
				// location characters; the second tutorial step shows none.
				GameObject character = Instantiate(Resources.Load("Character/MapCharacter")) as GameObject;
				mapTutorialCharacter = character.GetComponent<MapCharacter>();
				mapTutorialCharacter.characterId = 17;
				mapTutorialCharacter.locationId = 0;
				character.transform.parent = mapPosition.transform;
				character.transform.localPosition = new Vector3(0, 0, 0);
				character.transform.localScale = new Vector3(1, 1, 1);
			}
			else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress != StateDialogTutorialProgress.StepTutorial.ST_SECOND_03)
			{
				Dictionary<int, MasterLocationListModel.MasterLocationModel> mapAll = SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetMapAll();
				if (0 < mapAll.Count)
				{
					// Cleared so the spacing checks compare only characters from this batch.
					characterPositionList.Clear();
					// 抽選で該当により、亜種出現ロケーションID決定
					int subspeciesLocationId = decideSubspeciesLocationId(mapAll);
					int num = 0;
					foreach (MasterLocationListModel.MasterLocationModel model in mapAll.Values)
					{
						// マップに表示数は10まで
						if (num < 10)
						{
							// Only the first ten locations in enumeration order are placed. A
							// location is flagged as subspecies when its id equals the lottery
							// result.
							setCharacter(model, model.locationId == subspeciesLocationId);
						}
						num++;
					}
				}
			}
			// Runs after placement so the first step's guide callback can find
			// mapTutorialCharacter.
			setTutorial();
			// setCharacter activates subspeciesObjects only when a subspecies was placed.
			if (subspeciesObjects.activeSelf)
			{
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("notification");
			}
			// Set last, after all characters and guides exist.
			IsFinishGetLocation = true;
			SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate()
		{
			//リスポンスに問題があった場合はリトライ
			StartCoroutine(connect());
		};
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private IEnumerator connectToRanking()
	{
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("ranking_start");
		// Sends the encrypted title id from LocalData. On success, the loading overlay is hidden
		// and the Ranking state loads with a 0.5 fade.
		wwwForm.AddField("title_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<LocalData>.Instance.GetTitleId().ToString()));
		WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return www;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate()
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Ranking, 0.5f);
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate ()
		{
			//リスポンスに問題があった場合はリトライ
			StartCoroutine(connectToRanking());
		};
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private void OnDestroy()
	{
		mapTexture = null;
		Destroy(mapTexture);
		//http://dev.classmethod.jp/smartphone/iphone/massive-memory-warning-solution/#Play
		Resources.UnloadUnusedAssets();
    }
}
