/*
 * Sets up the four deck characters shown during a quest. Start looks up the deck for the current
 * map, fetches each slot's user and master character records, and fills the portraits, type frames
 * and skill counters. It then calls StateQuest.SetUserStatus and places slots 1–2 at x = -600 and
 * slots 3–4 at x = 600. Update slides them inward by 2 units per frame until slot 1 is 80 units
 * inside the left edge of the width GameController reports. setCharacters also writes each slot's
 * starting skill countdown into StateQuestSkill, where -1 marks a slot without a skill.
 */
using UnityEngine;
using Garveto;

public class StateQuestCharacter : SingletonMonoBehaviour<StateQuestCharacter>
{
	/// <summary>
	/// Container moved as a unit during slot 1's slide-in; slots 2–4 follow the same pattern.
	/// </summary>
	[SerializeField]
	private GameObject character1Objects;

	[SerializeField]
	private GameObject character2Objects;

	[SerializeField]
	private GameObject character3Objects;

	[SerializeField]
	private GameObject character4Objects;

	/// <summary>
	/// Portrait sprite; its atlas is assigned later from the AssetDownload callback in
	/// setCharacters.
	/// </summary>
	[SerializeField]
	private UISprite character1;

	[SerializeField]
	private UISprite character2;

	[SerializeField]
	private UISprite character3;

	[SerializeField]
	private UISprite character4;

	/// <summary>
	/// Frame sprite whose name is built from the master character's type.
	/// </summary>
	[SerializeField]
	private UISprite characterType1;

	[SerializeField]
	private UISprite characterType2;

	[SerializeField]
	private UISprite characterType3;

	[SerializeField]
	private UISprite characterType4;

	/// <summary>
	/// Shows the skill countdown, a dash when there is no skill, or a fixed text when a combo
	/// challenge is set and the skill type is 2.
	/// </summary>
	[SerializeField]
	public UILabel skillCountLabel1;

	[SerializeField]
	public UILabel skillCountLabel2;

	[SerializeField]
	public UILabel skillCountLabel3;

	[SerializeField]
	public UILabel skillCountLabel4;

	/// <summary>
	/// Circle sprite whose name is built from the master character's type.
	/// </summary>
	[SerializeField]
	private UISprite characterCircle1;

	[SerializeField]
	private UISprite characterCircle2;

	[SerializeField]
	private UISprite characterCircle3;

	[SerializeField]
	private UISprite characterCircle4;

	[SerializeField]
	private Animation tenAnimationAddition;

	[SerializeField]
	private Animation tenAnimationSubtraction;

	[SerializeField]
	private Animation tenAnimationMultiplication;

	[SerializeField]
	private Animation tenAnimationDivision;

	/// <summary>
	/// Filled in Start from the deck's stock ids.
	/// </summary>
	public UserCharacterListModel.UserCharacterModel userCharacterModel1;

	public UserCharacterListModel.UserCharacterModel userCharacterModel2;

	public UserCharacterListModel.UserCharacterModel userCharacterModel3;

	public UserCharacterListModel.UserCharacterModel userCharacterModel4;

	/// <summary>
	/// Looked up by the characterId of the matching user record, so these depend on the user
	/// records being fetched first.
	/// </summary>
	public MasterCharacterListModel.MasterCharacterModel masterCharacterModel1;

	public MasterCharacterListModel.MasterCharacterModel masterCharacterModel2;

	public MasterCharacterListModel.MasterCharacterModel masterCharacterModel3;

	public MasterCharacterListModel.MasterCharacterModel masterCharacterModel4;

	/// <summary>
	/// A duplicate instance destroys its whole GameObject, not just this component, and returns
	/// before any setup.
	/// </summary>
	public void Awake() {
		if (this != SingletonMonoBehaviour<StateQuestCharacter>.Instance) {
			Destroy(this.gameObject);
			return;
		}
	}

	void Start() {

		// Resolves the deck through the map record's deckId, then each slot's stock id to a user
		// character, then that record's characterId to a master character.
		UserDeckListModel.UserDeckModel userDeckModel = SingletonMonoBehaviour<UserDeckListModel>.Instance.Get(SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).deckId);
		userCharacterModel1 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId1);
		userCharacterModel2 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId2);
		userCharacterModel3 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId3);
		userCharacterModel4 = SingletonMonoBehaviour<UserCharacterListModel>.Instance.Get(userDeckModel.stockId4);
		masterCharacterModel1 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel1.characterId);
		masterCharacterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel2.characterId);
		masterCharacterModel3 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel3.characterId);
		masterCharacterModel4 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(userCharacterModel4.characterId);

		// Fills the sprites and the StateQuestSkill counters before the StateQuest status call
		// below.
		setCharacters();

		SingletonMonoBehaviour<StateQuest>.Instance.SetUserStatus();

		// Keeps each slot's y and sets the starting x: -600 for the left pair, +600 for the right
		// pair.
		character1Objects.transform.localPosition = new Vector3(-600, character1Objects.transform.localPosition.y, 0);
		character2Objects.transform.localPosition = new Vector3(-600, character2Objects.transform.localPosition.y, 0);
		character3Objects.transform.localPosition = new Vector3(600, character3Objects.transform.localPosition.y, 0);
		character4Objects.transform.localPosition = new Vector3(600, character4Objects.transform.localPosition.y, 0);
	}

	void Update() {
		// Only slot 1's x is tested, so all four slots move for the same number of frames. For a
		// width of 1280 the threshold is -(640 - 80) = -560, so 20 frames of +2 take slot 1 from
		// -600 to -560 and slots 3–4 from 600 to 560. At widths of 1360 or more the threshold is
		// -600 or lower, so nothing moves.
		if (character1Objects.transform.localPosition.x < -(SingletonMonoBehaviour<GameController>.Instance.GetWidth()/2f - 80 )) {
			character1Objects.transform.localPosition = new Vector3(character1Objects.transform.localPosition.x + 2, character1Objects.transform.localPosition.y, 0);
			character2Objects.transform.localPosition = new Vector3(character2Objects.transform.localPosition.x + 2, character2Objects.transform.localPosition.y, 0);
			character3Objects.transform.localPosition = new Vector3(character3Objects.transform.localPosition.x - 2, character3Objects.transform.localPosition.y, 0);
			character4Objects.transform.localPosition = new Vector3(character4Objects.transform.localPosition.x - 2, character4Objects.transform.localPosition.y, 0);
		}
	}

	/// <summary>
	/// Runs the same steps for slots 1 to 4 in turn; each slot uses its own fields and its own
	/// StateQuestSkill counter.
	/// </summary>
	private void setCharacters() {
		// Clears the portrait so no earlier sprite shows while the atlas loads; the callback sets
		// the atlas before the sprite name, which is the characterId followed by "_small".
		character1.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel1.characterId, atlas => {
			character1.atlas = atlas;
			character1.spriteName = userCharacterModel1.characterId + "_small";
		});
		// Sprite names come from the master type, e.g. type 3 gives CharacterTypeFrame_3 and
		// Circle_3.
		characterType1.spriteName = "CharacterTypeFrame_" + masterCharacterModel1.type;
		characterCircle1.spriteName = "Circle_" + masterCharacterModel1.type;

		// A skillId of 0 takes the no-skill branch.
		if (userCharacterModel1.skillId != 0) {
			MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel1.skillId);
			// The countdown is the skill's turn count minus the character's skill level, floored
			// at 0. For example, turn 5 and level 2 give 3, while turn 3 and level 4 give 0 rather
			// than -1, so the result stays apart from the -1 no-skill marker.
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount1 = Mathf.Max(0, masterSkillModel.turn - userCharacterModel1.skillLevel);
			skillCountLabel1.text = SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount1.ToString();
			// Only the label changes here; the StateQuestSkill counter keeps the value computed
			// above.
			if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 && masterSkillModel.skillType == 2) {
				skillCountLabel1.text = "禁止";
			}
		} else {
			// -1 marks the slot as having no skill in StateQuestSkill, and the label shows a dash.
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount1 = -1;
			skillCountLabel1.text = "-";
		}

		// Slot 2: the same steps with slot 2 fields and skillCount2.
		character2.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel2.characterId, atlas => {
			character2.atlas = atlas;
			character2.spriteName = userCharacterModel2.characterId + "_small";
		});
		characterType2.spriteName = "CharacterTypeFrame_" + masterCharacterModel2.type;
		characterCircle2.spriteName = "Circle_" + masterCharacterModel2.type;

		if (userCharacterModel2.skillId != 0) {
			MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel2.skillId);
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount2 = Mathf.Max(0, masterSkillModel.turn - userCharacterModel2.skillLevel);
			skillCountLabel2.text = SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount2.ToString();
			if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 && masterSkillModel.skillType == 2) {
				skillCountLabel2.text = "禁止";
			}
		} else {
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount2 = -1;
			skillCountLabel2.text = "-";
		}

		// Slot 3: the same steps with slot 3 fields and skillCount3.
		character3.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel3.characterId, atlas => {
			character3.atlas = atlas;
			character3.spriteName = userCharacterModel3.characterId + "_small";
		});
		characterType3.spriteName = "CharacterTypeFrame_" + masterCharacterModel3.type;
		characterCircle3.spriteName = "Circle_" + masterCharacterModel3.type;

		if (userCharacterModel3.skillId != 0) {
			MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel3.skillId);
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount3 = Mathf.Max(0, masterSkillModel.turn - userCharacterModel3.skillLevel);
			skillCountLabel3.text = SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount3.ToString();
			if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 && masterSkillModel.skillType == 2) {
				skillCountLabel3.text = "禁止";
			}
		} else {
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount3 = -1;
			skillCountLabel3.text = "-";
		}

		// Slot 4: the same steps with slot 4 fields and skillCount4.
		character4.spriteName = string.Empty;
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(userCharacterModel4.characterId, atlas => {
			character4.atlas = atlas;
			character4.spriteName = userCharacterModel4.characterId + "_small";
		});
		characterType4.spriteName = "CharacterTypeFrame_" + masterCharacterModel4.type;
		characterCircle4.spriteName = "Circle_" + masterCharacterModel4.type;

		if (userCharacterModel4.skillId != 0) {
			MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get(userCharacterModel4.skillId);
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount4 = Mathf.Max(0, masterSkillModel.turn - userCharacterModel4.skillLevel);
			skillCountLabel4.text = SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount4.ToString();
			if (SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.stockMasterComboChallengeModel.comboChallengeId != 0 && masterSkillModel.skillType == 2) {
				skillCountLabel4.text = "禁止";
			}
		} else {
			SingletonMonoBehaviour<StateQuestSkill>.Instance.skillCount4 = -1;
			skillCountLabel4.text = "-";
		}
	}
}
