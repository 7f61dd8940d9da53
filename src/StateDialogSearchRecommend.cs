/*
 * Shows a stocked search's recommended characters one at a time, with their rarity stars, large
 * portrait and paired skill. Start takes the stocked search model from MasterSearchListModel.
 * initialize blanks every view and shows the arrows only for more than one character, and setItem
 * fills the view for the current index. The arrow events move the index with wrap-around and call
 * setItem again. The OK button runs the caller's callback once, plays the closing sound and starts
 * PopupEnd.
 */
using Garveto;
using UnityEngine;

/// <summary>
/// ステート[DialogSearchRecommend]のスクリプト
/// </summary>
public class StateDialogSearchRecommend : SingletonMonoBehaviour<StateDialogSearchRecommend> {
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
    
    // 左矢印
    [SerializeField]
    public GameObject leftArrow;
    
    // 右矢印
    [SerializeField]
    public GameObject rightArrow;
    
    // レアリティ1
    [SerializeField]
    public GameObject rarity1;
    
    // レアリティ2
    [SerializeField]
    public GameObject rarity2;

    // レアリティ3
    [SerializeField]
    public GameObject rarity3;
    
    // レアリティ4
    [SerializeField]
    public GameObject rarity4;
    
    // レアリティ5
    [SerializeField]
    public GameObject rarity5;
    
    // キャラクター画像
    [SerializeField]
    public UISprite characterImage;
    
    // スキル名
    [SerializeField]
    public UILabel skillLabel;
    
    // スキル説明
    [SerializeField]
    public UILabel descriptionLabel;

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
    
    // 検索状態データ
    public MasterSearchListModel.MasterSearchModel masterSearchModel;
    
    //==============================================================================
    // 変数(Private)
    //==============================================================================
    // 順番
    private int order;

    //==============================================================================
    // メソッド(Public)
    //==============================================================================
    /// <summary>
    /// 起動処理(1回のみ実行)
    /// </summary>
    public void Awake() {
        // ステートの生成で呼ばれた場合、最初のインスタンスを残し削除する
        if (this != SingletonMonoBehaviour<StateDialogSearchRecommend>.Instance) {
            // A duplicate instance destroys itself so only the registered singleton is kept.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start() {
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
        // The model must be taken before initialize and setItem, which read its recommendation
        // lists.
        masterSearchModel = SingletonMonoBehaviour<MasterSearchListModel>.Instance.GetStock();
        
        initialize();
        setItem();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update() {
    }
    
    //==============================================================================
    // メソッド(Private)
    //==============================================================================
    // 初期化
    private void initialize() {
        // 星
        rarity1.SetActive(false);
        rarity2.SetActive(false);
        rarity3.SetActive(false);
        rarity4.SetActive(false);
        rarity5.SetActive(false);
        
        // 矢印
        leftArrow.SetActive(1 < masterSearchModel.recommendCharacterIds.Count);
        // Like the left arrow, this is shown only with two or more recommended characters, since
        // with one the index has nowhere to move.
        rightArrow.SetActive(1 < masterSearchModel.recommendCharacterIds.Count);
        
        // キャラクター
        characterImage.spriteName = string.Empty;
        
        // スキル
        skillLabel.text = string.Empty;
        descriptionLabel.text = string.Empty;
    }
    
    // キャラクターのセット
    private void setItem() {
        // An index past the end, including any index into an empty list, leaves the blank view
        // from initialize.
        if (masterSearchModel.recommendCharacterIds.Count <= order) {return;}
        var masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(masterSearchModel.recommendCharacterIds[order]);
        
        // 星
        rarity1.SetActive(1<=masterCharacterModel.rarity);
        // Star n is lit when rarity is at least n, so rarity 3 lights stars 1 to 3 and hides 4 and
        // 5.
        rarity2.SetActive(2<=masterCharacterModel.rarity);
        rarity3.SetActive(3<=masterCharacterModel.rarity);
        rarity4.SetActive(4<=masterCharacterModel.rarity);
        rarity5.SetActive(5<=masterCharacterModel.rarity);
        
        // キャラクター
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(masterCharacterModel.characterId, atlas => {
            // The atlas arrives through a callback, so the portrait changes only when
            // AssetDownload delivers it; the sprite name is the id plus '_big', e.g. 101 gives
            // '101_big'.
            characterImage.atlas = atlas;
            characterImage.spriteName = masterCharacterModel.characterId + "_big";
        });
        
        // スキル
        if (masterSearchModel.recommendSkillIds[order] == 0) {
            // Skill ids run parallel to character ids at the same index, and an id of 0 means the
            // character has no recommended skill.
            skillLabel.text = "スキルなし";
            descriptionLabel.text = string.Empty;
            
        } else {
            // A nonzero id is looked up in the skill master for its name and description.
            var masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(masterSearchModel.recommendSkillIds[order]);
            skillLabel.text = masterSkillModel.name;
            descriptionLabel.text = masterSkillModel.description;
        }
    }
    
    //==============================================================================
    // メソッド(Event・コールバック)
    //==============================================================================
    // 左矢印押下イベント
    public void LeftArrowPressEvent() {
        // Stepping left from the first entry wraps to the last: with 3 entries, order goes from 0
        // to 2.
        if (order == 0) {
            order = masterSearchModel.recommendCharacterIds.Count - 1;
        } else {
            order--;
        }
        
        setItem();
    }
    
    // 右矢印押下イベント
    public void RightArrowPressEvent() {
        // Stepping right from the last entry wraps to 0: with 3 entries, order goes from 2 to 0.
        if (order == masterSearchModel.recommendCharacterIds.Count - 1) {
            order = 0;
        } else {
            order++;
        }
        
        setItem();
    }

    // OKボタン押下イベント
    public void OkButtonEvent() {
        // 同フレームタップでのエラー防止
        if (isPress == true) {
            return;
        }
        
        // The flag is never cleared, so later OK presses are ignored for the life of the dialog.
        isPress = true;

        // 押下時、コールバック生存確認
        if (callback != null) {
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        // PopupEnd starts at once because of PlayNow.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Removal happens at frame end; OnDestroy then frees unreferenced assets.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
