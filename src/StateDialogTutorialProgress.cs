/*
 * Drives the tutorial progress popup. Each PlayNthComplete method lights the first N of five
 * progress markers, starts the matching TutorialCompleteN clip and writes the step message. Every
 * frame, Update plays one of three action animations, picked by the map's tutorialProgress. The OK
 * button runs the static callback once, plays the closing sound and starts PopupEnd.
 */
using Garveto;
using UnityEngine;

/// <summary>
/// ステート[DialogTutorialProgress]のスクリプト
/// </summary>
public class StateDialogTutorialProgress : SingletonMonoBehaviour<StateDialogTutorialProgress> {
    /// <summary>
    /// user_map.tutorial_progress of the two map steps of the tutorial (the values are not in the
    /// code: the map shows the first guide and the tutorial character at 2, the guide to the name
    /// button at 5, as StateQuestConfirm, MapCharacter and StateHeader check).
    /// </summary>
    public static class StepTutorial {
        public const int ST_FIRST_02 = 2;
        public const int ST_SECOND_03 = 5;
    }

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
    
    // クエスト後アニメーション
    [SerializeField]
    public Animation actionAnimation1;
    
    // 獲得アニメーション
    [SerializeField]
    public Animation actionAnimation2;
    
    // アバターアニメーション
    [SerializeField]
    public Animation actionAnimation3;
    
    // パートの進行
    [SerializeField]
    private GameObject progress1;
    
    // パートの進行
    [SerializeField]
    private GameObject progress2;
    
    // パートの進行
    [SerializeField]
    private GameObject progress3;
    
    // パートの進行
    [SerializeField]
    private GameObject progress4;
    
    // パートの進行
    [SerializeField]
    private GameObject progress5;

    // メッセージ
    [SerializeField]
    private UILabel messageLabel;
    
    //==============================================================================
    // 変数(Private)
    //==============================================================================
    // 押下後判定
    private bool isPress = false;
    
    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // コールバック
    public static Callback callback;

    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogTutorialProgress>.Instance) {
            // Only the registered singleton instance stays; any duplicate destroys its GameObject.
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
        // 進行度により入れ替え
        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 2) {
        
            // The progress is read again through Get(false) each frame: 2 or 3 selects
            // actionAnimation1, 4 or 5 selects actionAnimation2, 0 selects actionAnimation3, and
            // any other value, such as 1 or 6, plays none.
            actionAnimation1.Play();
        }

        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 3) {
            actionAnimation1.Play();
        }

        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 4) {
        
            actionAnimation2.Play();
        }

        // 5 equals StepTutorial.ST_SECOND_03, just as 2 above equals ST_FIRST_02.
        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 5) {
            actionAnimation2.Play();
        }

        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 0) {
            actionAnimation3.Play();
        }
    }
    
    //==============================================================================
    // メソッド(Event・コールバック)

    // 1stクリアイベント
    public void Play1stComplete() {
        // The five markers form a bar: the Nth method turns on markers 1 to N and turns off the
        // rest, so calling a lower step after a higher one shrinks the bar again.
        progress1.SetActive(true);
        progress2.SetActive(false);
        progress3.SetActive(false);
        progress4.SetActive(false);
        progress5.SetActive(false);
        // PlayNow starts the step clip immediately rather than after clips already playing.
        animations.PlayQueued("TutorialComplete1", QueueMode.PlayNow);
        messageLabel.text = "チュートリアル 1 / 5\nクリスタル1つめGET!";
    }

    // 2ndクリアイベント
    public void Play2ndComplete() {
        // Step 2: markers 1 and 2 are on, 3 to 5 are off.
        progress1.SetActive(true);
        progress2.SetActive(true);
        progress3.SetActive(false);
        progress4.SetActive(false);
        progress5.SetActive(false);
        // Same pattern as step 1, with clip TutorialComplete2 and the 2 / 5 message.
        animations.PlayQueued("TutorialComplete2", QueueMode.PlayNow);
        messageLabel.text = "チュートリアル 2 / 5\nクリスタル2つめGET!";
    }

    // 3rdクリアイベント
    public void Play3rdComplete() {
        // Step 3: markers 1 to 3 are on, 4 and 5 are off.
        progress1.SetActive(true);
        progress2.SetActive(true);
        progress3.SetActive(true);
        progress4.SetActive(false);
        progress5.SetActive(false);
        animations.PlayQueued("TutorialComplete3", QueueMode.PlayNow);
        messageLabel.text = "チュートリアル 3 / 5\nクリスタル3つめGET!";
    }

    // 4thクリアイベント
    public void Play4thComplete() {
        // Step 4: only marker 5 stays off.
        progress1.SetActive(true);
        progress2.SetActive(true);
        progress3.SetActive(true);
        progress4.SetActive(true);
        progress5.SetActive(false);
        animations.PlayQueued("TutorialComplete4", QueueMode.PlayNow);
        messageLabel.text = "チュートリアル 4 / 5\nクリスタル4つめGET!";
    }

    // 5thクリアイベント
    public void Play5thComplete() {
        // Step 5 lights every marker and replaces the count with the completion message.
        progress1.SetActive(true);
        progress2.SetActive(true);
        progress3.SetActive(true);
        progress4.SetActive(true);
        progress5.SetActive(true);
        animations.PlayQueued("TutorialComplete5", QueueMode.PlayNow);
        messageLabel.text = "チュートリアル完了!";
    }

    // OKボタン押下イベント
    public void OkButtonEvent() {
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            return;
        }
        
        // The flag is never cleared, so only the first press counts during this popup's lifetime.
        isPress = true;

        // 押下時、コールバック生存確認
        if (callback != null) {
            // callback is static, so it is shared by every instance and stays assigned after this
            // popup is destroyed; whatever it holds when OK is pressed runs here.
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PopupEnd starts at once because of PlayNow.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Unity destroys the object at frame end and then runs OnDestroy.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
