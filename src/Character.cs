/*
 * Shows one character icon: the small image is loaded asynchronously by characterId, and the type
 * frame sprite is chosen from the master record's type.
 */
using UnityEngine;
using Garveto;

public class Character : MonoBehaviour
{
	[SerializeField]
	private UISprite characterImage;
	[SerializeField]
	private UISprite characterType;
	[SerializeField]
	public GameObject check;
	[SerializeField]
	public GameObject grayOut;
	public int stockId;
	public int characterId;
	public int order;

	void Start ()
	{
		// 画像表示
		characterImage.spriteName = string.Empty;
		// The sprite name was just cleared, so nothing shows until this callback sets the
		// downloaded atlas and the "<id>_small" sprite.
		SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (atlas) => {
			characterImage.atlas = atlas;
			characterImage.spriteName = characterId + "_small";
		});
		// スペック情報
		var characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (characterId);
		// A missing master record yields type 0, giving "CharacterTypeFrame_0".
		characterType.spriteName = "CharacterTypeFrame_" + characterModel.type;
	}

	void Update ()
	{
	}

	public void PressEvent ()
	{
	}

	public void LongPressEvent ()
	{
	}
}
