/*
 * Builds the point-reward popup for a ranking. Start sets the title from the UserRankingListModel
 * entry, then setList clones a row template once per reward of the ranking that StateRanking holds
 * and hands each clone its reward model. The OK button runs the caller's callback once, plays the
 * closing sound and starts the PopupEnd clip. Those singletons and SoundManager must exist before
 * Start runs.
 */
using Garveto;
using UnityEngine;

/// <summary>
/// ステート[DialogRankingRewardPointList]のスクリプト
/// </summary>
public class StateDialogRankingRewardPointList : SingletonMonoBehaviour<StateDialogRankingRewardPointList> {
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
        if (this != SingletonMonoBehaviour<StateDialogRankingRewardPointList>.Instance) {
            // Any copy that is not the registered singleton instance removes its whole GameObject,
            // so only one such popup stays alive.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start() {
        var userRankingModel = SingletonMonoBehaviour<UserRankingListModel>.Instance.Get();
        // Ranking id 0 gets the plain title; otherwise the points are appended, so point 1200
        // shows as 'ポイントほうしゅう : 1200 pt'.
        if (userRankingModel.rankingId == 0) {
            titleLabel.text = "ポイントほうしゅう";
        } else {
            titleLabel.text = "ポイントほうしゅう : " + userRankingModel.point + " pt";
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
        // The rows follow the ranking id held by StateRanking, not the user entry used for the
        // title.
        var masterRankingRewardPointModels = SingletonMonoBehaviour<MasterRankingRewardPointListModel>.Instance.GetByRankingId(SingletonMonoBehaviour<StateRanking>.Instance.masterRankingModel.rankingId);
        
        var i = 0;
        foreach (MasterRankingRewardPointListModel.MasterRankingRewardPointModel masterRankingRewardPointModel in masterRankingRewardPointModels.Values) {
            var holderPrefab = (GameObject)Instantiate(rankingRewardPrefab);
            holderPrefab.transform.parent = rankingList.transform;
            // Rows stack downward 138 units apart from y = 200: row 0 at 200, row 1 at 62, row 2
            // at -76.
            var y = 200 - i * 138;
            holderPrefab.transform.localPosition = new Vector3(0, y, 0);
            // アイテムにデータを渡す
            var item = holderPrefab.GetComponent<RankingRewardPointListItem>();
            item.masterRankingRewardPointModel = masterRankingRewardPointModel;

            i++;
        }

        // The template is hidden only after the loop, so every clone is copied from it while it is
        // active.
        rankingRewardPrefab.SetActive(false);
    }

    //==============================================================================
    // メソッド(Event・コールバック)
    //==============================================================================
    // OKボタン押下イベント
    public void OkButtonEvent() {
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            return;
        }
        
        // The flag is never cleared, so only the first press in the popup's lifetime runs the
        // callback.
        isPress = true;

        // 押下時、コールバック生存確認
        if (callback != null) {
            // The callback runs synchronously, before the closing sound and animation start.
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PlayNow starts PopupEnd at once rather than after clips already playing.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
