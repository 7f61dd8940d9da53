/*
 * Shows the player's presents in a paged popup and sends requests to the server to receive them.
 * SetPresents reads every present from the UserPresentListModel singleton, sorts them, and fills
 * six fixed slots for the current page, choosing an icon and labels from each present's type code.
 * The arrow buttons and a horizontal swipe change the page and start a slide animation. A slot
 * button stocks that slot's present and the OK button asks for all; both start the connect
 * coroutine. On success it clears the stock, adjusts the page, redraws the list and shows a dialog
 * whose close re-enables input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garveto;

/// <summary>
/// Only one instance is kept; a second copy destroys itself in Awake. The six slots are wired by
/// hand: each slot k has its own set of fields, named with suffix k, and its own block in
/// SetPresents.
/// </summary>
public class StatePresent : SingletonMonoBehaviour<StatePresent>
{
	// クラス定義
	public delegate void Callback();

	// カスタムインスペクタで指定
	[SerializeField]
	public Animation animations;

	/// <summary>
	/// Shows the empty-box message when there are no presents, and is cleared otherwise.
	/// </summary>
	[SerializeField]
	private UILabel warningLabel;

	/// <summary>
	/// Shows "page / total", where the total rounds up for a partly filled last page.
	/// </summary>
	[SerializeField]
	private UILabel pageLabel;

	/// <summary>
	/// Shown only when page is above 1. Update also checks that it is active before a swipe may go
	/// back a page.
	/// </summary>
	[SerializeField]
	private GameObject leftArrow;

	/// <summary>
	/// Hidden on the last page. Update also checks that it is active before a swipe may go forward
	/// a page.
	/// </summary>
	[SerializeField]
	private GameObject rightArrow;

	/// <summary>
	/// Hidden only when the list is empty. SetPresents never shows it again, so once hidden it
	/// stays hidden until something else shows it.
	/// </summary>
	[SerializeField]
	private GameObject AllGetButton;

	/// <summary>
	/// The container that the slide animations move. MoveEndEvent resets its x and z.
	/// </summary>
	[SerializeField]
	private GameObject presentList;

	/// <summary>
	/// Root object of each slot. SetPresents hides all six first, then shows one for each present
	/// on the current page, so a short last page leaves the rest hidden.
	/// </summary>
	[SerializeField]
	private GameObject list1;

	[SerializeField]
	private GameObject list2;

	[SerializeField]
	private GameObject list3;

	[SerializeField]
	private GameObject list4;

	[SerializeField]
	private GameObject list5;

	[SerializeField]
	private GameObject list6;

	/// <summary>
	/// Character icons. Each is blanked before its atlas download, then given the sprite
	/// "&lt;id&gt;_small" when the atlas arrives.
	/// </summary>
	[SerializeField]
	private UISprite characterImage1;

	[SerializeField]
	private UISprite characterImage2;

	[SerializeField]
	private UISprite characterImage3;

	[SerializeField]
	private UISprite characterImage4;

	[SerializeField]
	private UISprite characterImage5;

	[SerializeField]
	private UISprite characterImage6;

	/// <summary>
	/// Frame sprites named "CharacterTypeFrame_" plus the master character's type.
	/// </summary>
	[SerializeField]
	private UISprite characterType1;

	[SerializeField]
	private UISprite characterType2;

	[SerializeField]
	private UISprite characterType3;

	[SerializeField]
	private UISprite characterType4;

	[SerializeField]
	private UISprite characterType5;

	[SerializeField]
	private UISprite characterType6;

	/// <summary>
	/// Icon objects for type 2, hidden on every redraw and shown only in a slot whose present has
	/// that type; the point and marker icons below work the same way for types 3 and 4.
	/// </summary>
	[SerializeField]
	private GameObject crystal1;

	[SerializeField]
	private GameObject crystal2;

	[SerializeField]
	private GameObject crystal3;

	[SerializeField]
	private GameObject crystal4;

	[SerializeField]
	private GameObject crystal5;

	[SerializeField]
	private GameObject crystal6;

	[SerializeField]
	private GameObject point1;

	[SerializeField]
	private GameObject point2;

	[SerializeField]
	private GameObject point3;

	[SerializeField]
	private GameObject point4;

	[SerializeField]
	private GameObject point5;

	[SerializeField]
	private GameObject point6;

	[SerializeField]
	private GameObject marker1;

	[SerializeField]
	private GameObject marker2;

	[SerializeField]
	private GameObject marker3;

	[SerializeField]
	private GameObject marker4;

	[SerializeField]
	private GameObject marker5;

	[SerializeField]
	private GameObject marker6;

	/// <summary>
	/// Texture slots for type 5. The texture is cleared and then set later by the download
	/// callback.
	/// </summary>
	[SerializeField]
	private UITexture searchTicketImage1;

	[SerializeField]
	private UITexture searchTicketImage2;

	[SerializeField]
	private UITexture searchTicketImage3;

	[SerializeField]
	private UITexture searchTicketImage4;

	[SerializeField]
	private UITexture searchTicketImage5;

	[SerializeField]
	private UITexture searchTicketImage6;

	/// <summary>
	/// Title objects and their labels, used for type 6. The label gets the master title's name.
	/// </summary>
	[SerializeField]
	private GameObject title1;

	[SerializeField]
	private GameObject title2;

	[SerializeField]
	private GameObject title3;

	[SerializeField]
	private GameObject title4;

	[SerializeField]
	private GameObject title5;

	[SerializeField]
	private GameObject title6;

	[SerializeField]
	private UILabel titleLabel1;

	[SerializeField]
	private UILabel titleLabel2;

	[SerializeField]
	private UILabel titleLabel3;

	[SerializeField]
	private UILabel titleLabel4;

	[SerializeField]
	private UILabel titleLabel5;

	[SerializeField]
	private UILabel titleLabel6;

	/// <summary>
	/// Shows "× amount" for types 2 to 5 and is blanked for types 1 and 6.
	/// </summary>
	[SerializeField]
	private UILabel amountLabel1;

	[SerializeField]
	private UILabel amountLabel2;

	[SerializeField]
	private UILabel amountLabel3;

	[SerializeField]
	private UILabel amountLabel4;

	[SerializeField]
	private UILabel amountLabel5;

	[SerializeField]
	private UILabel amountLabel6;

	[SerializeField]
	private UILabel descriptionLabel1;

	[SerializeField]
	private UILabel descriptionLabel2;

	[SerializeField]
	private UILabel descriptionLabel3;

	[SerializeField]
	private UILabel descriptionLabel4;

	[SerializeField]
	private UILabel descriptionLabel5;

	[SerializeField]
	private UILabel descriptionLabel6;

	/// <summary>
	/// Shows the present's limitedAt as a date, written in "yyyy/MM/dd HH:mm" form with "まで" after
	/// it.
	/// </summary>
	[SerializeField]
	private UILabel limitLabel1;

	[SerializeField]
	private UILabel limitLabel2;

	[SerializeField]
	private UILabel limitLabel3;

	[SerializeField]
	private UILabel limitLabel4;

	[SerializeField]
	private UILabel limitLabel5;

	[SerializeField]
	private UILabel limitLabel6;

	/// <summary>
	/// The present shown in each slot, kept so the matching List button can stock its presentId.
	/// SetPresents only writes these and never clears them, so a hidden slot keeps its last model.
	/// </summary>
	private UserPresentListModel.UserPresentModel userPresentModel1;
	private UserPresentListModel.UserPresentModel userPresentModel2;
	private UserPresentListModel.UserPresentModel userPresentModel3;
	private UserPresentListModel.UserPresentModel userPresentModel4;
	private UserPresentListModel.UserPresentModel userPresentModel5;
	private UserPresentListModel.UserPresentModel userPresentModel6;

	// スクリプト内で指定
	private int page = 1;
	/// <summary>
	/// Must match the six hard-wired slots. Every page calculation divides by it.
	/// </summary>
	private int listCount = 6;
	/// <summary>
	/// True while the mouse button is held down. It makes Update record the start x only on the
	/// first frame of a press.
	/// </summary>
	private bool touchFlag;
	/// <summary>
	/// Minimum horizontal travel in screen pixels for a release to count as a swipe.
	/// </summary>
	private float slideDistance = 50;
	private float positionX;
	/// <summary>
	/// Blocks further receive requests from the time one starts until the result dialog's callback
	/// resets it.
	/// </summary>
	private bool onPress = false;

	// メンバ変数
	public Callback callback;

	// ライフサイクルメソッド start
	public void Awake ()
	{
		// インスタンスおよびゲームオブジェクトの管理
		if (this != SingletonMonoBehaviour<StatePresent>.Instance)
		{
			// The duplicate is removed and the rest of Awake is skipped, so the existing instance
			// stays in charge.
			Destroy(gameObject);
			return;
		}
	}
	
	void Start ()
	{
		// 初期化
		this.page = 1;
		// Both values are reset here, so each new popup opens at page 1 with six slots per page.
		this.listCount = 6;
		this.SetPresents();

		// ページが開く音を鳴らす
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

	}
	
	void Update ()
	{
		// 左右スワイプ
		if (Input.GetMouseButton(0) && !this.touchFlag) {
			// Records where the press started. The comparison happens only on the frame the button
			// is released.
			this.touchFlag = true;
			this.positionX = Input.mousePosition.x;
		}
		if (!Input.GetMouseButton(0) && this.touchFlag) {
			this.touchFlag = false;

			// The pointer moved right by more than slideDistance, which goes to the previous page.
			// For example, a press at x=100 and release at x=180 gives 80, which is more than 50,
			// so LeftButtonEvent runs if the left arrow is showing.
			if (this.slideDistance < Input.mousePosition.x - this.positionX && this.leftArrow.activeSelf) {
				this.LeftButtonEvent();
			}
			// The pointer moved left by more than slideDistance, which goes to the next page.
			// Checking the arrow's active state stops a swipe past the first or last page.
			if (this.slideDistance < this.positionX - Input.mousePosition.x && this.rightArrow.activeSelf) {
				this.RightButtonEvent();
			}
		}

	}
	
	// ライフサイクルメソッド end

	public void SetPresents()
	{
		// The dictionary is read again on every call, so the list reflects any presents removed by
		// a receive.
		Dictionary<int, UserPresentListModel.UserPresentModel> userPresentDictionary = SingletonMonoBehaviour<UserPresentListModel>.Instance.GetAll();
	
		// 初期化
		this.list1.SetActive(false);
		this.list2.SetActive(false);
		this.list3.SetActive(false);
		this.list4.SetActive(false);
		this.list5.SetActive(false);
		this.list6.SetActive(false);
		this.crystal1.SetActive(false);
		this.crystal2.SetActive(false);
		this.crystal3.SetActive(false);
		this.crystal4.SetActive(false);
		this.crystal5.SetActive(false);
		this.crystal6.SetActive(false);
		this.point1.SetActive(false);
		this.point2.SetActive(false);
		this.point3.SetActive(false);
		this.point4.SetActive(false);
		this.point5.SetActive(false);
		this.point6.SetActive(false);
		this.marker1.SetActive(false);
		this.marker2.SetActive(false);
		this.marker3.SetActive(false);
		this.marker4.SetActive(false);
		this.marker5.SetActive(false);
		this.marker6.SetActive(false);
		// Ticket images are hidden through their GameObject, because the field is the texture
		// component.
		this.searchTicketImage1.gameObject.SetActive(false);
		this.searchTicketImage2.gameObject.SetActive(false);
		this.searchTicketImage3.gameObject.SetActive(false);
		this.searchTicketImage4.gameObject.SetActive(false);
		this.searchTicketImage5.gameObject.SetActive(false);
		this.searchTicketImage6.gameObject.SetActive(false);
		this.title1.SetActive(false);
		this.title2.SetActive(false);
		this.title3.SetActive(false);
		this.title4.SetActive(false);
		this.title5.SetActive(false);
		this.title6.SetActive(false);
		// Clearing every sprite and title text keeps icons from the previous page out of slots
		// that now hold another type.
		this.characterImage1.spriteName = string.Empty;
		this.characterType1.spriteName = string.Empty;
		this.characterImage2.spriteName = string.Empty;
		this.characterType2.spriteName = string.Empty;
		this.characterImage3.spriteName = string.Empty;
		this.characterType3.spriteName = string.Empty;
		this.characterImage4.spriteName = string.Empty;
		this.characterType4.spriteName = string.Empty;
		this.characterImage5.spriteName = string.Empty;
		this.characterType5.spriteName = string.Empty;
		this.characterImage6.spriteName = string.Empty;
		this.characterType6.spriteName = string.Empty;
		this.titleLabel1.text = string.Empty;
		this.titleLabel2.text = string.Empty;
		this.titleLabel3.text = string.Empty;
		this.titleLabel4.text = string.Empty;
		this.titleLabel5.text = string.Empty;
		this.titleLabel6.text = string.Empty;
	
		// With nothing to show, all slots stay hidden, the paging controls and the OK button are
		// hidden, and the method returns before any page math.
		if (userPresentDictionary.Count == 0) {
			this.warningLabel.text = "ポストはからっぽだった…";
			this.pageLabel.text = string.Empty;
			this.leftArrow.SetActive(false);
			this.rightArrow.SetActive(false);
			this.AllGetButton.SetActive(false);
			return;
		} else {
			this.warningLabel.text = string.Empty;
		}

		// The operands are already ints, so the division truncates before FloorToInt is applied.
		// For 13 presents this gives pageCount 2 and miniPage 1.
		int pageCount = Mathf.FloorToInt(userPresentDictionary.Count / this.listCount);
		int miniPage = Mathf.FloorToInt(userPresentDictionary.Count % this.listCount);
		if (miniPage == 0) {
			this.pageLabel.text = this.page + " / " + pageCount;
		} else {
			// A remainder adds a partial page. For example, 13 presents on page 1 gives "1 / 3",
			// while 12 presents gives "1 / 2".
			this.pageLabel.text = this.page + " / " + (pageCount + 1);
		}

		// Slot order follows the sorted list, not the dictionary keys, so num is the present's
		// position after sorting.
		List<KeyValuePair<int, UserPresentListModel.UserPresentModel>> sortedUserPresentList = 
			SingletonMonoBehaviour<UserPresentListModel>.Instance.SortUserPresentListModel(userPresentDictionary);

		// num is the zero-based index in the sorted list. num / listCount picks the page and num %
		// listCount picks the slot.
		int num = 0;
		foreach (KeyValuePair<int, UserPresentListModel.UserPresentModel> kvp in sortedUserPresentList) {
			UserPresentListModel.UserPresentModel model = kvp.Value;
			// A present fills this slot only on the current page at index 0 within the page. For
			// example, on page 2 the indices 6 to 11 fill slots 1 to 6, and index 7 gives 7/6=1
			// and 7%6=1, which is slot 2.
			if (num / this.listCount == this.page - 1 && num % listCount == 0) {
				this.userPresentModel1 = model;
				this.list1.SetActive(true);
				// Type 1 uses the present's value as a character id, for both the atlas download
				// and the master lookup.
				if (model.type == 1) {
					// Copied into a local so the download callback builds the sprite name from
					// this present's id.
					int characterId = model.value;
					this.characterImage1.spriteName = string.Empty;
					// The atlas may arrive after this method returns. The callback then assigns
					// the atlas first and the sprite name second.
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas) {
						this.characterImage1.atlas = atlas;
						this.characterImage1.spriteName = characterId + "_small";
					});
					// Assumes the master character list has an entry for this id, because
					// characterModel.type is read without a check.
					MasterCharacterListModel.MasterCharacterModel characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.value);
					this.characterType1.spriteName = "CharacterTypeFrame_" + characterModel.type;
					this.amountLabel1.text = string.Empty;
				} else if (model.type == 2) { // クリスタル
					this.crystal1.SetActive(true);
					this.amountLabel1.text = "× " + model.amount;
				} else if (model.type == 3) { // ポイント
					this.point1.SetActive(true);
					this.amountLabel1.text = "× " + model.amount;
				} else if (model.type == 4) { // マーカー
					this.marker1.SetActive(true);
					this.amountLabel1.text = "× " + model.amount;
				} else if (model.type == 5) { // 検索チケット
					// The old texture is removed before the request, so the slot shows no image
					// until the download callback supplies one.
					this.searchTicketImage1.mainTexture = null;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(model.value, delegate(Texture texture) {
						this.searchTicketImage1.mainTexture = texture;
					});
					this.searchTicketImage1.gameObject.SetActive(true);
					this.amountLabel1.text = "× " + model.amount;
				} else if (model.type == 6) { // 称号
					this.title1.SetActive(true);
					MasterTitleListModel.MasterTitleModel titleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(model.value);
					this.titleLabel1.text = titleModel.name;
					this.amountLabel1.text = string.Empty;
				}
				// Description and limit are written for every present, even one whose type matches
				// none of the branches above.
				this.descriptionLabel1.text = model.description;
				#region calc D.DateTime limit
				// limitedAt is treated as Unix time and converted with TimeUtil before it is
				// formatted.
				this.limitLabel1.text = TimeUtil.UnixTimeToDateTime(model.limitedAt).ToString("yyyy/MM/dd HH:mm") + "まで";
				#endregion
			}
			// Slot 2 repeats the slot 1 logic for index 1 within the page. Slots 3 to 6 below do
			// the same for indices 2 to 5.
			if (num / this.listCount == this.page - 1 && num % listCount == 1) {
				this.userPresentModel2 = model;
				this.list2.SetActive(true);
				if (model.type == 1) {
					int characterId = model.value;
					this.characterImage2.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas) {
						this.characterImage2.atlas = atlas;
						this.characterImage2.spriteName = characterId + "_small";
					});
					MasterCharacterListModel.MasterCharacterModel characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.value);
					this.characterType2.spriteName = "CharacterTypeFrame_" + characterModel.type;
					this.amountLabel2.text = string.Empty;
				} else if (model.type == 2) { // クリスタル
					this.crystal2.SetActive(true);
					this.amountLabel2.text = "× " + model.amount;
				} else if (model.type == 3) { // ポイント
					this.point2.SetActive(true);
					this.amountLabel2.text = "× " + model.amount;
				} else if (model.type == 4) { // マーカー
					this.marker2.SetActive(true);
					this.amountLabel2.text = "× " + model.amount;
				} else if (model.type == 5) { // 検索チケット
					this.searchTicketImage2.mainTexture = null;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(model.value, delegate(Texture texture) {
						this.searchTicketImage2.mainTexture = texture;
					});
					this.searchTicketImage2.gameObject.SetActive(true);
					this.amountLabel2.text = "× " + model.amount;
				} else if (model.type == 6) { // 称号
					this.title2.SetActive(true);
					MasterTitleListModel.MasterTitleModel titleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(model.value);
					this.titleLabel2.text = titleModel.name;
					this.amountLabel2.text = string.Empty;
				}
				this.descriptionLabel2.text = model.description;
				#region calc D.DateTime limit
				this.limitLabel2.text = TimeUtil.UnixTimeToDateTime(model.limitedAt).ToString("yyyy/MM/dd HH:mm") + "まで";
				#endregion
			}
			if (num / this.listCount == this.page - 1 && num % listCount == 2) {
				this.userPresentModel3 = model;
				this.list3.SetActive(true);
				if (model.type == 1) {
					int characterId = model.value;
					this.characterImage3.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas) {
						this.characterImage3.atlas = atlas;
						this.characterImage3.spriteName = characterId + "_small";
					});
					MasterCharacterListModel.MasterCharacterModel characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.value);
					this.characterType3.spriteName = "CharacterTypeFrame_" + characterModel.type;
					this.amountLabel3.text = string.Empty;
				} else if (model.type == 2) { // クリスタル
					this.crystal3.SetActive(true);
					this.amountLabel3.text = "× " + model.amount;
				} else if (model.type == 3) { // ポイント
					this.point3.SetActive(true);
					this.amountLabel3.text = "× " + model.amount;
				} else if (model.type == 4) { // マーカー
					this.marker3.SetActive(true);
					this.amountLabel3.text = "× " + model.amount;
				} else if (model.type == 5) { // 検索チケット
					this.searchTicketImage3.mainTexture = null;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(model.value, delegate(Texture texture) {
						this.searchTicketImage3.mainTexture = texture;
					});
					this.searchTicketImage3.gameObject.SetActive(true);
					this.amountLabel3.text = "× " + model.amount;
				} else if (model.type == 6) { // 称号
					this.title3.SetActive(true);
					MasterTitleListModel.MasterTitleModel titleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(model.value);
					this.titleLabel3.text = titleModel.name;
					this.amountLabel3.text = string.Empty;
				}
				this.descriptionLabel3.text = model.description;
				#region calc D.DateTime limit
				this.limitLabel3.text = TimeUtil.UnixTimeToDateTime(model.limitedAt).ToString("yyyy/MM/dd HH:mm") + "まで";
				#endregion
			}
			if (num / this.listCount == this.page - 1 && num % listCount == 3) {
				this.userPresentModel4 = model;
				this.list4.SetActive(true);
				if (model.type == 1) {
					int characterId = model.value;
					this.characterImage4.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas) {
						this.characterImage4.atlas = atlas;
						this.characterImage4.spriteName = characterId + "_small";
					});
					MasterCharacterListModel.MasterCharacterModel characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.value);
					this.characterType4.spriteName = "CharacterTypeFrame_" + characterModel.type;
					this.amountLabel4.text = string.Empty;
				} else if (model.type == 2) { // クリスタル
					this.crystal4.SetActive(true);
					this.amountLabel4.text = "× " + model.amount;
				} else if (model.type == 3) { // ポイント
					this.point4.SetActive(true);
					this.amountLabel4.text = "× " + model.amount;
				} else if (model.type == 4) { // マーカー
					this.marker4.SetActive(true);
					this.amountLabel4.text = "× " + model.amount;
				} else if (model.type == 5) { // 検索チケット
					this.searchTicketImage4.mainTexture = null;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(model.value, delegate(Texture texture) {
						this.searchTicketImage4.mainTexture = texture;
					});
					this.searchTicketImage4.gameObject.SetActive(true);
					this.amountLabel4.text = "× " + model.amount;
				} else if (model.type == 6) { // 称号
					this.title4.SetActive(true);
					MasterTitleListModel.MasterTitleModel titleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(model.value);
					this.titleLabel4.text = titleModel.name;
					this.amountLabel4.text = string.Empty;
				}
				this.descriptionLabel4.text = model.description;
				#region calc D.DateTime limit
				this.limitLabel4.text = TimeUtil.UnixTimeToDateTime(model.limitedAt).ToString("yyyy/MM/dd HH:mm") + "まで";
				#endregion
			}
			if (num / this.listCount == this.page - 1 && num % listCount == 4) {
				this.userPresentModel5 = model;
				this.list5.SetActive(true);
				if (model.type == 1) {
					int characterId = model.value;
					this.characterImage5.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas) {
						this.characterImage5.atlas = atlas;
						this.characterImage5.spriteName = characterId + "_small";
					});
					MasterCharacterListModel.MasterCharacterModel characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.value);
					this.characterType5.spriteName = "CharacterTypeFrame_" + characterModel.type;
					this.amountLabel5.text = string.Empty;
				} else if (model.type == 2) { // クリスタル
					this.crystal5.SetActive(true);
					this.amountLabel5.text = "× " + model.amount;
				} else if (model.type == 3) { // ポイント
					this.point5.SetActive(true);
					this.amountLabel5.text = "× " + model.amount;
				} else if (model.type == 4) { // マーカー
					this.marker5.SetActive(true);
					this.amountLabel5.text = "× " + model.amount;
				} else if (model.type == 5) { // 検索チケット
					this.searchTicketImage5.mainTexture = null;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(model.value, delegate(Texture texture) {
						this.searchTicketImage5.mainTexture = texture;
					});
					this.searchTicketImage5.gameObject.SetActive(true);
					this.amountLabel5.text = "× " + model.amount;
				} else if (model.type == 6) { // 称号
					this.title5.SetActive(true);
					MasterTitleListModel.MasterTitleModel titleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(model.value);
					this.titleLabel5.text = titleModel.name;
					this.amountLabel5.text = string.Empty;
				}
				this.descriptionLabel5.text = model.description;
				#region calc D.DateTime limit
				this.limitLabel5.text = TimeUtil.UnixTimeToDateTime(model.limitedAt).ToString("yyyy/MM/dd HH:mm") + "まで";
				#endregion
			}
			if (num / this.listCount == this.page - 1 && num % listCount == 5) {
				this.userPresentModel6 = model;
				this.list6.SetActive(true);
				if (model.type == 1) {
					int characterId = model.value;
					this.characterImage6.spriteName = string.Empty;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, delegate(UIAtlas atlas) {
						this.characterImage6.atlas = atlas;
						this.characterImage6.spriteName = characterId + "_small";
					});
					MasterCharacterListModel.MasterCharacterModel characterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(model.value);
					this.characterType6.spriteName = "CharacterTypeFrame_" + characterModel.type;
					this.amountLabel6.text = string.Empty;
				} else if (model.type == 2) { // クリスタル
					this.crystal6.SetActive(true);
					this.amountLabel6.text = "× " + model.amount;
				} else if (model.type == 3) { // ポイント
					this.point6.SetActive(true);
					this.amountLabel6.text = "× " + model.amount;
				} else if (model.type == 4) { // マーカー
					this.marker6.SetActive(true);
					this.amountLabel6.text = "× " + model.amount;
				} else if (model.type == 5) { // 検索チケット
					this.searchTicketImage6.mainTexture = null;
					SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(model.value, delegate(Texture texture) {
						this.searchTicketImage6.mainTexture = texture;
					});
					this.searchTicketImage6.gameObject.SetActive(true);
					this.amountLabel6.text = "× " + model.amount;
				} else if (model.type == 6) { // 称号
					this.title6.SetActive(true);
					MasterTitleListModel.MasterTitleModel titleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(model.value);
					this.titleLabel6.text = titleModel.name;
					this.amountLabel6.text = string.Empty;
				}
				this.descriptionLabel6.text = model.description;
				#region calc D.DateTime limit
				this.limitLabel6.text = TimeUtil.UnixTimeToDateTime(model.limitedAt).ToString("yyyy/MM/dd HH:mm") + "まで";
				#endregion
			}
			// num increases for every present, including those on other pages, so the indices stay
			// global.
			num++;
		}

		// There is no previous page from page 1.
		if (this.page == 1) {
			this.leftArrow.SetActive(false);
		} else {
			this.leftArrow.SetActive(true);
		}
		// The right arrow is hidden when the current page is a full last page. For example, with
		// 12 presents on page 2, 12/6=2 equals the page and the remainder is 0.
		if (userPresentDictionary.Count / this.listCount == this.page && userPresentDictionary.Count % this.listCount == 0) {
			this.rightArrow.SetActive(false);
		} else if (userPresentDictionary.Count / this.listCount < this.page && userPresentDictionary.Count % this.listCount != 0) {
			this.rightArrow.SetActive(false);
		} else {
			this.rightArrow.SetActive(true);
		}
	}

	/// <summary>
	/// Goes back one page. It changes page and plays the slide-out animation but does not redraw
	/// the list itself.
	/// </summary>
	public void LeftButtonEvent()
	{
		// A press during any animation is ignored, so page cannot change twice within one slide.
		if (this.animations.isPlaying) {
			return;
		}
		// ページが閉じる音を鳴らす
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");

		// page is decremented before the animation starts, so anything that calls SetPresents
		// during the slide draws the new page.
		this.page--;

		// PlayNow starts the clip at once instead of waiting behind the current one.
		this.animations.PlayQueued("PresentSelectLeftStart", QueueMode.PlayNow);
	}

	/// <summary>
	/// Plays the closing half of the left slide, separate from the opening half started by
	/// LeftButtonEvent.
	/// </summary>
	public void PresentSelectLeftEndEvent()
	{
		this.animations.PlayQueued("PresentSelectLeftEnd", QueueMode.PlayNow);
	}

	/// <summary>
	/// Mirrors LeftButtonEvent, but increments page and uses the right-slide clips.
	/// </summary>
	public void RightButtonEvent()
	{
		if (this.animations.isPlaying) {
			return;
		}
		// ページが閉じる音を鳴らす
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
		
		this.page++;

		this.animations.PlayQueued("PresentSelectRightStart", QueueMode.PlayNow);
	}

	/// <summary>
	/// Plays the closing half of the right slide.
	/// </summary>
	public void PresentSelectRightEndEvent()
	{
		this.animations.PlayQueued("PresentSelectRightEnd", QueueMode.PlayNow);
	}

	/// <summary>
	/// Puts presentList back to x = 0 and z = 0 while keeping its current y.
	/// </summary>
	public void MoveEndEvent()
	{
		Vector3 vector = new Vector3(0, this.presentList.transform.localPosition.y, 0);
		this.presentList.transform.localPosition = vector;
	}

	/// <summary>
	/// Receives the present in slot 1. Its model must already be set by SetPresents, because
	/// presentId is read from it.
	/// </summary>
	public void List1ButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		// The flag is set before any other work, so a second tap during the request returns at
		// once.
		this.onPress = true;

		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
	
		// The id is stocked in the shared model, and connect reads it from there instead of from a
		// parameter.
		SingletonMonoBehaviour<UserPresentListModel>.Instance.SetStock(userPresentModel1.presentId);

		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

		// 通信を開始する
		StartCoroutine(this.connect(false));
	}
	
	/// <summary>
	/// List2 to List6 behave like List1, each sending the present stored for its own slot.
	/// </summary>
	public void List2ButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		this.onPress = true;
		
		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		
		SingletonMonoBehaviour<UserPresentListModel>.Instance.SetStock(userPresentModel2.presentId);
		
		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		
		// 通信を開始する
		StartCoroutine(this.connect(false));
	}
	
	public void List3ButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		this.onPress = true;
		
		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		
		SingletonMonoBehaviour<UserPresentListModel>.Instance.SetStock(userPresentModel3.presentId);
		
		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		
		// 通信を開始する
		StartCoroutine(this.connect(false));
	}
	
	public void List4ButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		this.onPress = true;
		
		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		
		SingletonMonoBehaviour<UserPresentListModel>.Instance.SetStock(userPresentModel4.presentId);
		
		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		
		// 通信を開始する
		StartCoroutine(this.connect(false));
	}
	
	public void List5ButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		this.onPress = true;
		
		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		
		SingletonMonoBehaviour<UserPresentListModel>.Instance.SetStock(userPresentModel5.presentId);
		
		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		
		// 通信を開始する
		StartCoroutine(this.connect(false));
	}
	
	public void List6ButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		this.onPress = true;
		
		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		
		SingletonMonoBehaviour<UserPresentListModel>.Instance.SetStock(userPresentModel6.presentId);
		
		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		
		// 通信を開始する
		StartCoroutine(this.connect(false));
	}
	
	/// <summary>
	/// Requests all presents with get_all_flag true. Unlike the slot buttons it stocks no id here,
	/// so it relies on whatever is stocked at that moment.
	/// </summary>
	public void OkButtonEvent()
	{
		// 多重送信防止
		if (this.onPress) {
			return;
		}
		this.onPress = true;

		// off音
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
	
		// 読み込み中のロゴを表示する
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);

		// 通信を開始する
		StartCoroutine(this.connect(true));
	}

	/// <summary>
	/// Runs the caller's callback before the close animation starts. It does not check onPress or
	/// the animation state.
	/// </summary>
	public void BackButtonEvent()
	{
		// ページが閉じる音を鳴らす
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");

		if (this.callback != null) {
			this.callback();
		}

		// ページ閉じるアニメーションを再生する
		this.animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
	}

	// メンバメソッド start
	private void destroy()
	{
		// Removes this popup's GameObject. It is private and is not called from the code in this
		// class.
		Destroy(gameObject);
	}

	// 通信を行う
	private IEnumerator connect(bool get_all_flag)
	{
		// 通信の準備
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("present_save");

		// 全て受け取る場合は受け取るプレゼントidは不要
		if (SingletonMonoBehaviour<UserPresentListModel>.Instance.GetStock().presentId != 0) {
			// present_id is sent only when the stocked id is nonzero, and the value is passed
			// through Model.EncryptRJ256 as a string.
			wwwForm.AddField("present_id", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(SingletonMonoBehaviour<UserPresentListModel>.Instance.GetStock().presentId.ToString()));
		}
		// The flag is sent as the bool's string form, through the same encryption as the id.
		wwwForm.AddField("get_all_flag", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(get_all_flag.ToString()));

		// 通信開始
		WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		// The coroutine waits here until the request finishes. Everything below runs on a later
		// frame.
		yield return www;
		
		// 成功判定後の挙動
		SingletonMonoBehaviour<Model>.Instance.callback = delegate() {
			// プレゼントを受け取る(＝presentListの中身のプレゼントを削除する)
			SingletonMonoBehaviour<UserPresentListModel>.Instance.ClearStock();
	
			// ページの調整
			Dictionary<int, UserPresentListModel.UserPresentModel> userPresentDictionary = SingletonMonoBehaviour<UserPresentListModel>.Instance.GetAll();
			// The page is adjusted only while presents remain. When the box becomes empty,
			// SetPresents takes its empty branch whatever the page is.
			if (0 < userPresentDictionary.Count) {
				int pageCount = Mathf.FloorToInt(userPresentDictionary.Count / this.listCount);
				int miniPage = Mathf.FloorToInt(userPresentDictionary.Count % this.listCount);
				// This pulls the page back when the last page became empty. For example, 13
				// presents with one on page 3: after receiving, 12 remain, giving pageCount 2 and
				// miniPage 0; 2 is not above 3, so page becomes 2.
				if (pageCount <= this.page && miniPage == 0) {
					this.page = pageCount;
				}
			}

			// おくりものをセットする
			this.SetPresents();

			// ロゴを消す
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);

			// ダイアログを表示する
			Instantiate(Resources.Load("UIDialog"));
			// The dialog text depends only on the flag passed to connect, not on how many presents
			// were removed.
			if (get_all_flag) {
				SingletonMonoBehaviour<StateDialog>.Instance.message.text = "全ての郵便をうけとった";
			} else {
				SingletonMonoBehaviour<StateDialog>.Instance.message.text = "1通の郵便をうけとった";
			}
			// onPress is cleared only when this dialog's callback runs, so input stays blocked
			// until the player closes the dialog.
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
				SingletonMonoBehaviour<StateHomeBar>.Instance.SetPresentCount();
				onPress = false;
			};
		};

		// resendボタンが押された時挙動
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate() {
			// 通信関数を再度起動する
			StartCoroutine(connect(get_all_flag));
		};

		// ResponseHeader解析
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}
	// メンバメソッド end

	// デストラクタ
	void OnDestroy()
	{
		// Assets such as the downloaded atlases and textures are released here once nothing
		// references them.
		Resources.UnloadUnusedAssets();
	}

}
