using System;
using UnityEngine;
using Garveto;

public class StateDialogItemDetail : SingletonMonoBehaviour<StateDialogItemDetail>
{
	[SerializeField]
	public Animation animations;
	[SerializeField]
	public GameObject crystal;
	[SerializeField]
	public GameObject point;
	[SerializeField]
	public GameObject marker;
	[SerializeField]
	public GameObject character;
	[SerializeField]
	public GameObject rarity1;
	[SerializeField]
	public GameObject rarity2;
	[SerializeField]
	public GameObject rarity3;
	[SerializeField]
	public GameObject rarity4;
	[SerializeField]
	public GameObject rarity5;
	[SerializeField]
	public UISprite characterImage;
	[SerializeField]
	public UITexture searchTicketImage;
	[SerializeField]
	public GameObject title;
	[SerializeField]
	public UILabel titleLabel;
	[SerializeField]
	public UILabel nameLabel;
	[SerializeField]
	public UILabel descriptionLabel;

	// using
	private bool isPress = false;

	// callback
	public Callback callback;
	public delegate void Callback ();

	// instance value
	public MasterItemListModel.MasterItemModel masterItemModel;

	public void Awake ()
	{
		if (this != SingletonMonoBehaviour<StateDialogItemDetail>.Instance) {
			Destroy (this.gameObject);
			return;
		}
	}

	void Start ()
	{
#if UNITY_EDITOR
		Debug.Log ("name : StateDialogItemDetail");
#endif

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_start");

		this.initialize ();

		this.setItem ();
	}

	void Update ()
	{
	}

	private void initialize ()
	{
		this.crystal.SetActive (false);
		this.point.SetActive (false);
		this.marker.SetActive (false);

		this.character.SetActive (false);
		this.rarity1.SetActive (false);
		this.rarity2.SetActive (false);
		this.rarity3.SetActive (false);
		this.rarity4.SetActive (false);
		this.rarity5.SetActive (false);
		this.characterImage.spriteName = string.Empty;

		this.searchTicketImage.mainTexture = null;

		this.title.SetActive (false);
		this.titleLabel.text = string.Empty;

		this.nameLabel.text = string.Empty;
		this.descriptionLabel.text = string.Empty;
	}

	private void setItem ()
	{
		if (this.masterItemModel.type == 1) {
			MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (this.masterItemModel.value);

			this.character.SetActive (true);
			this.rarity1.SetActive (1 <= masterCharacterModel.rarity);
			this.rarity2.SetActive (2 <= masterCharacterModel.rarity);
			this.rarity3.SetActive (3 <= masterCharacterModel.rarity);
			this.rarity4.SetActive (4 <= masterCharacterModel.rarity);
			this.rarity5.SetActive (5 <= masterCharacterModel.rarity);
			SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterBig (masterCharacterModel.characterId, (UIAtlas atlas) => {
				this.characterImage.atlas = atlas;
				this.characterImage.spriteName = masterCharacterModel.characterId + "_big";
			});
			if (masterCharacterModel.defaultSkillId == 0) {
				this.nameLabel.text = "スキルなし";
				this.descriptionLabel.text = string.Empty;
			} else {
				MasterSkillListModel.MasterSkillModel masterSkillModel = SingletonMonoBehaviour<MasterSkillListModel>.Instance.Get (masterCharacterModel.defaultSkillId);
				this.nameLabel.text = masterSkillModel.name;
				this.descriptionLabel.text = masterSkillModel.description;
			}

		} else if (this.masterItemModel.type == 2) {
			this.crystal.SetActive (true);
			this.nameLabel.text = "クリスタル";
			this.descriptionLabel.text = "スタミナの回復・おでかけコンティニュー・\nクレーンゲームなどで使えるアイテム";

		} else if (this.masterItemModel.type == 3) {
			this.point.SetActive (true);
			this.nameLabel.text = "マイル";
			this.descriptionLabel.text = "なかまのきょうか・しんか・\nクレーンゲームなどで使えるアイテム";

		} else if (this.masterItemModel.type == 4) {
			this.marker.SetActive (true);
			this.nameLabel.text = "マーカー";
			this.descriptionLabel.text = "マスターチャレンジで使えるアイテム";

		} else if (this.masterItemModel.type == 5) {
			SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket (this.masterItemModel.value, (Texture texture) => {
				this.searchTicketImage.mainTexture = texture;
			});
			this.nameLabel.text = "クレーンチケット";
			this.descriptionLabel.text = "クレーンゲームで使えるアイテム";

		} else if (this.masterItemModel.type == 6) {
			this.title.SetActive (true);
			MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get (this.masterItemModel.value);
			string titleNoLine = masterTitleModel.name.Replace ("\n", string.Empty);
			this.titleLabel.text = masterTitleModel.name;
			this.nameLabel.text = titleNoLine;
			this.descriptionLabel.text = masterTitleModel.description + "のしょうごう";
		}
	}

	public void OkButtonEvent ()
	{
		if (this.isPress) {
			return;
		}
		this.isPress = true;

		if (this.callback != null) {
			this.callback ();
		}

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("popup_end");
		this.animations.PlayQueued ("PopupEnd", QueueMode.CompleteOthers);
	}

	private void destroy ()
	{
		Destroy (this.gameObject);
	}

	void OnDestroy ()
	{
		Resources.UnloadUnusedAssets ();
	}
}
