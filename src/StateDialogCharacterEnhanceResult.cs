/*
 * Shows the result of a character enhancement. Start stops the BGM, loads the character art and
 * fills the before and after labels for level, skill, type, HP, attack, time and heal. It also
 * works out the starting and target fill of the experience gauge. Update then raises the gauge by
 * 0.01 per frame, wrapping to zero and raising the shown level for each level gained, and stops at
 * the target fill. OK closes the dialog once, and OnDestroy restarts the home2 sound.
 */
using UnityEngine;

public class StateDialogCharacterEnhanceResult : SingletonMonoBehaviour<StateDialogCharacterEnhanceResult>
{
    //==============================
    // SerializeField
    //==============================
    [SerializeField]
    public Animation animations;
    [SerializeField]
    public GameObject gokou;
    [SerializeField]
    public UISprite characterImage;
    [SerializeField]
    public UILabel beforeLevelLabel;
    [SerializeField]
    public UILabel afterLevelLabel;
    [SerializeField]
    public UISprite levelGauge;
    [SerializeField]
    public UILabel beforeSkillLabel;
    [SerializeField]
    public UILabel afterSkillLabel;
    [SerializeField]
    public UISprite beforeTypeSprite;
    [SerializeField]
    public UILabel beforeHpLabel;
    [SerializeField]
    public UILabel beforeAttackLabel;
    [SerializeField]
    public UILabel beforeTimeLabel;
    [SerializeField]
    public UILabel beforeHealLabel;
    [SerializeField]
    public UISprite afterTypeSprite;
    [SerializeField]
    public UILabel afterHpLabel;
    [SerializeField]
    public UILabel afterAttackLabel;
    [SerializeField]
    public UILabel afterTimeLabel;
    [SerializeField]
    public UILabel afterHealLabel;

    //==============================
    // Garveto
    //==============================
    public Garveto.UserCharacterListModel.UserCharacterModel beforeUserCharacterModel;
    public Garveto.UserCharacterListModel.UserCharacterModel afterUserCharacterModel;
    /// <summary>
    /// Read in Start; Update compares the shown level against its nextLevel.
    /// </summary>
    Garveto.UserCharacterListModel.UserCharacterLevelModel afterUserCharacterLevelModel;

    //==============================
    // float
    //==============================
    float afterFillAmount;

    //==============================
    // bool
    //==============================
    bool isClosing = false;

    //==============================
    // delegate
    //==============================
    public delegate void Callback();
    public Callback callback = null;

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
        // BGM停止
        SingletonMonoBehaviour<SoundManager>.Instance.StopSound();

        // Cleared so that no old sprite shows before the SetCharacterBig delegate sets the atlas
        // and the "<characterId>_big" sprite.
        characterImage.spriteName = string.Empty;
        if (!afterUserCharacterModel.isSubspecies)
        {
            // キャラクター
            SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetCharacterBig(afterUserCharacterModel.characterId, delegate(UIAtlas atlas)
            {
                characterImage.atlas = atlas;
                characterImage.spriteName = afterUserCharacterModel.characterId + "_big";
            });
        }
        else
        {
            // 亜種キャラクター
            characterImage.gameObject.SetActive(false);
            // Subspecies characters hide the sprite and instead load the SubspeciesCharacter
            // prefab from Resources under this dialog. The prefab gets the character id and sits
            // at local (0, 135, 0) with a uniform fixed scale.
            GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Character/SubspeciesCharacter"));
            SubspeciesCharacter subspecies = obj.GetComponent<SubspeciesCharacter>();
            subspecies.characterId = afterUserCharacterModel.characterId;
            obj.transform.SetParent(gameObject.transform);
            obj.transform.localPosition = new Vector3(0, 135, 0);
            obj.transform.localScale = new Vector3(0.7285714f, 0.7285714f, 0.7285714f);
        }

        // レベル
        beforeLevelLabel.text = beforeUserCharacterModel.level.ToString();
        // The after label starts at the before level; Update raises it one level at a time as the
        // gauge wraps.
        afterLevelLabel.text = beforeUserCharacterModel.level.ToString();

        // スキル
        beforeSkillLabel.text = beforeUserCharacterModel.skillLevel.ToString();
        afterSkillLabel.text = afterUserCharacterModel.skillLevel.ToString();

        // 経験値
        Garveto.UserCharacterListModel.UserCharacterLevelModel beforeUserCharacterLevelModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetUserCharacterLevelModel(beforeUserCharacterModel, 0);
        // The fill is where fillAmountExp sits between min and max: exp 150 with min 100 and max
        // 300 gives (150 - 100) / 200 = 0.25. Equal min and max with max at int.MaxValue shows a
        // full gauge, and any other equal pair shows an empty one, so the code never divides by
        // zero.
        if (beforeUserCharacterLevelModel.fillAmountMinExp != beforeUserCharacterLevelModel.fillAmountMaxExp)
        {
            levelGauge.fillAmount = ((float)(beforeUserCharacterLevelModel.fillAmountExp - beforeUserCharacterLevelModel.fillAmountMinExp) / (float)(beforeUserCharacterLevelModel.fillAmountMaxExp - beforeUserCharacterLevelModel.fillAmountMinExp));
        }
        else if (beforeUserCharacterLevelModel.fillAmountMaxExp == int.MaxValue)
        {
            levelGauge.fillAmount = 1f;
        }
        else
        {
            levelGauge.fillAmount = 0f;
        }

        // 経験値
        afterUserCharacterLevelModel = SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.GetUserCharacterLevelModel(afterUserCharacterModel, 0);
        // The same fraction becomes the target that Update fills toward. When min and max are
        // equal and max is below int.MaxValue, no branch matches and afterFillAmount keeps its
        // default of 0.
        if (afterUserCharacterLevelModel.fillAmountMinExp != afterUserCharacterLevelModel.fillAmountMaxExp)
        {
            afterFillAmount = ((float)(afterUserCharacterLevelModel.fillAmountExp - afterUserCharacterLevelModel.fillAmountMinExp) / (float)(afterUserCharacterLevelModel.fillAmountMaxExp - afterUserCharacterLevelModel.fillAmountMinExp));
        }
        else if (afterUserCharacterLevelModel.fillAmountMaxExp == int.MaxValue)
        {
            afterFillAmount = 1f;
        }

        // Both type icons use the after character's master entry, because before and after share
        // one character id.
        Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<Garveto.MasterCharacterListModel>.Instance.Get(afterUserCharacterModel.characterId);

        // 属性
        beforeTypeSprite.spriteName = "TypeIcon32_" + masterCharacterModel.type;

        // HP
        beforeHpLabel.text = beforeUserCharacterModel.hp.ToString();

        // こうげき
        beforeAttackLabel.text = beforeUserCharacterModel.attack.ToString();

        // スキルタイム
        beforeTimeLabel.text = beforeUserCharacterModel.time.ToString();

        // 回復量
        beforeHealLabel.text = beforeUserCharacterModel.heal.ToString();

        // 属性
        afterTypeSprite.spriteName = "TypeIcon32_" + masterCharacterModel.type;

        // HP
        afterHpLabel.text = afterUserCharacterModel.hp.ToString();

        // こうげき
        afterAttackLabel.text = afterUserCharacterModel.attack.ToString();

        // スキルタイム
        afterTimeLabel.text = afterUserCharacterModel.time.ToString();

        // 回復量
        afterHealLabel.text = afterUserCharacterModel.heal.ToString();

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("search_result");
    }

    // Update is called once per frame
    void Update()
    {
        // The gauge steps by 0.01 per frame, so one full bar takes about 100 frames.
        gokou.transform.Rotate(0.0f, 0.0f, 0.2f);

        // While the shown level differs from the after model's nextLevel, the gauge fills to 1,
        // resets to 0 and raises the level and its label. Once they match, it climbs only to
        // afterFillAmount and then holds.
        if (beforeUserCharacterModel.level == afterUserCharacterLevelModel.nextLevel)
        {
            if (levelGauge.fillAmount < afterFillAmount)
            {
                levelGauge.fillAmount += 0.01f;
            }
            else
            {
            }
        }
        else
        {
            if (levelGauge.fillAmount < 1f)
            {
                levelGauge.fillAmount += 0.01f;
            }
            else
            {
                levelGauge.fillAmount = 0f;

                // This writes into the beforeUserCharacterModel field, so after the animation it
                // no longer holds the level from before the enhancement.
                beforeUserCharacterModel.level += 1;
                afterLevelLabel.text = beforeUserCharacterModel.level.ToString();
            }
        }
    }


    public void OkButtonEvent()
    {
        // Only the first press runs the callback and starts PopupEnd.
        if (isClosing)
        {
            return;
        }
        isClosing = true;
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

    void OnDestroy() {
        // Resumes home2 after the StopSound in Start, then unloads assets that are no longer
        // referenced.
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");
        Resources.UnloadUnusedAssets ();
    }
}
