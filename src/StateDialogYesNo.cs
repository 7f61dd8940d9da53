/*
 * Shows a yes/no question popup whose message label the caller fills in. OK runs yesCallback with
 * the 'decide' sound, and Cancel runs noCallback with the 'popup_end' sound. Both share one press
 * flag, so only the first button pressed acts, and either one then starts PopupEnd at once.
 */
using Garveto;
using UnityEngine;

/// <summary>
/// ステート[DialogYesNo]のスクリプト
/// </summary>
public class StateDialogYesNo : SingletonMonoBehaviour<StateDialogYesNo> {
    //==============================================================================
    // デリゲート
    //==============================================================================
    /// <summary>Yes・No時</summary>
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

    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // Yesコールバック
    public Callback yesCallback;
    
    // Noコールバック
    public Callback noCallback;

    //==============================================================================
    // 変数(Private)
    //==============================================================================
    bool isPress = false;       // 選択っぱなし禁止

    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogYesNo>.Instance) {
            // Only the registered singleton is kept; other copies destroy their GameObject.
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
        if (isPress) { return; }
        // The flag is never cleared and is shared with Cancel, so at most one of the two callbacks
        // ever runs.
        isPress = true;
        if (yesCallback != null) {
            // The yes callback runs before the sound and the close animation.
            yesCallback();
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // OK plays PopupEnd through the Animation component on this GameObject; Cancel uses the
        // animations field.
        GetComponent<Animation>().PlayQueued("PopupEnd", QueueMode.PlayNow);
    }
    
    // ダーク(二つボタン)押下イベント
    public void CancelButtonEvent() {
        if (isPress) { return; }
        // Setting the flag shuts out OK as well as later Cancel presses.
        isPress = true;
        if (noCallback != null) {
            // noCallback runs before the closing sound and the close clip.
            noCallback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PlayNow starts the close clip immediately.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Unity destroys the object at frame end, then runs OnDestroy.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
