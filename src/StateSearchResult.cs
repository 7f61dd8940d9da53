/*
 * Drives the screen that reveals search results one character at a time and then, when there are
 * several, as a grid of up to ten. Update runs a small state machine over SubState: Individual
 * picks the next result by advancing displayCount, IndividualAnimation waits animationTime seconds
 * before revealing rarity and capturing a screenshot, Wait idles until a press moves it on, and
 * List fills the grid. For a character with a skill, the first press opens the sharing panel
 * instead of advancing. Sharing through Twitter or Facebook posts the screenshot, then connect
 * reports the share to the server and shows the new skill in a dialog. onPress and onPressShare
 * block repeated presses, and plugin callbacks are kept in fields so each share attempt replaces
 * the previous subscription and OnDestroy can remove them.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Garveto;
using Prime31;

public class StateSearchResult : SingletonMonoBehaviour<StateSearchResult>
{
	/// <summary>
	/// Name handed to Application.CaptureScreenshot; PressEvent and both share paths look for it
	/// under Application.persistentDataPath, so the two spellings must stay in step.
	/// </summary>
	private const string SHARE_FILE_NAME = "result.png";

	[SerializeField]
	public Animation animations;

	[SerializeField]
	GameObject kirakira;

	[SerializeField]
	GameObject lottery1;

	[SerializeField]
	GameObject rainbow;

	[SerializeField]
	UISprite characterSprite;

	[SerializeField]
	UISprite characterType;

	[SerializeField]
	UISprite characterCircle;

	[SerializeField]
	Animation characterAnimation;

	[SerializeField]
	UILabel nameLabel;

	[SerializeField]
	private GameObject rarity1;

	[SerializeField]
	private GameObject rarity2;

	[SerializeField]
	private GameObject rarity3;

	[SerializeField]
	private GameObject rarity4;

	[SerializeField]
	private GameObject rarity5;

	[SerializeField]
	GameObject newSprite;

	[SerializeField]
	UILabel locationLabel;

	[SerializeField]
	UILabel skillNameLabel;

	[SerializeField]
	UILabel skillTurnLabel;

	[SerializeField]
	UILabel skillLevelLabel;

	[SerializeField]
	UILabel skillDescriptionLabel;

	[SerializeField]
	private GameObject SNS;

	[SerializeField]
	private GameObject FacebookObjects;

	[SerializeField]
	private GameObject lottery10;

	[SerializeField]
	private UISprite characterSprite1;
	[SerializeField]
	private UISprite characterType1;
	[SerializeField]
	private GameObject new1;

	[SerializeField]
	private UISprite characterSprite2;
	[SerializeField]
	private UISprite characterType2;
	[SerializeField]
	private GameObject new2;

	[SerializeField]
	private UISprite characterSprite3;
	[SerializeField]
	private UISprite characterType3;
	[SerializeField]
	private GameObject new3;

	[SerializeField]
	private UISprite characterSprite4;
	[SerializeField]
	private UISprite characterType4;
	[SerializeField]
	private GameObject new4;

	[SerializeField]
	private UISprite characterSprite5;
	[SerializeField]
	private UISprite characterType5;
	[SerializeField]
	private GameObject new5;

	[SerializeField]
	private UISprite characterSprite6;
	[SerializeField]
	private UISprite characterType6;
	[SerializeField]
	private GameObject new6;

	[SerializeField]
	private UISprite characterSprite7;
	[SerializeField]
	private UISprite characterType7;
	[SerializeField]
	private GameObject new7;

	[SerializeField]
	private UISprite characterSprite8;
	[SerializeField]
	private UISprite characterType8;
	[SerializeField]
	private GameObject new8;

	[SerializeField]
	private UISprite characterSprite9;
	[SerializeField]
	private UISprite characterType9;
	[SerializeField]
	private GameObject new9;

	[SerializeField]
	private UISprite characterSprite10;
	[SerializeField]
	private UISprite characterType10;
	[SerializeField]
	private GameObject new10;

	/// <summary>
	/// Public and serialized, so it starts at Individual (the enum's first value) unless the scene
	/// assigns another value; Update reads it every frame and the press handlers and server
	/// callback write it.
	/// </summary>
	public StateSearchResult.SubState subState;
	/// <summary>
	/// Results fetched once in Start; both the one-by-one reveal and the grid walk its Values in
	/// enumeration order, and its Count decides whether a press moves on, shows the grid or leaves
	/// the scene.
	/// </summary>
	private Dictionary<int, UserCharacterListModel.UserCharacterModel> userCharacterListModel;
	/// <summary>
	/// The character currently on screen; set by setCharacter, read after the reveal animation, and
	/// replaced in connect's callback by the stock model reloaded after the share.
	/// </summary>
	private UserCharacterListModel.UserCharacterModel userCharacterStockModel;
	/// <summary>
	/// Number of results revealed so far, 1-based after each Individual pass; comparing it with the
	/// result count decides what a press does next.
	/// </summary>
	private int displayCount = 0;
	/// <summary>
	/// Seconds the reveal animation runs before rarity, the new badge and the screenshot appear.
	/// </summary>
	private float animationTime = 3f;
	private float time;

	/// <summary>
	/// True while the shown character has a skill that has not yet opened the sharing panel;
	/// setSkill sets it and the first press clears it.
	/// </summary>
	private bool skillChangeFlag = false;
	/// <summary>
	/// Blocks PressEvent from acting twice; cleared when a new reveal starts and when
	/// SearchResultSkillChangeEnd closes the sharing panel.
	/// </summary>
	private bool onPress;
	/// <summary>
	/// Blocks a second share or cancel while one is in progress; cleared when a reveal starts or
	/// when an error dialog's callback runs.
	/// </summary>
	private bool onPressShare;

	/// <summary>
	/// Text posted with the screenshot, rebuilt by setCharacter for each revealed character.
	/// </summary>
	private string postSNSMessage = string.Empty;

	// プラグインのイベントに登録したコールバック
	private System.Action<string> twitterLoginSucceeded;
	private System.Action<string> twitterLoginFailed;
	private System.Action<object> twitterRequestDidFinish;
	private System.Action<string> twitterRequestDidFail;
	private System.Action facebookPreLoginSucceeded;
	private System.Action<P31Error> facebookLoginFailed;

	/// <summary>
	/// Only the first instance survives; it is not kept across scene loads. Any later copy
	/// destroys its own object.
	/// </summary>
	public void Awake()
	{
		if (this != SingletonMonoBehaviour<StateSearchResult>.Instance) {
			Destroy (gameObject);
			return;
		}
	}

	/// <summary>
	/// Silences sound and hides the shared header, footer and loading overlay before the reveal
	/// begins, and loads the results the rest of the class walks through.
	/// </summary>
	void Start ()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
		SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
		SingletonMonoBehaviour<GameController>.Instance.setFooterObject (false);
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (false);

		this.userCharacterListModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSearchResultList();

		// The rainbow stays hidden when the search's stock cost type is 1; the List state turns it
		// on regardless.
		this.rainbow.SetActive (!(SingletonMonoBehaviour<MasterSearchListModel>.Instance.GetStock().costType == 1));
		this.lottery10.SetActive (false);

		// Facebook controls are shown only when GameController permits Facebook.
		this.FacebookObjects.SetActive (SingletonMonoBehaviour<GameController>.Instance.IsArrowrdFacebook);
	}

	void Update ()
	{
		// Spins the type circle 0.5 degrees per frame, so its speed follows the frame rate.
		characterCircle.gameObject.transform.Rotate(0, 0, 0.5f);

		switch (this.subState) {
		// Each pass reveals the next result: with three results, the first pass raises
		// displayCount to 1 and shows the first entry, a later pass raises it to 2 and shows the
		// second, and so on.
		case StateSearchResult.SubState.Individual:
			this.kirakira.SetActive (true);

			this.onPress = false;
			this.onPressShare = false;

			// Incremented before the search, so the counter already holds the 1-based position of
			// the entry being revealed.
			this.displayCount ++;
			int index = 1;
			// Walks the values in order, counting positions from 1, until it reaches the one
			// matching displayCount, then starts its animation and leaves Update so this frame
			// does nothing else.
			foreach (UserCharacterListModel.UserCharacterModel userCharacterModel in this.userCharacterListModel.Values) {
				if (index == this.displayCount) {
					this.setCharacter (userCharacterModel);
					SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("search_result");
					this.characterAnimation.PlayQueued("SearchResultCharacter", QueueMode.PlayNow);
					this.time = 0.0f;
					this.subState = StateSearchResult.SubState.IndividualAnimation;
					return;
				}
				index++;
			}
			// Reached only when displayCount is past the last entry, including when the list is
			// empty, so the grid takes over.
			this.subState = StateSearchResult.SubState.List;
			break;
		// Accumulates frame time; once it passes animationTime the reveal is completed exactly
		// once, because the state then moves to Wait.
		case StateSearchResult.SubState.IndividualAnimation:
			this.time += Time.deltaTime;

			if (this.animationTime < this.time) {
				this.kirakira.SetActive (false);
				// The new badge and the stars stay hidden during the animation and appear only
				// here, after setCharacter hid them.
				this.newSprite.SetActive (this.userCharacterStockModel.isNew);

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (this.userCharacterStockModel.characterId);

				this.setRarity (masterCharacterModel);

				this.characterAnimation.PlayQueued("MonsterIdle", QueueMode.PlayNow);
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySound ("search_result_after");
				// The screenshot is taken after rarity and the badge are showing, so the shared
				// image contains them; PressEvent refuses to act until this file exists.
				Application.CaptureScreenshot (SHARE_FILE_NAME);
				this.subState = StateSearchResult.SubState.Wait;
			}
			break;
		// Stays in this state, so the grid is cleared and filled again on every frame until the
		// scene changes.
		case StateSearchResult.SubState.List:
			this.rainbow.SetActive (true);
			this.lottery1.SetActive (false);
			this.lottery10.SetActive (true);
			this.serCharacterList ();

			break;
		case StateSearchResult.SubState.Wait:

			break;
		}
	}

	/// <summary>
	/// Loads one result into the large display: big sprite, name, area, type icons, skill labels
	/// and the share message; rarity stars and the new badge are hidden here and revealed later by
	/// Update.
	/// </summary>
	private void setCharacter (UserCharacterListModel.UserCharacterModel userCharacterModel)
	{
		userCharacterStockModel = userCharacterModel;

		// Clears the old image first so nothing stale shows while the big atlas downloads; the
		// callback then assigns the atlas and the "<characterId>_big" sprite.
		characterSprite.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
			characterSprite.atlas = atlas;
			characterSprite.spriteName = userCharacterModel.characterId + "_big";
		});

		MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (userCharacterModel.characterId);
		nameLabel.text = masterCharacterModel.name;

		// All five stars are hidden here; setRarity only turns stars on, so without this reset a
		// lower-rarity character would keep the previous one's stars.
		this.rarity1.SetActive (false);
		this.rarity2.SetActive (false);
		this.rarity3.SetActive (false);
		this.rarity4.SetActive (false);
		this.rarity5.SetActive (false);

		MasterAreaListModel.MasterAreaModel masterAreaModel = SingletonMonoBehaviour<MasterAreaListModel>.Instance.Get(masterCharacterModel.areaId);
		locationLabel.text = masterAreaModel.name;

		// The sharing panel is enabled only for characters with a skill, matching the case in
		// which setSkill sets skillChangeFlag.
		this.SNS.SetActive(0 != userCharacterModel.skillId);
		// Parks the panel at x = -1000 until SkillChangeCenter brings it to x = 0; y is kept and z
		// is forced to 1.
		this.SNS.transform.localPosition = new Vector3 (-1000.0f, this.SNS.transform.localPosition.y, 1);

		newSprite.SetActive (false);

		characterType.spriteName = "TypeIcon_" + masterCharacterModel.type;
		characterCircle.spriteName = "CircleType_" + masterCharacterModel.type;

		this.setSkill (userCharacterModel);

		// Joins the character name, the current time formatted as month, day, hour and minute, and
		// fixed trailing text.
		this.postSNSMessage = masterCharacterModel.name + "GET! " + TimeUtil.UnixTimeToDateTime(TimeUtil.GetUnixTimeNow()).ToString("M月d日 HH:mm") + " #ひとせか\nもうひとつのせかい\n【Android】 https://goo.gl/m13xX2\n【iOS】 https://goo.gl/fnN4oO";
	}

	/// <summary>
	/// Fills the skill labels and sets skillChangeFlag; a skillId of 0 means no skill, so the other
	/// labels are blanked and the flag stays false.
	/// </summary>
	private void setSkill(UserCharacterListModel.UserCharacterModel userCharacterModel)
	{
		this.skillChangeFlag = false;

		int skillId = userCharacterModel.skillId;
		if (0 != skillId) {
			this.skillChangeFlag = true;

			MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get (skillId);

			skillNameLabel.text = masterSkillModel.name;
			skillTurnLabel.text = "ターン : " + masterSkillModel.turn;
			skillLevelLabel.text = "スキルLv. " + userCharacterModel.skillLevel;
			skillDescriptionLabel.text = masterSkillModel.description;
		} else {
			skillNameLabel.text = "スキルなし";
			skillTurnLabel.text = string.Empty;
			skillLevelLabel.text = string.Empty;
			skillDescriptionLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Stars are cumulative: a rarity of 3 turns on rarity1 to rarity3, a rarity of 0 or less turns
	/// none on, and anything above 5 shows all five.
	/// </summary>
	private void setRarity(MasterCharacterListModel.MasterCharacterModel masterCharacterModel)
	{
		if (1 <= masterCharacterModel.rarity) {
			this.rarity1.SetActive (true);
		}
		if (2 <= masterCharacterModel.rarity) {
			this.rarity2.SetActive (true);
		}
		if (3 <= masterCharacterModel.rarity) {
			this.rarity3.SetActive (true);
		}
		if (4 <= masterCharacterModel.rarity) {
			this.rarity4.SetActive (true);
		}
		if (5 <= masterCharacterModel.rarity) {
			this.rarity5.SetActive (true);
		}
	}

	/// <summary>
	/// Fills the ten-slot grid from the result list; every slot is cleared first so slots beyond
	/// the number of results stay empty, and results past the tenth are not shown.
	/// </summary>
	private void serCharacterList ()
	{
		//初期化
		this.characterSprite1.spriteName = string.Empty;
		this.characterType1.spriteName = string.Empty;
		this.characterSprite2.spriteName = string.Empty;
		this.characterType2.spriteName = string.Empty;
		this.characterSprite3.spriteName = string.Empty;
		this.characterType3.spriteName = string.Empty;
		this.characterSprite4.spriteName = string.Empty;
		this.characterType4.spriteName = string.Empty;
		this.characterSprite5.spriteName = string.Empty;
		this.characterType5.spriteName = string.Empty;
		this.characterSprite6.spriteName = string.Empty;
		this.characterType6.spriteName = string.Empty;
		this.characterSprite7.spriteName = string.Empty;
		this.characterType7.spriteName = string.Empty;
		this.characterSprite8.spriteName = string.Empty;
		this.characterType8.spriteName = string.Empty;
		this.characterSprite9.spriteName = string.Empty;
		this.characterType9.spriteName = string.Empty;
		this.characterSprite10.spriteName = string.Empty;
		this.characterType10.spriteName = string.Empty;

		this.new1.SetActive (false);
		this.new2.SetActive (false);
		this.new3.SetActive (false);
		this.new4.SetActive (false);
		this.new5.SetActive (false);
		this.new6.SetActive (false);
		this.new7.SetActive (false);
		this.new8.SetActive (false);
		this.new9.SetActive (false);
		this.new10.SetActive (false);

		// Each slot starts its own small-image download and sets the callback that assigns its
		// atlas and "<characterId>_small"; the type frame and new badge are set at once from
		// master data.
		int index = 1;
		foreach (UserCharacterListModel.UserCharacterModel userCharacterModel in this.userCharacterListModel.Values) {
			if (index == 1) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite1.atlas = atlas;
					this.characterSprite1.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new1.SetActive (userCharacterModel.isNew);
			}
			if (index == 2) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite2.atlas = atlas;
					this.characterSprite2.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new2.SetActive (userCharacterModel.isNew);
			}
			if (index == 3) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite3.atlas = atlas;
					this.characterSprite3.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new3.SetActive (userCharacterModel.isNew);
			}
			if (index == 4) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite4.atlas = atlas;
					this.characterSprite4.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new4.SetActive (userCharacterModel.isNew);
			}
			if (index == 5) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite5.atlas = atlas;
					this.characterSprite5.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType5.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new5.SetActive (userCharacterModel.isNew);
			}
			if (index == 6) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite6.atlas = atlas;
					this.characterSprite6.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType6.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new6.SetActive (userCharacterModel.isNew);
			}
			if (index == 7) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite7.atlas = atlas;
					this.characterSprite7.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType7.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new7.SetActive (userCharacterModel.isNew);
			}
			if (index == 8) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite8.atlas = atlas;
					this.characterSprite8.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType8.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new8.SetActive (userCharacterModel.isNew);
			}
			if (index == 9) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite9.atlas = atlas;
					this.characterSprite9.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType9.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new9.SetActive (userCharacterModel.isNew);
			}
			if (index == 10) {
				SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (userCharacterModel.characterId, delegate(UIAtlas atlas) { 
					this.characterSprite10.atlas = atlas;
					this.characterSprite10.spriteName = userCharacterModel.characterId + "_small";
				});

				MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel.characterId);
				this.characterType10.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
				this.new10.SetActive (userCharacterModel.isNew);
			}
			index++;
		}
	}

	/// <summary>
	/// Advances the reveal after it settles: ignored while the animation runs, before the
	/// screenshot file exists, or while a previous press is still pending.
	/// </summary>
	public void PressEvent()
	{
		if(this.subState == StateSearchResult.SubState.IndividualAnimation)
		{
			return;
		}

		string sdpath = Application.persistentDataPath + "/" + SHARE_FILE_NAME;

		if(false == System.IO.File.Exists (sdpath))
		{
			return;
		}

		if(true == this.onPress)
		{
			return;
		}

		this.onPress = true;

		// For a character with a skill, the first press plays the sharing panel's opening
		// animation instead of advancing; onPress stays set until SearchResultSkillChangeEnd
		// clears it, so the next press then advances.
		if(true == this.skillChangeFlag)
		{
			this.skillChangeFlag = false;

			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("notification");

			animations.PlayQueued("SearchResultSkillChangeStart", QueueMode.PlayNow);
		}
		else
		{
			// With three results and displayCount at 2 the next one is revealed; at 3 the grid is
			// shown; with a single result the results are cleared and the game returns to the
			// Search scene.
			if(this.displayCount < this.userCharacterListModel.Count)
			{
				this.subState = StateSearchResult.SubState.Individual;
			}
			else if(1 < this.userCharacterListModel.Count)
			{
				this.subState = StateSearchResult.SubState.List;
			}
			else
			{
				// Clearing the stored results before leaving means the next search result screen
				// does not show this batch again.
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterSearchResultListModel = new Dictionary<int, UserCharacterListModel.UserCharacterModel>();

				if(!SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Search, 0.5f))
				{
					return;
				}
			}
		}
	}

	/// <summary>
	/// Leaves the grid: clears the stored results and fades back to the Search scene without
	/// further checks.
	/// </summary>
	public void ListOKPressEvent()
	{
		SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterSearchResultListModel = new Dictionary<int, UserCharacterListModel.UserCharacterModel>();

		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Search, 0.5f);
	}

	/// <summary>
	/// Moves the sharing panel to x = 0; it is the counterpart to the x = -1000 position set in
	/// setCharacter.
	/// </summary>
	public void SkillChangeCenter()
	{
		this.SNS.transform.localPosition = new Vector3 (0.0f, this.SNS.transform.localPosition.y, 1);
	}

	/// <summary>
	/// Closes the sharing panel once; onPressShare stays set, so share buttons do nothing until a
	/// new reveal resets it.
	/// </summary>
	public void SkillCancelEvent()
	{
		if(true == this.onPressShare)
		{
			return;
		}

		this.onPressShare = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("cancel");

		this.SearchResultSkillChangeEnd ();
	}

	/// <summary>
	/// Plays the closing animation and clears onPress so PressEvent can advance again.
	/// </summary>
	public void SearchResultSkillChangeEnd()
	{
		animations.PlayQueued("SearchResultSkillChangeEnd", QueueMode.PlayNow);
		this.onPress = false;
	}

	/// <summary>
	/// Starts a Twitter share of the screenshot: each handler is unsubscribed before it is
	/// replaced, so repeated attempts never leave more than one of each registered, and the login
	/// dialog then drives the rest through the plugin events.
	/// </summary>
	public void TwitterPressEvent()
	{
		if(this.subState == StateSearchResult.SubState.IndividualAnimation)
		{
			return;
		}

		if(true == this.onPressShare)
		{
			return;
		}

		this.onPressShare = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

		string pathToImage = Application.persistentDataPath + "/" + SHARE_FILE_NAME;

		TwitterManager.loginSucceededEvent -= twitterLoginSucceeded;
		// After login, posts the message with the screenshot bytes when the file exists, otherwise
		// posts the text alone.
		twitterLoginSucceeded = (result) =>
		{
			if(!File.Exists(pathToImage))
			{
				TwitterAndroid.postStatusUpdate(this.postSNSMessage);
			}
			else
			{
				byte[] screenShot = File.ReadAllBytes(pathToImage);

				TwitterAndroid.postStatusUpdate(this.postSNSMessage, screenShot);
			}
		};

		TwitterManager.loginFailedEvent -= twitterLoginFailed;
		twitterLoginFailed = (result) =>
		{
			Instantiate(Resources.Load("UIDialog"));

			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "ログインに失敗したよ\n端末のTwitter設定を確認してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				this.onPressShare = false;
			};
		};

		TwitterManager.requestDidFinishEvent -= twitterRequestDidFinish;
		// After a successful post the screenshot is deleted, the loading overlay shown and the
		// share reported to the server; a NullReferenceException from starting the coroutine is
		// caught and ignored.
		twitterRequestDidFinish = (result) =>
		{
			if(true == File.Exists(pathToImage))
			{
				File.Delete(pathToImage);
			}

			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

			try
			{
				StartCoroutine( connect() );
			}
			catch(System.NullReferenceException)
			{
			}
		};

		TwitterManager.requestDidFailEvent -= twitterRequestDidFail;
		// Shows the failure dialog only when no skill change dialog is present; its callback
		// reopens sharing by clearing onPressShare.
		twitterRequestDidFail = (result) =>
		{
			if(null == SingletonMonoBehaviour<StateDialogSkillChange>.Instance)
			{
				Instantiate(Resources.Load("UIDialog"));

				SingletonMonoBehaviour<StateDialog>.Instance.message.text = "投稿に失敗したよ\n端末のTwitter設定を確認してね";
				SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
					this.onPressShare = false;
				};
			}
		};

		TwitterManager.loginSucceededEvent += twitterLoginSucceeded;
		TwitterManager.loginFailedEvent += twitterLoginFailed;
		TwitterManager.requestDidFinishEvent += twitterRequestDidFinish;
		TwitterManager.requestDidFailEvent += twitterRequestDidFail;
		// Called only after all four handlers are attached, so the plugin's first event already
		// has a listener.
		TwitterAndroid.showLoginDialog(false);
	}

	/// <summary>
	/// Starts a Facebook share with the same guards as TwitterPressEvent; the work runs as a
	/// coroutine so it can wait for the screenshot file.
	/// </summary>
	public void FacebookPressEvent()
	{
		if(this.subState == StateSearchResult.SubState.IndividualAnimation)
		{
			return;
		}

		if(true == this.onPressShare)
		{
			return;
		}

		this.onPressShare = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");

		StartCoroutine (shareImageToFaceBook ());
	}

	/// <summary>
	/// Waits for the end of the frame, shows the loading overlay and polls once per frame until the
	/// screenshot exists, then reads it and logs in with publish permission; the posting happens in
	/// the pre-login handler.
	/// </summary>
	IEnumerator shareImageToFaceBook()
	{
		yield return new WaitForEndOfFrame ();

		string pathToImage = Application.persistentDataPath + "/" + SHARE_FILE_NAME;

		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

		// Yields every frame for as long as the file is missing; nothing here stops the wait.
		while(!File.Exists( pathToImage ))
		{
			yield return 0;
		}
		byte[] screenShot = File.ReadAllBytes( pathToImage );

		// As in the Twitter path, the previous handler is removed before the new one is stored, so
		// only one stays subscribed.
		FacebookManager.preLoginSucceededEvent -= facebookPreLoginSucceeded;
		facebookPreLoginSucceeded = delegate() {
			Facebook.instance.postImage( screenShot, this.postSNSMessage, delegate( string text, object completionHandler ) {
				// A non-null text from postImage is treated as failure: the overlay is hidden and
				// a dialog offers another try; otherwise the screenshot is deleted and the share
				// is reported through connect.
				if(text != null)
				{
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
					Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "投稿に失敗したよ\nFacebookの設定を確認してね";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
						this.onPressShare = false;
					};
					return;
				}
				// 画像を削除
				if(true == File.Exists(pathToImage))
				{
					File.Delete(pathToImage);
				}

				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

				try
				{
					StartCoroutine( connect() );
				}
				catch(System.NullReferenceException)
				{
				}
			} );
		};

		FacebookManager.loginFailedEvent -= facebookLoginFailed;
		// On login failure the overlay is hidden and the dialog's callback clears onPressShare so
		// the user can try again.
		facebookLoginFailed = delegate(P31Error error) {
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);

			Instantiate(Resources.Load("UIDialog"));

			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "ログインに失敗したよ\nFacebookの設定を確認してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				this.onPressShare = false;
			};
		};
		FacebookManager.preLoginSucceededEvent += facebookPreLoginSucceeded;
		FacebookManager.loginFailedEvent += facebookLoginFailed;
		string[] permissions = new string[1] { "publish_actions" };
		FacebookAndroid.loginWithPublishPermissions( permissions );
	}

	/// <summary>
	/// Reports a completed share for the current stock to the server; on success it reloads that
	/// stock, shows its new skill in a dialog and updates the labels here.
	/// </summary>
	private IEnumerator connect()
	{
		// The form is built for the "search_share" action and carries the stock id, passed through
		// the Model's EncryptRJ256.
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("search_share");
		wwwForm.AddField("stock_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256( this.userCharacterStockModel.stockId.ToString() ));

		WWW www = new WWW("https://game.example/lm/end_point.php", wwwForm);

		// Suspends the coroutine until the request has finished.
		yield return www;

		// Both callbacks are stored on the Model before ParseResponse handles the reply, so they
		// are ready when the response is processed.
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			// Reloads the stock after the share so the dialog and labels show its current skill;
			// the dialog always reports level 1 out of the skill's maxSkillLevel.
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock (this.userCharacterStockModel.stockId);
			this.userCharacterStockModel = SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetStock ();

			Instantiate(Resources.Load("UIDialogSkillChange"));
			SingletonMonoBehaviour<StateDialogSkillChange>.Instance.characterId = this.userCharacterStockModel.characterId;
			MasterSkillListModel.MasterSkillModel afterMasterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get (this.userCharacterStockModel.skillId);
			SingletonMonoBehaviour<StateDialogSkillChange>.Instance.afterSkillNameLabel.text = afterMasterSkillModel.name;
			SingletonMonoBehaviour<StateDialogSkillChange>.Instance.afterSkillLevelLabel.text = "Lv. 1 / " + afterMasterSkillModel.maxSkillLevel;
			SingletonMonoBehaviour<StateDialogSkillChange>.Instance.afterSkillTurnLabel.text = "ターン : " + afterMasterSkillModel.turn;
			SingletonMonoBehaviour<StateDialogSkillChange>.Instance.afterSkillDescriptionLabel.text = afterMasterSkillModel.description;
			// Closing the dialog advances exactly as a plain press in PressEvent does: next
			// reveal, then grid, or back to Search for a single result.
			SingletonMonoBehaviour<StateDialogSkillChange>.Instance.callback = delegate() {
				if(this.displayCount < this.userCharacterListModel.Count)
				{
					this.subState = StateSearchResult.SubState.Individual;
				}
				else if(1 < this.userCharacterListModel.Count)
				{
					this.subState = StateSearchResult.SubState.List;
				}
				else
				{
					SingletonMonoBehaviour<UserCharacterListModel>.Instance.userCharacterSearchResultListModel = new Dictionary<int, UserCharacterListModel.UserCharacterModel>();

					if(!SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Search, 0.5f))
					{
						return;
					}
				}
			};

			// Refreshing the labels also sets skillChangeFlag again when the new stock has a
			// skill.
			this.setSkill (this.userCharacterStockModel);

			// Hiding the panel removes the share buttons for this character.
			this.SNS.SetActive (false);

			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
		};

		// Lets the Model retry by running the whole request again with the same stock id.
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			this.StartCoroutine(this.connect());
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse( www.text );
	}

	/// <summary>
	/// Removes every plugin handler this screen may have registered, since the plugin events would
	/// otherwise still hold them after the screen is gone.
	/// </summary>
	void OnDestroy ()
	{
		Resources.UnloadUnusedAssets ();
		TwitterManager.loginSucceededEvent -= twitterLoginSucceeded;
		TwitterManager.loginFailedEvent -= twitterLoginFailed;
		TwitterManager.requestDidFinishEvent -= twitterRequestDidFinish;
		TwitterManager.requestDidFailEvent -= twitterRequestDidFail;
		FacebookManager.preLoginSucceededEvent -= facebookPreLoginSucceeded;
		FacebookManager.loginFailedEvent -= facebookLoginFailed;
	}

	/// <summary>
	/// Individual chooses the next result, IndividualAnimation plays its reveal, List shows the
	/// grid, and Wait idles until a press or the skill dialog changes the state.
	/// </summary>
	public enum SubState {
		Individual,
		IndividualAnimation,
		List,
		Wait
	}
}
