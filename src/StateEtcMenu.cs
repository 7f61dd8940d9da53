/*
 * Runs the settings-and-misc screen. On start it plays its music, shows the shared header and
 * footer, highlights the footer's etc tab and sets the header text. Five of its button handlers
 * open the same one-button web-view dialog, each with its own page and title. Those five share one
 * isPressed lock, which only the dialog's yes callback releases. The transfer and name buttons
 * simply instantiate their own prefabs and take no lock.
 */
using UnityEngine;
using MiniJSON;

/// <summary>
/// Settings and misc menu screen. One instance is kept, and each menu button opens a one-button
/// web dialog for a fixed page.
/// </summary>
public class StateEtcMenu : SingletonMonoBehaviour<StateEtcMenu> {
    [SerializeField]
    private GameObject trasferObjects;
    /// <summary>
    /// Set by any of the five web-page handlers and cleared only inside the dialog's yes callback,
    /// so while one page dialog is open every other page button returns at once.
    /// </summary>
    private bool isPressed;
    
    public void Awake() {
        // よそのStateオブジェクトなら削除
        if (this != SingletonMonoBehaviour<StateEtcMenu>.Instance) {
            // A duplicate destroys its own object; the menu is not kept across scene loads.
            Destroy(gameObject);
            return;
        }
    }
    
    /// <summary>
    /// Runs once after Awake; the footer call stops the other four tab animations while the etc one
    /// plays.
    /// </summary>
    private void Start() {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");
        // HeaderFooterObjectを表示
        SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
        SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
        // フッター画像切り替え
        SingletonMonoBehaviour<StateFooter>.Instance.SetEtcAnimation(true);
        // ヘッダーバー更新
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "設定・その他のメニューだよ";
    }

    private void Update() {
    }
    
    /// <summary>
    /// Takes no isPressed check, so each press loads and instantiates another UITransfer copy.
    /// </summary>
    public void TransferPressEvent() {
        Instantiate(Resources.Load("UITransfer"));
    }
    
    // ライセンス
    public void LisencePressEvent() {
        // Ignores a second press, even one in the same frame, until the open dialog's yes callback
        // clears the flag.
        if (isPressed) return;
        // The page address goes through GameController before the dialog exists; button count,
        // title and callback are set on StateDialogWebView.Instance only after Instantiate has
        // created the dialog.
        isPressed = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // URLセット
        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game.example/lm/webview/lisence.php";
        // ダイアログを生成する
        Instantiate(Resources.Load("UIDialogWebView"));
        //ボタンの数をセットする
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        // タイトルセット
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "ライセンス";
        // コールバックを登録する
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
        {
            // Runs when the dialog's single button is chosen and re-enables all five page buttons.
            isPressed = false;
        };
    }
    
    // メールお問い合わせ
    public void MailPressEvent() {
        // Same flow as LisencePressEvent; only the page address and the title differ.
        if (isPressed) return;
        isPressed = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // URLセット
        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game.example/lm/webview/help.php";
        // ダイアログを生成する
        Instantiate(Resources.Load("UIDialogWebView"));
        //ボタンの数をセットする
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        // タイトルセット
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "お問い合わせ";
        // コールバックを登録する
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
        {
            isPressed = false;
        };
    }
    
    // お知らせ
    public void InformationPressEvent() {
        // Same flow as LisencePressEvent, with the information page and its title.
        if (isPressed) return;
        isPressed = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // URLセット
        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game.example/lm/webview/information.php";
        // ダイアログを生成する
        Instantiate(Resources.Load("UIDialogWebView"));
        //ボタンの数をセットする
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        // タイトルセット
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "お知らせ";
        // コールバックを登録する
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
        {
            isPressed = false;
        };
    }
    
    // ユーザー名
    public void NamePressEvent() {
        // Like TransferPressEvent, this has no isPressed lock, so repeated presses each create a
        // UIName copy.
        Instantiate(Resources.Load("UIName"));
    }
    
    // 専用通貨規約
    public void LawCoinPressEvent() {
        // Same flow as LisencePressEvent, with the coin terms page and its title.
        if (isPressed) return;
        isPressed = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // URLセット
        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game.example/lm/webview/coin.php";
        // ダイアログを生成する
        Instantiate(Resources.Load("UIDialogWebView"));
        //ボタンの数をセットする
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        // タイトルセット
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "専用通貨規約";
        // コールバックを登録する
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
        {
            isPressed = false;
        };
    }

    // 特別商取引
    public void LawPressEvent() {
        // Same flow as LisencePressEvent, with the commerce-law page and its title.
        if (isPressed) return;
        isPressed = true;
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // URLセット
        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game.example/lm/webview/tokushoho.php";
        // ダイアログを生成する
        Instantiate(Resources.Load("UIDialogWebView"));
        //ボタンの数をセットする
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        // タイトルセット
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "特別商取引法に基づく表記";
        // コールバックを登録する
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
        {
            isPressed = false;
        };
    }

    private void OnDestroy()
    {
        // Frees assets loaded through Resources.Load, such as the dialog prefabs, that nothing
        // references once this screen is gone.
        Resources.UnloadUnusedAssets();
    }
}
