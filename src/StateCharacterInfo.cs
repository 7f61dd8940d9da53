/*
 * Shows a popup with the details of the character stock currently selected in
 * UserCharacterListModel through GetStock, so the caller must select that stock before
 * instantiating the popup. Start fills the labels, rarity stars, skill text and type icons, plus
 * either the big image or a subspecies model, and Update spins the type circle. The lock button
 * posts the toggled lock state to the server and repaints the lock icon from the refreshed stock.
 * A tap closes the popup and runs the caller's callback first, unless asset downloads are still
 * queued.
 */
using System.Collections;
using UnityEngine;

public class StateCharacterInfo : SingletonMonoBehaviour<StateCharacterInfo>
{
	#region 定数
	#endregion
	#region 定義
	/// <summary>
	/// 呼び出し先に関する定義宣言
	/// </summary>
	public delegate void Callback();
	#endregion
	#region フィールド
	/// <summary>
	/// アニメーション情報
	/// </summary>
	[SerializeField]
	public Animation animations;

	/// <summary>
	/// 名前
	/// </summary>
	[SerializeField]
	public UILabel nameLabel;

	/// <summary>
	/// 地名
	/// </summary>
	[SerializeField]
	public UILabel locationLabel;

	/// <summary>
	/// レベルのラベル
	/// </summary>
	[SerializeField]
	public UILabel levelLabel;

	/// <summary>
	/// マックスレベルのラベル
	/// </summary>
	[SerializeField]
	public UILabel levelMaxLabel;

	/// <summary>
	/// 経験値ゲージ
	/// </summary>
	[SerializeField]
	public UISprite levelGauge;

	/// <summary>
	/// コスト
	/// </summary>
	[SerializeField]
	public UILabel costLabel;

	/// <summary>
	/// Hpのラベル
	/// </summary>
	[SerializeField]
	public UILabel hpLabel;

	/// <summary>
	/// こうげきのラベル
	/// </summary>
	[SerializeField]
	public UILabel attackLabel;

	/// <summary>
	/// 時間のラベル
	/// </summary>
	[SerializeField]
	public UILabel timeLabel;

	/// <summary>
	/// かいふくのラベル
	/// </summary>
	[SerializeField]
	public UILabel healLabel;

	/// <summary>
	/// スキル名
	/// </summary>
	[SerializeField]
	public UILabel skillNameLabel;

	/// <summary>
	/// スキルレベル
	/// </summary>
	[SerializeField]
	public UILabel skillLevelLabel;

	/// <summary>
	/// スキルターン
	/// </summary>
	[SerializeField]
	public UILabel skillTurnLabel;

	/// <summary>
	/// スキル説明
	/// </summary>
	[SerializeField]
	public UILabel skillDescriptionLabel;

	/// <summary>
	/// レアリティ1
	/// </summary>
	[SerializeField]
	public GameObject rarity1;

	/// <summary>
	/// レアリティ2
	/// </summary>
	[SerializeField]
	public GameObject rarity2;

	/// <summary>
	/// レアリティ3
	/// </summary>
	[SerializeField]
	public GameObject rarity3;

	/// <summary>
	/// レアリティ4
	/// </summary>
	[SerializeField]
	public GameObject rarity4;

	/// <summary>
	/// レアリティ5
	/// </summary>
	[SerializeField]
	public GameObject rarity5;

	/// <summary>
	/// キャラ
	/// </summary>
	[SerializeField]
	public UISprite character;

	/// <summary>
	/// タイプ
	/// </summary>
	[SerializeField]
	public UISprite characterType;

	/// <summary>
	/// 円タイプ
	/// </summary>
	[SerializeField]
	public UISprite circleType;

	/// <summary>
	/// サブ種アイコン
	/// </summary>
	[SerializeField]
	public GameObject subspeciesIcon;

	/// <summary>
	/// setLock tints this sprite to show the stock's lock state.
	/// </summary>
	[SerializeField]
	public UISprite lockSprite;

	/// <summary>
	/// Set by the opener; PressEvent invokes it just before the popup is destroyed.
	/// </summary>
	public Callback callback;
	/// <summary>
	/// パット
	/// </summary>
	private bool onPress;
	#endregion
	#region プロパティ
	#endregion
	#region メソッド
	/// <summary>
	/// 初期化.
	/// </summary>
	public void Awake()
	{
		// A duplicate destroys its own object; the popup is not kept across scene loads.
		if (this != SingletonMonoBehaviour<StateCharacterInfo>.Instance)
		{
			Destroy(gameObject);
			return;
		}
	}

	/// <summary>
	/// スタート
	/// </summary>
	private void Start()
	{
		// Dust particles are switched off while the popup is open and switched back on in
		// PressEvent.
		SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(false);

		// データに使用するマスターモデル初期化
		Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().characterId);
		this.nameLabel.text = masterCharacterModel.name;
		Garveto.MasterAreaListModel.MasterAreaModel masterAreaModel = SingletonMonoBehaviour<Garveto.MasterAreaListModel>.Instance.Get(masterCharacterModel.areaId);
		this.locationLabel.text = masterAreaModel.name;
		this.costLabel.text = masterCharacterModel.cost.ToString();
		this.levelLabel.text = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().level.ToString();
		this.levelMaxLabel.text = "  /  " + masterCharacterModel.maxLevel.ToString();
		this.levelGauge.fillAmount = this.setLevelFillAmount();
		this.hpLabel.text = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().hp.ToString();
		this.attackLabel.text = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().attack.ToString();
		this.timeLabel.text = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().time.ToString();
		this.healLabel.text = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().heal.ToString();
		// skillId 0 means the stock has no skill; the name label then gets a no-skill text and the
		// other skill labels are blanked.
		if (SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().skillId != 0)
		{
			Garveto.MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<Garveto.MasterSkillListModel>.Instance.Get(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().skillId);
			this.skillNameLabel.text = masterSkillModel.name;
			this.skillLevelLabel.text = "Lv. " + SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().skillLevel + " / " + masterSkillModel.maxSkillLevel;
			// The turn count shrinks as the skill level rises: turn - skillLevel + 1. For example,
			// turn 5 shows 5 at level 1 and 3 at level 3.
			this.skillTurnLabel.text = "ターン " + (masterSkillModel.turn - SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().skillLevel + 1);
			this.skillDescriptionLabel.text = masterSkillModel.description;
		}
		else
		{
			this.skillNameLabel.text = "スキルなし";
			this.skillLevelLabel.text = string.Empty;
			this.skillTurnLabel.text = string.Empty;
			this.skillDescriptionLabel.text = string.Empty;
		}
		// All stars are cleared first and then one is lit per rarity step, so rarity 3 lights
		// stars 1 to 3 and rarity 0 lights none.
		this.rarity1.SetActive(false);
		this.rarity2.SetActive(false);
		this.rarity3.SetActive(false);
		this.rarity4.SetActive(false);
		this.rarity5.SetActive(false);
		if (masterCharacterModel.rarity >= 1)
		{
			this.rarity1.SetActive(true);
		}

		if (masterCharacterModel.rarity >= 2)
		{
			this.rarity2.SetActive(true);
		}

		if (masterCharacterModel.rarity >= 3)
		{
			this.rarity3.SetActive(true);
		}

		if (masterCharacterModel.rarity >= 4)
		{
			this.rarity4.SetActive(true);
		}

		if (masterCharacterModel.rarity >= 5)
		{
			this.rarity5.SetActive(true);
		}

		// The big sprite is blanked before branching. Only the normal path fills it from the
		// downloaded atlas as "{id}_big"; a subspecies shows the spawned model instead.
		this.character.spriteName = string.Empty;
		// 변종인지 판별
		if (!SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().isSubspecies)
		{
			this.subspeciesIcon.SetActive(false);
            
			SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterBig(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().characterId, atlas =>
			{
                this.character.atlas = atlas;
				this.character.spriteName = (SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().characterId.ToString()) + "_big";
			});
		}
		// 변종이라면 
		else
		{
			// 이름의 설정 인디자이너에 하드 코딩되어 있기 때문에 여기에서 설정
			this.nameLabel.text = "ひかる" + masterCharacterModel.name;
			// 변종 아이콘를 표시
			this.subspeciesIcon.SetActive(true);
			// 변종 캐릭터를 생성
			GameObject gameObject = Instantiate(Resources.Load("Character/SubspeciesCharacter")) as GameObject;
			SubspeciesCharacter subspeciesCharacter = gameObject.GetComponent<SubspeciesCharacter>();
			subspeciesCharacter.characterId = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().characterId;
			gameObject.transform.SetParent(this.gameObject.transform);
			// The subspecies model is parented under the popup and placed 50 units above the
			// popup's origin.
			gameObject.transform.localPosition = new Vector3(0, 50, 0);
		}
		// The type icon and the rotating circle sprite names are both built from the master type.
		this.characterType.spriteName = "TypeIcon32_" + masterCharacterModel.type;
		this.circleType.spriteName = "CircleType_" + masterCharacterModel.type;
		this.setLock();

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
	}

	/// <summary>
	/// 業務メソッド.
	/// </summary>
	private void Update()
	{
		// 円の種類にアニメーションをつける
		this.circleType.gameObject.transform.Rotate(0, 0, 0.5f);
	}

	/// <summary>
	/// 잠그다/ 잠그다 해제するか
	/// </summary>
	private void setLock()
	{
		// A locked stock shows the sprite in full white; an unlocked one dims it to 40 percent
		// grey.
		if (SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().isLocked)
		{
			this.lockSprite.color = new Color(1f, 1f, 1f);
		}
		else
		{
			this.lockSprite.color = new Color(0.4f, 0.4f, 0.4f);
		}
	}

	/// <summary>
	/// 経験値の割合を取る
	/// </summary>
	/// <returns></returns>
	private float setLevelFillAmount()
	{
		Garveto.UserCharacterListModel.UserCharacterLevelModel userlevelModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock(), 0);
		// The gauge is the share of exp between the level's bounds; for example, min 100, max 200
		// and exp 150 give 0.5. Equal bounds would divide by zero, so they give a full gauge when
		// the max is int.MaxValue and an empty one otherwise.
		if (userlevelModel.fillAmountMinExp != userlevelModel.fillAmountMaxExp)
		{
			return (float)(userlevelModel.fillAmountExp - userlevelModel.fillAmountMinExp) / (float)(userlevelModel.fillAmountMaxExp - userlevelModel.fillAmountMinExp);
		}
		else
		{
			if (userlevelModel.fillAmountMaxExp == int.MaxValue)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
	#endregion
	#region 非同期通信
	/// <summary>
	/// 非同期通信
	/// </summary>
	/// <returns></returns>
	private IEnumerator connect()
	{
		#region ロック解除
		// Builds the lock save request; the stock id is sent encrypted.
		WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("lock_save");

		// パラメータ
		form.AddField("stock_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().stockId.ToString()));
		// is_locked carries the negation of the current state, that is the requested new state, as
		// "True" or "False" before encryption.
		form.AddField("is_locked", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256((!SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().isLocked).ToString()));

		// 非同期通信
		WWW www = new WWW("https://main.example/lm/end_point.php", form);
		// Waits for the request to finish before the reply is parsed.
		yield return www;

		// The callbacks are set before ParseResponse handles the reply. On success the stock is
		// reloaded through SetStock so setLock reads the new state, and onPress is released for
		// the next toggle.
		SingletonMonoBehaviour<Model>.Instance.callback = () =>
		{
			// ロード中の表示を切り替える
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);

			// UseCharacterListModelを更新する
			SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetStock(SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetStock().stockId);

			// 表示処理
			this.setLock();

			this.onPress = false;
		};

		// リトライ
		SingletonMonoBehaviour<Model>.Instance.resendCallback = () =>
		{
			// A retry sends a new request, with the flag recomputed from the current stock.
			StartCoroutine(this.connect());
		};

		// 送信
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
		#endregion
	}
	#endregion
	#region イベント
	/// <summary>
	/// 잠그다 하다/ 잠그다 해제하는
	/// </summary>
	public void LockPressEvent()
	{
		// onPress blocks further toggles until the success callback clears it.
		if (this.onPress)
		{
			return;
		}
		this.onPress = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(this.connect());
	}

	/// <summary>
	/// タッチイベント.
	/// </summary>
	public void PressEvent()
	{
		// 他のダウンロード中の場合何もしない.
		if (SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.queue.Count > 0)
		{
			// Taps are ignored while AssetDownload still has queued work, so the popup stays open
			// until pending downloads finish.
			return;
		}

		// 呼び出し先に処理を移す.
		if (this.callback != null)
		{
			// The caller's callback runs before the popup is destroyed; the evolve screen, for
			// example, resets its long-press state here.
			this.callback();
		}

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
		SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
		// Destroying the popup triggers OnDestroy, which unloads assets that are no longer
		// referenced.
		Destroy(gameObject);
	}
	#endregion

	/// <summary>
	/// 破棄時の処理
	/// </summary>
	private void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}
}
