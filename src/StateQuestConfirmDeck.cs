/*
 * Runs the popup that confirms which team goes on a quest: the player cycles through five teams,
 * sees the chosen team's totals, and sends the quest start request. Start fills the titles and the
 * new badge from the stocked master models, then setSelectDeck and setDeck draw the team whose id
 * is held in userMapModel.deckId; swipes in Update and the arrow handlers change that id and
 * redraw. OkButtonEvent runs a fixed chain of checks, most of which end in a dialog whose callback
 * clears onButtonPress, and only when every check passes does it take the tutorial path or reach
 * checkLocationFake. Those start one of the connect coroutines, which post the form, register
 * success and resend callbacks on Model, and hand the response to Model.ParseResponse.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using Garveto;
using MiniJSON;

public class StateQuestConfirmDeck : SingletonMonoBehaviour<StateQuestConfirmDeck> 
{
	/// <summary>
	/// Played with "PopupEnd" whenever the popup closes, after a successful start, on the
	/// full-capacity redirect, or on the subspecies back path.
	/// </summary>
	[SerializeField]
	public	Animation	animations;
	
	/// <summary>
	/// Its text gets "の" appended after the location or travel location name, so it reads as a
	/// prefix to questName.
	/// </summary>
	[SerializeField]
	public	UILabel	locationName;

	[SerializeField]
	public	UILabel	questName;

	/// <summary>
	/// Badge that Start shows only for a quest with no user record. It is hidden for ranking, combo
	/// challenge, subspecies and travel quests.
	/// </summary>
	[SerializeField]
	public	GameObject	newSprite;
	
	[SerializeField]
	private	UILabel	hpLabel;
	
	[SerializeField]
	private	UILabel	costLabel;

	[SerializeField]
	private	UILabel	timeLabel;

	[SerializeField]
	private	UILabel	healLabel;

	/// <summary>
	/// hiLabel through seiLabel, in the order declared, show the summed attack of the team's
	/// characters whose master type is 1 through 6; setDeck fills them.
	/// </summary>
	[SerializeField]
	private	UILabel	hiLabel;
	
	[SerializeField]
	private	UILabel	mizuLabel;

	[SerializeField]
	private	UILabel	kusaLabel;

	[SerializeField]
	private	UILabel	kaminariLabel;

	[SerializeField]
	private	UILabel	yamiLabel;

	[SerializeField]
	private	UILabel	seiLabel;

	/// <summary>
	/// Its Animation component doubles as a lock: while a slide clip plays, LeftButtonEvent and
	/// RightButtonEvent return early, so a fast swipe cannot skip a deck.
	/// </summary>
	[SerializeField]
	private	GameObject	deck;
	
	[SerializeField]
	private	UILabel	deckLabel;

	/// <summary>
	/// Marker moved along x by setSelectDeck to show which of the five teams is current.
	/// </summary>
	[SerializeField]
	private	GameObject	selectDeck;

	/// <summary>
	/// characterSprite1 to 4, with the type frames and skill labels below, map one to one onto
	/// stockId1 to stockId4 of the current deck.
	/// </summary>
	[SerializeField]
	private	UISprite	characterSprite1;

	[SerializeField]
	private	UISprite	characterSprite2;

	[SerializeField]
	private	UISprite	characterSprite3;

	[SerializeField]
	private	UISprite	characterSprite4;

	[SerializeField]
	private	UISprite	characterTypeSprite1;

	[SerializeField]
	private	UISprite	characterTypeSprite2;

	[SerializeField]
	private	UISprite	characterTypeSprite3;

	[SerializeField]
	private	UISprite	characterTypeSprite4;

	/// <summary>
	/// Each shows the skill turn count minus the character's skill level, or "-" when the character
	/// has no skill.
	/// </summary>
	[SerializeField]
	private	UILabel	skillCountLabel1;

	[SerializeField]
	private	UILabel	skillCountLabel2;

	[SerializeField]
	private	UILabel	skillCountLabel3;

	[SerializeField]
	private	UILabel	skillCountLabel4;

	/// <summary>
	/// During the tutorial its child widgets' depths are raised by the guide callback and later
	/// reset in OkButtonEvent.
	/// </summary>
	[SerializeField]
	private	GameObject	OKButton;
	
	[SerializeField]
	private	GameObject	backButton;
	
	/// <summary>
	/// Cached once in Start. Its deckId is the single source of the selected team for drawing, for
	/// setCharacterInfo and for every request form.
	/// </summary>
	private	UserMapModel.MapModel	userMapModel;
	
	/// <summary>
	/// Not used for any lookup here. BackButtonEvent hands it to the StateQuestConfirm popup it
	/// opens.
	/// </summary>
	public	int	characterId;
	/// <summary>
	/// Seconds that time must exceed before Update opens the character info popup.
	/// </summary>
	private	float	longTapTime = 2.0f;
	private	float	time;
	/// <summary>
	/// Screen pixels of horizontal travel between press and release needed to count as a swipe.
	/// </summary>
	private	float	slideDistance = 50;
	private	bool	onPress;
	private	bool	longTap;
	/// <summary>
	/// True while the mouse button or touch is held; it makes Update record positionX only on the
	/// frame the press begins.
	/// </summary>
	private	bool	touchFlag;
	private	float	positionX;
	/// <summary>
	/// Double-tap guard for the OK button. It stays true from the first tap until a dialog callback
	/// clears it, or until the scene changes.
	/// </summary>
	private	bool	onButtonPress;
	private	static	StateDialog.Callback	rp;
	private	static	StateDialog.Callback	rq;
	
	/// <summary>
	/// Keeps a single live popup. A second copy destroys its own GameObject at once, before Start
	/// can run on it.
	/// </summary>
	public void Awake()
	{
		if (this != SingletonMonoBehaviour<StateQuestConfirmDeck>.Instance)
		{
			Destroy(gameObject);
			return;
		}
	}
	
	/// <summary>
	/// The three title blocks run in order and later ones overwrite earlier ones. A travel quest
	/// replaces the location name even for a subspecies quest, and a ranking map then replaces only
	/// questName.
	/// </summary>
	private	void	Start()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
		
		userMapModel	=	SingletonMonoBehaviour<UserMapModel>.Instance.Get(false);
		
		if (!SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies)
		{
			locationName.text	=	SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().name + "の";
			questName.text		=	SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().name;
		}
		
		if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
		{
			locationName.text	=	SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.locationName + "の";
			questName.text		=	SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().name;
		}
		
		if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
		{
			questName.text	=	SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel.questId).name;
		}
		
		{
			// The user record is looked up by the stocked location and quest. A questId of 0 in
			// the returned model is taken to mean that the player has no record, which makes the
			// badge show; the later checks can only hide it.
			UserQuestListModel.UserQuestModel	userQuestModel	=	SingletonMonoBehaviour<UserQuestListModel>.Instance.Get(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().locationId, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId);
			
			newSprite.SetActive(userQuestModel.questId == 0);
			
			if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
			{
				newSprite.SetActive(false);
			}
			
			if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0)
			{
				newSprite.SetActive(false);
			}
			
			if (SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies)
			{
				newSprite.SetActive(false);
			}
			
			if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
			{
				newSprite.SetActive(false);
			}
		}
		
		// The order matters: setDeck reads the same deckId, and the tutorial check must come after
		// drawing so the guide points at a filled popup.
		setSelectDeck();
		setDeck();
		
		// Tutorial progress 2 hides the back button and queues the guide. The same value also
		// blocks deck switching in LeftButtonEvent and RightButtonEvent.
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 2)
		{
			backButton.SetActive(false);
			setTutorial();
		}
	}
	
	/// <summary>
	/// Polled swipe detection. The press position is taken on the first held frame and compared on
	/// the release frame. For example, a press at x=300 and a release at x=380 moves 80 &gt; 50 to
	/// the right and calls LeftButtonEvent; a release at x=330 moves only 30 and does nothing.
	/// </summary>
	private	void	Update()
	{
		if (Input.GetMouseButton(0) && !touchFlag)
		{
			touchFlag	=	true;
			positionX	=	Input.mousePosition.x;
		}
		if (!Input.GetMouseButton(0) && touchFlag)
		{
			touchFlag	=	false;
			
			if (slideDistance < (Input.mousePosition.x - positionX))
			{
				LeftButtonEvent();
			}
			if (slideDistance < (positionX - Input.mousePosition.x))
			{
				RightButtonEvent();
			}
		}
		
		// time only grows while onPress is set. The longTap latch makes the info popup open once,
		// until the StateCharacterInfo callback clears all three fields.
		if (onPress)
		{
			time	+=	Time.deltaTime;
		}
		if (longTapTime < time && !longTap)
		{
			longTap	=	true;
			setCharacterInfo(SingletonMonoBehaviour<MasterCharacterListModel>.Instance.SelectDeckOrder);
		}
	}
	
	/// <summary>
	/// Queues two guide steps: one pointing at the deck area at y=105 and one at the OK button at
	/// y=-450. If no StateGuide exists yet, the UIGuide prefab is created first, because positionZ
	/// is read from its instance.
	/// </summary>
	private	void	setTutorial()
	{
		if (SingletonMonoBehaviour<StateGuide>.Instance == null)
		{
			Instantiate(Resources.Load("UIGuide"));
		}
		StateGuide.GuideModel	guideModel	=	new StateGuide.GuideModel();
		guideModel.pointPosition	=	new Vector3(0.0f, 105.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale		=	new Vector3(100.0f, 1.0f, 1.0f);
		guideModel.messagePosition	=	StateGuide.MessagePosition.Upper;
		guideModel.message			=	"おでかけにいく\nチームを選択できるよ！";
		StateGuide.GuideQueue.Enqueue(guideModel);

		guideModel.pointPosition	=	new Vector3(0.0f, -450.0f, SingletonMonoBehaviour<StateGuide>.Instance.positionZ);
		guideModel.pointScale		=	new Vector3(100.0f, 0.4f, 1.0f);
		guideModel.messagePosition	=	StateGuide.MessagePosition.Upper;
		guideModel.message			=	"さあおでかけに行こう！";
		// Raising every child's depth by 300 draws the OK button above the guide overlay, as NGUI
		// draws higher depth on top. OkButtonEvent later sets fixed depths of 201 and 200 rather
		// than subtracting.
		guideModel.callback			=	delegate()
		{
			UILabel[]	labels	=	OKButton.GetComponentsInChildren<UILabel>();
			foreach (UILabel label in labels)
			{
				label.depth	+=	300;
			}
			
			UISprite[]	sprites	=	OKButton.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.depth	+=	300;
			}
		};
		StateGuide.GuideQueue.Enqueue(guideModel);
	}

	/// <summary>
	/// The marker x follows -60 + 30 * (deckId - 1), so deck 1 sits at -60, deck 3 at 0 and deck 5
	/// at 60. A deckId outside 1 to 5 still updates the label but leaves the marker where it was.
	/// </summary>
	private	void	setSelectDeck()
	{
		int	selectDeckId	=	userMapModel.deckId;
		
		// The total of 5 is fixed here and matches the wrap-around bounds in LeftButtonEvent and
		// RightButtonEvent.
		deckLabel.text	=	"チーム " + selectDeckId + " / " + 5;
		
		if (selectDeckId == 1)
		{
			selectDeck.transform.localPosition	=	new Vector3(-60, selectDeck.transform.localPosition.y, 0);
		}
		else if (selectDeckId == 2)
		{
			selectDeck.transform.localPosition	=	new Vector3(-30, selectDeck.transform.localPosition.y, 0);
		}
		else if (selectDeckId == 3)
		{
			selectDeck.transform.localPosition	=	new Vector3(0, selectDeck.transform.localPosition.y, 0);
		}
		else if (selectDeckId == 4)
		{
			selectDeck.transform.localPosition	=	new Vector3(30, selectDeck.transform.localPosition.y, 0);
		}
		else if (selectDeckId == 5)
		{
			selectDeck.transform.localPosition	=	new Vector3(60, selectDeck.transform.localPosition.y, 0);
		}
	}
	
	/// <summary>
	/// Resolves the four stock ids of the current deck to user characters, then to master
	/// characters. Hp, time and heal come from the user models, while cost and type come from the
	/// master models.
	/// </summary>
	private	void	setDeck()
	{
		int	deckId	=	userMapModel.deckId;
		UserDeckListModel.UserDeckModel			userDeckModel		=	SingletonMonoBehaviour<UserDeckListModel>.Instance.Get(deckId);
		UserCharacterListModel.UserCharacterModel	userCharacterModel1	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
		UserCharacterListModel.UserCharacterModel	userCharacterModel2	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
		UserCharacterListModel.UserCharacterModel	userCharacterModel3	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
		UserCharacterListModel.UserCharacterModel	userCharacterModel4	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
		
		MasterCharacterListModel.MasterCharacterModel	masterCharacterModel1	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel1.characterId);
		MasterCharacterListModel.MasterCharacterModel	masterCharacterModel2	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel2.characterId);
		MasterCharacterListModel.MasterCharacterModel	masterCharacterModel3	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel3.characterId);
		MasterCharacterListModel.MasterCharacterModel	masterCharacterModel4	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel4.characterId);
		
		hpLabel.text	=	(userCharacterModel1.hp + userCharacterModel2.hp + userCharacterModel3.hp + userCharacterModel4.hp).ToString();
		// The cap shown is rank - 1 + 30, the same limit checkCost enforces. At rank 1 the cap is
		// 30; at rank 6, with costs 8+9+7+10=34, the label reads "34 / 35".
		costLabel.text	=	(masterCharacterModel1.cost + masterCharacterModel2.cost + masterCharacterModel3.cost + masterCharacterModel4.cost).ToString() + " / " + (userMapModel.rank - 1 + 30);
		timeLabel.text	=	(userCharacterModel1.time + userCharacterModel2.time + userCharacterModel3.time + userCharacterModel4.time).ToString();
		healLabel.text	=	(userCharacterModel1.heal + userCharacterModel2.heal + userCharacterModel3.heal + userCharacterModel4.heal).ToString();
		
		int	hiAttack		=	0;
		int	mizuAttack		=	0;
		int	kusaAttack		=	0;
		int	kaminariAttack	=	0;
		int	yamiAttack		=	0;
		int	seiAttack		=	0;
		
		// Each character adds its attack to one bucket chosen by master type 1 to 6. A type
		// outside that range adds to none. For example, two type-2 members with attack 120 and 80
		// give mizuAttack 200.
		if (masterCharacterModel1.type == 1)
		{
			hiAttack	+=	userCharacterModel1.attack;
		}
		else if (masterCharacterModel1.type == 2)
		{
			mizuAttack	+=	userCharacterModel1.attack;
		}
		else if (masterCharacterModel1.type == 3)
		{
			kusaAttack	+=	userCharacterModel1.attack;
		}
		else if (masterCharacterModel1.type == 4)
		{
			kaminariAttack	+=	userCharacterModel1.attack;
		}
		else if (masterCharacterModel1.type == 5)
		{
			yamiAttack	+=	userCharacterModel1.attack;
		}
		else if (masterCharacterModel1.type == 6)
		{
			seiAttack	+=	userCharacterModel1.attack;
		}
		
		if (masterCharacterModel2.type == 1)
		{
			hiAttack	+=	userCharacterModel2.attack;
		}
		else if (masterCharacterModel2.type == 2)
		{
			mizuAttack	+=	userCharacterModel2.attack;
		}
		else if (masterCharacterModel2.type == 3)
		{
			kusaAttack	+=	userCharacterModel2.attack;
		}
		else if (masterCharacterModel2.type == 4)
		{
			kaminariAttack	+=	userCharacterModel2.attack;
		}
		else if (masterCharacterModel2.type == 5)
		{
			yamiAttack	+=	userCharacterModel2.attack;
		}
		else if (masterCharacterModel2.type == 6)
		{
			seiAttack	+=	userCharacterModel2.attack;
		}
		
		if (masterCharacterModel3.type == 1)
		{
			hiAttack	+=	userCharacterModel3.attack;
		}
		else if (masterCharacterModel3.type == 2)
		{
			mizuAttack	+=	userCharacterModel3.attack;
		}
		else if (masterCharacterModel3.type == 3)
		{
			kusaAttack	+=	userCharacterModel3.attack;
		}
		else if (masterCharacterModel3.type == 4)
		{
			kaminariAttack	+=	userCharacterModel3.attack;
		}
		else if (masterCharacterModel3.type == 5)
		{
			yamiAttack	+=	userCharacterModel3.attack;
		}
		else if (masterCharacterModel3.type == 6)
		{
			seiAttack	+=	userCharacterModel3.attack;
		}
		
		if (masterCharacterModel4.type == 1)
		{
			hiAttack	+=	userCharacterModel4.attack;
		}
		else if (masterCharacterModel4.type == 2)
		{
			mizuAttack	+=	userCharacterModel4.attack;
		}
		else if (masterCharacterModel4.type == 3)
		{
			kusaAttack	+=	userCharacterModel4.attack;
		}
		else if (masterCharacterModel4.type == 4)
		{
			kaminariAttack	+=	userCharacterModel4.attack;
		}
		else if (masterCharacterModel4.type == 5)
		{
			yamiAttack	+=	userCharacterModel4.attack;
		}
		else if (masterCharacterModel4.type == 6)
		{
			seiAttack	+=	userCharacterModel4.attack;
		}

		hiLabel.text	=	hiAttack.ToString();
		mizuLabel.text	=	mizuAttack.ToString();
		kusaLabel.text	=	kusaAttack.ToString();
		kaminariLabel.text				=	kaminariAttack.ToString();
		yamiLabel.text	=	yamiAttack.ToString();
		seiLabel.text		=	seiAttack.ToString();

		// The name is cleared before the async atlas load so the previous deck's portrait does not
		// show while the new one arrives. The callback then sets both atlas and
		// "<characterId>_small".
		characterSprite1.spriteName		=	string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel1.characterId, delegate(UIAtlas atlas)
		{
			characterSprite1.atlas		=	atlas;
			characterSprite1.spriteName	=	userCharacterModel1.characterId + "_small";
		});
		// The frame sprite name is built from the raw type number, for example
		// "CharacterTypeFrame_3".
		characterTypeSprite1.spriteName	=	"CharacterTypeFrame_" + masterCharacterModel1.type;
		skillCountLabel1.text	=	"-";
		// A skillId of 0 means no skill and keeps the "-". Otherwise the count is the master turn
		// minus the skill level; for example, turn 8 at skill level 3 shows 5.
		if (userCharacterModel1.skillId != 0)
		{
			MasterSkillListModel.MasterSkillModel	masterSkillModel1	=	SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel1.skillId);
			skillCountLabel1.text	=	(masterSkillModel1.turn - userCharacterModel1.skillLevel).ToString();
		}
		
		characterSprite2.spriteName		=	string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel2.characterId, delegate(UIAtlas atlas)
		{
			characterSprite2.atlas		=	atlas;
			characterSprite2.spriteName	=	userCharacterModel2.characterId + "_small";
		});
		characterTypeSprite2.spriteName	=	"CharacterTypeFrame_" + masterCharacterModel2.type;
		skillCountLabel2.text	=	"-";
		if (userCharacterModel2.skillId != 0)
		{
			MasterSkillListModel.MasterSkillModel	masterSkillModel2	=	SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel2.skillId);
			skillCountLabel2.text	=	(masterSkillModel2.turn - userCharacterModel2.skillLevel).ToString();
		}
		
		characterSprite3.spriteName		=	string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel3.characterId, delegate(UIAtlas atlas)
		{
			characterSprite3.atlas		=	atlas;
			characterSprite3.spriteName	=	userCharacterModel3.characterId + "_small";
		});
		characterTypeSprite3.spriteName	=	"CharacterTypeFrame_" + masterCharacterModel3.type;
		skillCountLabel3.text	=	"-";
		if (userCharacterModel3.skillId != 0)
		{
			MasterSkillListModel.MasterSkillModel	masterSkillModel3	=	SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel3.skillId);
			skillCountLabel3.text	=	(masterSkillModel3.turn - userCharacterModel3.skillLevel).ToString();
		}
		
		characterSprite4.spriteName		=	string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel4.characterId, delegate(UIAtlas atlas)
		{
			characterSprite4.atlas		=	atlas;
			characterSprite4.spriteName	=	userCharacterModel4.characterId + "_small";
		});
		characterTypeSprite4.spriteName	=	"CharacterTypeFrame_" + masterCharacterModel4.type;
		skillCountLabel4.text	=	"-";
		if (userCharacterModel4.skillId != 0)
		{
			MasterSkillListModel.MasterSkillModel	masterSkillModel4	=	SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel4.skillId);
			skillCountLabel4.text	=	(masterSkillModel4.turn - userCharacterModel4.skillLevel).ToString();
		}
	}
	
	/// <summary>
	/// Order 1 to 4 picks which stock id of the current deck becomes the UserCharacterListModel
	/// stock. Any other value leaves the previous stock in place before the info popup opens.
	/// </summary>
	private	void	setCharacterInfo(int order)
	{
		int	deckId	=	userMapModel.deckId;
		UserDeckListModel.UserDeckModel		userDeckModel	=	SingletonMonoBehaviour<UserDeckListModel>.Instance.Get(deckId);
		if (order == 1)
		{
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock(userDeckModel.stockId1);
		}
		else if (order == 2)
		{
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock(userDeckModel.stockId2);
		}
		else if (order == 3)
		{
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock(userDeckModel.stockId3);
		}
		else if (order == 4)
		{
			SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock(userDeckModel.stockId4);
		}
		
		Instantiate(Resources.Load("UICharacterInfo"));
		// The callback is set right after Instantiate and relies on the new popup's singleton
		// Instance being available by then. It re-arms the long-tap fields for the next press.
		SingletonMonoBehaviour<StateCharacterInfo>.Instance.callback	=	delegate()
		{
			onPress	=	false;
			longTap	=	false;
			time		=	0;
		};
	}
	
	/// <summary>
	/// Steps back one team, wrapping 1 to 5. Returns silently while the deck animation plays or
	/// during tutorial step 2, so no sound is played and no redraw happens.
	/// </summary>
	public	void	LeftButtonEvent()
	{
		if (deck.GetComponent<Animation>().isPlaying)
		{
			return;
		}
		else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 2)
		{
			return;
		}
		
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
		// QueueMode.PlayNow starts the slide at once, and isPlaying then blocks further input
		// until it ends.
		deck.GetComponent<Animation>().PlayQueued("DeckSelectLeftStart", QueueMode.PlayNow);
		
		if (userMapModel.deckId == 1)
		{
			userMapModel.deckId	=	5;
		}
		else
		{
			userMapModel.deckId--;
		}
		
		setSelectDeck();
		setDeck();
	}
	
	/// <summary>
	/// Mirror of LeftButtonEvent: steps forward one team and wraps 5 to 1.
	/// </summary>
	public	void	RightButtonEvent()
	{
		if (deck.GetComponent<Animation>().isPlaying)
		{
			return;
		}
		else if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 2)
		{
			return;
		}
		
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
		deck.GetComponent<Animation>().PlayQueued("DeckSelectRightStart", QueueMode.PlayNow);
		
		if (userMapModel.deckId == 5)
		{
			userMapModel.deckId	=	1;
		}
		else
		{
			userMapModel.deckId++;
		}
		
		setSelectDeck();
		setDeck();
	}
	
	/// <summary>
	/// Checks every deck in GetTmpAll, not only the selected one, against the rank cap. It returns
	/// false on the first deck over the cap, and true when every deck fits or the collection is
	/// empty. For example, at rank 3 the cap is 32, so a deck costing 10+9+8+6=33 fails.
	/// </summary>
	private	bool	checkCost()
	{
		foreach (UserDeckListModel.UserDeckModel userDeckModel in SingletonMonoBehaviour<UserDeckListModel>.Instance.GetTmpAll().Values)
		{
			int	cost	=	0;
			
			UserCharacterListModel.UserCharacterModel	userCharacterModel1	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
			MasterCharacterListModel.MasterCharacterModel	masterCharacterModel1	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel1.characterId);
			cost	+=	masterCharacterModel1.cost;
			
			UserCharacterListModel.UserCharacterModel	userCharacterModel2	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
			MasterCharacterListModel.MasterCharacterModel	masterCharacterModel2	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel2.characterId);
			cost	+=	masterCharacterModel2.cost;
			
			UserCharacterListModel.UserCharacterModel	userCharacterModel3	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
			MasterCharacterListModel.MasterCharacterModel	masterCharacterModel3	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel3.characterId);
			cost	+=	masterCharacterModel3.cost;
			
			UserCharacterListModel.UserCharacterModel	userCharacterModel4	=	SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
			MasterCharacterListModel.MasterCharacterModel	masterCharacterModel4	=	SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel4.characterId);
			cost	+=	masterCharacterModel4.cost;
			
			if ((userMapModel.rank - 1 + 30) < cost)
			{
				return	false;
			}
		}
		return	true;
	}
	
	/// <summary>
	/// The checks run in this order: quest stamina above the player's max stamina, quest condition
	/// or travel time window, team cost, character capacity, the ranking quest swap, and current
	/// stamina. The first check that fails shows its dialog and returns.
	/// </summary>
	public	void	OkButtonEvent()
	{
		// Guards against double taps. Each dialog callback below resets the flag so the player can
		// tap again, except the capacity path, which leaves the scene instead.
		if (onButtonPress)
		{
			return;
		}
		onButtonPress	=	true;
		
		int	stamina	=	SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().stamina;
		
		if (SingletonMonoBehaviour<StateHeader>.Instance.maxStamina < stamina)
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"おでかけでランクを上げて\nスタミナ最大値を増やそう！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
			{
				onButtonPress	=	false;
			};
			return;
		}
		else if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId == 0)
		{
			if (!SingletonMonoBehaviour<MasterQuestListModel>.Instance.checkQuestCondition(SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock()))
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"キャラクターがいなくなってしまったよ\nマップを読み込み直してね！";
				SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
				{
					onButtonPress	=	false;
				};
				return;
			}
		}
		else
		{
			if (TimeUtil.GetUnixTimeNow() < SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.openAt)
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"キャラクターがいなくなってしまったよ\nマップを読み込み直してね！";
				SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
				{
					onButtonPress	=	false;
				};
				return;
			}
			else if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.closeAt < TimeUtil.GetUnixTimeNow())
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"キャラクターがいなくなってしまったよ\nマップを読み込み直してね！";
				SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
				{
					onButtonPress	=	false;
				};
				return;
			}
		}
		
		if (!checkCost())
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"コストオーバーしているチームがあるよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
			{
				onButtonPress	=	false;
			};
			return;
		}
		
		// Fails only when the owned count exceeds characterCapacity; being exactly at capacity
		// passes. The callback clears the travel stock and loads the character menu instead of
		// re-enabling the button.
		if (userMapModel.characterCapacity < SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetAll().Count)
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"なかまの家がいっぱいだよ\n\nなかまとおわかれするか\n家を拡張してね";
			SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
			{
				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
				SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel				=	new MasterTravelListModel.MasterTravelModel();
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterMenu, 0.5f);
				animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
			};
			return;
		}
		
		// On a ranking map the quest is looked up by ranking id and the stocked quest's
		// difficulty. A result with rankingId 0 is treated as not found and keeps the original
		// quest; otherwise the stock is replaced so connect sends ranking_id, and the new quest's
		// stamina feeds the next check.
		if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
		{
			MasterRankingQuestListModel.MasterRankingQuestModel	masterRankingQuestModel	=	SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.Get(SingletonMonoBehaviour<MasterRankingListModel>.Instance.stockMasterRankingModel.rankingId, SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().difficulty);
			if (masterRankingQuestModel.rankingId != 0)
			{
				SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel	=	masterRankingQuestModel;
				questName.text	=	SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(masterRankingQuestModel.questId).name;
				stamina			=	SingletonMonoBehaviour<MasterQuestListModel>.Instance.Get(masterRankingQuestModel.questId).stamina;
			}
		}
		
		if (SingletonMonoBehaviour<StateHeader>.Instance.stamina < stamina)
		{
			// The recovery offer needs crystal + crystalFree above 0. Choosing yes runs
			// connectStamina, whose success dialog clears onButtonPress, so the player must tap OK
			// again to start.
			if (0 < (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystal + SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).crystalFree))
			{
				Instantiate(Resources.Load("UIDialogYesNo"));
				SingletonMonoBehaviour<StateDialogYesNo>.Instance.message.text	=	"クリスタル１個で\nスタミナを回復する？\n\n" + SingletonMonoBehaviour<StateHeader>.Instance.stamina + " → " + SingletonMonoBehaviour<StateHeader>.Instance.maxStamina;
				SingletonMonoBehaviour<StateDialogYesNo>.Instance.yesCallback	=	delegate()
				{
					SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
					StartCoroutine(connectStamina());
				};
				SingletonMonoBehaviour<StateDialogYesNo>.Instance.noCallback	=	delegate()
				{
					onButtonPress	=	false;
				};
				return;	
			}
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"クリスタルがあるとスタミナを回復できるよ！\nおみせで手に入れよう！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
			{
				onButtonPress	=	false;
			};
			return;
		}
		
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		
		// On tutorial step 2 the guide is removed and the OK button depths are set back to fixed
		// values. The quest then starts through connect after the progress dialog, without the
		// location check.
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress == 2)
		{
			if (SingletonMonoBehaviour<StateGuide>.Instance != null)
			{
				Destroy(SingletonMonoBehaviour<StateGuide>.Instance.gameObject);
			}
			
			{
				UILabel[]	labels	=	OKButton.GetComponentsInChildren<UILabel>();
				foreach (UILabel label in labels)
				{
					label.depth	=	201;
				}
				UISprite[]	sprites	=	OKButton.GetComponentsInChildren<UISprite>();
				foreach (UISprite sprite in sprites)
				{
					sprite.depth	=	200;
				}
			}
			
			Instantiate(Resources.Load("UIDialogTutorialProgress"));
			SingletonMonoBehaviour<StateDialogTutorialProgress>.Instance.Play2ndComplete();
			StateDialogTutorialProgress.callback	=	delegate()
			{
				SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
				StartCoroutine(connect());
			};
		}
		else
		{
			checkLocationFake();
		}
	}
	
	/// <summary>
	/// Combo challenge quests go straight to connect and travel quests to connectTravel, both
	/// skipping the coordinate comparison.
	/// </summary>
	private	void	checkLocationFake()
	{	
		if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0)
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
			StartCoroutine(connect());
			return;
		}
		
		if (SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
			StartCoroutine(connectTravel());
			return;
		}
		
		// A coordinate is compared only when the device has a reading. A zero reading, meaning no
		// fix, skips that axis.
		if (0 != SingletonMonoBehaviour<GPSManager>.Instance.Location.latitude)
		{
			// A stocked location whose latitude or longitude differs from the device reading by
			// more than 0.1 ends the app through the dialog callback. For example, stock 35.00
			// against a reading of 35.15 gives 0.15 and quits, while 35.08 gives 0.08 and passes.
			if (0.1 < Mathf.Abs((float)(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().latitude - SingletonMonoBehaviour<GPSManager>.Instance.Location.latitude)))
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"不正なデータがみられるため\nアプリを終了します";
				SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
				{
					Application.Quit();
				};
				return;
			}
		}
		
		if (0 != SingletonMonoBehaviour<GPSManager>.Instance.Location.longitude)
		{
			if (0.1 < Mathf.Abs((float)(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().longitude - SingletonMonoBehaviour<GPSManager>.Instance.Location.longitude)))
			{
				Instantiate(Resources.Load("UIDialog"));
				SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"不正なデータがみられるため\nアプリを終了します";
				SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
				{
					Application.Quit();
				};
				return;
			}
		}
		
		// The loading overlay is shown before the coroutine starts; each success callback hides it
		// again.
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		if (!SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies)
		{
			StartCoroutine(connect());
		}
		else
		{
			StartCoroutine(connectSubspecies());
		}
	}

	/// <summary>
	/// For a normal quest, opens StateQuestConfirm, passes characterId and destroys this popup at
	/// once. For a subspecies quest, it restores map tapping and the header and footer state, and
	/// only plays PopupEnd.
	/// </summary>
	public	void	BackButtonEvent()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");

		if (!SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsSubspecies)
		{
			GameObject	tmp	=	Instantiate(Resources.Load("UIQuestConfirm")) as GameObject;
			StateQuestConfirm	questConfirm	=	tmp.GetComponent<StateQuestConfirm>();
			
			questConfirm.characterId		=	characterId;
			
			Destroy(this.gameObject);
		}
		else
		{
			SingletonMonoBehaviour<StateMap>.Instance.isTappable		=	true;
			SingletonMonoBehaviour<State>.Instance.OnPressHeaderAndFooter	=	false;
			animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
		}
	}
	
	/// <summary>
	/// Destroys this popup's whole GameObject, which also triggers OnDestroy.
	/// </summary>
	private	void	destroy()
	{
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Builds the "quest_start" form from Model's common fields, with each id passed through
	/// EncryptRJ256. ranking_id is added only on a ranking map and combo_challenge_id only for a
	/// combo challenge. The ids are read when the coroutine runs, so a resend picks up the current
	/// stocks.
	/// </summary>
	private	IEnumerator	connect()
	{
		WWWForm	wwwForm	=	SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("quest_start");
		wwwForm.AddField("deck_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(userMapModel.deckId.ToString()));
		wwwForm.AddField("location_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().locationId.ToString()));
		wwwForm.AddField("quest_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId.ToString()));
		
		if (SingletonMonoBehaviour<MasterRankingListModel>.Instance.IsRankingMap)
		{
			wwwForm.AddField("ranking_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.stockMasterRankingQuestModel.rankingId.ToString()));
		}
		
		if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0)
		{
			wwwForm.AddField("combo_challenge_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId.ToString()));
		}
		
		WWW		www	=	new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		// The coroutine suspends here until the request finishes. Only after that are the
		// callbacks installed and the response parsed.
		yield return	www;
		
		// Both callbacks are registered before ParseResponse so Model can call whichever applies.
		// IsWatchedAd becomes true when the key is present, whatever its value.
		SingletonMonoBehaviour<Model>.Instance.callback	=	delegate()
		{
			Dictionary<string, System.Object>	tmp	=	MiniJSON.Json.Deserialize(www.text) as Dictionary<string, System.Object>;
			SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsWatchedAd	=	false;
			if (tmp.ContainsKey("is_watched_ad"))
			{
				SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsWatchedAd	=	true;
			}
			
			SingletonMonoBehaviour<StateFooter>.Instance.InitializeEarthSprite();
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Quest, 0.5f);
			animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
		};
		
		// A resend starts a fresh coroutine that rebuilds the form and overwrites both callbacks
		// again.
		SingletonMonoBehaviour<Model>.Instance.resendCallback	=	delegate()
		{
			StartCoroutine(connect());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	
	/// <summary>
	/// Same flow as connect with the "quest_subspecies_start" action and no ranking or combo
	/// fields.
	/// </summary>
	private		IEnumerator	connectSubspecies()
	{
		WWWForm	wwwForm	=	SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("quest_subspecies_start");
		wwwForm.AddField("deck_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(userMapModel.deckId.ToString()));
		wwwForm.AddField("location_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().locationId.ToString()));
		wwwForm.AddField("quest_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId.ToString()));
		
		WWW		www	=	new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return	www;
		
		SingletonMonoBehaviour<Model>.Instance.callback	=	delegate()
		{
			Dictionary<string, System.Object>	tmp	=	MiniJSON.Json.Deserialize(www.text) as Dictionary<string, System.Object>;
			SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsWatchedAd	=	false;
			if (tmp.ContainsKey("is_watched_ad"))
			{
				SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsWatchedAd	=	true;
			}
			
			// Records the location's subspecies time as now minus the "subspecies_appear_time"
			// constant. For example, with a now of 1000000 and a constant of 3600, the stored
			// value is 996400.
			int	appearTime	=	SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Get("subspecies_appear_time").value;
			SingletonMonoBehaviour<LocalData>.Instance.SetSubspeciesTime(SingletonMonoBehaviour<MasterLocationListModel>.Instance.GetStock().locationId, TimeUtil.GetUnixTimeNow() - appearTime);
			
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Quest, 0.5f);
			animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
		};
		
		SingletonMonoBehaviour<Model>.Instance.resendCallback	=	delegate()
		{
			StartCoroutine(connectSubspecies());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	/// <summary>
	/// Same flow as connect with the "quest_travel_start" action, sending travel_id in place of
	/// location_id.
	/// </summary>
	private		IEnumerator	connectTravel()
	{
		WWWForm	wwwForm	=	SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("quest_travel_start");
		wwwForm.AddField("deck_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(userMapModel.deckId.ToString()));
		wwwForm.AddField("travel_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterTravelListModel>.Instance.stockMasterTravelModel.travelId.ToString()));
		wwwForm.AddField("quest_id",	SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<MasterQuestListModel>.Instance.GetStock().questId.ToString()));
		
		WWW		www	=	new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return	www;
		
		SingletonMonoBehaviour<Model>.Instance.callback	=	delegate()
		{
			Dictionary<string, System.Object>	tmp	=	MiniJSON.Json.Deserialize(www.text) as Dictionary<string, System.Object>;
			SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsWatchedAd	=	false;
			if (tmp.ContainsKey("is_watched_ad"))
			{
				SingletonMonoBehaviour<MasterQuestListModel>.Instance.IsWatchedAd	=	true;
			}
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Quest, 0.5f);
			animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
		};
		
		SingletonMonoBehaviour<Model>.Instance.resendCallback	=	delegate()
		{
			StartCoroutine(connectTravel());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	
	/// <summary>
	/// Sends "stamina_save" with only the common form fields. Success hides the loading overlay and
	/// shows a dialog whose callback re-enables the OK button.
	/// </summary>
	private		IEnumerator	connectStamina()
	{
		WWWForm	wwwForm	=	SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("stamina_save");
		
		WWW		www	=	new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return	www;
		
		SingletonMonoBehaviour<Model>.Instance.callback	=	delegate()
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text	=	"スタミナ回復！";
			SingletonMonoBehaviour<StateDialog>.Instance.callback	=	delegate()
			{
				onButtonPress	=	false;
			};
		};
		
		SingletonMonoBehaviour<Model>.Instance.resendCallback	=	delegate()
		{
			StartCoroutine(connectStamina());
		};
		
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	
	/// <summary>
	/// Frees assets left unreferenced once the popup is gone, such as portrait atlases loaded by
	/// setDeck.
	/// </summary>
	private void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}
}
