/*
 * Shows an item-obtained popup. Start plays the opening sound, and the first Update plays
 * search_result once before spinning gokou each frame. OK closes the popup once through the
 * callback and PopupEnd, whose end event calls destroy.
 */
using UnityEngine;

public class StateDialogGet : SingletonMonoBehaviour<StateDialogGet> {
    //==============================
    // SerializeField
    //==============================
    [SerializeField]
    public Animation animations;
    [SerializeField]
    public GameObject gokou;
    [SerializeField]
    public UILabel message;             // メッセージ
    [SerializeField]
    public GameObject character;         // キャラクター
    [SerializeField]
    public GameObject crystal;         // 宝石
    [SerializeField]
    public GameObject point;         // ポイント
    [SerializeField]
    public GameObject marker;           // 強化マーカー
    [SerializeField]
    public UISprite characterImage;     // キャラクター画像
    [SerializeField]
    public UISprite characterType;      // キャラクタータイプ
    [SerializeField]
    public UITexture searchTicketImage;       // 検索
    [SerializeField]
    public GameObject title;            // タイトル全体
    [SerializeField]
    public UILabel titleLabel;          // タイトルテキスト
    [SerializeField]
    public UILabel amountLabel;         // 数量

    //==============================
    // bool
    //==============================
    bool isPress = false;       // 選択っぱなし禁止
    /// <summary>
    /// Set in Start and cleared by the first Update, so search_result plays one frame after
    /// popup_start and only once.
    /// </summary>
    bool isPopupBGM = false;    // アイテム獲得ポップアップ時にBGМを流す(キャラ量学習)

    //==============================
    // delegate
    //==============================
    public delegate void Callback();
    public Callback callback;

    // Use this for initialization
    public void Awake()
    {
        if (this != Instance)
        {
            Destroy(this.gameObject);
            return;
        }
    }

    // Use this for initialization
    void Start()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

        isPopupBGM = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (isPopupBGM)
        {
            isPopupBGM = false;
            SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("search_result");
        }

        // Rotated without a null check, so gokou must be assigned.
        gokou.transform.Rotate(0.0f, 0.0f, 0.2f);
    }

    public void OkButtonEvent()
    {
        // Only the first press runs the callback and closes the popup.
        if (isPress) { return; }
        isPress = true;

        if (callback != null)
        {
            callback();
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    //==============================
    // アニメーションイベント
    //==============================
    //終了時に呼ばれる
    void destroy()
    {
        Destroy(this.gameObject);
    }

    void OnDestroy () {
        // Unloads assets that are no longer referenced after the popup is gone.
        Resources.UnloadUnusedAssets ();
    }
}
