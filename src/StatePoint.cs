/*
 * Runs a screen that exchanges crystals for points. Start hides eight fixed slots and fills them,
 * in iteration order, from the values of the master point-shop list. Each buy button passes its
 * 1-based slot number to setModel. setModel finds the matching entry by walking the same
 * collection, stores it as the current stock, and checks the crystal balance and the 999999 cap.
 * It then either shows a dialog or starts connect, which posts the choice and passes the server
 * response to Model. In this class, onPress is cleared only inside dialog callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatePoint : SingletonMonoBehaviour<StatePoint> {
	// インスペクタで設定するもの

	[SerializeField] private GameObject
		shop1;
	[SerializeField] private GameObject
		shop2;
	[SerializeField] private GameObject
		shop3;
	[SerializeField] private GameObject
		shop4;
	[SerializeField] private GameObject
		shop5;
	[SerializeField] private GameObject
		shop6;
	[SerializeField] private GameObject
		shop7;
	[SerializeField] private GameObject
		shop8;
	[SerializeField] private UILabel
		crystalLabel1;
	[SerializeField] private UILabel
		crystalLabel2;
	[SerializeField] private UILabel
		crystalLabel3;
	[SerializeField] private UILabel
		crystalLabel4;
	[SerializeField] private UILabel
		crystalLabel5;
	[SerializeField] private UILabel
		crystalLabel6;
	[SerializeField] private UILabel
		crystalLabel7;
	[SerializeField] private UILabel
		crystalLabel8;
	[SerializeField] private UILabel
		pointLabel1;
	[SerializeField] private UILabel
		pointLabel2;
	[SerializeField] private UILabel
		pointLabel3;
	[SerializeField] private UILabel
		pointLabel4;
	[SerializeField] private UILabel
		pointLabel5;
	[SerializeField] private UILabel
		pointLabel6;
	[SerializeField] private UILabel
		pointLabel7;
	[SerializeField] private UILabel
		pointLabel8;

	/// <summary>
	/// Blocks repeated taps while a dialog or request is pending. It is set at the start of
	/// setModel and reset by the insufficient-crystal, cap or result dialog callbacks.
	/// </summary>
	public bool onPress;

	// Awake

	public void Awake(){
		// A duplicate instance destroys its own object; the screen is not kept across scene loads.
		if (this != SingletonMonoBehaviour<StatePoint>.Instance) {
			Destroy(gameObject);
		}
	}

	// Use this for initialization

	void Start () {
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
		SingletonMonoBehaviour<StateFooter>.Instance.SetShopAnimation(true);
		SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "クリスタルをマイルに変換できるよ"; // ショップ

		// Every slot is hidden first, so slots with no matching entry stay hidden; an empty list
		// shows none.
		shop1.SetActive(false);
		shop2.SetActive(false);
		shop3.SetActive(false);
		shop4.SetActive(false);
		shop5.SetActive(false);
		shop6.SetActive(false);
		shop7.SetActive(false);
		shop8.SetActive(false);

		// The count is 1-based to match the BuyCrystalEvent numbers. Entries past the eighth still
		// advance it but match no slot, so at most eight are shown.
		int count = 1;

		// setModel walks these same Values with the same counter, so slot N maps to the Nth entry
		// as long as the iteration order is the same both times.
		foreach (Garveto.MasterPointShopListModel.MasterPointShopModel model in SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.GetAll().Values) {
			if(count == 1) {
				shop1.SetActive(true);
				crystalLabel1.text = model.crystalAmount.ToString();
				pointLabel1.text = model.pointAmount.ToString();
			}
			
			if(count == 2) {
				shop2.SetActive(true);
				crystalLabel2.text = model.crystalAmount.ToString();
				pointLabel2.text = model.pointAmount.ToString();
			}
			
			if(count == 3) {
				shop3.SetActive(true);
				crystalLabel3.text = model.crystalAmount.ToString();
				pointLabel3.text = model.pointAmount.ToString();
			}
			
			if(count == 4) {
				shop4.SetActive(true);
				crystalLabel4.text = model.crystalAmount.ToString();
				pointLabel4.text = model.pointAmount.ToString();
			}

			if(count == 5) {
				shop5.SetActive(true);
				crystalLabel5.text = model.crystalAmount.ToString();
				pointLabel5.text = model.pointAmount.ToString();
			}
			
			if(count == 6) {
				shop6.SetActive(true);
				crystalLabel6.text = model.crystalAmount.ToString();
				pointLabel6.text = model.pointAmount.ToString();
			}
			
			if(count == 7) {
				shop7.SetActive(true);
				crystalLabel7.text = model.crystalAmount.ToString();
				pointLabel7.text = model.pointAmount.ToString();
			}
			
			if(count == 8) {
				shop8.SetActive(true);
				crystalLabel8.text = model.crystalAmount.ToString();
				pointLabel8.text = model.pointAmount.ToString();
			}

			count++;
		}
	}
		
	// Update is called once per frame

	void Update () {

	}

	// OK

	public void OkButtonEvent () {
		// Returns to the map with a 0.5-second fade.
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
	}

	// BUY CRYSTAL

	public void BuyCrystalEvent1 () {
		// Slot 1 selects the first entry in the collection; each handler below does the same for
		// its own number.
		setModel(1);
	}

	public void BuyCrystalEvent2 () {
		setModel(2);
	}

	public void BuyCrystalEvent3 () {
		setModel(3);
	}

	public void BuyCrystalEvent4 () {
		setModel(4);
	}

	public void BuyCrystalEvent5 () {
		setModel(5);
	}
	
	public void BuyCrystalEvent6 () {
		setModel(6);
	}
	
	public void BuyCrystalEvent7 () {
		setModel(7);
	}
	
	public void BuyCrystalEvent8 () {
		setModel(8);
	}
	
	private void setModel(int order) {
		// The guard is set before any dialog or request starts, so a second tap during the
		// exchange does nothing.
		if (onPress) { return; }
		onPress = true;

		// サウンド
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("decide");

		int count = 1;
		foreach (Garveto.MasterPointShopListModel.MasterPointShopModel model in SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.GetAll().Values) {
			if(count == order) {
				SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.SetStock(model.pointShopId);
				break;
			}

			count++;
		}

		// Paid and free crystals are summed against the cost. For example, 3 paid plus 2 free is
		// 5, which is below a cost of 10, so the shortage dialog opens.
		if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).crystal + SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).crystalFree < SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.GetStock().crystalAmount) {
			// クリスタルが足りない場合
			GameObject.Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルた足りないよ\nショップで購入してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate () {
				onPress = false;
			};
		} else if (999999 < SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get(false).point + SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.GetStock().pointAmount) {
			// 保持数が999999を超える場合
			GameObject.Instantiate(Resources.Load("UIDialog"));
			// This branch runs when the sum exceeds 999999. For example, 999500 held plus 600 is
			// 1000100 and lands here, while a sum of exactly 999999 goes on to the exchange.
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "これ以上マイルを持てないよ\n使ってから交換してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate () {
				onPress = false;
			};
		} else {
			// The loading overlay stays up until Model runs the success callback set in connect.
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
			StartCoroutine(connect());
		}
	}

	private IEnumerator connect() {

		// フォーム作成
		WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("point_shop_save");
		// The selected stock's id is sent encrypted, on top of the common form fields for the
		// "point_shop_save" action.
		form.AddField("point_shop_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.GetStock().pointShopId.ToString()));

		// WWW開始

		WWW www = new WWW("https://game-server.example/lm/end_point.php", form);
		// Yielding suspends the coroutine until the request completes.
		yield return www;

		// エラーハンドリング

		SingletonMonoBehaviour<Model>.Instance.callback = delegate () {

			// リザルト

			GameObject.Instantiate(Resources.Load("UIDialogGet"));

			// ダイアログ設定

			SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = "クリスタルをマイルに変換したよ";
			// The amount shown comes from the stored stock's pointAmount, not from the response
			// text.
			SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "+ " + SingletonMonoBehaviour<Garveto.MasterPointShopListModel>.Instance.GetStock().pointAmount.ToString();
			SingletonMonoBehaviour<StateDialogGet>.Instance.point.SetActive(true);

			// onPress is released only when the result dialog's callback runs, which re-enables
			// buying.
			SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate () {
				onPress = false;
			};

			// ローディング
			
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
		};

		// A resend restarts the whole coroutine, which rebuilds the form from the current stock.
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine(connect());
		};

		// レスポンス

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	void OnDestroy () {
		// Frees assets that are no longer referenced once this screen is destroyed.
		Resources.UnloadUnusedAssets();
	}
}
