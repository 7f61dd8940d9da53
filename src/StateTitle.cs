/*
 * Drives the title screen: Start hides the header and footer, reads the stored user id and makes
 * four sprites transparent, then Update fades them in one after another and spins the earth
 * sprite. The button handlers set isPressed, and the start path moves the shared AssetDownload sub
 * state to MasterDataVersionDownload. Once that component reports Finish, Update picks the next
 * scene from userId and tutorialProgress exactly once. Each server coroutine posts a form, assigns
 * the Model's callback and resendCallback, and only then passes the response text to
 * Model.ParseResponse.
 */
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;
using Garveto;

public class StateTitle : SingletonMonoBehaviour<StateTitle>
{
	/// <summary>
	/// Steps of the intro fade, in the order Update walks them. Wait is the resting state, reached
	/// once the start sprite is opaque and its button animation has been queued.
	/// </summary>
	public enum SpriteSubState
	{
		Background,
		Earth,
		Text,
		Start,
		Wait
	}

	[SerializeField]
	private Animation animations;

	[SerializeField]
	private UILabel versionLabel;

	[SerializeField]
	private UISprite logoBackground;

	[SerializeField]
	private UISprite logoText;

	[SerializeField]
	private UISprite earth;

	[SerializeField]
	private UISprite start;

	[SerializeField]
	private GameObject  openingButton;

	[SerializeField]
	private UILabel openingLabel;

	[SerializeField]
	private UILabel userIdLabel;

	[SerializeField]
	private GameObject googlePlayService;

	[SerializeField]
	private GameObject gameCenter;
	
	public SpriteSubState spriteSubState;

	/// <summary>
	/// Read from the local UserMapModel in Start. Zero means no account yet, which sends the start
	/// button through the terms dialog and, after the download, the first-run server call.
	/// </summary>
	private long userId;

	private float fadeOutTime;

	/// <summary>
	/// Makes the Finish branch in Update run only once, even though AssetDownload stays in Finish
	/// across later frames.
	/// </summary>
	private bool isFinished;

	/// <summary>
	/// Shared lock for all title buttons, set by whichever handler runs first. In this file it is
	/// cleared only by the terms dialog's no callback and the transfer popup's callback, so further
	/// taps are ignored while a dialog or scene load is pending.
	/// </summary>
	public bool isPressed;
	
	public void Awake()
	{
		// Keeps only the registered singleton; a duplicate destroys its whole GameObject.
		if (this != Instance)
		{
			Destroy(gameObject);

			return;
		}
	}
	
	public void Start()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("title");

		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
		SingletonMonoBehaviour<GameController>.Instance.SetBackgroundSprite(true);
		SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);

		googlePlayService.SetActive(false);
		gameCenter.SetActive(false);

		versionLabel.text = "ver.0.7.1";

		// Prepares the local user table before Get reads the user row below;
		// GooglePlayServicePressEvent calls the same method with true.
		SingletonMonoBehaviour<UserMapModel>.Instance.CreateTable(false);

		userId = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).userId;

		// With no user id, the opening button is hidden and its label cleared, so a first-run
		// player sees only the start path.
		if (userId != 0L)
		{
			userIdLabel.text = "ID : " + userId;
		}
		else
		{
			userIdLabel.text = "ID : -----------";
			openingButton.SetActive(false);
			openingLabel.text = string.Empty;
		}

		// Each sprite keeps its tint but starts at alpha zero, so the Background state fades it in
		// from nothing.
		logoBackground.color = new Color(logoBackground.color.r, logoBackground.color.g, logoBackground.color.b, 0.0f);
		earth.color = new Color(earth.color.r, earth.color.g, earth.color.b, 0.0f);
		logoText.color = new Color(logoText.color.r, logoText.color.g, logoText.color.b, 0.0f);
		start.color = new Color(start.color.r, start.color.g, start.color.b, 0.0f);

		spriteSubState = SpriteSubState.Background;
	}

	private void Update()
	{
		// Turns the earth 0.2 degrees about Z every frame in every sub state, so the spin speed
		// depends on the frame rate.
		earth.transform.Rotate(0.0f, 0.0f, 0.2f);

		switch (spriteSubState)
		{
			case SpriteSubState.Wait:
				break;
			case SpriteSubState.Background:
				// Each fading state adds 0.05 alpha per frame. From zero, it reaches or passes 1
				// after about twenty frames; it is then clamped to exactly 1 and the next state
				// takes over on the following frame.
				if (logoBackground.color.a < 1.0f)
				{
					logoBackground.color = new Color(logoBackground.color.r, logoBackground.color.g, logoBackground.color.b, logoBackground.color.a + 0.05f);
				}
				else
				{
					logoBackground.color = new Color(logoBackground.color.r, logoBackground.color.g, logoBackground.color.b, 1.0f);
					spriteSubState = SpriteSubState.Earth;
				}
				break;
			case SpriteSubState.Earth:
				if (earth.color.a < 1.0f)
				{
					earth.color = new Color(earth.color.r, earth.color.g, earth.color.b, earth.color.a + 0.05f);
				}
				else
				{
					earth.color = new Color(earth.color.r, earth.color.g, earth.color.b, 1.0f);
					spriteSubState = SpriteSubState.Text;
				}
				break;
			case SpriteSubState.Text:
				if (logoText.color.a < 1.0f)
				{
					logoText.color = new Color(logoText.color.r, logoText.color.g, logoText.color.b, logoText.color.a + 0.05f);
				}
				else
				{
					logoText.color = new Color(logoText.color.r, logoText.color.g, logoText.color.b, 1.0f);
					spriteSubState = SpriteSubState.Start;
				}
				break;
			case SpriteSubState.Start:
				if (start.color.a < 1.0f)
				{
					start.color = new Color(start.color.r, start.color.g, start.color.b, start.color.a + 0.05f);
				}
				else
				{
					start.color = new Color(start.color.r, start.color.g, start.color.b, 1.0f);
					// Once the start sprite is opaque, TitleButton plays at once, cutting in ahead
					// of any queued clip. The state then parks at Wait so this runs only one time.
					animations.PlayQueued("TitleButton", QueueMode.PlayNow);
					spriteSubState = SpriteSubState.Wait;
				}
				break;
		}

		// After any press, adds elapsed seconds until the total exceeds 1; because the check comes
		// before the add, the last value can end slightly above 1.
		if (isPressed && 1.0f >= fadeOutTime)
		{
			fadeOutTime += Time.deltaTime;
		}

		// The press handlers only move AssetDownload to MasterDataVersionDownload; this branch
		// waits until that component reports Finish.
		if (SingletonMonoBehaviour<AssetDownload>.Instance.assetDownloadSubState == AssetDownload.AssetDownloadSubState.Finish && !isFinished)
		{
			isFinished = true;

			// Routing: no id runs the first-run request; progress 1, 2 and 5 load the map; 3
			// starts the first quest through the server; 4 loads QuestGod with stock 0; any other
			// value, such as 0 or 6, requests the home scene.
			if (userId == 0L)
			{
				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
				StartCoroutine(connectFirst());
			}
			else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 1)
			{
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
			}
			else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 2)
			{
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
			}
			else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 3)
			{
				StartCoroutine(connectTopToQuest());
			}
			else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 4)
			{
				// ロケーション1クエスト1へ移動
				SingletonMonoBehaviour<MasterLocationListModel>.Instance.SetStock(0);
				// Selects stock 0 on both master lists before the scene load, the same selection
				// connectTopToQuest makes.
				SingletonMonoBehaviour<MasterQuestListModel>.Instance.SetStock(0);
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.QuestGod, 0.5f);
			}
			else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 5)
			{
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
			}
			else
			{
				StartCoroutine(connectToHome());
			}
		}
	}

	/// <summary>
	/// Opens the terms web view with two buttons. Yes moves AssetDownload to
	/// MasterDataVersionDownload, which later lets Update's Finish branch run; no clears isPressed
	/// so the button works again. The prefab is instantiated before its singleton fields are
	/// assigned.
	/// </summary>
	public void FirstLisenceEvent()
	{
		if (!isPressed)
		{
			isPressed = true;

			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
			SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://api.game-server.example/lm/webview/terms.php";
			Instantiate(Resources.Load("UIDialogWebView"));
			SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 2;
			SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "規約に同意しますか？";
			SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = delegate
			{
				SingletonMonoBehaviour<AssetDownload>.Instance.assetDownloadSubState = AssetDownload.AssetDownloadSubState.MasterDataVersionDownload;
			};
			SingletonMonoBehaviour<StateDialogWebView>.Instance.noCallback = delegate
			{
				isPressed = false;
			};
		}
	}
	
	/// <summary>
	/// A user whose id is zero must accept the terms first; any other user starts the download
	/// directly, guarded by isPressed.
	/// </summary>
	public void StartPressEvent()
	{
		if (userId == 0L)
		{
			FirstLisenceEvent();

			return;
		}

		if (!isPressed)
		{
			isPressed = true;

			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
			SingletonMonoBehaviour<AssetDownload>.Instance.assetDownloadSubState = AssetDownload.AssetDownloadSubState.MasterDataVersionDownload;
		}
	}

	/// <summary>
	/// Loads the tutorial scene. isPressed stays set, so no other title button reacts during the
	/// fade.
	/// </summary>
	public void TutorialPressEvent()
	{
		if (isPressed)
		{
			return;
		}

		isPressed = true;

		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Tutorial, 0.5f);
	}

	/// <summary>
	/// Opens the transfer popup and hands it a callback that clears isPressed, which StateTransfer
	/// runs when it is cancelled.
	/// </summary>
	public void TransferPressEvent()
	{
		if (isPressed)
		{
			return;
		}

		isPressed = true;

		Instantiate(Resources.Load("UITransferTitle"));
		SingletonMonoBehaviour<StateTransfer>.Instance.callback = delegate
		{
			isPressed = false;
		};
	}

	/// <summary>
	/// Calls CreateTable with true and shows a plain dialog with an empty callback; it does not
	/// check isPressed.
	/// </summary>
	public void GooglePlayServicePressEvent()
	{
		SingletonMonoBehaviour<UserMapModel>.Instance.CreateTable(true);

		Instantiate(Resources.Load("UIDialog"));
		SingletonMonoBehaviour<StateDialog>.Instance.message.text = "データ初期化完了(デバッグ用)";
		SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate
		{
		};
	}

	public void GameCenterPressEvent()
	{
	}

	/// <summary>
	/// Posts tutorial_start. On the Model callback it hides the loading overlay and loads the
	/// tutorial scene; resendCallback restarts this coroutine with a fresh form.
	/// </summary>
	private System.Collections.IEnumerator connectFirst()
	{
		var form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("tutorial_start");
		var www = new WWW("https://api.game-server.example/lm/end_point.php", form);

		yield return www;

		// Both callbacks are assigned after the response arrives but before ParseResponse receives
		// its text.
		SingletonMonoBehaviour<Model>.Instance.callback = delegate
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Tutorial, 0.5f);
		};

		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate
		{
			StartCoroutine(connectFirst());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private System.Collections.IEnumerator connectToHome()
	{
		var form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("home_start");
		// Coordinates use the invariant culture, so the decimal separator is a dot whatever the
		// device locale; each value is encrypted separately.
		form.AddField("latitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLatitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		form.AddField("longitude", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<GPSManager>.Instance.GetLongitude().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		var www = new WWW("https://api.game-server.example/lm/end_point.php", form);

		yield return www;

		SingletonMonoBehaviour<Model>.Instance.callback = delegate
		{
			// The raw response is parsed again to read the optional review_version string; when it
			// is absent, the previous ReviewVersion stays.
			Dictionary<string, object> dic = Json.Deserialize(www.text) as Dictionary<string, object>;

			if (dic.ContainsKey("review_version"))
			{
				SingletonMonoBehaviour<GameController>.Instance.ReviewVersion = (string)dic["review_version"];
			}

			SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Home, 0.5f);
		};

		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate
		{
			StartCoroutine(connectToHome());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	/// <summary>
	/// Starts the first quest: selects stock 0, sends deck 1 with the resulting location and quest
	/// ids, and loads the Quest scene from the Model callback.
	/// </summary>
	private System.Collections.IEnumerator connectTopToQuest()
	{
		// ロケーション1クエスト1へ移動
		SingletonMonoBehaviour<MasterLocationListModel>.Instance.SetStock(0);
		// Must run before the form is built, because location_id and quest_id are read back
		// through GetStock.
		SingletonMonoBehaviour<MasterQuestListModel>.Instance.SetStock(0);

		var form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("quest_start");
		form.AddField("deck_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256("1"));
		form.AddField("location_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().locationId.ToString()));
		form.AddField("quest_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId.ToString()));
		var www = new WWW("https://api.game-server.example/lm/end_point.php", form);

		yield return www;

		SingletonMonoBehaviour<Model>.Instance.callback = delegate
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Quest, 0.5f);
		};

		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate
		{
			StartCoroutine(connectTopToQuest());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private void OnDestroy()
	{
		// Frees assets that are no longer referenced once the title screen is torn down.
		Resources.UnloadUnusedAssets();
	}
}
