/*
 * Shows the character obtained from a quest result. On start it stops the music, plays a result
 * sound effect and hides the header, footer and dust particles. It then spawns the first character
 * in the quest result list under this object. Each frame the character drops in and then bobs
 * while the type circle spins, and the button handler turns dust back on and fades to the map.
 */
using UnityEngine;
using System;
using Garveto;

public class StateQuestResultSubspecies : SingletonMonoBehaviour<StateQuestResultSubspecies> {
	[SerializeField]
	public UISprite circleType;

	private GameObject subspeciesCharacterObject;
	private int count;

	/// <summary>
	/// Only the registered singleton survives; a duplicate removes just this component, not its
	/// GameObject, and the survivor persists across scene loads.
	/// </summary>
	public void Awake () {
		if (this != SingletonMonoBehaviour<StateQuestResultSubspecies>.Instance) {
			Destroy (this);
			return;
		}
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start () {
		SingletonMonoBehaviour<SoundManager>.Instance.StopSound();
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("search_result");
        SingletonMonoBehaviour<GameController>.Instance.setHeaderObject(false);
        SingletonMonoBehaviour<GameController>.Instance.setFooterObject(false);
        SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(false);
		setCharacter();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update () {
		this.count += 1;
		if (this.count < 50) {
			// For the first 49 frames the step is 10 - count*0.25: frame 1 moves down 9.75, frame
			// 40 moves 0 and frame 49 moves up 2.25, so the drop slows and rebounds slightly.
			subspeciesCharacterObject.transform.localPosition = new Vector3(0, subspeciesCharacterObject.transform.localPosition.y - (10 - count * 0.25f), 0);
		} else if (Mathf.CeilToInt(count / 100) % 2 == 0) {
			subspeciesCharacterObject.transform.localPosition = new Vector3(0, subspeciesCharacterObject.transform.localPosition.y - 0.2f, 0);
		} else if (Mathf.CeilToInt(count / 100) % 2 == 1) {
			subspeciesCharacterObject.transform.localPosition = new Vector3(0, subspeciesCharacterObject.transform.localPosition.y + 0.2f, 0);
		}
		// Spins the type circle 0.5 degrees every frame.
		this.circleType.gameObject.transform.Rotate(0, 0, 0.5f);
	}

	private void setCharacter () {
		// Needs at least one quest result, because Update moves the character object that this
		// method creates.
		if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetQuestResultList().Count == 0) {
			// 落ちる
			throw new Exception();
		}
		// The break means only the first entry of the list is ever shown.
		foreach (Garveto.UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetQuestResultList().Values) {
            subspeciesCharacterObject = Instantiate(Resources.Load("Character/SubspeciesCharacter")) as GameObject;
			SubspeciesCharacter subspeciesCharacter = subspeciesCharacterObject.GetComponent("SubspeciesCharacter") as SubspeciesCharacter;
            subspeciesCharacter.characterId = model.characterId;
            subspeciesCharacterObject.transform.SetParent(gameObject.transform);
			subspeciesCharacterObject.transform.localPosition = new Vector3(0, 100, 0);
			Garveto.MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.characterId);
			circleType.spriteName = "CircleType_" + masterCharacterModel.type;
			break;
		}        
    }

	/// <summary>
	/// To the map button event.
	/// </summary>
	public void PressEvent () {
        SingletonMonoBehaviour<GameController>.Instance.IsDustParticle(true);
		SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
	}

	private void OnDestroy () {
		Resources.UnloadUnusedAssets();
	}
}
