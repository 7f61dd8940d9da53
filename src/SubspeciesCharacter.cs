/*
 * Shows a character on a spinning sphere. Start picks the sphere material from the character's
 * master type and loads the large sprite, so characterId must be set before Start. Update spins
 * the object and turns the sprite back by the same amount.
 */
using UnityEngine;
using Gem;
using Garveto;

public class SubspeciesCharacter : MonoBehaviour
{

	[SerializeField]
	private MeshRenderer sphereRenderer;

	[SerializeField]
	public UISprite characterSprite;

	[SerializeField]
	public LayerManager sphereLayer;

	[SerializeField]
	public LayerManager particlesLayer;

	public int characterId;

	void Start()
	{
		MasterCharacterListModel.MasterCharacterModel masterCharacterModel;
		masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(characterId);
		// The type is appended to the resource path; type 2 loads
		// "Character/SubspeciesCharacterMaterial2".
		Material newMat = Resources.Load("Character/SubspeciesCharacterMaterial" + masterCharacterModel.type) as Material;
		sphereRenderer.material = newMat;

		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig(characterId, delegate(UIAtlas atlas) {
			characterSprite.atlas = atlas;
			characterSprite.spriteName = characterId + "_big";
		});
	}

	// Update is called once per frame
	void Update()
	{
		gameObject.transform.Rotate(0, 0.25f, 0);
		// The equal opposite turn cancels the parent's spin, so the sprite keeps its facing.
		characterSprite.gameObject.transform.Rotate(0, -0.25f, 0);
	}
}
