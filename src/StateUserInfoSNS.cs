/*
 * Runs the sharing panel on the user page. A slide-in panel is moved by an Open/Close/Wait state
 * machine in Update. Share buttons post a screenshot and message through the Prime31 Twitter and
 * Facebook plugins. Each share captures the screen, waits for the end of the frame, swaps in new
 * handlers on the plugin's static events (removing the previous ones first, and all of them again
 * in OnDestroy), then starts the plugin login. A successful post deletes the screenshot and asks
 * the server for a share bonus through the shared Model. One onPress flag blocks repeat taps until
 * a result dialog's callback clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Gem;
using Prime31;
using Garveto;

/// <summary>
/// State user info SNS.
/// ユーザー情報ページ内にあるSNS機能の状態を管理するクラス
/// </summary>
public class StateUserInfoSNS : SingletonMonoBehaviour<StateUserInfoSNS> {

	/// <summary>
	/// The shared file name.
	/// SNSにシェアする為に一時的に作成する画像の名称
	/// </summary>
	private const string SHARE_FILE_NAME = "master.png";

	[SerializeField]
	private GameObject SNS;

	[SerializeField]
	private GameObject FacebookObjects;

	[SerializeField]
	private GameObject openArrow;

	[SerializeField]
	private GameObject closeArrow;

	// SNS機能の表示、非表示を切り替えるフラグ
	public SNSSubState subState;

	// SNS機能の一部機能を拡張した際のSNS画像が画面左側に移動後の座標を保持する値
	private float SNSOpenPosition;

	// SNS機能の一部機能を拡張した際のSNS画像が画面右側に移動後の座標を保持する値
	private float SNSClosePosition;

	// SNS機能へのシェアボタン重複押下防止フラグ
	private bool onPress;

	// SNSにシェアする際の投稿メッセージ
	private string postSNSMessage = string.Empty;

	// プラグインのイベントに登録したコールバック
	private System.Action<string> twitterLoginSucceeded;
	private System.Action<string> twitterLoginFailed;
	private System.Action<object> twitterRequestDidFinish;
	private System.Action<string> twitterRequestDidFail;
	private System.Action facebookPreLoginSucceeded;
	private System.Action<Prime31.P31Error> facebookLoginFailed;

	/// <summary>
	/// facebooks the completion handler.
	/// コールバックメソッド。成功時に結果を出力する処理。
	/// </summary>
	/// <param name="error">Error.</param>
	/// <param name="result">Result.</param>
	private void facebookCompletionHandler(string error, object result)
	{
		// Only a null error leads to the result being logged; a non-null error does nothing.
		if(error != null) {
		} else {
			Utils.logObject(result);
		}
	}

	/// <summary>
	/// Awake this instance.
	/// SNS機能の各種ボタンにかかわる初期化処理
	/// </summary>
	public void Awake()
	{
		// Copies other than the registered instance return early; no further setup happens here.
		if (this != SingletonMonoBehaviour<StateUserInfoSNS>.Instance) {
			return;
		}
	}

	private void OnDestroy()
	{
		// The events are static, so the stored delegates are removed to stop them calling into a
		// destroyed page. Removing a null or never-added delegate has no effect in C#.
		TwitterManager.loginSucceededEvent -= twitterLoginSucceeded;
		TwitterManager.loginFailedEvent -= twitterLoginFailed;
		TwitterManager.requestDidFinishEvent -= twitterRequestDidFinish;
		TwitterManager.requestDidFailEvent -= twitterRequestDidFail;
		FacebookManager.preLoginSucceededEvent -= facebookPreLoginSucceeded;
		FacebookManager.loginFailedEvent -= facebookLoginFailed;
	}

	/// <summary>
	/// Start this instance.
	/// ページ遷移後の初期表示を行う処理を実行します。
	/// </summary>
	private void Start()
	{
		// SNS機能を展開した際の拡張スプライト画像座標の計算
		this.subState = SNSSubState.Open;
		// Targets are half the screen width minus 312 and plus 50. With a width of 1280 they are
		// 328 and 690. The panel starts at x 300 in state Open, so with that width the first
		// Update snaps it to 328 and switches to Wait.
		SNSOpenPosition = SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2.0f - 312f;
		SNSClosePosition = SingletonMonoBehaviour<GameController>.Instance.GetWidth() / 2.0f + 50f;

		// SNS機能の拡張スプライト画像の座標指定
		SNS.transform.localPosition = new Vector3(300, SNS.transform.localPosition.y, 1);

		// UIソーシャルのチュートリアル中の表示有無をマップ情報から確認し有効無効を切り替える処理
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get().tutorialProgress == 5) {
			SNS.SetActive(false);
		}

		// UIのソーシャルのFaceBook操作タブの有効、無効を切り替える。
		FacebookObjects.SetActive(SingletonMonoBehaviour<GameController>.Instance.IsArrowrdFacebook);

		// UIソーシャル - シェア文言
		postSNSMessage = SingletonMonoBehaviour<UserMapModel>.Instance.Get().name + "のマスター地域情報 " + TimeUtil.UnixTimeToDateTime(TimeUtil.GetUnixTimeNow()).ToString("M月d日 HH:mm") + " #ひとせか\nもうひとつのせかい\n【Android】 https://store.example/android\n【iOS】 https://store.example/ios";
	}

	/// <summary>
	/// Update this instance.
	/// 毎フレームの更新処理を実行します
	/// </summary>
	private void Update()
	{
		// SNS機能の一部機能の拡張スプライト画像の移動を制御する処理
		switch (this.subState) {
		case SNSSubState.Open:
			// Each frame moves the panel 100 units left while it is right of the target. The first
			// frame it is at or past the target, it snaps to the target, swaps the arrows and
			// enters Wait.
			if (SNSOpenPosition < SNS.transform.localPosition.x) {
				SNS.transform.localPosition = new Vector3(SNS.transform.localPosition.x - 100f, SNS.transform.localPosition.y, 1);
			} else {
				SNS.transform.localPosition = new Vector3(SNSOpenPosition, SNS.transform.localPosition.y, 1);
				openArrow.SetActive(false);
				closeArrow.SetActive(true);
				subState = SNSSubState.Wait;
			}
			break;

		case SNSSubState.Close:
			// Mirrors the Open case: 100 units right per frame until the close target, then snap,
			// swap the arrows and Wait.
			if (SNS.transform.localPosition.x < SNSClosePosition) {
				SNS.transform.localPosition = new Vector3(SNS.transform.localPosition.x + 100f, SNS.transform.localPosition.y, 1);
			} else {
				SNS.transform.localPosition = new Vector3(SNSClosePosition, SNS.transform.localPosition.y, 1);
				openArrow.SetActive(true);
				closeArrow.SetActive(false);
				subState = SNSSubState.Wait;
			}
			break;

		case SNSSubState.Wait:
			break;

		default:
			break;
		}
	}

	/// <summary>
	/// Opens the arrow press event.
	/// UIのソーシャルの開くアイコンを押下した際の処理
	/// </summary>
	public void OpenArrowPressEvent()
	{
		// SE - ポップアップ開始音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
		// SNS表示ステートを開く状態に遷移
		this.subState = SNSSubState.Open;
	}

	/// <summary>
	/// Closes the arrow press event.
	/// UIのソーシャルの閉じるアイコンを押下した際の処理
	/// </summary>
	public void CloseArrowPressEvent()
	{
		// SE - ポップアップ終了音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
		// SNS表示ステートを閉じる状態に遷移
		this.subState = SNSSubState.Close;
	}

	/// <summary>
	/// Twitters the press event.
	/// UIのソーシャルの共有アイコンを押下した際の処理
	/// </summary>
	public void TwitterPressEvent()
	{
		if (onPress) {
			return;
		}
		onPress = true;
		// The screenshot is written asynchronously. The coroutine waits a frame, and the login
		// handler checks whether the file exists before reading it.
		Application.CaptureScreenshot(StateUserInfoSNS.SHARE_FILE_NAME);
		// SE - 決定音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		StartCoroutine(shareImageToTwitter());
	}


	/// <summary>
	/// Shares the image to twitter.
	/// Prime31 Plugin：Twitterにメッセージと画像を送る処理。
	/// </summary>
	private IEnumerator shareImageToTwitter() {
		yield return new WaitForEndOfFrame();

		// シェアする為に作成した画像のパスを作成。
		string pathToImage = Application.persistentDataPath + "/" + StateUserInfoSNS.SHARE_FILE_NAME;

		// プラグイン利用のコールバックに使用
		TwitterManager.loginSucceededEvent -= twitterLoginSucceeded;
		// Each handler field is unsubscribed before it is replaced, so repeated shares leave one
		// handler per event. On login success, the image bytes are posted when the file exists;
		// otherwise only the message is posted.
		twitterLoginSucceeded = delegate (string result) {
			// 画像ファイルの存在確認
			if (!File.Exists(pathToImage)) {
				// 画像なしで引数指定メソッドを起動
				TwitterAndroid.postStatusUpdate(postSNSMessage);
			} else {
				// 画像（バイト配列）を読み取り変数に格納
				byte[] bytes = File.ReadAllBytes(pathToImage);
				// プラグインメソッドにて、メッセージと画像を引数として渡す
				TwitterAndroid.postStatusUpdate(postSNSMessage, bytes);
			}
		};

		// プラグイン利用のコールバックに使用
		TwitterManager.loginFailedEvent -= twitterLoginFailed;
		// A failed login shows a dialog whose callback clears onPress.
		twitterLoginFailed = delegate (string result) {
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "ログインに失敗したよ\n端末のTwitter設定を確認してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				onPress = false;
			};
		};

		// プラグイン利用のコールバックに使用
		TwitterManager.requestDidFinishEvent -= twitterRequestDidFinish;
		// After a finished post the screenshot is deleted and the bonus request starts, with the
		// loading indicator shown until connectShare's callback hides it.
		twitterRequestDidFinish = delegate(object result) {
			// ツイート成功時、画像ファイルを削除する
			if(File.Exists(pathToImage))
			{
				File.Delete(pathToImage);
			}
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
			try
			{
				StartCoroutine(connectShare());
			}
			catch(System.NullReferenceException)
			{
			}
		};

		// プラグイン利用のコールバックに使用
		TwitterManager.requestDidFailEvent -= twitterRequestDidFail;
		twitterRequestDidFail = delegate (string result) {
			// The failure dialog appears only when no StateDialogGet instance exists; otherwise
			// onPress is left unchanged.
			if(StateDialogGet.Instance == null)
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text = "投稿に失敗したよ\n端末のTwitter設定を確認してね";
				SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
					onPress = false;
				};
			}
		};


		// All four handlers are attached before the login dialog opens, so login success drives
		// the post.
		TwitterManager.loginSucceededEvent += twitterLoginSucceeded;
		TwitterManager.loginFailedEvent += twitterLoginFailed;
		TwitterManager.requestDidFinishEvent += twitterRequestDidFinish;
		TwitterManager.requestDidFailEvent += twitterRequestDidFail;
		TwitterAndroid.showLoginDialog(false);
	}

	/// <summary>
	/// Faces the book press event.
	/// UIのFaceBookアイコンを押下した際の処理
	/// </summary>
	public void FaceBookPressEvent()
	{
		if (onPress) {
			return;
		}
		onPress = true;
		// Same guard and capture as the Twitter path; here the coroutine polls for the file
		// instead.
		Application.CaptureScreenshot(StateUserInfoSNS.SHARE_FILE_NAME);
		// SE - 決定音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		StartCoroutine(shareImageToFaceBook());
	}

	/// <summary>
	/// Shares the image to face book.
	/// プラグインからFaceBook接続を行う処理
	/// </summary>
	private IEnumerator shareImageToFaceBook() {
		yield return new WaitForEndOfFrame();

		// シェアする為に作成した画像のパスを作成。
		string pathToImage = Application.persistentDataPath + "/" + StateUserInfoSNS.SHARE_FILE_NAME;

		// The loading indicator covers the wait for the screenshot and the login.
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

		// 画像ファイルが作成されるまで待機
		while (!File.Exists(pathToImage)) {
			// Yields one frame per check until the screenshot file appears on disk.
			yield return 0;
		}

		// 画像（バイト配列）を読み取り変数に格納
		byte[] screenShot = File.ReadAllBytes(pathToImage);
		
		// プラグイン利用のコールバックに使用
		FacebookManager.preLoginSucceededEvent -= facebookPreLoginSucceeded;
		// After pre-login succeeds, the captured bytes and message are posted.
		facebookPreLoginSucceeded = delegate () {
			Prime31.Facebook.instance.postImage(screenShot, postSNSMessage, delegate(string text, object completionHandler)
			                                    {
				// A non-null first argument counts as failure: loading is hidden, a dialog is
				// shown, and the cleanup and bonus request are skipped.
				if(text != null)
				{
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
					Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "投稿に失敗したよ\nFacebookの設定を確認してね";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
						onPress = false;
					};
					return;
				}
				// FaceBook投稿 成功時、画像ファイルの削除
				if(File.Exists(pathToImage))
				{
					File.Delete(pathToImage);
				}
				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
				try
				{
					StartCoroutine(connectShare());
				}
				catch(System.NullReferenceException)
				{
				}
			});
		};

		// プラグイン利用のコールバックに使用
		FacebookManager.loginFailedEvent -= facebookLoginFailed;
		// A failed login hides loading and shows a dialog whose callback clears onPress.
		facebookLoginFailed = delegate (Prime31.P31Error error) {
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "ログインに失敗したよ\nFacebookの設定を確認してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				onPress = false;
			};
		};

		FacebookManager.preLoginSucceededEvent += facebookPreLoginSucceeded;
		FacebookManager.loginFailedEvent += facebookLoginFailed;
		string[] permissions = {"publish_actions"};
		// Asks for publish permission; the pre-login success event then starts the post.
		FacebookAndroid.loginWithPublishPermissions(permissions);
	}


	/// <summary>
	/// Connects the share.
	/// ネットワークを通し、SNSにてシェアを行った時のボーナスを取得する処理
	/// </summary>
	private IEnumerator connectShare()
	{
		// ネットワークに必要なデータを用意
		var param = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("user_info_share");
		// リクエスト先とパラメーターからWWWクラスを生成する
		WWW www = new WWW("https://game-server.example/lm/end_point.php", param);
		
		// 通信が完了するまで待つ
		yield return www;

		// SingletonMonoBehaviourのcallbackを定義する
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {

			// ネットワークレスポンステキストをデシリアライズ
			Dictionary<string, object> dict = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;

			// Defaults are used when keys are missing. A reply with no "result" key shows the
			// bonus dialog with amount 0 and no icon.
			bool result = true;
			int type = 0;
			int amount = 0;

			// レスポンステキスト判定
			if(dict.ContainsKey("result")) {
				try{
					// The bonus fields are nested under the outer "result" key and are parsed from
					// their string forms.
					Dictionary<string, object> eventResponse = (Dictionary<string, object>)dict["result"];

					if(eventResponse.ContainsKey("result")){
						result = bool.Parse(eventResponse["result"].ToString());
					}

					if(eventResponse.ContainsKey("type")){
						type = int.Parse(eventResponse["type"].ToString());
					}

					if(eventResponse.ContainsKey("amount")){
						amount = int.Parse(eventResponse["amount"].ToString());
					}
				}
				catch
				{
					// Any cast or parse exception ends the callback at once, before the loading
					// indicator or onPress is touched.
					return;
				}

				// A false result means today's bonus was already taken; the dialog is shown and
				// loading is hidden.
				if(!result) {
					Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "今日はすでにプレゼントをもらったよ！";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
						onPress = false;
					};

					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
					return;
				}
			}

			// The bonus dialog opens only when no StateDialog instance exists. Types 2, 3 and 4
			// turn on the crystal, point and marker icons; other types show none. Type 3 with
			// amount 50 shows "50" next to the point icon.
			if(StateDialog.Instance == null)
			{
				Instantiate(Resources.Load("UIDialogGet"));
				SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = "シェアボーナスゲット！";
				SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = amount.ToString();
				if(type == 2){
					SingletonMonoBehaviour<StateDialogGet>.Instance.crystal.SetActive(true);
				} else if(type == 3){
					SingletonMonoBehaviour<StateDialogGet>.Instance.point.SetActive(true);
				} else if(type == 4){
					SingletonMonoBehaviour<StateDialogGet>.Instance.marker.SetActive(true);
				}

				SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate() {
					onPress = false;
				};
			}

			// Reached on every path that did not return early, including when no dialog was
			// opened.
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
		};

		// リクエストに失敗していたらネットワークエラーハンドリングを行う処理
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			// A resend runs the coroutine again with a new form and request.
			StartCoroutine(connectShare());
		};
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	/// <summary>
	/// Open and Close last only while the panel moves; Update sets Wait once the panel reaches its
	/// target.
	/// </summary>
	public enum SNSSubState
	{
		// SNS画像を展開中のステート
		Open,
		// SNS画像を格納中のステート
		Close,
		// SNS画像の移動完了後のステート
		Wait
	}
}
