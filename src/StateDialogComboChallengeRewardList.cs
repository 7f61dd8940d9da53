/*
 * Shows the reward list of a combo challenge. Start sets the title, adding the user's distance in
 * metres when the user model has a nonzero comboChallengeId. setList then makes one list item per
 * reward for the challenge that StateComboChallenge holds and hides the template. OK closes the
 * dialog once through the callback and PopupEnd.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateDialogComboChallengeRewardList : SingletonMonoBehaviour<StateDialogComboChallengeRewardList>
{
    //==============================
    // SerializeField
    //==============================
    [SerializeField]
    public Animation animations;
    [SerializeField]
    UILabel titleLabel;
    [SerializeField]
    GameObject listParent;
    [SerializeField]
    GameObject comboChallengeRewardPrefab;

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
        Garveto.UserComboChallengeListModel.UserComboChallengeModel modelUserComboChallenge = SingletonMonoBehaviour<Garveto.UserComboChallengeListModel>.Instance.Get();
        if (modelUserComboChallenge.comboChallengeId == 0)
        {
            titleLabel.text = "チャレンジほうしゅう";
        }
        else
        {
            titleLabel.text = "チャレンジほうしゅう : " + modelUserComboChallenge.distance + " m";
        }

        // リスト作成
        setList();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void setList()
    {
        // Rewards come from StateComboChallenge's master challenge, not from the user model read
        // in Start, so that state must exist.
        int comboChallengeId = SingletonMonoBehaviour<StateComboChallenge>.Instance.masterComboChallengeModel.comboChallengeId;
        Dictionary<long, Garveto.MasterComboChallengeRewardListModel.MasterComboChallengeRewardModel> modelMasterComboChallengeList = SingletonMonoBehaviour<Garveto.MasterComboChallengeRewardListModel>.Instance.GetByComboChallengeId(comboChallengeId);

        int n = 0;
        // Items follow the order in which the dictionary yields its values; an empty result makes
        // no items.
        foreach (Garveto.MasterComboChallengeRewardListModel.MasterComboChallengeRewardModel masterComboChallengeReward in modelMasterComboChallengeList.Values)
        {
            GameObject obj = (GameObject)GameObject.Instantiate(comboChallengeRewardPrefab);
            obj.transform.SetParent(listParent.transform);

            // Rows start at y 200 and step down by 138: the first sits at 200, the second at 62
            // and the third at -76.
            float y = 200f - (n * 138f);
            obj.transform.localPosition = new Vector3(0f, y, 0f);

            // The prefab must carry a ComboChallengeRewardListItem, which receives its reward
            // model here.
            ComboChallengeRewardListItem item = obj.GetComponent<ComboChallengeRewardListItem>();
            item.masterComboChallengeRewardModel = masterComboChallengeReward;

            n++;
        }

        // The template is an object in the dialog, so it is hidden after cloning; clones made
        // while it was active stay active.
        comboChallengeRewardPrefab.SetActive(false);
    }

    public void OkButtonEvent()
    {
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

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets ();
    }
}
