/*
 * Drives the character evolve screen. It shows the chosen base character, the character it evolves
 * into, the required material slots and the evolve point cost, all read from the evolve stock held
 * by UserCharacterListModel, where a stockId of 0 means no base is chosen. Start fills the four
 * panels in a fixed order, and setMaterialCharacters records which owned stocks can serve as
 * materials so that checkMaterials can count them later. OkButtonEvent checks the base, its level,
 * the materials and the points in turn, then posts the evolve request in connect; the result
 * dialog then clears the evolve stock and rebuilds the panels. A long press on the base, timed in
 * Update, opens StateCharacterInfo, and leaving the screen clears the evolve stock unless the
 * player went to the character list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateCharacterEvolve : SingletonMonoBehaviour<StateCharacterEvolve>
{
	#region 定数
	#endregion

	#region 定義

	#endregion

	#region フィールド

	/** 吹き出しオブジェクト */
	[SerializeField] private GameObject balloon = null;
	/** 합성전 캐릭터 이미지 */
	[SerializeField] private UISprite characterImageBefore = null;
	/** 합성후 캐릭터 이미지 */
	[SerializeField] private UISprite characterImageAfter = null;
	/** 라이스트 아웃 픽셀 Before */
	[SerializeField] private GameObject grayOutBefore = null;
	/** 라이스트 아웃 픽셀 After */
	[SerializeField] private GameObject grayOutAfter = null;
	/** 합성전 타입 이미지 */
	[SerializeField] private UISprite characterTypeImageBefore = null;
	/** 합성후 타입 이미지 */
	[SerializeField] private UISprite characterTypeImageAfter = null;
	/** 진화 포인트 라벨 */
	[SerializeField] private UILabel evolvePointLabel = null;
	/** 소재 캐릭터 표시 기준의 높이 */
	[SerializeField] private GameObject materialCharacterPositionY = null;
	/** OK버튼 */
	[SerializeField] private GameObject OKButton = null;
	/** 롱터치시의 시간 */
	private float time;
	/** // 長押し用フラグ  */
	private bool onPress;
	/** // 長押し用フラグ  */
	private bool longTap;
	/** // 長押し用フラグ  */
	private bool onButtonPress;
	/** 체크용 재고 리스트 */
	private Dictionary<int, int> checkStockIds = new Dictionary<int, int>();
	/** 리셋 플래그 */
	private bool resetFlag = true;

	#endregion

	#region プロパティ

	#endregion

	#region メソッド
	/// <summary>
	/// 초기화
	/// </summary>
	public void Awake()
	{
		// Only the registered instance survives; a duplicate destroys its own object, and the
		// screen is not kept across scene loads.
		if (this != SingletonMonoBehaviour<StateCharacterEvolve>.Instance)
		{
			Destroy(gameObject);
			return;
		}
	}

	/// <summary>
	/// スタートします
	/// </summary>
	private void Start()
	{
		// Registers this screen as the current game state, then shows the shared header and footer
		// with this screen's title.
		SingletonMonoBehaviour<State>.Instance.CurrentState = State.GameState.CharacterEvolve;
       
	    SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
	    SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
	    SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "なかまを進化させよう";
	    // Re-sorts the user character list with mode 0 before the panel setters below read stock
	    // data from it.
	    SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetSortUserCharacterListModel(0);
		
		this.grayOutBefore.SetActive(false);

		// The setters run before the gray-out copy below because only setBeforeCharacter decides
		// whether grayOutBefore is active.
		this.setBeforeCharacter();
		this.setAfterCharacter();
		this.setMaterialCharacters();
		this.setEvolvePoint();

		// 合成後のハイライト処理設定
		this.grayOutAfter.SetActive(this.grayOutBefore.activeSelf);

		// The hint balloon is shown only while no base is chosen (evolve stockId 0).
		this.balloon.SetActive(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().stockId == 0);
	}

	private void Update()
	{
		// ボタン長押し処理.
		if (this.onPress)
		{
			// Time accumulates only while onPress is set; it goes back to zero when the info
			// popup's callback in setCharacterInfo runs.
			this.time += Time.deltaTime;
		}

		// longTap latches, so the info popup opens once per press. For example, with LongTapTime
		// 1.0 and frames of about 0.017 s, it fires on the frame where time passes 1.0.
		if (SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.LongTapTime < this.time && !this.longTap)
		{
			this.setCharacterInfo();
			this.longTap = true;
		}
	}

	/// <summary>
	/// 베이스로 하는 캐릭터를 세팅합니다
	/// </summary>
	private void setBeforeCharacter()
	{
		// 초기화
		this.characterImageBefore.spriteName = string.Empty;
		this.characterTypeImageBefore.spriteName = string.Empty;
		this.grayOutBefore.SetActive(false);

		// 합성 베이스로 하는 캐릭터가 있는지 확인
		var garvetoUserCharacterModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock();
		// stockId 0 means no base is chosen; the panel then stays empty and the gray-out stays
		// hidden.
		if (garvetoUserCharacterModel.stockId != 0)
		{
             int beforeCharacterId = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId;
             // The sprite is blanked before the download so the previous base is not shown; the
             // atlas callback later sets it to "{id}_small".
             this.characterImageBefore.spriteName = string.Empty;
             SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(beforeCharacterId, atlas =>
             {
                 this.characterImageBefore.atlas = atlas;
                 this.characterImageBefore.spriteName = beforeCharacterId + "_small";
             });
             
			// 합성전 캐릭터의 캐릭터 타입
			Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId);
			// The frame sprite name is built from the master type; for example, type 2 gives
			// "CharacterTypeFrame_2".
			this.characterTypeImageBefore.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;

			// 합성전 캐릭터의 레벨이 max가 아니라면 라이스트 아웃 픽셀을 표시한다.
			this.grayOutBefore.SetActive(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().level < masterCharacterModel.maxLevel);
		}
	}

	/// <summary>
	/// 합성후 캐릭터를 세팅합니다.
	/// </summary>
	private void setAfterCharacter()
	{
		// 초기화
		this.characterImageAfter.spriteName = string.Empty;
		this.characterTypeImageAfter.spriteName = string.Empty;
        
		// 合成前のキャラIDの取得
		var garvetoUserCharacterModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock();
		if (garvetoUserCharacterModel.stockId != 0)
		{
            // 合成後セットオーバー.
			var masterBeforeCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId);
			// The evolved form is found through the base master's evolveCharacterId, and its own
			// master supplies the small image and type frame shown on the right.
			var masterAfterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(masterBeforeCharacterModel.evolveCharacterId);
            this.characterImageAfter.spriteName = string.Empty;
            SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterSmall(masterAfterCharacterModel.characterId, atlas =>
            {
                this.characterImageAfter.atlas = atlas;
                this.characterImageAfter.spriteName = masterAfterCharacterModel.characterId + "_small";
            });

			// 합성후의 캐릭터 타입의 취득
			this.characterTypeImageAfter.spriteName = "CharacterTypeFrame_" + masterAfterCharacterModel.type;
		}
	}

	/// <summary>
	/// 소재 캐릭터를 세팅합니다
	/// </summary>
	private void setMaterialCharacters()
	{
		// 소재 캐릭터가 이미 표시되어 있으면 삭제.
		this.checkStockIds.Clear();
        // checkStockIds was emptied above so each refresh recounts materials from scratch. Earlier
        // material prefabs are found among this object's children by their instantiated name
        // "Character(Clone)", collected in one pass and destroyed in a second.
        List<GameObject> characersList = new List<GameObject>();
		for (int i = 0; i < gameObject.transform.childCount; i++)
		{
			string name = gameObject.transform.GetChild(i).name;
			if (name == "Character(Clone)")
			{
                characersList.Add(gameObject.transform.GetChild(i).gameObject);
			}
		}
        // 削除処理.
	    if (0 < characersList.Count)
	    {
	        foreach (var character in characersList)
	        {
	            Destroy(character);
	        }
	    }
        
		// ベース選択　していない場合将来もどる
		var garvetoUserCharacterModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock();
		// Without a base, no slot is placed and checkStockIds stays empty, so checkMaterials
		// passes only if the requirement count is zero.
		if (garvetoUserCharacterModel.stockId == 0)
		{
			return;
		}

		// マスターモデル取得
		Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId);
		// Slots are numbered from 1, and each Character keeps its number in order.
		int the_order = 1;
		foreach (int characterId in masterCharacterModel.evolveMaterialCharacterIds)
		{
			// 캐릭터 프리팹 생성
			GameObject gameObject = Instantiate(Resources.Load("Character/Character")) as GameObject;
			gameObject.transform.parent = this.gameObject.transform;
			// Five slots per row, 100 units apart: x = -200 + 100 * ((order - 1) % 5), and y
			// starts 75 below the anchor and drops 100 per row. For example, order 1 goes to
			// (-200, anchorY - 75), order 5 to (200, anchorY - 75) and order 6 to (-200, anchorY -
			// 175).
			gameObject.transform.localPosition = new Vector3(-200 + 100 * ((the_order - 1) % 5), this.materialCharacterPositionY.transform.localPosition.y - 75 - 100 * ((the_order - 1) / 5), 0);
			Character character = gameObject.GetComponent<Character>();
			character.characterId = characterId;
			// Every slot starts grayed out and is un-grayed only if the search below finds a
			// usable stock for it.
			character.grayOut.SetActive(true);
			// 취득한 재고안에 필요한 소재 캐릭터가 있는지 확인
			foreach (Garveto.UserCharacterListModel.UserCharacterModel userCharacterModel in SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetAll().Values)
			{
				// 베이스 캐릭터가 아니고 character_id가 같고 이미 체크된 재고가 아니고 잠그지 않은 것이라면
				if (userCharacterModel.stockId != SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().stockId && userCharacterModel.characterId == characterId && !this.checkStockIds.ContainsKey(userCharacterModel.stockId) && !userCharacterModel.isLocked)
				{
					// 라이스트 아웃 픽셀을 표시하지 않는 명령(소재가 갖춰진 위치)
					character.grayOut.SetActive(false);
					// 체크 처리.
					this.checkStockIds.Add(userCharacterModel.stockId, userCharacterModel.stockId);
					// One stock fills one slot: it is recorded in checkStockIds and the search
					// stops, so two slots needing the same character need two distinct unlocked
					// stocks other than the base. For example, needing 10, 10 and 12 while owning
					// two unlocked 10s and no 12 leaves the third slot gray and two entries
					// recorded.
					break;
				}
			}

			character.order = the_order;
			the_order++;
		}
	}

	/// <summary>
	/// 진화 포인트를 세팅합니다.
	/// </summary>
	private void setEvolvePoint()
	{
		// 기준 합성 캐릭터가 설정되어 있으면 진화 포인트를 설정
		this.evolvePointLabel.text = "0";
		var garvetoUserCharacterModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock();
		// The label keeps "0" when no base is chosen; otherwise it shows the base master's
		// evolvePoint.
		if (garvetoUserCharacterModel.stockId != 0)
		{
			Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId);
			this.evolvePointLabel.text = masterCharacterModel.evolvePoint.ToString();
		}
	}

	/// <summary>
	/// 베이스 캐릭터를 진화시킬 수 있는지 재료를 체크
	/// </summary>
	/// <param name="master_character_model"></param>
	/// <returns></returns>
	private bool checkMaterials(Garveto.MasterCharacterListModel.MasterCharacterModel master_character_model)
	{
		// Passes only when setMaterialCharacters matched a distinct stock to every required
		// material. The count is current only if that method last ran for the same base.
		if (this.checkStockIds.Count < master_character_model.evolveMaterialCharacterIds.Count)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 진화 포인트를 충족 시키고 있는지 확인
	/// </summary>
	/// <param name="master_character_model"></param>
	/// <returns></returns>
	private bool checkPoint(Garveto.MasterCharacterListModel.MasterCharacterModel master_character_model)
	{
		// The player's point total from UserMapModel.Get(false) must be at least evolvePoint; for
		// example, 300 points against a cost of 500 fails, and 500 passes.
		if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).point < master_character_model.evolvePoint)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 캐릭터 선택 리스트를 띄우는 메소드
	/// </summary>
	public void CharacterButtonEvent()
	{
		// The tap that ends a long press also arrives here; longTap stays set until the info popup
		// closes, so the list does not open.
		if (this.longTap)
		{
			return;
		}
		else
		{
			// With resetFlag false, OnDestroy keeps the evolve stock when this screen is unloaded
			// on the way to the list. The list is told to return to this state in single selection
			// mode.
			this.resetFlag = false;
			SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.backState = State.GameState.CharacterEvolve;
			SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.selectType = Garveto.MasterCharacterListModel.SelectType.SINGLE;
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
		}
	}

	/// <summary>
	/// 확정버튼 클릭시의 메소드
	/// </summary>
	public void OkButtonEvent()
	{
		// 클릭시취소
		if (this.onButtonPress)
		{
			return;
		}
		// onButtonPress is shared with HelpButtonEvent. It blocks repeat taps until a dialog
		// callback or the closing of the evolve result dialog releases it.
		this.onButtonPress = true;
        
		//베이스 캐릭터가 설정되지 않은 경우
		var garvetoUserCharacterModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock();
		// The checks run in a fixed order and stop at the first failure; each failure shows a
		// dialog whose callback clears onButtonPress.
		if (garvetoUserCharacterModel.stockId == 0)
		{
			GameObject gameObject = Instantiate(Resources.Load("UIDialog")) as GameObject;
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "しんかさせたい\nなかまを選んでね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
			{
				this.onButtonPress = false;
			};
			return;
		}

		// 기본 캐릭터의 레벨이 맥스가 아닌 경우
		Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId);
		// Evolution needs the base at its master maxLevel, the same condition that grays out the
		// base image.
		if (SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().level < masterCharacterModel.maxLevel)
		{
			GameObject gameObject = Instantiate(Resources.Load("UIDialog")) as GameObject;
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "Lv.がたりないよ\nなかまを強化しよう";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
			{
				this.onButtonPress = false;
			};
			return;
		}

		// 재료가 갖추어지지 않은 경우
		if (!this.checkMaterials(masterCharacterModel))
		{
			GameObject gameObject = Instantiate(Resources.Load("UIDialog")) as GameObject;
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "素材がたりないよ\nクレーンやおでかけして集めよう";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
			{
				this.onButtonPress = false;
			};
			return;
		}

		// 進化ポイントが足りない場合
		if (!this.checkPoint(masterCharacterModel))
		{
			GameObject gameObject = Instantiate(Resources.Load("UIDialog")) as GameObject;
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "マイルがたりないよ\nなかまとおわかれするか\nマスター情報をシェアしてね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
			{
				this.onButtonPress = false;
			};
			return;
		}

		// 送信처리
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		// The loading overlay stays up until the success callback in connect hides it, and
		// onButtonPress stays set until the result dialog closes.
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(this.connect());
	}

	/// <summary>
	/// 뒤로가기 버튼 클릭시 처리
	/// </summary>
	public void BackButtonEvent()
	{
		// Ignored while onPress is set, which covers both a repeated back tap and a long press in
		// progress.
		if (this.onPress)
		{
			return;
		}
		this.onPress = true;
       
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("cancel");
		// Leaving this way keeps resetFlag true, so OnDestroy clears the evolve stock.
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterMenu, 0.5f);
	}

	/// <summary>
	/// 베이스 캐릭터가 설정되지 않은 경우 길게 누르기를 할 수 없도록 하기 위한 처리
	/// </summary>
	public void OnPress()
	{
		// Starts the long-press timer read by Update, but only when a base is chosen.
		if (SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().stockId != 0)
		{
			this.onPress = true;
		}
	}

	/// <summary>
	/// 베이스 캐릭터의 정보창을 띄운다.
	/// </summary>
	private void setCharacterInfo()
	{
		var garvetoUserCharacterModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock();
		if (garvetoUserCharacterModel.stockId != 0)
		{
			// StateCharacterInfo displays whatever GetStock returns, so the base is made the
			// current stock before the popup is instantiated.
			SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetStock(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().stockId);
			GameObject gameObject = Instantiate(Resources.Load("UICharacterInfo")) as GameObject;
			// Closing the popup resets all three long-press fields, so the next press times from
			// zero and can open the popup again.
			SingletonMonoBehaviour<StateCharacterInfo>.Instance.callback = () =>
			{
				this.onPress = false;
				this.longTap = false;
				this.time = 0;
			};
		}
	}

	/// <summary>
	/// 도움말 버튼
	/// </summary>
	public void HelpButtonEvent()
	{
		// 클릭시 취득
		if (this.onButtonPress)
		{
			return;
		}
		// Sharing onButtonPress with OkButtonEvent keeps help and evolve from running at once; the
		// web view's yes callback releases it.
		this.onButtonPress = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://main.example/lm/webview/how_to_play/evolve.php";
		GameObject gameObject = Instantiate(Resources.Load("UIDialogWebView")) as GameObject;
		SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
		SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "あそびかた";
		SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
		{
			this.onButtonPress = false;
		};
	}
	#endregion

	#region 非同期通信
	/// <summary>
    /// 非同期通信
    /// </summary>
    private IEnumerator connect()
    {
        #region 조합 요청

        // Builds the common request form for the evolve save action; the base stock id is sent
        // encrypted with EncryptRJ256.
        WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_evolve_save");

        // パラメータ
        form.AddField("evolve_stock_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().stockId.ToString()));
		
		// 非同期通信
		var www = new WWW("https://main.example/lm/end_point.php", form);
		// Waits for the request to finish before the reply is handed to Model.
		yield return www;

		// Both callbacks are assigned before ParseResponse handles the reply. The success path
		// re-sorts the list, hides the OK button and opens the result dialog.
		SingletonMonoBehaviour<Model>.Instance.callback = () =>
        {
            SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetSortUserCharacterListModel(0);
            
            this.OKButton.SetActive(false);
            
            // 조합 결과 UI 표시
            var stateDialogCharacterEvolveResult = Instantiate(Resources.Load("UIDialogCharacterEvolveResult")) as GameObject;

            var script = stateDialogCharacterEvolveResult.GetComponent<StateDialogCharacterEvolveResult>();
			// The base character id is read while the evolve stock still exists; the stock is
			// deleted only when the result dialog closes.
			script.beforeCharacterId = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetEvolveStock().characterId;
			script.callback = () =>
			{
				this.OKButton.SetActive(true);
            	// 送信して初期化する
				SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.DeleteEvolveStock();
				this.setBeforeCharacter();
				this.setAfterCharacter();
				this.setMaterialCharacters();
				this.setEvolvePoint();
				this.onButtonPress = false;
			};
            
            // ロード中の表示を切り替える
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
        };

        // リトライ
        SingletonMonoBehaviour<Model>.Instance.resendCallback = () =>
        {
            // A retry starts a fresh request, which reads the evolve stock id again.
            StartCoroutine(this.connect());
        };

        // 送信
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);

        #endregion
    }
	#endregion

	#region イベント
	#endregion

	/// <summary>
	/// 破棄時の処理
	/// </summary>
	private void OnDestroy()
	{
		// resetFlag stays true unless CharacterButtonEvent cleared it, so any other exit discards
		// the chosen base.
		if (this.resetFlag == true)
		{
			SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.DeleteEvolveStock();
		}
        
        // Frees assets that are no longer referenced once this screen is gone.
        Resources.UnloadUnusedAssets();
	}
}
