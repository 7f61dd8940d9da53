/*
 * Runs the crystal shop screen. On Start it fills up to eight fixed slots from the master shop
 * list, in the order its values are enumerated. A buy button finds the entry at its slot position
 * and stores it as the model's stock, which the later steps read back through GetStock. A purchase
 * that would push the total above 99999 opens a limit dialog. Otherwise a confirmation dialog
 * opens, and its yes callback starts an in-app purchase whose follow-up posts the choice to the
 * server in connect. The onPress flag is shared by every step and blocks a second buy until a
 * dialog callback clears it.
 */
using UnityEngine;
using Garveto;

public class StateShop : SingletonMonoBehaviour<StateShop>
{
	[SerializeField]
	private GameObject shop1, shop2, shop3, shop4, shop5, shop6, shop7, shop8;

	[SerializeField]
	private UILabel amount1, amount2, amount3, amount4, amount5, amount6, amount7, amount8;

	[SerializeField]
	private UILabel cost1, cost2, cost3, cost4, cost5, cost6, cost7, cost8;

	/// <summary>
	/// Set when a buy starts. It is cleared only by the limit dialog callback, the no callback or
	/// the completion dialog callback, and while it is set every buy button is ignored.
	/// </summary>
	public bool onPress;
	
	public void Awake()
	{
		// Any instance other than the registered singleton destroys its own GameObject, so only
		// one shop handles the button events.
		if (this != SingletonMonoBehaviour<StateShop>.Instance)
		{
			Destroy(gameObject);
			return;
		}
	}

	private void Start()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");

		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
		SingletonMonoBehaviour<StateFooter>.Instance.SetShopAnimation(true);
		
		SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "クリスタルを購入できるよ";

		// All slots are hidden first so that slots with no list entry stay hidden; with three
		// entries, slots 1 to 3 show and 4 to 8 stay off.
		shop1.SetActive(false);
		shop2.SetActive(false);
		shop3.SetActive(false);
		shop4.SetActive(false);
		shop5.SetActive(false);
		shop6.SetActive(false);
		shop7.SetActive(false);
		shop8.SetActive(false);

		// idx counts entries in enumeration order, and setModel repeats the same walk, so button N
		// reaches the entry shown in slot N only while that order stays the same.
		var idx = 1;

		foreach (var model in SingletonMonoBehaviour<MasterShopListModel>.Instance.GetAll().Values)
		{
			if (idx == 1)
			{
				shop1.SetActive(true);
				amount1.text = "× " + model.amount;
				cost1.text = "¥ " + model.cost;
			}

			if (idx == 2)
			{
				shop2.SetActive(true);
				amount2.text = "× " + model.amount;
				cost2.text = "¥ " + model.cost;
			}

			if (idx == 3)
			{
				shop3.SetActive(true);
				amount3.text = "× " + model.amount;
				cost3.text = "¥ " + model.cost;
			}

			if (idx == 4)
			{
				shop4.SetActive(true);
				amount4.text = "× " + model.amount;
				cost4.text = "¥ " + model.cost;
			}

			if (idx == 5)
			{
				shop5.SetActive(true);
				amount5.text = "× " + model.amount;
				cost5.text = "¥ " + model.cost;
			}

			if (idx == 6)
			{
				shop6.SetActive(true);
				amount6.text = "× " + model.amount;
				cost6.text = "¥ " + model.cost;
			}

			if (idx == 7)
			{
				shop7.SetActive(true);
				amount7.text = "× " + model.amount;
				cost7.text = "¥ " + model.cost;
			}

			if (idx == 8)
			{
				shop8.SetActive(true);
				amount8.text = "× " + model.amount;
				cost8.text = "¥ " + model.cost;
			}

			idx++;
		}
	}

	private void Update()
	{
		
	}

	public void OkButtonEvent()
	{
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
	}

	/// <summary>
	/// Each of the eight handlers passes its 1-based slot number.
	/// </summary>
	public void BuyCrystalEvent1()
	{
		setModel(1);
	}

	public void BuyCrystalEvent2()
	{
		setModel(2);
	}

	public void BuyCrystalEvent3()
	{
		setModel(3);
	}

	public void BuyCrystalEvent4()
	{
		setModel(4);
	}

	public void BuyCrystalEvent5()
	{
		setModel(5);
	}

	public void BuyCrystalEvent6()
	{
		setModel(6);
	}

	public void BuyCrystalEvent7()
	{
		setModel(7);
	}

	public void BuyCrystalEvent8()
	{
		setModel(8);
	}
	
	private void setModel(int order)
	{
		if (onPress)
		{
			return;
		}

		onPress = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

		var idx = 1;

		// If order is larger than the entry count, SetStock is not called, and the GetStock reads
		// below are not updated for this press.
		foreach (var model in SingletonMonoBehaviour<MasterShopListModel>.Instance.GetAll().Values)
		{
			if (idx == order)
			{
				SingletonMonoBehaviour<MasterShopListModel>.Instance.SetStock(model.shopId);
				break;
			}

			idx++;
		}

		// The check adds paid crystals, free crystals and the pack amount. For example, 99950 held
		// plus a 100 pack gives 100050, which is above 99999, so the limit dialog opens instead of
		// the purchase.
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystal +
			SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystalFree +
			SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().amount > 99999)
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "これ以上クリスタルを持てないよ\n使ってから購入してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate
			{
				onPress = false;
			};
		}
		else
		{
			Instantiate(Resources.Load("UIDialogTransaction"));
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.messageLabel.text = "¥ " + SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().cost + "(クリスタル" + SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().amount + "個)\nの商品を購入する？";

			// Both sides of the dialog show only the crystal icon, with the current total before
			// and the total plus the pack amount after.
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeCrystal.SetActive(true);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforePoint.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeMarker.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeAmountLabel.text = (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystal + SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystalFree).ToString();

			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterCrystal.SetActive(true);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterPoint.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterMarker.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterAmountLabel.text = (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystal + SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystalFree + SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().amount).ToString();

			// Nothing is bought until yes is pressed. hoge is stored as the IAP manager action
			// before BuyConsumable is called with the shopId string as product id, and hoge then
			// shows the loading overlay and starts connect.
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.yesCallback = delegate
			{
				System.Action hoge = delegate {
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
					StartCoroutine(connect());
				};

				SingletonMonoBehaviour<GameController>.Instance.UnityIAPManager.action = hoge;
				SingletonMonoBehaviour<GameController>.Instance.UnityIAPManager.BuyConsumable(SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().shopId.ToString());
			};

			SingletonMonoBehaviour<StateDialogTransaction>.Instance.noCallback = delegate
			{
				onPress = false;
			};
		}
	}
	
	/// <summary>
	/// Posts the chosen shopId, encrypted with EncryptRJ256, to shop_save and waits for the reply.
	/// It sets the Model callbacks before ParseResponse, so they are already in place when parsing
	/// runs.
	/// </summary>
	private System.Collections.IEnumerator connect()
	{
		var form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("shop_save");
		form.AddField("shop_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().shopId.ToString()));
		var www = new WWW("https://api.game-server.example/lm/end_point.php", form);
		
		yield return www;

		// The completion dialog shows the pack amount and hides the loading overlay, and its own
		// callback clears onPress, ending the buy flow.
		SingletonMonoBehaviour<Model>.Instance.callback = delegate
		{
			Instantiate(Resources.Load("UIDialogGet"));
			SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = "購入が完了したよ";
			SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = "× " + SingletonMonoBehaviour<MasterShopListModel>.Instance.GetStock().amount;
			SingletonMonoBehaviour<StateDialogGet>.Instance.crystal.SetActive(true);

			SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate
			{
				onPress = false;
			};

			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
		};
		
		// A resend restarts the whole coroutine, which rebuilds the form and reads GetStock again.
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate
		{
			StartCoroutine(connect());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private void OnDestroy()
	{
		// Frees assets that nothing references any more once the shop is destroyed.
		Resources.UnloadUnusedAssets();
	}
}
