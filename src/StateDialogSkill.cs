/*
 * Shows a skill's details in a popup. Start writes how many turns remain before the skill fires,
 * the skill name, its level against the master maximum and the description, then plays the opening
 * sound. The caller must set turn, skillId and skillLevel before Start runs. The OK button runs
 * the callback once, plays the 'decide' sound and starts PopupEnd.
 */
using UnityEngine;
using Garveto;

/// <summary>
/// ステート[DialogSkill]のスクリプト
/// </summary>
public class StateDialogSkill : SingletonMonoBehaviour<StateDialogSkill> {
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
    
    // スキル名
    [SerializeField]
    public UILabel skillNameLabel;
    
    // スキル説明文
    [SerializeField]
    public UILabel skillDescriptionLabel;

    // スキルレベル
    [SerializeField]
    public UILabel skillLevelLabel;

    //==============================================================================
    // 変数(Public)
    //==============================================================================
    // ターン数
    public int turn;
    
    // スキルマスタID
    public int skillId;
    
    // スキルレベル
    public int skillLevel;

    // コールバック
    public Callback callback;
    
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
        if (this != SingletonMonoBehaviour<StateDialogSkill>.Instance) {
            // Only the registered singleton is kept; extra copies destroy their GameObject.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start() {
        // A turn of 3 gives 'スキル発動まであと3ターン'; the next check may replace this text.
        messageLabel.text = "スキル発動まであと" + turn.ToString() + "ターン";
        
        var masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(skillId);
        // While a combo challenge is stocked (its id is nonzero), a skill of type 2 is labelled as
        // forbidden instead of showing the turn count.
        if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 && masterSkillModel.skillType == 2) {
            messageLabel.text = "使用禁止スキル";
        }
        skillNameLabel.text = masterSkillModel.name;
        // Level 3 with a master maximum of 5 reads 'スキルLv. 3 / 5'.
        skillLevelLabel.text = "スキルLv. " + skillLevel.ToString() + " / " + masterSkillModel.maxSkillLevel.ToString();
        skillDescriptionLabel.text = masterSkillModel.description;
        
        // サウンドを再生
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
        // The flag is set before the callback and never cleared, so only the first press has any
        // effect.
        isPress = true;
        // 押下時、コールバック生存確認
        if (callback != null) {
            // The callback runs before the sound and the animation.
            callback();
        }
        
        // サウンドを再生
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        // PlayNow starts the close clip immediately.
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    // 削除
    private void destroy() {
        // Destroy takes effect at frame end and triggers OnDestroy, which unloads unused assets.
        Destroy(gameObject);
    }

    // 解放
    private void OnDestroy() {
        // アセットアンロード
        Resources.UnloadUnusedAssets();
    }
}
