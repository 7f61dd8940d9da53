/*
 * Builds the ranking-reward popup. Start derives an English ordinal suffix for the user's rank
 * held by StateRanking and puts it in the title. setList then clones a row template for each rank
 * reward of the ranking StateRanking holds and hands each clone its reward model. The OK button is
 * ignored while an item detail dialog exists; otherwise it runs the caller's callback once, plays
 * the closing sound and starts PopupEnd.
 */
using Garveto;
using UnityEngine;

/// <summary>
/// ステート[DialogRankingRewardRankingList]のスクリプト
/// </summary>
public class StateDialogRankingRewardRankingList : SingletonMonoBehaviour<StateDialogRankingRewardRankingList> {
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
    
    // ランキングリスト
    [SerializeField]
    private GameObject rankingList;
    
    // ランキング報酬プレハブ
    [SerializeField]
    private GameObject rankingRewardPrefab;
    
    // タイトル
    [SerializeField]
    private UILabel titleLabel;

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
        if (this != SingletonMonoBehaviour<StateDialogRankingRewardRankingList>.Instance) {
            // Only the registered singleton instance survives; any other copy destroys its
            // GameObject.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start() {
        var suffix = "th";
        
        // The suffix is picked from isOwnRanking: 1 gives 'st', 2 'nd', 3 'rd', and every other
        // value keeps 'th', so rank 4 reads '4th'.
        if (SingletonMonoBehaviour<StateRanking>.Instance.userRankingModel.isOwnRanking == 1) {
            suffix = "st";
        } else if (SingletonMonoBehaviour<StateRanking>.Instance.userRankingModel.isOwnRanking == 2) {
            suffix = "nd";
        } else if (SingletonMonoBehaviour<StateRanking>.Instance.userRankingModel.isOwnRanking == 3) {
            suffix = "rd";
        }
        // A ranking id of 0 shows the bare title without a rank; otherwise rank 2 gives
        // 'ランキングほうしゅう : 2nd'.
        if (SingletonMonoBehaviour<StateRanking>.Instance.userRankingModel.rankingId == 0) {
            titleLabel.text = "ランキングほうしゅう";
        } else {
            titleLabel.text = "ランキングほうしゅう : "+ SingletonMonoBehaviour<StateRanking>.Instance.userRankingModel.isOwnRanking + suffix;
        }
        setList();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update() {
    }
    
    //==============================================================================
    // メソッド(Private)
    //==============================================================================
    // リストの初期化
    private void setList() {
        var masterRankingRewardRankingModels = SingletonMonoBehaviour<MasterRankingRewardRankingListModel>.Instance.GetByRankingId(SingletonMonoBehaviour<StateRanking>.Instance.masterRankingModel.rankingId);
        
        var i = 0;
        foreach (MasterRankingRewardRankingListModel.MasterRankingRewardRankingModel masterRankingRewardRankingModel in masterRankingRewardRankingModels.Values) {
            var holderPrefab = (GameObject)Instantiate(rankingRewardPrefab);
            holderPrefab.transform.parent = rankingList.transform;
            // Rows go downward from y = 200 in steps of 138 (200, 62, -76 and so on), in the order
            // of Values.
            var y = 200 - i * 138;
            holderPrefab.transform.localPosition = new Vector3(0, y, 0);
            // アイテムにデータを渡す
            var item = holderPrefab.GetComponent<RankingRewardRankingListItem>();
            item.masterRankingRewardRankingModel = masterRankingRewardRankingModel;

            i++;
        }

        // Hiding the template after the loop leaves the clones visible, since they were copied
        // while it was active.
        rankingRewardPrefab.SetActive(false);
    }
    //==============================================================================
    // メソッド(Event・コールバック)
    //==============================================================================
    // OKボタン押下イベント
    public void OkButtonEvent() {
        // While a StateDialogItemDetail instance exists, the press is dropped before isPress is
        // set, so OK still works once that dialog is gone.
        if (SingletonMonoBehaviour<StateDialogItemDetail>.Instance != null) {return;}
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            return;
        }
        
        // The flag is never reset, so the callback can run only once per popup.
        isPress = true;

        // 押下時、コールバック生存確認
        if (callback != null) {
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PlayNow plays PopupEnd immediately instead of queueing it behind running clips.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Unity carries out Destroy at the end of the frame, then OnDestroy unloads unused assets.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
