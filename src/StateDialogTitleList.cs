/*
 * Lists every title from UserTitleListModel in a popup. Start plays the opening sound, and
 * setTitle clones a row template per title under the list, passing each clone its title model. The
 * back button runs the caller's callback once, plays the closing sound and starts the PopupEnd
 * clip.
 */
using UnityEngine;
using Garveto;

/// <summary>
/// ステート[DialogTitleList]のスクリプト
/// </summary>
public class StateDialogTitleList : SingletonMonoBehaviour<StateDialogTitleList> {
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
    
    // 称号リスト
    [SerializeField]
    private GameObject titleList;
    
    // 称号プレハブ
    [SerializeField]
    private GameObject titlePrefab;

    //==============================================================================
    // 変数(Private)
    //==============================================================================
    // 押下後判定
    private bool isPress = false;
    
    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // コールバック
    public Callback callback;

    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogTitleList>.Instance) {
            // Only the registered singleton instance is kept; duplicates destroy their GameObject.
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
        
        setTitle();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update() {
    }
    
    //==============================================================================
    // メソッド(Private)
    //==============================================================================
    // 称号の初期化
    private void setTitle() {
        var i = 0;
        // Rows follow the order of the Values collection returned by GetAll; an empty collection
        // leaves the list with no rows.
        foreach (UserTitleListModel.UserTitleModel userTitleModel in SingletonMonoBehaviour<UserTitleListModel>.Instance.GetAll().Values) {
            var holderPrefab = (GameObject)Instantiate(titlePrefab);
            holderPrefab.transform.parent = titleList.transform;
            // Rows step down 100 units from y = 400 at x = -8: row 0 at 400, row 4 at 0, row 6 at
            // -200.
            var y = 400 - i * 100;
            holderPrefab.transform.localPosition = new Vector3(-8, y, 0);
            // アイテムにデータを渡す
            var item = holderPrefab.GetComponent<TitleListItem>();
            item.userTitleModel = userTitleModel;

            i++;
        }

        // The template is hidden only after cloning, so the clones were copied while it was
        // active.
        titlePrefab.SetActive(false);
    }

    //==============================================================================
    // メソッド(Event・コールバック)
    //==============================================================================
    // 戻るボタン押下イベント
    public void BackButtonEvent() {
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            return;
        }
        
        // The flag is never cleared, so a second tap, even in the same frame, does nothing.
        isPress = true;

        // 押下時、コールバック生存確認
        if (callback != null) {
            // The callback runs before the sound and the close animation.
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PlayNow makes PopupEnd start at once.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Destroy is carried out at frame end, followed by OnDestroy unloading unused assets.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
