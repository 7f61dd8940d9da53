/*
 * Drives the home screen: Start sets up the shared header and footer, picks the first step of a
 * queue of startup dialogs, shows the first deck character and builds the next-goal label. Update
 * then runs two state machines each frame. subState walks through tutorial completion, login
 * bonus, information web view and Finish, parking in Wait while a dialog is open until that
 * dialog's callback moves it on. characterSubState slides the character off screen, loads the next
 * deck slot and slides it back in.
 */
using UnityEngine;

public class StateHome : SingletonMonoBehaviour<StateHome> {
	public enum CharacterSubState {
		Wait,
		Appear,
		Disappear,
		Set
	}
		
	public enum SubState {
		Wait,
		TutorialComplete,
		LoginBonus,
		WebView,
		Finish
	}
		
	#region Serialize fields
	[SerializeField]
	private Animation nisoffAnimation1 = null;
	[SerializeField]
	private Animation nisoffAnimation2 = null;
	[SerializeField]
	private Animation nisoffAnimation3 = null;
	[SerializeField]
	private Animation nisoffAnimation4 = null;
	[SerializeField]
	private UISprite nisoffSprite1 = null;
	[SerializeField]
	private UISprite nisoffSprite2 = null;
	[SerializeField]
	private UISprite nisoffSprite3 = null;
	[SerializeField]
	private UISprite nisoffSprite4 = null;
	[SerializeField]
	private GameObject characterButton = null;
	[SerializeField]
	private UISprite characterSprite = null;
	[SerializeField]
	private UISprite characterCircle = null;
	[SerializeField]
	private GameObject nextAction = null;
	[SerializeField]
	private UILabel nextActionLabel = null;
	#endregion Serialize fields

	/// <summary>
	/// Each value other than Wait is handled once in Update, which then moves to the next step or
	/// to Wait; dialog callbacks set the next value later.
	/// </summary>
	public SubState subState = SubState.Wait;
	public CharacterSubState characterSubState = CharacterSubState.Wait;

	/// <summary>
	/// Deck slot shown, kept in 1..4 by CharacterChangePressEvent.
	/// </summary>
	private int characterOrder = 1;
	/// <summary>
	/// Starts at the 7-second threshold, so the first random animation plays on the first frame
	/// with a nonzero deltaTime.
	/// </summary>
	private float animationTime = 7.0f;
	/// <summary>
	/// Resting local position of the character, recorded in Start; Appear snaps back to it.
	/// </summary>
	private Vector3 characterPosition = new Vector3();
	/// <summary>
	/// While true, the Finish step leaves the web view hidden so the GPS dialog is not covered.
	/// </summary>
	private bool gpsDialogOpen = false;

	/// <summary>
	/// A duplicate returns early here, but neither branch does any further work.
	/// </summary>
	public void Awake() {
		if (this != Instance) {
			return;
		}
	}

	private void Start() {
		SoundManager.Instance.PlaySound("home2");

		// Turns on the header and footer and hides the home button; OnDestroy shows the button
		// again.
		GameController.Instance.setHeaderObject(true);
		GameController.Instance.setFooterObject(true);
		GameController.Instance.setNowLoadingObject(false);
		StateHeader.Instance.SetNameSprite(true);
		StateHeader.Instance.homeButton.SetActive(false);
		StateHeader.Instance.topBarLabel.text = "あなたのおへやだよ";
		StateFooter.Instance.selectArrow.SetActive(false);
		StateFooter.Instance.StopFooterAnimation();

		Garveto.UserCharacterListModel.Instance.ClearSortUserCharacterListModel();
		Garveto.MasterRankingListModel.Instance.IsRankingMap = false;

		// The four sprites start invisible.
		nisoffSprite1.alpha = 0;
		nisoffSprite2.alpha = 0;
		nisoffSprite3.alpha = 0;
		nisoffSprite4.alpha = 0;
		// A freshly finished tutorial gets the completion dialog first; otherwise the queue starts
		// at the login bonus.
		if (Garveto.UserMapModel.Instance.TutorialFinishFlag) {
			subState = SubState.TutorialComplete;
		} else {
			subState = SubState.LoginBonus;
		}

		characterPosition = characterButton.transform.localPosition;
		characterSubState = CharacterSubState.Appear;
		setCharacter(characterOrder);

		setNextAction();

		// The GPS prompt appears only when location is off and the tutorial progress is neither
		// Finish1 nor Finish4. The web view stays hidden until the dialog's callback runs.
		if (!Input.location.isEnabledByUser) {
			if (Garveto.UserMapModel.Instance.Get().tutorialProgress != Garveto.UserMapModel.TutorialProgress.Finish1) {
				if (Garveto.UserMapModel.Instance.Get().tutorialProgress != Garveto.UserMapModel.TutorialProgress.Finish4) {
					StateHomeBar.Instance.webViewObject.SetVisibility(false);
					gpsDialogOpen = true;
					GameObject uiDialog = (GameObject)Instantiate(Resources.Load("UIDialog"));
					StateDialog.Instance.message.text = "端末のGPS設定をONにすると\nおでかけできるせかいが広がるよ！";
					StateDialog.Instance.callback = delegate() {
						gpsDialogOpen = false;
						StateHomeBar.Instance.webViewObject.SetVisibility(true);
					};
				}
			}
		}
	}

	private void Update() {
		setNisoffAnimation();

		// Turns 0.2 degrees per frame, so the speed follows the frame rate.
		characterCircle.gameObject.transform.Rotate(0, 0, 0.2f);

		switch (subState) {
		case SubState.Wait:
			// do nothing.
			break;

		case SubState.TutorialComplete:
			Garveto.UserMapModel.Instance.TutorialFinishFlag = false;
			StateGuide.GuideQueue.Clear();
			if (StateGuide.Instance != null) {
				Destroy(StateGuide.Instance.gameObject);
			}

			// Instantiate runs the prefab's Awake, so the dialog's Instance exists before the
			// callback is assigned. Setting Wait afterwards stops the dialog from being created
			// again on the next frame.
			GameObject dialog = (GameObject)Instantiate(Resources.Load("UIDialogTutorialProgress"));
			StateDialogTutorialProgress.Instance.Play5thComplete();
			StateDialogTutorialProgress.callback = delegate() {
				subState = SubState.LoginBonus;
			};

			subState = SubState.Wait;
			break;

		case SubState.LoginBonus:
			// With no bonus due, the flow falls straight through to WebView on the next frame.
			if (Garveto.UserMapModel.Instance.Get().loginBonusFlag) {
				Instantiate(Resources.Load("UILoginBonus"));
				StateLoginBonus.Instance.callback = delegate() {
					subState = SubState.WebView;
				};

				subState = SubState.Wait;
			} else {
				subState = SubState.WebView;
			}
			break;

		case SubState.WebView:
			setInformationDialog();
			break;

		case SubState.Finish:
			if (!gpsDialogOpen) {
				StateHomeBar.Instance.webViewObject.SetVisibility(true);
			}

			subState = SubState.Wait;
			break;

		default:
			break;
		}

		switch (characterSubState) {
		case CharacterSubState.Wait:
			// do nothing.
			break;

		case CharacterSubState.Set:
			// Waits rather than Appears here; the asset callback in setCharacter switches to
			// Appear only once the atlas is loaded.
			characterSubState = CharacterSubState.Wait;
			setCharacter(characterOrder);
			break;

		case CharacterSubState.Appear:
			// Moves up and to the right by 50 units per frame until y reaches the resting y, then
			// snaps exactly into place. If it already starts at rest, as it does in Start, it
			// finishes in one frame.
			if (characterButton.transform.localPosition.y < characterPosition.y) {
				characterButton.transform.localPosition = new Vector3(
					characterButton.transform.localPosition.x + 50,
					characterButton.transform.localPosition.y + 50,
					0.0f);
			} else {
				characterButton.transform.localPosition = characterPosition;
				characterSubState = CharacterSubState.Wait;
			}
			break;

		case CharacterSubState.Disappear:
			// Moves down and to the left by 50 units per frame until y is at or below -800, then
			// hands over to Set.
			if (-800 < characterButton.transform.localPosition.y) {
				characterButton.transform.localPosition = new Vector3(
					characterButton.transform.localPosition.x - 50,
					characterButton.transform.localPosition.y - 50,
					0.0f);
			} else {
				characterSubState = CharacterSubState.Set;
			}
			break;

		default:
			break;
		}
	}

	private void setNisoffAnimation() {
		animationTime += Time.deltaTime;

		// Every time more than 7 seconds have built up, one of the four animations is chosen at
		// random and the timer restarts from zero.
		if (7 < animationTime) {
			// The integer Range excludes its upper bound, so dice is 1 to 4.
			int dice = UnityEngine.Random.Range(1, 5);
			if (dice == 1) {
				nisoffAnimation1.Play();
			} else if (dice == 2) {
				nisoffAnimation2.Play();
			} else if (dice == 3) {
				nisoffAnimation3.Play();
			} else if (dice == 4) {
				nisoffAnimation4.Play();
			}
			animationTime = 0.0f;
		}
	}

	/// <summary>
	/// Players at Finish1 or Finish4 skip the information page. Other players see it only when the
	/// server's information version is newer than the one stored locally. The stored version is
	/// updated before the dialog opens, so each version is shown once.
	/// </summary>
	private void setInformationDialog() {
		if (Garveto.UserMapModel.Instance.Get().tutorialProgress == Garveto.UserMapModel.TutorialProgress.Finish1) {
			subState = SubState.Finish;
		} else if (Garveto.UserMapModel.Instance.Get().tutorialProgress == Garveto.UserMapModel.TutorialProgress.Finish4) {
			subState = SubState.Finish;
		} else {
			int localInformationVersion = LocalData.Instance.GetInformationVersion();

			if (localInformationVersion < GameController.Instance.InformationVersion) {
				LocalData.Instance.SetInformationVersion(GameController.Instance.InformationVersion);

				GameController.Instance.webViewUrl = "https://news-host.example/lm/webview/information.php";
				Instantiate(Resources.Load("UIDialogWebView"));
				StateDialogWebView.Instance.buttonNumber = 1;
				StateDialogWebView.Instance.message.text = "お知らせ";
				StateDialogWebView.Instance.yesCallback = delegate() {
					subState = SubState.Finish;
				};

				subState = SubState.Wait;
			} else {
				subState = SubState.Finish;
			}
		}
	}

	/// <summary>
	/// Maps order 1 to 4 onto deck stock slots 1 to 4. Any other value leaves characterId at 0.
	/// </summary>
	private void setCharacter(int order) {
		int characterId = 0;
		Garveto.UserDeckListModel.UserDeckModel userDeck = Garveto.UserDeckListModel.Instance.Get(Garveto.UserMapModel.Instance.Get().deckId);
		if (order == 1) {
			Garveto.UserCharacterListModel.UserCharacterModel userCharacter = Garveto.UserCharacterListModel.Instance.Get(userDeck.stockId1);
			characterId = userCharacter.characterId;
		} else if (order == 2) {
			Garveto.UserCharacterListModel.UserCharacterModel userCharacter = Garveto.UserCharacterListModel.Instance.Get(userDeck.stockId2);
			characterId = userCharacter.characterId;
		} else if (order == 3) {
			Garveto.UserCharacterListModel.UserCharacterModel userCharacter = Garveto.UserCharacterListModel.Instance.Get(userDeck.stockId3);
			characterId = userCharacter.characterId;
		} else if (order == 4) {
			Garveto.UserCharacterListModel.UserCharacterModel userCharacter = Garveto.UserCharacterListModel.Instance.Get(userDeck.stockId4);
			characterId = userCharacter.characterId;
		}

		// Clears the sprite so the previous character is not shown while the new atlas downloads.
		characterSprite.spriteName = string.Empty;
		Garveto.AssetDownload.Instance.SetCharacterBig(characterId, (UIAtlas atlas) => {
			characterSprite.atlas = atlas;
			characterSprite.spriteName = characterId + "_big";
			characterSubState = CharacterSubState.Appear;
		});

		Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacter = Garveto.MasterCharacterListModel.Instance.Get(characterId);
		// The circle sprite comes from the character's master type straight away, without waiting
		// for the download.
		characterCircle.spriteName = "CircleType_" + masterCharacter.type;
	}

	/// <summary>
	/// Builds up to two goal lines. For each mission type, it uses the first master mission, in the
	/// order the dictionary yields, whose value is above the player's progress. If the player has
	/// no progress entry for that type, the first master mission of the type is used. For example,
	/// with progress 3 and masters 1 then 5, it shows 5. The panel is hidden when neither type
	/// gives a line.
	/// </summary>
	private void setNextAction() {
		bool flag = false;
		nextActionLabel.text = string.Empty;
		System.Collections.Generic.Dictionary<int, Garveto.UserMissionListModel.UserMissionModel> missions =
			Garveto.UserMissionListModel.Instance.GetAll();
		System.Collections.Generic.Dictionary<int, Garveto.MasterMissionListModel.MasterMissionModel> masterMissions =
			Garveto.MasterMissionListModel.Instance.GetAll();
		foreach (Garveto.MasterMissionListModel.MasterMissionModel masterMission in masterMissions.Values) {
			if (masterMission.missionType == 1) {
				if (missions.ContainsKey(1)) {
					if (missions[1].missionValue < masterMission.missionValue) {
						nextActionLabel.text = "" + masterMission.missionValue + "カ所マスターになろう！";
						flag = true;
						break;
					}
				} else {
					nextActionLabel.text = "" + masterMission.missionValue + "カ所マスターになろう！";
					flag = true;
					break;
				}
			}
		}
		foreach (Garveto.MasterMissionListModel.MasterMissionModel masterMission in masterMissions.Values) {
			if (masterMission.missionType == 2) {
				if (missions.ContainsKey(2)) {
					if (missions[2].missionValue < masterMission.missionValue) {
						// Appended with a leading newline, so if only a type-2 line is found, the
						// label starts with a blank line.
						nextActionLabel.text += "\nなかまを" + masterMission.missionValue + "種あつめよう！";
						flag = true;
						break;
					}
				} else {
					nextActionLabel.text += "\nなかまを" + masterMission.missionValue + "種あつめよう！";
					flag = true;
					break;
				}
			}
		}

		if (!flag) {
			nextAction.SetActive(false);
		}
	}

	#region UI Event
	/// <summary>
	/// Ignored while an animation is running. Otherwise it cycles the slot 1, 2, 3, 4, 1 and starts
	/// the Disappear, Set, Appear sequence.
	/// </summary>
	public void CharacterChangePressEvent() {
		if (characterSubState != CharacterSubState.Wait) {
			return;
		}

		if (characterOrder < 4) {
			characterOrder += 1;
		} else {
			characterOrder = 1;
		}

		characterSubState = CharacterSubState.Disappear;
	}

	public void MissionPressEvent() {
		// The web view is hidden while the mission list is open and shown again from that dialog's
		// callback.
		StateHomeBar.Instance.webViewObject.SetVisibility(false);
		GameObject uiDialogMissionList = (GameObject)Instantiate(Resources.Load("UIDialogMissionList"));
		StateDialogMissionList.Instance.callback = delegate() {
			StateHomeBar.Instance.webViewObject.SetVisibility(true);
		};
	}

	public void MapPressEvent() {
		SoundManager.Instance.PlaySoundEffect("decide");
		// Fades over 0.5 seconds into the Map state.
		FadeManager.Instance.LoadLevel(State.GameState.Map, 0.5f);
	}
	#endregion UI Event

	private void OnDestroy() {
		StateHeader.Instance.homeButton.SetActive(true);
		// Frees assets such as the downloaded character atlases once nothing references them.
		Resources.UnloadUnusedAssets();
	}
}
