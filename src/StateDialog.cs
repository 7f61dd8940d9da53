/*
 * Shows a single-instance popup that plays an opening sound and spins gokou a little each frame.
 * On OK it runs the callback, then plays the closing sound and the PopupEnd animation. The
 * animation's end event calls destroy, and OnDestroy unloads unused assets.
 */
using UnityEngine;

public class StateDialog : SingletonMonoBehaviour<StateDialog> {
    //==============================
    // SerializeField
    //==============================
    [SerializeField]
    public Animation animations;
    /// <summary>
    /// Optional: Update rotates it only when it is assigned.
    /// </summary>
    [SerializeField]
    GameObject gokou;
    [SerializeField]
    public UILabel message;

    //==============================
    // bool
    //==============================
    bool isPress = false;       // 選択っぱなし禁止

    //==============================
    // delegate
    //==============================
    public delegate void Callback();
    public Callback callback;

    // Use this for initialization
    public void Awake() {
        // When this component is not the one Instance returns, it destroys its own GameObject and
        // stops, so only one such dialog stays.
        if (this != Instance) {
            Destroy(this.gameObject);
            return;
        }
    }

    // Use this for initialization
    void Start() {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
    }

    // Update is called once per frame
    void Update() {
        if (gokou != null) {
            gokou.transform.Rotate(0.0f, 0.0f, 0.2f);
        }
    }

    public void OkButtonEvent() {
        // Presses after the first return at once, so the callback and the close run a single time.
        if (isPress) { return; }
        isPress = true;

        if (callback != null) {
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

    void OnDestroy() {
        Resources.UnloadUnusedAssets ();
    }
}
