/*
 * Shows a confirmation popup with before and after amounts and two buttons. The before and after
 * objects and labels are public fields that this class never sets, so the code that opens the
 * popup fills them in. OK runs yesCallback and Cancel runs noCallback. A single press flag lets
 * only the first of the two buttons act, after which the popup plays its close clip.
 */
using UnityEngine;
using Garveto;

/// <summary>
/// ステート[DialogTransaction]のスクリプト
/// </summary>
public class StateDialogTransaction : SingletonMonoBehaviour<StateDialogTransaction> {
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
    public UILabel messageLabel;
    
    // 変更前クリスタル
    [SerializeField]
    public GameObject beforeCrystal;
    
    // 変更前ポイント
    [SerializeField]
    public GameObject beforePoint;

    // 変更前マーカー
    [SerializeField]
    public GameObject beforeMarker;
    
    // 変更前数
    [SerializeField]
    public UILabel beforeAmountLabel;
    
    // 変更後クリスタル
    [SerializeField]
    public GameObject afterCrystal;
    
    // 変更後ポイント
    [SerializeField]
    public GameObject afterPoint;
    
    // 変更後マーカー
    [SerializeField]
    public GameObject afterMarker;
    
    // 変更後数
    [SerializeField]
    public UILabel afterAmountLabel;

    //==============================================================================
    // 変数(Private)
    //==============================================================================
    // 押下後判定
    private bool isPress = false;
    
    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // はいコールバック
    public Callback yesCallback;
    
    // キャンセルコールバック
    public Callback noCallback;

    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogTransaction>.Instance) {
            // A copy that is not the registered singleton destroys its GameObject.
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
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            // Returns without any callback or sound once either button has been pressed.
            return;
        }
        
        // Setting the flag here also blocks Cancel, so yes and no can never both run.
        isPress = true;

        // yesコールバック生存確認
        if (yesCallback != null) {
            // yesCallback runs before the 'decide' sound and the close clip.
            yesCallback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // OK plays PopupEnd through the Animation component on this GameObject, not through the
        // animations field that Cancel uses; PlayNow starts it at once.
        GetComponent<Animation>().PlayQueued("PopupEnd", QueueMode.PlayNow);
    }
    
    // キャンセルボタン押下イベント
    public void CancelButtonEvent() {
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            return;
        }
        
        // The flag is shared with OK, so whichever button is pressed first wins.
        isPress = true;

        // noコールバック生存確認
        if (noCallback != null) {
            // noCallback runs before the closing sound and animation.
            noCallback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PlayNow plays PopupEnd immediately.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Destroy is deferred to frame end, then OnDestroy unloads unused assets.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
