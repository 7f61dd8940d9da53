/*
 * Shows a web page inside a popup. Start initializes the WebViewObject with a fixed iPhone Safari
 * user agent, loads GameController's webViewUrl and sets margins from the screen size. It then
 * shows either the one-button or the two-button bar according to buttonNumber, which the caller
 * sets before Start. OK and Cancel share one press flag, run yesCallback or noCallback, and close
 * the popup.
 */
using Garveto;
using UnityEngine;

/// <summary>
/// ステート[StateDialogWebView]のスクリプト
/// </summary>
public class StateDialogWebView : SingletonMonoBehaviour<StateDialogWebView> {
    //==============================================================================
    // デリゲート
    //==============================================================================
    /// <summary>OKボタン押下時</summary>
    public delegate void Callback();

    //==============================================================================
    // 変数(Inspector)
    //==============================================================================
    // アニメーション
    [SerializeField]
    public Animation animations;

    // メッセージ
    [SerializeField]
    public UILabel message;

    // Web用
    [SerializeField]
    private WebViewObject webViewObject;
    
    // 一つボタン
    [SerializeField]
    public GameObject singleButton;
    
    // 二つボタン
    [SerializeField]
    public GameObject multiButton;

    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // コールバック
    public Callback yesCallback;
    
    // コールバック
    public Callback noCallback;
    
    // ボタンの数 1（一つ） or 2（二つ）
    public int buttonNumber = 1;
    
    // ボタン押下済みフラグ
    private bool isPressed = false;
    
    // 文字列処理
    private static System.Action<string> mk;

    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogWebView>.Instance) {
            // Duplicate copies destroy their GameObject so only the registered singleton remains.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start() {
        // SE再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

        // Web用の設定
        webViewObject.Init(
            msg => {
            },
            false,
            "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53",
            null,
            false
        );
        
        // 遷移先
        webViewObject.LoadURL(SingletonMonoBehaviour<GameController>.Instance.webViewUrl);
        
        // Sizes assume a 1136-unit-high design scaled to the screen height. On a 640 by 1136
        // screen the view is 600 high and 520 wide, the top margin is ceil(268 - 10) = 258, the
        // bottom ceil(268 + 10) = 278, and each side ceil(120 / 2) = 60, so the view sits 10
        // pixels above centre.
        var viewHeight = Screen.height * 600f / 1136f;
        var marginTopBottom = Mathf.CeilToInt((Screen.height - viewHeight) / 2f - 10f);
        var marginBottom = Mathf.CeilToInt((Screen.height - viewHeight) / 2f + 10f);
        var viewWidth = 520f * Screen.height / 1136f;
        var marginRightLeft = Mathf.CeilToInt((Screen.width - viewWidth) / 2f);
        // The side margin is passed first and third, with the top margin between them and the
        // bottom margin last.
        webViewObject.SetMargins(marginRightLeft, marginTopBottom, marginRightLeft, marginBottom);
        webViewObject.SetVisibility(true);
        
        // ボタンの表示切り替え
        singleButton.SetActive(buttonNumber == 1);
        // Only 1 or 2 shows a bar; any other buttonNumber leaves both hidden.
        multiButton.SetActive(buttonNumber == 2);
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update() {
    }
    
    //==============================================================================
    // メソッド(Event・コールバック)
    //==============================================================================
    // OKボタン押下イベント
    public void OkButtonEvent() {
        // The press guard lets the yes callback run only once.
        if (isPressed) {
            return;
        }
        isPressed = true;
        // Unlike Cancel, OK plays its sound before the callback runs.
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        if (yesCallback != null) {
            yesCallback();
        }

        // アニメーションがない場合destroy()を呼び出す
        if (gameObject != null) {
            // If this GameObject has no Animation component, the popup is destroyed at once
            // instead of playing PopupEnd.
            var anim = gameObject.GetComponent<Animation>();
            if (anim != null) {
                anim.PlayQueued("PopupEnd", QueueMode.PlayNow);
            } else {
                destroy();
            }
        }
    }
    
    // ダーク(二つボタン)押下イベント
    public void CancelButtonEvent() {
        // The press guard also covers Cancel.
        if (isPressed) {
            return;
        }
        isPressed = true;
        if (noCallback != null) {
            // noCallback runs before the closing sound and animation.
            noCallback();
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // Cancel uses the animations field, while OK looks up the Animation component on this
        // object.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Destroy completes at frame end, after which OnDestroy unloads unused assets.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
