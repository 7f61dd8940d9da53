/*
 * Drives the screen where one owned character is powered up by using up to ten other owned
 * characters as materials. The chosen base and materials are held in UserCharacterListModel. Start
 * and the result-dialog callback redraw the base panel, material slots, mile cost and warning from
 * that shared selection, in a fixed order, because the warning reads the cost computed just before
 * it. Taps on the base or on a material slot go through a small sub-state machine in Update. A
 * short tap opens the character list to choose, and a long press opens the character detail view.
 * Confirming sends the base and material stock ids to the server in a coroutine, shows a
 * before/after result dialog, then clears the selection and redraws.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Garveto;

/// <summary>
/// Reached by other code and by UI button events through the SingletonMonoBehaviour Instance. The
/// base and materials it shows are read from the UserCharacterListModel singleton on each redraw,
/// not copied into fields here.
/// </summary>
public class StateCharacterEnhance : SingletonMonoBehaviour<StateCharacterEnhance>
{
    /// <summary>
    /// Current step of the tap handling that Update runs each frame. Press handlers move it to
    /// PressEnhance or PressMaterial, release handlers move it to the matching Release state, and
    /// Update returns it to Wait.
    /// </summary>
    public CharacterEnhanceSubState characterEnhanceSubState;
    
    // リセットフラグ
    private bool resetFlag = true;
    
    // サブステート
    public enum CharacterEnhanceSubState { Wait, PressEnhance, ReleaseEnhance, PressMaterial, ReleaseMaterial }
    
    /// <summary>
    /// setFukidashi shows at most one of these two help balloons. The base prompt appears when no
    /// base is chosen; otherwise the material prompt appears when no material is chosen.
    /// </summary>
    [SerializeField]
    private GameObject fukidashiEnhance;
    [SerializeField]
    private GameObject fukidashiMaterial;
    
    // ベースキャラクター
    [SerializeField]
    private UISprite characterImage;
    /// <summary>
    /// Set to "CharacterTypeFrame_" followed by the base character's master type.
    /// </summary>
    [SerializeField]
    private UISprite characterType;
    [SerializeField]
    private UILabel topLabel;
    [SerializeField]
    private UILabel beforeLevelLabel;
    /// <summary>
    /// Level the base would reach with the experience from the current materials, taken from
    /// userCharacterLevelModel.nextLevel.
    /// </summary>
    [SerializeField]
    private UILabel afterLevelLabel;
    /// <summary>
    /// Fill amount between 0 and 1, set at the end of setBaseCharacter from the level model's
    /// experience range.
    /// </summary>
    [SerializeField]
    private UISprite levelGauge;
    [SerializeField]
    private UILabel beforeSkillLabel;
    /// <summary>
    /// Shows the current skill level, "??" when a skill level-up is possible, or "--" when the base
    /// has no skill.
    /// </summary>
    [SerializeField]
    private UILabel afterSkillLabel;
    
    // 警告ラベル
    [SerializeField]
    private UILabel warningLabel;
    
    // 強化に必要なマイル
    [SerializeField]
    private UILabel enhancePoint;
    
    // 素材キャラクター
    [SerializeField]
    private UISprite materialCharacterImage1;
    /// <summary>
    /// Ten image and type-frame pairs, filled in the order the material list enumerates. Slot N
    /// corresponds to OnPressMaterialCharacterN.
    /// </summary>
    [SerializeField]
    private UISprite materialCharacterType1;
    [SerializeField]
    private UISprite materialCharacterImage2;
    [SerializeField]
    private UISprite materialCharacterType2;
    [SerializeField]
    private UISprite materialCharacterImage3;
    [SerializeField]
    private UISprite materialCharacterType3;
    [SerializeField]
    private UISprite materialCharacterImage4;
    [SerializeField]
    private UISprite materialCharacterType4;
    [SerializeField]
    private UISprite materialCharacterImage5;
    [SerializeField]
    private UISprite materialCharacterType5;
    [SerializeField]
    private UISprite materialCharacterImage6;
    [SerializeField]
    private UISprite materialCharacterType6;
    [SerializeField]
    private UISprite materialCharacterImage7;
    [SerializeField]
    private UISprite materialCharacterType7;
    [SerializeField]
    private UISprite materialCharacterImage8;
    [SerializeField]
    private UISprite materialCharacterType8;
    [SerializeField]
    private UISprite materialCharacterImage9;
    [SerializeField]
    private UISprite materialCharacterType9;
    [SerializeField]
    private UISprite materialCharacterImage10;
    [SerializeField]
    private UISprite materialCharacterType10;

    // OKボタン
    [SerializeField]
    private GameObject OKButton;

    // マイル
    private int point = 0;

    // UserCharacterLevelModel
    UserCharacterListModel.UserCharacterLevelModel userCharacterLevelModel;

    // 長押し秒数
    float time = 0.0f;
    /// <summary>
    /// Stock id of the character under the finger during a press; 0 means there is nothing to open
    /// a detail view for. Update's Wait branch puts it back to 0 every frame.
    /// </summary>
    int touchStockId = 0;
    /// <summary>
    /// Stops repeat taps on OK, Back and Help while one is being handled. It is cleared by the
    /// callback of the dialog the tap opened, or after the enhance result has been applied.
    /// </summary>
    private bool onPress = false;

    /// <summary>
    /// A second instance destroys its own object, and the screen is not kept across scene loads.
    /// </summary>
    public void Awake()
    {
        // シングルトン処理
        if (this != Instance)
        {
            // Returning straight after Destroy stops the duplicate from running any further setup,
            // since Unity removes the object only at the end of the frame.
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Registers this screen as the current game state, shows the header and footer, sets the title
    /// bar text, then draws every panel from the selection held in UserCharacterListModel before
    /// re-sorting the user character list.
    /// </summary>
    void Start()
    {
        //StateManager
        SingletonMonoBehaviour<State>.Instance.CurrentState = State.GameState.CharacterEnhance;

        //Header
        SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
        //Footer
        SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
        //UITopBarLabelで表示
        SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "なかまを強化しよう";
        
        // 初期化
        characterEnhanceSubState = CharacterEnhanceSubState.Wait;
        
        // ベースキャラクター
        setBaseCharacter();

        // 素材キャラクター
        setMaterialCharacters();

        // マイル
        setEnhancePoint();

        // 警告ラベル
        setWarningLabel();

        // ヘルプ
        setFukidashi();

        // キャラクターソート
        SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetSortUserCharacterListModel(0);
    }

    /// <summary>
    /// Runs the press state machine once per frame. Example with LongTapTime 1.0: pressing the base
    /// adds deltaTime in PressEnhance. At 1.2 seconds, with a stock id held, the detail view opens
    /// and the state goes to Wait. Releasing at 0.4 seconds instead moves to ReleaseEnhance, where
    /// 0.4 &lt;= 1.0 opens the character list.
    /// </summary>
    void Update()
    {
        switch (this.characterEnhanceSubState)
        {
            // 待機
            case CharacterEnhanceSubState.Wait:

                // Wait clears the timer and the held stock id on every frame, so each new press
                // starts counting from zero.
                time = 0.0f;
                touchStockId = 0;
                break;

            // 押し始め
            case CharacterEnhanceSubState.PressEnhance:
                time += Time.deltaTime;
                // The comparison is strict, so a press that lasts exactly LongTapTime is treated
                // as a short tap by the release branch.
                if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < time && touchStockId != 0)
                {
                    setCharacterInfo();
                    characterEnhanceSubState = CharacterEnhanceSubState.Wait;
                }
                break;

            // 押し終わり
            case CharacterEnhanceSubState.ReleaseEnhance:
                // The second half covers a press held past LongTapTime with no stock id. Such a
                // press never opened the detail view, so it still counts as a tap.
                if (time <= SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime || 
                    (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < time && touchStockId == 0 ))
                {
                    BaseCharacterButtonEvent();
                }
                // Whichever branch ran, the release is consumed within this one frame.
                characterEnhanceSubState = CharacterEnhanceSubState.Wait;
                break;

            // 押し始め
            case CharacterEnhanceSubState.PressMaterial:
                // Same timing rule as the base press; the stock id here comes from the tapped
                // material slot.
                time += Time.deltaTime;
                if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < time && touchStockId != 0)
                {
                    setCharacterInfo();
                    characterEnhanceSubState = CharacterEnhanceSubState.Wait;
                }
                break;

            // 押し終わり
            case CharacterEnhanceSubState.ReleaseMaterial:
                // Mirrors the base release check, but a tap opens the list in multi-select mode
                // through MaterialCharacterButtonEvent.
                if (time <= SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime ||
                    (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < time && touchStockId == 0))
                {
                    MaterialCharacterButtonEvent();
                }
                characterEnhanceSubState = CharacterEnhanceSubState.Wait;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Clears the base panel, then redraws it if a base is chosen (stock id not 0). It loads the
    /// small image asynchronously, sets the type frame, and recomputes userCharacterLevelModel from
    /// calculateAddExp, so the after-level and the gauge reflect the current materials.
    /// </summary>
    private void setBaseCharacter()
    {
        // 初期化
        this.beforeLevelLabel.text = string.Empty;
        this.afterLevelLabel.text = string.Empty;
        this.beforeSkillLabel.text = string.Empty;
        this.afterSkillLabel.text = string.Empty;
        this.characterImage.spriteName = string.Empty;
        this.characterType.spriteName = string.Empty;

        // A stock id of 0 means no base is selected; the labels and sprites then stay blank.
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId != 0)
        {
            // キャラクター画像
            this.characterImage.spriteName = string.Empty;
            // The sprite name is set inside the download callback, after the atlas is assigned, so
            // the image stays blank until SetCharacterSmall delivers it. The character id is read
            // again from the model when the callback runs.
            SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().characterId, (UIAtlas atlas) =>
            {
                this.characterImage.atlas = atlas;
                this.characterImage.spriteName = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().characterId + "_small";
            });

            // キャラクタータイプ
            var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().characterId);
            // The frame sprite name is built from the master record's type, so every type value
            // needs a matching sprite.
            this.characterType.spriteName = "CharacterTypeFrame_" + characterModel.type;

            // Lv
            userCharacterLevelModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetUserCharacterLevelModel(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock(), calculateAddExp());
            this.beforeLevelLabel.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().level.ToString();
            // nextLevel comes from GetUserCharacterLevelModel, given the stock and the summed
            // material experience. With no materials, calculateAddExp gives 0.
            this.afterLevelLabel.text = userCharacterLevelModel.nextLevel.ToString();

            // スキルLv
            if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillId == 0)
            {
                // スキルなし
                this.beforeSkillLabel.text = "--";
                this.afterSkillLabel.text = "--";
            }
            else
            {
                // Both labels start at the current skill level. Only the after label changes, and
                // only to "??", because the outcome of a skill level-up is not computed here.
                this.beforeSkillLabel.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillLevel.ToString();
                this.afterSkillLabel.text = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillLevel.ToString();

                // スキルLVアップ処理
                if (isPossibleSkillLevelUp() == true)
                {
                    this.afterSkillLabel.text = "??";
                }
            }
        }

        // ゲージ
        if (userCharacterLevelModel.fillAmountMinExp != userCharacterLevelModel.fillAmountMaxExp)
        {
            // The fraction is progress within the current level's range. With min 100, max 200 and
            // exp 150 it is (150 - 100) / (200 - 100) = 0.5. Equal min and max would divide by
            // zero, so those cases go to the branches below.
            this.levelGauge.fillAmount = (float)(userCharacterLevelModel.fillAmountExp - userCharacterLevelModel.fillAmountMinExp) / (float)(userCharacterLevelModel.fillAmountMaxExp - userCharacterLevelModel.fillAmountMinExp);
        }
        else if(userCharacterLevelModel.fillAmountMaxExp == int.MaxValue)
        {
            // Equal bounds at int.MaxValue draw a full gauge; any other equal bounds draw an empty
            // one.
            this.levelGauge.fillAmount = 1.0f;
        }
        else
        {
            this.levelGauge.fillAmount = 0.0f;
        }
    }

    /// <summary>
    /// Blanks all ten slots first, so a slot whose material was removed does not keep an old
    /// sprite. It then fills slots 1, 2, 3 and onward in the order the material list's Values
    /// enumerate. Entries after the tenth match no branch and get no slot.
    /// </summary>
    private void setMaterialCharacters()
    {
        // 初期化
        this.materialCharacterImage1.spriteName = string.Empty;
        this.materialCharacterImage2.spriteName = string.Empty;
        this.materialCharacterImage3.spriteName = string.Empty;
        this.materialCharacterImage4.spriteName = string.Empty;
        this.materialCharacterImage5.spriteName = string.Empty;
        this.materialCharacterImage6.spriteName = string.Empty;
        this.materialCharacterImage7.spriteName = string.Empty;
        this.materialCharacterImage8.spriteName = string.Empty;
        this.materialCharacterImage9.spriteName = string.Empty;
        this.materialCharacterImage10.spriteName = string.Empty;
        this.materialCharacterType1.spriteName = string.Empty;
        this.materialCharacterType2.spriteName = string.Empty;
        this.materialCharacterType3.spriteName = string.Empty;
        this.materialCharacterType4.spriteName = string.Empty;
        this.materialCharacterType5.spriteName = string.Empty;
        this.materialCharacterType6.spriteName = string.Empty;
        this.materialCharacterType7.spriteName = string.Empty;
        this.materialCharacterType8.spriteName = string.Empty;
        this.materialCharacterType9.spriteName = string.Empty;
        this.materialCharacterType10.spriteName = string.Empty;
      
        // With no materials, every slot stays blank.
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count == 0)
        {
            return;
        }

        int count = 1;
        
        // count is the slot number. It is incremented after each entry whether or not a branch
        // matched.
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if (count == 1)
            {
                // The id is copied into a local declared inside this branch, so the download
                // callback, which runs later, uses this material's id.
                int characterId;
                
                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage1.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage1.atlas = atlas;
                    this.materialCharacterImage1.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                // The type frame is set at once from master data, while the image waits for its
                // download.
                this.materialCharacterType1.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 2)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage2.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage2.atlas = atlas;
                    this.materialCharacterImage2.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType2.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 3)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage3.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage3.atlas = atlas;
                    this.materialCharacterImage3.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType3.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 4)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage4.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage4.atlas = atlas;
                    this.materialCharacterImage4.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType4.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 5)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage5.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage5.atlas = atlas ;
                    this.materialCharacterImage5.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType5.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 6)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage6.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage6.atlas = atlas;
                    this.materialCharacterImage6.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType6.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 7)
            {
                int characterId;
                
                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage7.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage7.atlas = atlas;
                    this.materialCharacterImage7.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType7.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 8)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage8.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage8.atlas = atlas;
                    this.materialCharacterImage8.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType8.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 9)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage9.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage9.atlas = atlas;
                    this.materialCharacterImage9.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType9.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            else if(count == 10)
            {
                int characterId;

                // キャラクター画像
                characterId = model.characterId;
                this.materialCharacterImage10.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, (UIAtlas atlas) =>
                {
                    this.materialCharacterImage10.atlas = atlas;
                    this.materialCharacterImage10.spriteName = characterId + "_small";
                });

                // キャラクタータイプ
                var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
                this.materialCharacterType10.spriteName = "CharacterTypeFrame_" + characterModel.type;
            }
            // Advancing here keeps the slot number in step with the position of the entry in the
            // enumeration.
            count++;
        }
    }

    /// <summary>
    /// Sums enhanceExp over the materials, raising a value to the ceiling of 1.5 times it when the
    /// material's master type equals the base's. Example: a same-type material worth 33 gives
    /// ceil(49.5) = 50, and a different-type one worth 100 adds 100, for 150 in total. Returns 0
    /// when no base or no material is chosen.
    /// </summary>
    private int calculateAddExp()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId == 0)
        {
            return 0;
        }

        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count == 0)
        {
            return 0;
        }

        int addExp = 0;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            MasterCharacterListModel.MasterCharacterModel mModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
            int exp = mModel.enhanceExp;
            
            // The base's master record is looked up again on every iteration and compared by type
            // only.
            if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().characterId).type == mModel.type)
            {
                // タイプが同じ場合は、素材経験値１．５倍
                exp = (int)Mathf.Ceil(exp * 1.5f);
            }

            // The total is an int sum with no cap; GetUserCharacterLevelModel turns it into
            // levels.
            addExp += exp;
        }

        return addExp;
    }

    /// <summary>
    /// Returns false when the base is already at its skill's maxSkillLevel. Otherwise it returns
    /// true as soon as one material has the same skill id as the base. setBaseCharacter calls it
    /// only for a base whose skill id is not 0.
    /// </summary>
    private bool isPossibleSkillLevelUp() 
    {
        int skillLevel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillLevel;

        // The master skill record is fetched by the base's skill id before the level check, so
        // that id must exist in MasterSkillListModel.
        MasterSkillListModel.MasterSkillModel skillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillId);
        if (skillLevel >= skillModel.maxSkillLevel)
        {
            return false;
        }

        foreach (UserCharacterListModel.UserCharacterModel materialModel in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            // A base without a skill (id 0) matches nothing, so every material is skipped and the
            // result is false.
            if(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillId == 0)
            {
                continue;
            }

            if(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().skillId == materialModel.skillId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The cost in miles is base level × 10 × number of materials. A level 12 base with 3 materials
    /// costs 12 × 10 × 3 = 360. With no base the cost is 0. The value is kept in point for
    /// setWarningLabel and OkButtonEvent.
    /// </summary>
    private void setEnhancePoint()
    {
		this.point = 0;

        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId != 0)
        {
            this.point = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().level * 10 * SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count;
        }

        // The label always shows the cost, even when the player does not have enough miles.
        this.enhancePoint.text = point.ToString();
    }
    
    /// <summary>
    /// Shows at most one warning, checked in order: the mile shortage first, which returns at once,
    /// then any material of rarity 3 or above. It reads this.point, so setEnhancePoint must run
    /// before it.
    /// </summary>
    private void setWarningLabel()
    {
        this.warningLabel.text = string.Empty;

        // Owned miles come from UserMapModel.Get(false).point. Owning exactly the cost passes this
        // check.
        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).point < this.point)
        {
            this.warningLabel.text = "マイルがたりないよ";
            return;
        }

        foreach (UserCharacterListModel.UserCharacterModel materialModel in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            // レア以上のなかまは警告
            MasterCharacterListModel.MasterCharacterModel mModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(materialModel.characterId);
            // The first material that meets the rarity threshold ends the loop.
            if(3 <= mModel.rarity)
            {
                warningLabel.text = "レアななかまが含まれているよ\n大丈夫？";
                return;
            }
        }
    }

    /// <summary>
    /// Called only from Start, so the balloons reflect the selection when the screen opens; both
    /// are hidden before one is chosen.
    /// </summary>
    private void setFukidashi()
    {
        this.fukidashiEnhance.SetActive(false);
        this.fukidashiMaterial.SetActive(false);

        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId == 0)
        {
            this.fukidashiEnhance.SetActive(true);
        }
        else if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count == 0)
        {
            this.fukidashiMaterial.SetActive(true);
        }
    }

    /// <summary>
    /// With no base chosen, a press goes straight to the character list. Otherwise it stores the
    /// base stock id and enters PressEnhance, leaving Update to decide between tap and long press.
    /// </summary>
    public void OnPressEnhanceCharacter()
    {
        if(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId == 0)
        {
            BaseCharacterButtonEvent();
            return;
        }

        touchStockId = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId;

        characterEnhanceSubState = CharacterEnhanceSubState.PressEnhance;
    }

    /// <summary>
    /// A release counts only while a press is still pending. After a long press, Update has already
    /// gone back to Wait, so the release is dropped instead of also opening the list.
    /// </summary>
    public void OnReleaseEnhanceCharacter()
    {
        if (characterEnhanceSubState != CharacterEnhanceSubState.Wait)
        {
            characterEnhanceSubState = CharacterEnhanceSubState.ReleaseEnhance;
        }
    }

    /// <summary>
    /// Each of the ten press handlers walks the material list's Values to the entry at its slot
    /// number and holds that entry's stock id. This keeps them in step with setMaterialCharacters,
    /// which fills slots in the same order. With no materials, the press opens the list at once.
    /// </summary>
    public void OnPressMaterialCharacter1()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 1)
            {
                touchStockId = model.stockId;
                // Breaking here stops the walk at this slot's entry; later entries are not read.
                break;
            }
            index++;
        }
        
        // A slot past the end of the list leaves touchStockId unchanged. While it is still 0 from
        // the Wait state, tapping an empty slot opens the list to pick materials.
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    /// <summary>
    /// Same as OnPressMaterialCharacter1, for the second entry of the material list.
    /// </summary>
    public void OnPressMaterialCharacter2()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 2)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    /// <summary>
    /// Same as OnPressMaterialCharacter1, for the third entry.
    /// </summary>
    public void OnPressMaterialCharacter3()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 3)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    public void OnPressMaterialCharacter4()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 4)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    public void OnPressMaterialCharacter5()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 5)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    public void OnPressMaterialCharacter6()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 6)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    public void OnPressMaterialCharacter7()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 7)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    public void OnPressMaterialCharacter8()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 8)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    public void OnPressMaterialCharacter9()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 9)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }

    /// <summary>
    /// Same as OnPressMaterialCharacter1, for the tenth and last shown entry.
    /// </summary>
    public void OnPressMaterialCharacter10()
    {
        if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count <= 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        int index = 1;
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if(index == 10)
            {
                touchStockId = model.stockId;
                break;
            }
            index++;
        }
        
        if(touchStockId == 0)
        {
            MaterialCharacterButtonEvent();
            return;
        }

        characterEnhanceSubState = CharacterEnhanceSubState.PressMaterial;
    }


    /// <summary>
    /// Shared by all ten material slots. Like the base release, it is ignored once Update is back
    /// in Wait.
    /// </summary>
    public void OnReleaseMaterialCharacter()
    {
        if (characterEnhanceSubState != CharacterEnhanceSubState.Wait)
        {
            characterEnhanceSubState = CharacterEnhanceSubState.ReleaseMaterial;
        }
    }

    /// <summary>
    /// Marks the held stock as the selected one in UserCharacterListModel, then creates the detail
    /// view from the "UICharacterInfo" prefab. The callback it registers sets the press timer back
    /// to zero.
    /// </summary>
    private void setCharacterInfo()
    {
        if (touchStockId != 0)
        {
            // 選択したストックIDをセットする
            SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock(touchStockId);

            // キャラクター詳細
            Instantiate(Resources.Load("UICharacterInfo"));
            SingletonMonoBehaviour<StateCharacterInfo>.Instance.callback = () =>
            {
                time = 0.0f;
            };
        }
    }
    
    /// <summary>
    /// Clears resetFlag, records this screen as the one to return to, asks for single selection,
    /// and fades to the character list over 0.5 seconds.
    /// </summary>
    public void BaseCharacterButtonEvent()
    {
        // Without this, OnDestroy would delete the base and materials as this scene unloads, while
        // the list screen is being used to change them.
        resetFlag = false;
        
        // 遷移元のステータス
        SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState = State.GameState.CharacterEnhance;
        // 単数選択
        SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType = MasterCharacterListModel.SelectType.SINGLE;

        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
    }

    /// <summary>
    /// Same as BaseCharacterButtonEvent, but in multi-select mode for choosing materials.
    /// </summary>
    public void MaterialCharacterButtonEvent()
    {
        resetFlag = false;
        
        // 遷移元のステータス
        SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState = State.GameState.CharacterEnhance;
        // 複数選択
        SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType = MasterCharacterListModel.SelectType.MULTI;

        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
    }

    /// <summary>
    /// Checks in order that a base is chosen, that there is at least one material, and that there
    /// are enough miles. Each failure opens a dialog whose close callback clears onPress. On
    /// success it plays a sound, joins the material stock ids with commas, and starts connect
    /// behind the loading overlay.
    /// </summary>
    public void OkButtonEvent()
    {
        if (onPress == true)
        {
            return;
        }

        onPress = true;

        if(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock().stockId == 0)
        {
            Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "きょうかしたい\nなかまを選んでね";
            // This dialog callback is what re-enables the buttons after a failed check.
            SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
            {
                onPress = false;
            };
            return;
        }

        if(SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count == 0)
        {
            Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "きょうかをお手伝いする\nなかまを選んでね";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
            {
                onPress = false;
            };
            return;
        }

        // Uses point as last computed by setEnhancePoint, the same value the warning label was
        // based on.
        if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).point < point)
        {
            Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "マイルがたりないよ\nなかまとおわかれするか\nマスター情報をシェアしてね";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
            {
                onPress = false;
            };
            return;
        }

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
            
        // ストックIDまとめる
        string wholeStockIds = "";
        int count = 1;
        // Example: materials with stock ids 5, 8 and 9 give "5,8,9". The comma is left off once
        // count reaches the list's Count.
        foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Values)
        {
            if (count >= SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList().Count)
            {
                wholeStockIds += model.stockId;
            }
            else
            {
                wholeStockIds += model.stockId + ",";
            }
            count++;
        }
        
        if (wholeStockIds != string.Empty)
        {
            // The overlay is switched off inside connect's success callback.
            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
            StartCoroutine(connect(wholeStockIds));
        }
        else
        {
            // Releases the guard when there are no ids to send.
            onPress = false;
        }
    }

    /// <summary>
    /// onPress stays set because the scene changes. resetFlag is left true, so OnDestroy discards
    /// the selection.
    /// </summary>
    public void BackButtonEvent()
    {
        if (onPress == true)
        {
            return;
        }

        onPress = true;

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("cancel");
        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterMenu, 0.5f);
    }

    /// <summary>
    /// Opens a one-button web view dialog with the enhance how-to page. Its yes callback clears
    /// onPress.
    /// </summary>
    public void HelpButtonEvent()
    {
        if (onPress == true)
        {
            return;
        }

        onPress = true;

        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

        SingletonMonoBehaviour<GameController>.Instance.webViewUrl = "https://game-server.example/lm/webview/how_to_play/enhance.php";
        Instantiate(Resources.Load("UIDialogWebView"));
        SingletonMonoBehaviour<StateDialogWebView>.Instance.buttonNumber = 1;
        SingletonMonoBehaviour<StateDialogWebView>.Instance.message.text = "あそびかた";
        SingletonMonoBehaviour<StateDialogWebView>.Instance.yesCallback = () =>
        {
            onPress = false;
        };
    }

    /// <summary>
    /// Captures the base before the request so the result dialog can compare it with the saved
    /// copy. It sends the base stock id and the comma-joined material ids, each passed through
    /// EncryptRJ256, as form fields, then waits for the reply and hands its text to
    /// Model.ParseResponse. Both Model callbacks are assigned before ParseResponse runs.
    /// </summary>
    IEnumerator connect(string character_material_ids)
    {
        // 選択もとのキャラクター
        UserCharacterListModel.UserCharacterModel beforeModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock();

        WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_enhance_save");
        // The stock id is turned into a string first because EncryptRJ256 takes the same string
        // form as the material list.
        wwwForm.AddField("enhance_stock_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(beforeModel.stockId.ToString()));
        wwwForm.AddField("enhance_material_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(character_material_ids));
        
        WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);

        // Yielding a WWW suspends the coroutine until the request has finished.
        yield return www;

        // The success path re-sorts the list, reads the base again by the same stock id, and opens
        // the result dialog with the before and after models. OK is hidden while that dialog is
        // open and shown again by its callback.
        SingletonMonoBehaviour<Model>.Instance.callback = () =>
        {
            // キャラソート
            SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetSortUserCharacterListModel(0);
                                    
            // OKボタン消す
            OKButton.SetActive(false);
            
            // 後
            UserCharacterListModel.UserCharacterModel afterModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(beforeModel.stockId);

            // 結果ダイアログ
            Instantiate(Resources.Load("UIDialogCharacterEnhanceResult"));
            SingletonMonoBehaviour<StateDialogCharacterEnhanceResult>.Instance.beforeUserCharacterModel = beforeModel;
            SingletonMonoBehaviour<StateDialogCharacterEnhanceResult>.Instance.afterUserCharacterModel  = afterModel;
            // Closing the result dialog clears the base and materials in the model and here. It
            // then redraws in the same order as Start, with setEnhancePoint before
            // setWarningLabel, and releases onPress last.
            SingletonMonoBehaviour<StateDialogCharacterEnhanceResult>.Instance.callback = () =>
            {
                // OKボタン復活
                OKButton.SetActive(true);

                // 強化初期化
                SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteEnhanceStock();
                SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllEnhanceMaterialList();
                this.point = 0;
                // setBaseCharacter reads this model for the gauge even when no base is chosen, so
                // a new one replaces the old base's values.
                this.userCharacterLevelModel = new UserCharacterListModel.UserCharacterLevelModel();
                
                // ベースキャラクター
                setBaseCharacter();

                // 素材キャラクター
                setMaterialCharacters();

                // マイル
                setEnhancePoint();
                
                // 警告ラベル
                setWarningLabel();

                onPress = false;
            }; 

            SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
        };
        // On a resend, the whole coroutine restarts with the same material ids, and the base is
        // read again from the model at that point.
        SingletonMonoBehaviour<Model>.Instance.resendCallback = () =>
        {
            StartCoroutine(connect(character_material_ids));
        };
        SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
    }

    /// <summary>
    /// Unless the player left for the character list, the enhance selection is discarded along with
    /// the screen. Unused assets are then unloaded.
    /// </summary>
    void OnDestroy()
    {
        if (resetFlag == true)
        {
            SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteEnhanceStock();
            SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllEnhanceMaterialList();
        }
        
        // Runs on every destroy, whether or not the selection was kept.
        Resources.UnloadUnusedAssets();
    }
}
