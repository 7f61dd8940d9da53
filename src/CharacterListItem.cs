/*
 * Drives one cell of a scrolling character list. Start fills in the sprite, the type frame, a
 * label that depends on the sort order, the gray-out overlay and the subspecies and locked icons,
 * using the user and master models assigned to the cell. The public OnPress and OnRelease only set
 * characterListItemSubState. Update reads that state every frame, times how long the press lasts
 * and compares it with LongTapTime to decide between a long press, which opens the info view, and
 * a tap, which goes to SelectEvent. SelectEvent toggles the check mark and writes the choice into
 * shared singleton models, depending on MasterCharacterListModel.backState and selectType.
 */
using System.Collections.Generic;
using Garveto;
using UnityEngine;

public class CharacterListItem : MonoBehaviour
{
  public enum CharacterListItemSubState
  {
    Wait,
    Press,
    Release
  }

  [SerializeField]
  private GameObject scrollView;
  [SerializeField]
	public UISprite characterSprite;
  [SerializeField]
  public UISprite characterType;
	[SerializeField]
	private GameObject check;
	[SerializeField]
	private GameObject grayOut;
  [SerializeField]
  private GameObject subspecies;
  [SerializeField]
  private GameObject locked;
  [SerializeField]
  public UILabel label;

  /// <summary>
  /// Both models must be assigned before Start runs, because Start reads them directly. A stockId
  /// or characterId of 0 is treated throughout as an empty cell with no character.
  /// </summary>
  public UserCharacterListModel.UserCharacterModel userCharacterModel;
  public MasterCharacterListModel.MasterCharacterModel masterCharacterModel;
  public CharacterListItemSubState characterListItemSubState;
  /// <summary>
  /// Seconds the current press has been held. It builds up only in the Press state and is reset to
  /// zero on every frame spent in Wait.
  /// </summary>
  private float time;
  /// <summary>
  /// Pointer position at the start of a press. The drag checks in setCharacterInfo and SelectEvent
  /// compare it with the position at the moment they run.
  /// </summary>
  private Vector3 onPressPosition;
  /// <summary>
  /// A press counts as a scroll once the pointer has moved more than this on either screen axis.
  /// For example, a press at (100,200) and a release at (110,230) differ by 30 on y, which is more
  /// than 25, so the press is ignored.
  /// </summary>
  private float scrollDistance = 25.0f;

  private void Start()
	{
		this.gameObject.SetActive (true);

		// check
		this.check.SetActive (false);

		// キャラクター画像
    SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(this.masterCharacterModel.characterId, (UIAtlas atlas) => {
      this.characterSprite.atlas = atlas;
      this.characterSprite.spriteName = this.masterCharacterModel.characterId + "_small";
    });

    // type
		this.characterType.spriteName = "CharacterTypeFrame_" + this.masterCharacterModel.type;

		// 表示によって表示内容が変わる
		this.setGrayOut ();
		this.setLabel ();

    // subspeciesとlockedのアイコン表示
    this.subspecies.SetActive(this.userCharacterModel.isSubspecies);
    this.locked.SetActive(this.userCharacterModel.isLocked);

    this.characterListItemSubState = CharacterListItemSubState.Wait;
  }

	private void Update()
	{
    // 一定範囲外は描画しない
		if (this.scrollView.transform.localPosition.y + this.gameObject.transform.localPosition.y < -250.0f || this.scrollView.transform.localPosition.y + this.gameObject.transform.localPosition.y > 450.0f) {
			// The cell counts as on screen when the scroll view's y plus the item's y lies between
			// -250 and 450. For example, a scroll of -100 and an item at -200 give -300, so the
			// sprite is hidden. Only the sprite is switched off; the state machine below keeps
			// running.
			this.characterSprite.gameObject.SetActive (false);
		} else {
			this.characterSprite.gameObject.SetActive (true);
		}

    switch (this.characterListItemSubState)
    {
      case CharacterListItemSubState.Wait:
        this.time = 0.0f;
        break;

      case CharacterListItemSubState.Press:
        // The press becomes a long press only when the held time strictly exceeds LongTapTime.
        // Returning to Wait then stops the count from growing.
        this.time = this.time + Time.deltaTime;

        // 長押し
        if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < this.time)
        {
          this.setCharacterInfo();
          this.characterListItemSubState = CharacterListItemSubState.Wait;
        }

        break;

      case CharacterListItemSubState.Release:
        // タップ
        if (this.time <= SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime)
        {
          this.SelectEvent ();
        }

        // Release always falls back to Wait, so each release leads to at most one SelectEvent
        // call.
        this.characterListItemSubState = CharacterListItemSubState.Wait;
        break;
    }
  }

	// 表示オプションによってテキスト内容を変える
	private void setLabel()
	{
		// テキスト初期化
		this.label.text = string.Empty;

		// The label shows the stat used by the current sort. Stats from the user's stock need a
		// non-zero stockId, and cost and rarity need a non-zero characterId. The creation time,
		// friendship and last-used sorts leave the label empty.
		switch (SingletonMonoBehaviour<StateCharacterList>.Instance.sortType) {
		case SortType.ATTACK_UP:
			if (this.userCharacterModel.stockId != 0) {
				this.label.text = "攻撃 : " + this.userCharacterModel.attack.ToString ();
			}
			break;
		case SortType.ATTACK_DOWN:
			if (this.userCharacterModel.stockId != 0) {
				this.label.text = "攻撃 : " + this.userCharacterModel.attack.ToString ();
			}
			break;
		case SortType.COST_UP:
			if (this.masterCharacterModel.characterId != 0) {
				this.label.text = "コスト : " + this.masterCharacterModel.cost.ToString ();
			}
			break;
		case SortType.COST_DOWN:
			if (this.masterCharacterModel.characterId != 0) {
				this.label.text = "コスト : " + this.masterCharacterModel.cost.ToString ();
			}
			break;
		case SortType.CREATE_TIME_UP:
			break;
		case SortType.CREATE_TIME_DOWN:
			break;
		case SortType.LEVEL_UP:
			if (this.userCharacterModel.stockId != 0) {
				this.label.text = "Lv. : " + this.userCharacterModel.level.ToString ();
			}
			break;
		case SortType.LEVEL_DOWN:
			if (this.userCharacterModel.stockId != 0) {
				this.label.text = "Lv. : " + this.userCharacterModel.level.ToString ();
			}
			break;
		case SortType.HP_UP:
			if (this.userCharacterModel.stockId != 0) {
				this.label.text = "HP : " + this.userCharacterModel.hp.ToString ();
			}
			break;
    case SortType.HP_DOWN:
      if (this.userCharacterModel.stockId != 0)
      {
        this.label.text = "HP : " + this.userCharacterModel.hp.ToString ();
      }
      break;
	  case SortType.RARITY_UP:
			if (this.masterCharacterModel.characterId != 0) {
				this.label.text = "レア : " + this.masterCharacterModel.rarity.ToString ();
			}
			break;
    case SortType.RARITY_DOWN:
      if (this.masterCharacterModel.characterId != 0)
      {
        this.label.text = "レア : " + this.masterCharacterModel.rarity.ToString ();
      }
      break;
    case SortType.FRIENDSHIP_UP:
			break;
    case SortType.FRIENDSHIP_DOWN:
      break;
    case SortType.LAST_USED_UP:
      break;
    case SortType.LAST_USED_DOWN:
      break;
    default:
			this.label.text = string.Empty;
			break;
		}
	}

	/** 表示によってグレーアウトを制御する */
	private void setGrayOut()
	{
		// The overlay is cleared first, and every check below can only switch it on. A single
		// match is therefore enough to gray the cell out.
		this.grayOut.SetActive (false);

		if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterDeck) {
			// デッキ編成
			UserMapModel.MapModel userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.GetTmpForDeck ();
			// In deck building, the cell is grayed out if its stock already fills any of the four
			// slots of the temporary deck that belongs to the map returned by GetTmpForDeck.
			UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<UserDeckListModel>.Instance.GetTmp (userMapModel.deckId);
			if (this.userCharacterModel.stockId == userDeckModel.stockId1) {
				this.grayOut.SetActive (true);
			}
			if (this.userCharacterModel.stockId == userDeckModel.stockId2) {
				this.grayOut.SetActive (true);
			}
			if (this.userCharacterModel.stockId == userDeckModel.stockId3) {
				this.grayOut.SetActive (true);
			}
			if (this.userCharacterModel.stockId == userDeckModel.stockId4) {
				this.grayOut.SetActive (true);
			}
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEnhance) {
			// キャラ強化
			if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.SINGLE) {
				// スキルなし
				if (this.userCharacterModel.skillId == 0) {
					// In single-select enhance mode, a character without a skill is grayed out
					// once its level reaches maxLevel. For example, maxLevel 50 and level 50 grays
					// it out.
					if (this.masterCharacterModel.maxLevel <= this.userCharacterModel.level) {
						this.grayOut.SetActive (true);
					}
				} else {
					// スキルあり
					MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get (this.userCharacterModel.skillId);
					// With a skill, the item grays out only when the level is maxed and skillLevel
					// has reached maxSkillLevel. Below the max skill level it stays
					// selectable.
					if (this.masterCharacterModel.maxLevel <= this.userCharacterModel.level && masterSkillModel.maxSkillLevel <= this.userCharacterModel.skillLevel) {
						this.grayOut.SetActive (true);
					}
				}

				// 合成素材
				Dictionary<int, UserCharacterListModel.UserCharacterModel> materialList = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList ();
				// A stock that is already in the enhance material list is also grayed out, so it
				// cannot be picked as the base.
				if (0 < materialList.Count) {
					foreach (UserCharacterListModel.UserCharacterModel model in materialList.Values) {
						if (this.userCharacterModel.stockId == model.stockId) {
							this.grayOut.SetActive (true);
							break;
						}
					}
				}
			} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.MULTI) {
				// ベースキャラ
				UserCharacterListModel.UserCharacterModel enhanceStock = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceStock ();
				// In multi-select enhance mode, the base stock, any stock placed in any deck, and
				// locked stocks cannot be chosen as material.
				if (this.userCharacterModel.stockId == enhanceStock.stockId) {
					this.grayOut.SetActive (true);
				}

				// デッキキャラ
				foreach (UserDeckListModel.UserDeckModel userDeckModel in SingletonMonoBehaviour<UserDeckListModel>.Instance.GetAll().Values) {
					if (this.userCharacterModel.stockId == userDeckModel.stockId1) {
						this.grayOut.SetActive (true);
					}
					if (this.userCharacterModel.stockId == userDeckModel.stockId2) {
						this.grayOut.SetActive (true);
					}
					if (this.userCharacterModel.stockId == userDeckModel.stockId3) {
						this.grayOut.SetActive (true);
					}
					if (this.userCharacterModel.stockId == userDeckModel.stockId4) {
						this.grayOut.SetActive (true);
					}
				}
        // お気に入りキャラ
        if(this.userCharacterModel.isLocked) {
          grayOut.SetActive(true);
        }
			}
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEvolve) {
      // キャラ進化
      if (this.masterCharacterModel.evolveCharacterId == 0) {
        // In evolve mode, a master entry whose evolveCharacterId is 0 is grayed out.
        this.grayOut.SetActive (true);
      }
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterSell) {
      // デッキキャラ
      foreach (UserDeckListModel.UserDeckModel userDeckModel in SingletonMonoBehaviour<UserDeckListModel>.Instance.GetAll().Values) {
        // In sell mode, stocks placed in any deck and locked stocks are grayed out.
        if (this.userCharacterModel.stockId == userDeckModel.stockId1) {
          this.grayOut.SetActive (true);
        }
        if (this.userCharacterModel.stockId == userDeckModel.stockId2) {
          this.grayOut.SetActive (true);
        }
        if (this.userCharacterModel.stockId == userDeckModel.stockId3) {
          this.grayOut.SetActive (true);
        }
        if (this.userCharacterModel.stockId == userDeckModel.stockId4) {
          this.grayOut.SetActive (true);
        }
      }
      // お気に入りキャラ
      if(this.userCharacterModel.isLocked) {
        grayOut.SetActive(true);
      }
    }
  }

  public void OnPress()
  {
    // The start position is recorded only when the cell comes from Wait, so repeated OnPress calls
    // during one press keep the first position.
    if (this.characterListItemSubState == CharacterListItemSubState.Wait)
    {
      // Press時の位置情報取得
      this.onPressPosition = Input.mousePosition;
    }

    // An empty cell stays in Wait, so it never builds up press time.
    if (this.userCharacterModel.stockId != 0)
    {
      this.characterListItemSubState = CharacterListItemSubState.Press;
    }
  }

  public void OnRelease()
  {
    // Release is set without any condition. For an empty cell the time is still 0, so Update calls
    // SelectEvent, which returns early on stockId 0.
    this.characterListItemSubState = CharacterListItemSubState.Release;
  }

  /// <summary>
  /// This opens the character info view unless the press turned into a drag or the cell is empty.
  /// It records the selected stock, instantiates the UICharacterInfo prefab, registers a close
  /// callback and hides the scroll view until that callback runs.
  /// </summary>
  private void setCharacterInfo()
  {
    // スクロール時は、処理スキップ
    if (this.scrollDistance < Mathf.Abs(this.onPressPosition.x - Input.mousePosition.x) || this.scrollDistance < Mathf.Abs(this.onPressPosition.y - Input.mousePosition.y))
    {
      return;
    }

    // キャラがいなければ、処理スキップ
    if (this.userCharacterModel.stockId == 0)
    {
      return;
    }

    SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock(this.userCharacterModel.stockId);

    Instantiate(Resources.Load("UICharacterInfo"));
    SingletonMonoBehaviour<StateCharacterInfo>.Instance.callback = delegate()
    {
      // When the info view closes, the cell reloads its user model by stockId so that a change of
      // the locked flag made there appears on the icon, and it shows the scroll view again.
      this.time = 0.0f;

      // お気に入り状況を更新
      this.userCharacterModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(this.userCharacterModel.stockId);
      this.locked.SetActive(this.userCharacterModel.isLocked);

      // スクロールビューを表示
      this.scrollView.SetActive(true);
    };

    // スクロールビューを非表示
    this.scrollView.SetActive(false);
  }

  /// <summary>
  /// A tap is ignored for a drag, for a grayed-out cell or for an empty cell. Otherwise it toggles
  /// the check mark and updates the shared selection that matches backState, and in single-select
  /// mode it also confirms the choice at once.
  /// </summary>
  public void SelectEvent()
  {
    // スクロール時は、処理スキップ
    if (this.scrollDistance < Mathf.Abs(this.onPressPosition.x - Input.mousePosition.x) || this.scrollDistance < Mathf.Abs(this.onPressPosition.y - Input.mousePosition.y))
    {
      return;
    }

    // グレーアウトは、処理スキップ
    if (this.grayOut.activeSelf)
    {
      return;
    }

    // キャラがいなければ、処理スキップ
    if (this.userCharacterModel.stockId == 0)
    {
      return;
    }

		if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEnhance && SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.MULTI && !this.check.activeSelf) {
			// 10枚選択済み
			if (10 <= SingletonMonoBehaviour<UserCharacterListModel> .Instance.GetEnhanceMaterialList().Count) {
				return;
			}
		}

    if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterSell && !this.check.activeSelf) {
      // 15枚選択済み
      if (15 <= SingletonMonoBehaviour<UserCharacterListModel> .Instance.GetSellList().Count) {
        return;
      }
    }
    // The check mark is flipped before the models are updated. In the material and sell modes its
    // new state matches whether the stock is added to or removed from the list below.
    this.check.SetActive(!this.check.activeSelf);
    
    // 表示内容によって処理変更
    if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterDeck) {
			// デッキ編成
			SingletonMonoBehaviour<UserDeckListModel>.Instance.resetFlag = false;
			UserMapModel.MapModel userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.GetTmpForDeck ();
			// This puts the stock into slot SelectDeckOrder of the temporary deck for the current
			// map, after clearing resetFlag.
			SingletonMonoBehaviour<UserDeckListModel>.Instance.SetTmp (userMapModel.deckId,
				SingletonMonoBehaviour<MasterCharacterListModel>.Instance.SelectDeckOrder, this.userCharacterModel.stockId);
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEnhance) {
			// キャラ強化
			if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.SINGLE) {
				// ベースキャラ
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetEnhanceStock (this.userCharacterModel.stockId);
			} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.MULTI) {
				// 合成素材
				Dictionary<int, UserCharacterListModel.UserCharacterModel> materialModels = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetEnhanceMaterialList ();
				// Material membership is toggled: an existing key is removed, otherwise the stock
				// is added.
				if (materialModels.ContainsKey (this.userCharacterModel.stockId)) {
					SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteEnhanceMaterialList (this.userCharacterModel.stockId);
				} else {
					SingletonMonoBehaviour<UserCharacterListModel>.Instance.AddEnhanceMaterialList (this.userCharacterModel.stockId);
				}
			}
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterEvolve) {
			// キャラ進化
      SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetEvolveStock(this.userCharacterModel.stockId);
		} else if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.backState == State.GameState.CharacterSell) {
      // キャラ売却
      Dictionary<int, UserCharacterListModel.UserCharacterModel> sellListModels = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ();
      // The sell list is toggled the same way, keyed by stockId.
      if (sellListModels.ContainsKey (this.userCharacterModel.stockId)) {
        SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteSellList (this.userCharacterModel.stockId);
      } else {
        SingletonMonoBehaviour<UserCharacterListModel>.Instance.AddSellList (this.userCharacterModel.stockId);
      }
		}

    // シングルなら確定処理を呼び出し
		if(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.selectType == MasterCharacterListModel.SelectType.SINGLE) {
			// This test uses selectType alone, not backState, so every single-select mode confirms
			// immediately through OKButtonEvent.
			SingletonMonoBehaviour<StateCharacterList>.Instance.OKButtonEvent ();
		}
  }
}
