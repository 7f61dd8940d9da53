/*
 * Runs the character menu. On entry it sets up the shared music, header and footer, and if a
 * mission reward of the title type is stored, it shows a dialog for it. Each button handler first
 * checks that no fade is running and that onPress is clear, then sets onPress and either loads
 * another scene or opens a dialog. Capacity expansion and the library go through coroutines that
 * post to the game server and pass the reply to Model.ParseResponse, after registering a callback
 * and a resend callback. Their dialog callbacks clear onPress so the menu accepts input again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garveto;

/// <summary>
/// ハウスメニュー.
/// </summary>
public class StateCharacterMenu : SingletonMonoBehaviour<StateCharacterMenu> {
	UserMapModel.MapModel userMapModel;
	/// <summary>
	/// Blocks repeated taps while a scene change, dialog or request started by a button is in
	/// progress. The scene-loading handlers never clear it.
	/// </summary>
	bool onPress;
	/// <summary>
	/// 最初の0フレーム目の時によばれる
	/// </summary>
	public void Awake() {
		if(this != Instance){
			// A duplicate destroys its own object; the menu is not kept across scene loads.
			Destroy(gameObject);
			return;
		}
	}

	void Start () {
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySound("home2");
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(true);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject(true);
		SingletonMonoBehaviour<StateFooter>.Instance.SetCharacterAnimation(true);
		SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.SetActive(true);
		// Moves the footer arrow to x = -129, keeping its current y and z.
		SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition = new Vector3(-129f, 
		                                                                                               SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition.y, 
		                                                                                               SingletonMonoBehaviour<StateFooter>.Instance.selectArrow.transform.localPosition.z);
		SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "キャラクターのメニューだよ";
		userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);
		// A nonzero missionId marks a stored mission reward. Only items of type 6 are shown, by
		// looking up the title whose id is the item's value; other types leave the stored mission
		// untouched.
		if(SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel.missionId != 0) {
			Garveto.MasterItemListModel.MasterItemModel itemModel
					= SingletonMonoBehaviour<MasterItemListModel>.Instance.Get(SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel.itemId);
			if(itemModel.type == 6) {
				MasterTitleListModel.MasterTitleModel title = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(itemModel.value);
				Instantiate(Resources.Load("UIDialogGet"));
				SingletonMonoBehaviour<StateDialogGet>.Instance.message.text = title.description + "\nのしょうごうを手に入れた！";
				SingletonMonoBehaviour<StateDialogGet>.Instance.title.SetActive(true);
				SingletonMonoBehaviour<StateDialogGet>.Instance.titleLabel.text = title.name;
				SingletonMonoBehaviour<StateDialogGet>.Instance.amountLabel.text = string.Empty;
				// Closing the dialog replaces the stored mission with a newly constructed model.
				SingletonMonoBehaviour<StateDialogGet>.Instance.callback = delegate() {
					SingletonMonoBehaviour<MasterMissionListModel>.Instance.stockMasterMissionModel = new MasterMissionListModel.MasterMissionModel();
				};
			}
		}
	}

	void Update () {
	}
	/// <summary>
	/// キャラクターデッキボタンが押されたら読み込まれる
	/// </summary>
	public void CharacterDeckButtonEvent() {
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) return ;
		if (onPress) return;

		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		// Clears the temporary deck's user id before the deck scene opens.
		SingletonMonoBehaviour<UserMapModel>.Instance.userMapTmpDeckModel.userId = 0;
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterDeck, 0.5f);
	}

	/// <summary>
	/// キャラクター強化ボタンが押されたら読み込まれる
	/// </summary>
	public void CharacterEnhanceButtonEvent() {
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) return ;
		if (onPress) return;

		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterEnhance, 0.5f);
	}

	/// <summary>
	/// キャラクター進化ボタンが押されたら読み込まれる
	/// </summary>
	public void CharacterEvolveButtonEvent() {
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) return ;
		if (onPress) return;

		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterEvolve, 0.5f);
	}

	/// <summary>
	/// キャラクター売却ボタンが押されたら読み込まれる
	/// </summary>
	public void CharacterSellButtonEvent() {
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) return ;
		if (onPress) return;

		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterSell, 0.5f);
	}

	public void CharacterExpandButtonEvent() {
		
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) return ;
		if (onPress) return;

		onPress = true;
		// Each expansion adds 5 slots and is refused when that would pass the configured maximum.
		// Example: with a maximum of 100, capacity 95 may grow to 100, but capacity 96 is refused
		// because 101 exceeds it.
		int limit = SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Get("character_capacity_max").value;
		if (limit < userMapModel.characterCapacity + 5) {
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "これ以上なかまの家を拡張できないよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				onPress = false;
			};
			return;
		}
		
		// Paid and free crystals are summed. One crystal is charged per expansion, so the dialog
		// shows the total and the total minus one.
		if (0 < userMapModel.crystal + userMapModel.crystalFree) {
			Instantiate(Resources.Load("UIDialogTransaction"));
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.messageLabel.text = "クリスタルを１つ使って\nなかまの家を拡張する？\n\n" + userMapModel.characterCapacity.ToString() + " → " + (userMapModel.characterCapacity + 5).ToString();
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeCrystal.SetActive(true);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforePoint.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeMarker.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.beforeAmountLabel.text = (userMapModel.crystal + userMapModel.crystalFree).ToString();
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterCrystal.SetActive(true);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterPoint.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterMarker.SetActive(false);
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.afterAmountLabel.text = (userMapModel.crystal + userMapModel.crystalFree - 1).ToString();
			// Yes shows the loading overlay and sends the request; No only clears onPress.
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.yesCallback = delegate() {
				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
				StartCoroutine(connectExpand());
			};
			SingletonMonoBehaviour<StateDialogTransaction>.Instance.noCallback = delegate() {
				onPress = false;
			};
		} else {
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "クリスタルがたりないよ\nおみせで手に入れてね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {											
				onPress = false;
			};
		}
	}

	/// <summary>
	/// The library opens only after the server request completes, so the loading overlay is shown
	/// first.
	/// </summary>
	public void CharacterLibraryButtonEvent() {
		
		if (SingletonMonoBehaviour<FadeManager>.Instance.isFading) return ;
		if (onPress) return;
		
		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(connectLibrary());

	}

	/// <summary>
	/// Posts a character_capacity_save request built by Model and waits for the reply before
	/// registering the callbacks.
	/// </summary>
	IEnumerator connectExpand() {
		WWWForm f = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_capacity_save");
		WWW www = new WWW("https://game-api.example/lm/end_point.php", f);
		yield return www;
		// The callback reads the map model again and takes the new capacity minus 5 as the old
		// value, matching the step shown in the confirmation. The overlay is hidden after the
		// result dialog opens.
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			userMapModel = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "なかまの家を拡張したよ\n\n" + (userMapModel.characterCapacity - 5).ToString() + " → " + userMapModel.characterCapacity.ToString();
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				onPress = false;
			};
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
		};
		// A resend starts this coroutine again, which sends the whole request anew.
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine(connectExpand());
		};
		// Both callbacks are assigned before ParseResponse receives the reply text, so they are in
		// place when the response is handled.
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	/// <summary>
	/// Sends a character_start request. Its callback hides the overlay, opens the library prefab
	/// and clears onPress.
	/// </summary>
	IEnumerator connectLibrary() {
		WWWForm f = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("character_start");
		WWW www = new WWW("https://game-api.example/lm/end_point.php", f);
		yield return www;

		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			Instantiate(Resources.Load("UILibrary"));
			onPress = false;
		};
		
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			StartCoroutine(connectLibrary());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	/// <summary>
	/// Unloads assets no longer referenced once the menu is destroyed.
	/// </summary>
	void OnDestroy() {
		Resources.UnloadUnusedAssets();
	}
}
