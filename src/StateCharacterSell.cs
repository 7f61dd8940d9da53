/*
 * Builds the screen that shows up to fifteen characters queued for selling, with their total sell
 * points and a warning when a rare one is queued, then sends the sale to the server. The queue
 * lives in the shared UserCharacterListModel sell list: Start and every refresh read it, and the
 * display, the point total and the warning are rebuilt from it together. Taps on a slot go through
 * a three-state machine that Update advances each frame. A short tap opens the multi-select
 * character list, and a long hold opens the info view for that slot's character. The OK button
 * joins the queued stock ids into one string and posts it through the connect coroutine, whose
 * success dialog clears the queue and redraws the screen. Whether the queue survives leaving the
 * screen depends on resetFlag, which OnDestroy checks.
 */
using UnityEngine;
using System;
using System.Collections;
using Garveto;

/// <summary>
/// Sell screen controller, reached through its singleton Instance; the Awake check makes the first
/// registered copy the only live one.
/// </summary>
public class StateCharacterSell : SingletonMonoBehaviour<StateCharacterSell>
{


		/***********************
		* Public Field
		***********************/
		public CharacterSellSubState characterSellSubState;

		/***********************
		* Private Field
		***********************/
		[SerializeField] private GameObject balloon;
		/// <summary>
		/// Shows the summed sell points that setSellPoint writes.
		/// </summary>
		[SerializeField] private UILabel sellPointLabel;
		[SerializeField] private UILabel warningLabel;
		/// <summary>
		/// Fifteen image and type-frame pairs, one pair per slot; setCharacters fills pair N from
		/// the Nth sell-list entry, and OnPressCharacterN reads that same entry.
		/// </summary>
		[SerializeField] private UISprite CharacterImage1;
		[SerializeField] private UISprite CharacterType1;
		[SerializeField] private UISprite CharacterImage2;
		[SerializeField] private UISprite CharacterType2;
		[SerializeField] private UISprite CharacterImage3;
		[SerializeField] private UISprite CharacterType3;
		[SerializeField] private UISprite CharacterImage4;
		[SerializeField] private UISprite CharacterType4;
		[SerializeField] private UISprite CharacterImage5;
		[SerializeField] private UISprite CharacterType5;
		[SerializeField] private UISprite CharacterImage6;
		[SerializeField] private UISprite CharacterType6;
		[SerializeField] private UISprite CharacterImage7;
		[SerializeField] private UISprite CharacterType7;
		[SerializeField] private UISprite CharacterImage8;
		[SerializeField] private UISprite CharacterType8;
		[SerializeField] private UISprite CharacterImage9;
		[SerializeField] private UISprite CharacterType9;
		[SerializeField] private UISprite CharacterImage10;
		[SerializeField] private UISprite CharacterType10;
		[SerializeField] private UISprite CharacterImage11;
		[SerializeField] private UISprite CharacterType11;
		[SerializeField] private UISprite CharacterImage12;
		[SerializeField] private UISprite CharacterType12;
		[SerializeField] private UISprite CharacterImage13;
		[SerializeField] private UISprite CharacterType13;
		[SerializeField] private UISprite CharacterImage14;
		[SerializeField] private UISprite CharacterType14;
		[SerializeField] private UISprite CharacterImage15;
		[SerializeField] private UISprite CharacterType15;
		/// <summary>
		/// Hidden while the success dialog is open and shown again when the dialog's callback runs.
		/// </summary>
		[SerializeField] private GameObject OKButton;

		/// <summary>
		/// Sum of sellPoint over the sell list, cached by setSellPoint so the success dialog can
		/// show the amount without walking the list again.
		/// </summary>
		private int point;
		/// <summary>
		/// Stays true unless CharacterButtonEvent clears it; OnDestroy empties the sell list only
		/// while it is true, so a queue survives a trip to the character list but not a trip back
		/// to the menu.
		/// </summary>
		private bool resetFlag = true;
		/// <summary>
		/// Seconds the current press has lasted; Update adds to it in Press and zeroes it in Wait.
		/// </summary>
		private float time;
		/// <summary>
		/// Stock id under the finger; 0 means no character was found for the pressed slot.
		/// </summary>
		private int touchStockId;
		/// <summary>
		/// Blocks a second OK or Back while one is being handled; only the success dialog's
		/// callback sets it back to false.
		/// </summary>
		private bool onPress;

		/***********************
		* MonoBehaviour method
		***********************/
		public void Awake ()
		{
				// Only the registered singleton survives. A second copy destroys its own
				// object, and the screen is not kept across scene loads.
				if (this != SingletonMonoBehaviour<StateCharacterSell>.Instance) {
						// Destroying the whole object also removes any extra copy's UI, so only
						// the first screen's widgets stay live.
						Destroy (gameObject);
						return;
				}
		}

		/***********************
		* Private method
		***********************/
		//初期設定
		private void Start ()
		{
				// Registers this screen as the current game state before any of its UI is filled
				// in.
				SingletonMonoBehaviour<State>.Instance.CurrentState = State.GameState.CharacterSell;
				SingletonMonoBehaviour<GameController>.Instance.setHeaderObject (true);
				SingletonMonoBehaviour<GameController>.Instance.setFooterObject (true);
				SingletonMonoBehaviour<StateHeader>.Instance.topBarLabel.text = "なかまとおわかれするとマイルが手に入るよ";
				// Re-sorts the user's character list with mode 0 each time the screen opens.
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetSortUserCharacterListModel (0);
				// Starts idle so the first Update frame clears time and touchStockId.
				characterSellSubState = CharacterSellSubState.Wait;
				setCharacters ();
				setSellPoint ();
				setWarningLabel ();
				// The balloon is shown only when nothing is queued, for example after returning
				// from the list with no selection.
				balloon.SetActive (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count == 0);
		}

		//操作
		private void Update ()
		{
				// Press handlers move the state to Press and OnReleaseCharacter moves it to
				// Release; this switch turns those into a short tap, a long hold, or nothing.
				switch (characterSellSubState) {
				case CharacterSellSubState.Wait: // 待機
						// Clearing both values every idle frame is what lets a press on an empty
						// slot find touchStockId still 0.
						time = 0;
						touchStockId = 0;
						break;
				case CharacterSellSubState.Press: // 押された
						// Holding time grows by frame time, so with LongTapTime at 0.5, for
						// example, a hold fires on the first frame after 0.5 seconds in total.
						time += Time.deltaTime;
						// A long hold fires while the finger is still down, without waiting for
						// release.
						if (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < time && touchStockId != 0) {
                                setCharacterInfo ();
								// Returning to Wait here makes OnReleaseCharacter ignore the later
								// release, so a long hold never also counts as a tap.
								characterSellSubState = CharacterSellSubState.Wait;

						}
						break;
				case CharacterSellSubState.Release: // 離された
						// A release within LongTapTime counts as a tap and leaves for the list;
						// for example, with LongTapTime 0.5, a 0.3 second press calls
						// CharacterButtonEvent. The second test also sends a longer press there
						// when no stock id is set.
						if (time <= SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime || (SingletonMonoBehaviour<MasterCharacterListModel>.Instance.LongTapTime < time && touchStockId == 0)) {
                                CharacterButtonEvent ();
						}
						// Each release is handled in a single frame, after which the machine is
						// idle again.
						characterSellSubState = CharacterSellSubState.Wait;
						break;
				default: //その他
						break;
				}
		}

		//表示する見習いさんの準備
		private void setCharacters ()
		{
				// Blanks every slot first so slots past the end of a shorter list show nothing;
				// with 4 entries, slots 5 to 15 stay empty.
				CharacterImage1.spriteName = string.Empty;
				CharacterImage2.spriteName = string.Empty;
				CharacterImage3.spriteName = string.Empty;
				CharacterImage4.spriteName = string.Empty;
				CharacterImage5.spriteName = string.Empty;
				CharacterImage6.spriteName = string.Empty;
				CharacterImage7.spriteName = string.Empty;
				CharacterImage8.spriteName = string.Empty;
				CharacterImage9.spriteName = string.Empty;
				CharacterImage10.spriteName = string.Empty;
				CharacterImage11.spriteName = string.Empty;
				CharacterImage12.spriteName = string.Empty;
				CharacterImage13.spriteName = string.Empty;
				CharacterImage14.spriteName = string.Empty;
				CharacterImage15.spriteName = string.Empty;
				CharacterType1.spriteName = string.Empty;
				CharacterType2.spriteName = string.Empty;
				CharacterType3.spriteName = string.Empty;
				CharacterType4.spriteName = string.Empty;
				CharacterType5.spriteName = string.Empty;
				CharacterType6.spriteName = string.Empty;
				CharacterType7.spriteName = string.Empty;
				CharacterType8.spriteName = string.Empty;
				CharacterType9.spriteName = string.Empty;
				CharacterType10.spriteName = string.Empty;
				CharacterType11.spriteName = string.Empty;
				CharacterType12.spriteName = string.Empty;
				CharacterType13.spriteName = string.Empty;
				CharacterType14.spriteName = string.Empty;
				CharacterType15.spriteName = string.Empty;
				// With an empty list all slots stay blank and no downloads start.
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count == 0)
						return;
				// Slot counter starting at 1 to match the field names; entries past the fifteenth
				// match no branch and are not drawn.
				int i = 1;
				// Walks the list in the same order as OnPressCharacterN and OkButtonEvent, so slot
				// N here is the entry those methods count to N.
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 1) {
								int characterId = model.characterId;
								CharacterImage1.spriteName = string.Empty;
								// The image arrives through a callback once AssetDownload has the
								// atlas; each branch declares its own characterId, so every
								// callback builds its name from its own entry, e.g. id 42 gives
								// sprite "42_small".
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage1.atlas = atlas;
										CharacterImage1.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								// The type frame is set at once from master data, so it may appear
								// before the character image arrives.
								CharacterType1.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 2) {
								int characterId = model.characterId;
								CharacterImage2.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage2.atlas = atlas;
										CharacterImage2.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType2.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 3) {
								int characterId = model.characterId;
								CharacterImage3.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage3.atlas = atlas;
										CharacterImage3.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType3.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 4) {
								int characterId = model.characterId;
								CharacterImage4.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage4.atlas = atlas;
										CharacterImage4.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType4.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 5) {
								int characterId = model.characterId;
								CharacterImage5.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage5.atlas = atlas;
										CharacterImage5.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType5.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 6) {
								int characterId = model.characterId;
								CharacterImage6.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage6.atlas = atlas;
										CharacterImage6.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType6.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 7) {
								int characterId = model.characterId;
								CharacterImage7.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage7.atlas = atlas;
										CharacterImage7.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType7.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 8) {
								int characterId = model.characterId;
								CharacterImage8.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage8.atlas = atlas;
										CharacterImage8.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType8.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 9) {
								int characterId = model.characterId;
								CharacterImage9.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage9.atlas = atlas;
										CharacterImage9.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType9.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 10) {
								int characterId = model.characterId;
								CharacterImage10.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage10.atlas = atlas;
										CharacterImage10.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType10.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 11) {
								int characterId = model.characterId;
								CharacterImage11.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage11.atlas = atlas;
										CharacterImage11.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType11.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 12) {
								int characterId = model.characterId;
								CharacterImage12.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage12.atlas = atlas;
										CharacterImage12.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType12.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 13) {
								int characterId = model.characterId;
								CharacterImage13.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage13.atlas = atlas;
										CharacterImage13.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType13.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 14) {
								int characterId = model.characterId;
								CharacterImage14.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage14.atlas = atlas;
										CharacterImage14.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType14.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						} else if (i == 15) {
								int characterId = model.characterId;
								CharacterImage15.spriteName = string.Empty;
								SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall (characterId, (UIAtlas atlas) => {
										CharacterImage15.atlas = atlas;
										CharacterImage15.spriteName = characterId + "_small";
								});
								MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
								CharacterType15.spriteName = "CharacterTypeFrame_" + masterCharactermodel.type;
						}
						// Counts every entry, including those past fifteen, although only the
						// first fifteen have a branch.
						i++;
				}
		}

		//ポイント表示
		private void setSellPoint ()
		{
				// Reset before summing so a refresh does not add onto the previous total; an empty
				// list shows 0.
				point = 0;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
						// Example: queued characters worth 100 and 250 give point = 350, which is
						// also what the success dialog shows.
						point += masterCharactermodel.sellPoint;
				}
				// The label is rewritten on each refresh, including after a sale, when the cleared
				// list gives 0.
				sellPointLabel.text = point.ToString ();
		}

		//警告
		private void setWarningLabel ()
		{
				// Cleared first, so the label stays empty unless a qualifying entry is found.
				warningLabel.text = string.Empty;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						MasterCharacterListModel.MasterCharacterModel masterCharactermodel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get (model.characterId);
						// Rarity 3 or higher triggers the warning; the loop stops at the first
						// such entry because one match is enough to show the text.
						if (3 <= masterCharactermodel.rarity) {
								warningLabel.text = "レアななかまが含まれているよ\n大丈夫？";
								break;
						}
				}
		}

		/// <summary>
		/// Press handler for slot 1; slots 2 to 15 repeat this body with their own index.
		/// </summary>
		public void OnPressCharacter1 ()
		{
				// With nothing queued, any slot press goes straight to the character list to pick
				// characters.
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				// Counts entries from 1 until it reaches this slot's index and takes that entry's
				// stock id.
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 1) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				// Still 0 when the slot index is past the list's end, so pressing an empty slot
				// also opens the character list.
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				// Only a slot holding a character starts timing; Update decides on release whether
				// it was a tap or a hold.
				characterSellSubState = CharacterSellSubState.Press;
		}
		/// <summary>
		/// Same as OnPressCharacter1 with slot index 2.
		/// </summary>
		public void OnPressCharacter2 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 2) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter3 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 3) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter4 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 4) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter5 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 5) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter6 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 6) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter7 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 7) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter8 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 8) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter9 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 9) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter10 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 10) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter11 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 11) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter12 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 12) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter13 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 13) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		public void OnPressCharacter14 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 14) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		/// <summary>
		/// Same as OnPressCharacter1 with slot index 15, the last slot drawn by setCharacters.
		/// </summary>
		public void OnPressCharacter15 ()
		{
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= 0) {
						CharacterButtonEvent ();
						return;
				}
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						if (i == 15) {
								touchStockId = model.stockId;
								break;
						}
						i++;
				}
				if (touchStockId == 0) {
						CharacterButtonEvent ();
						return;
				}
				characterSellSubState = CharacterSellSubState.Press;
		}
		/// <summary>
		/// Shared release handler for all fifteen slots.
		/// </summary>
		public void OnReleaseCharacter ()
		{
				// Only a press still in progress becomes Release; once a long hold has returned
				// the state to Wait, the release is ignored.
				if (characterSellSubState != CharacterSellSubState.Wait) {
						characterSellSubState = CharacterSellSubState.Release;
				}
		}

        //個別情報の表示
        private void setCharacterInfo ()
        {
                // Guards against opening info with no character chosen.
                if (touchStockId != 0) {
                        // Tells the shared model which stock the info view should show before that
                        // view is created.
                        SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetStock (touchStockId);
                        Instantiate (Resources.Load ("UICharacterInfo"));
                        // On close, the info view's callback zeroes the hold time.
                        SingletonMonoBehaviour<StateCharacterInfo>.Instance.callback = delegate {
                                time = 0;
                        };

                }
        }

        public void CharacterButtonEvent ()
        {
                // Keeps the sell list alive through this screen's OnDestroy so the list screen can
                // edit the current selection.
                resetFlag = false;
                // The list screen is told to come back to this screen and to allow multiple
                // selection.
                MasterCharacterListModel.Instance.backState = State.GameState.CharacterSell;
                MasterCharacterListModel.Instance.selectType = MasterCharacterListModel.SelectType.MULTI;
                // Starts a 0.5 second fade to the character list, which unloads this screen.
                SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel (State.GameState.CharacterList, 0.5f);
        }

		//OKボタン
		public void OkButtonEvent ()
		{
				// Nothing is sent when nothing is queued.
				if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count == 0)
						return;
				// Stops a second tap from starting another request while one is in flight.
				if (onPress == true)
						return;
				onPress = true;
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("decide");
				// Builds a comma-separated id string; for ids 11, 22 and 33 the result is
				// "11,22,33".
				string stockIds = string.Empty;
				int i = 1;
				foreach (UserCharacterListModel.UserCharacterModel model in SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList().Values) {
						// True only on the last entry (i equals Count), which is why no trailing
						// comma is added.
						if (SingletonMonoBehaviour<UserCharacterListModel>.Instance.GetSellList ().Count <= i) {
								stockIds += model.stockId;
						} else {
								stockIds += model.stockId + ",";
						}
						i++;
				}
				// If the loop produced nothing, the guard is released so OK can be tried again.
				if (stockIds != string.Empty) {
						SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (true);
						StartCoroutine (connect (stockIds));
				} else {
						// Only reached without a request, so no callback would otherwise reset
						// onPress.
						onPress = false;
				}
		}
		//戻るボタン
		public void BackButtonEvent ()
		{
				// Shares the onPress guard with OK, so Back does nothing while a sale is in
				// flight.
				if (onPress == true)
						return;
				onPress = true;
				// onPress is never cleared on this path because the fade unloads the screen;
				// resetFlag is still true, so OnDestroy discards the queue.
				SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect ("cancel");
				// ステートの切り替え
				SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel (State.GameState.CharacterMenu, 0.5f);
		}
		//通信
		private IEnumerator connect (string sell_stock_ids)
		{
				// The common form is built with the action name character_sell_save, and the
				// joined ids are added to it.
				WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm ("character_sell_save");
				// The id string goes through EncryptRJ256 before it is added to the form.
				form.AddField ("sell_stock_ids", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256 (sell_stock_ids));
				WWW www = new WWW ("https://gateway.example/lm/end_point.php", form);
				// Waits for the request to finish before the response is handled.
				yield return www;
				// The success callback and resend callback are set before the response text
				// reaches ParseResponse.
				SingletonMonoBehaviour<Model>.Instance.callback = delegate {
						SingletonMonoBehaviour<UserCharacterListModel>.Instance.SetSortUserCharacterListModel (0);
						// OK is hidden while the result dialog is open, so a second sale cannot
						// start from the same queue.
						OKButton.SetActive (false);
						Instantiate (Resources.Load ("UIDialogGet"));
						StateDialogGet.Instance.message.text = "なかまとおわかれして\nマイルを手に入れた";
						StateDialogGet.Instance.amountLabel.text = "× " + point.ToString ();
						StateDialogGet.Instance.point.SetActive (true);
						// Runs when the result dialog closes: the queue is emptied, the slots,
						// points and warning are redrawn from the empty list, and OK works again.
						StateDialogGet.Instance.callback = delegate {
								OKButton.SetActive (true);
									// The sell list is cleared only after the dialog, so point
									// still holds the sold total while the dialog shows it.
									SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllSellList();
								setCharacters ();
								setSellPoint ();
								setWarningLabel ();
								onPress = false;
						};
						SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject (false);
				};
				// A resend runs this coroutine again with the same id string, so the same stock
				// ids are submitted again.
				SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate {
						StartCoroutine (connect (sell_stock_ids));
				};
				// The reply text is handed to the shared Model; no result is handled here
				// directly.
				SingletonMonoBehaviour<Model>.Instance.ParseResponse (www.text);
		}

		/// <summary>
		/// Runs when the scene changes away from this screen.
		/// </summary>
		private void OnDestroy ()
		{
				// True after Back or any exit other than the character list, so the queued
				// selection is dropped then.
				if (resetFlag) {
						SingletonMonoBehaviour<UserCharacterListModel>.Instance.DeleteAllSellList();
				}
				// Lets Unity release assets nothing references any more, such as atlases fetched
				// for the slots.
				Resources.UnloadUnusedAssets ();
		}
	
		/***********************
		* Public enum
		***********************/
		public enum CharacterSellSubState
		{
				/// <summary>
				/// Idle; Update keeps time and touchStockId at 0 while in this state.
				/// </summary>
				Wait,
				Press,
				Release
		}

}//class
