/*
 * Turns server response text into updates of many singleton data models, and drives the failure
 * and retry dialogs around that work. ParseResponse screens the text in order: empty text offers a
 * resend, text that starts as HTML or is not a JSON object ends in a failure dialog, a
 * "maintenance" key shows a maintenance dialog, and an "error" key maps its code to a message.
 * Otherwise an optional weather id is stored and parseData runs as a coroutine. parseData hands
 * each known key's value to its model, waits a frame after each one, then invokes and clears
 * callback. A resend goes through resendFlag, which Update turns into the resend coroutine;
 * getCommonWWWForm builds the shared request fields, encrypting several of them with EncryptRJ256.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using MiniJSON;
using Garveto;

public class Model : SingletonMonoBehaviour<Model>
{
	/// <summary>
	/// Invoked once, after parseData has processed every key present, and then set to null; each
	/// failure path nulls it first, so it does not run once a failure dialog has been shown.
	/// </summary>
	public Callback callback;
	public delegate void Callback();
	/// <summary>
	/// Called by resend after the user accepts the retry dialog; nothing here clears it, so one
	/// assignment serves every later retry.
	/// </summary>
	public Callback resendCallback;
	/// <summary>
	/// Set by the retry dialog's yes handler and consumed in Update, which starts the resend
	/// coroutine from this component.
	/// </summary>
	private bool resendFlag;

	public void Awake()
	{
		// Any Model other than the one Instance resolves to destroys its whole GameObject, so a
		// single Model stays live.
		if (this != Instance)
		{
			Destroy(gameObject);
			return;
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (resendFlag)
		{
			// Cleared before the coroutine starts, so each yes press produces exactly one resend.
			resendFlag = false;
			StartCoroutine(resend());
		}
	}

	/// <summary>
	/// Returns true only when parsing has been started; the models then fill over the following
	/// frames and callback fires after that, so true does not mean the data is already stored.
	/// Every other branch returns false.
	/// </summary>
	public bool ParseResponse(string www_text)
	{
		if (!string.IsNullOrEmpty(www_text))
		{
			// Text opening with an HTML line break is treated as a server-side error page rather
			// than JSON.
			if (www_text.StartsWith("<br />"))
			{
				callback = null;
				parseFailure("予期せぬエラーが発生しました\nタイトルに戻ります");
				return false;
			}

			// The cast yields null for anything that is not a JSON object at the top level, such
			// as an array or malformed text, and this is handled the same way as unparsable text.
			var json_root = Json.Deserialize(www_text) as Dictionary<string, object>;

			if (json_root == null)
			{
				callback = null;
				parseFailure("予期せぬエラーが発生しました\nタイトルに戻ります");
				return false;
			}

			// This branch keeps callback and shows no dialog that returns to the title; the first
			// UILabel found in the instantiated prefab receives the server's message.
			if (json_root.ContainsKey("maintenance") == true)
			{
				var maintenance_dialog = Instantiate(Resources.Load("UIMaintenance")) as GameObject;
				var maintenance_message = maintenance_dialog.GetComponentsInChildren<UILabel>()[0];
				maintenance_message.text = (string)json_root["maintenance"];
				return false;
			}

			if (json_root.ContainsKey("error") == true)
			{
				callback = null;
				// The value must be a string holding an integer that indexes
				// ExceptionManager.errorMessages; for example "9" selects errorMessages[9], and
				// the failure dialog shows that text.
				var error_code = int.Parse((string)json_root["error"]);
				parseFailure(SingletonMonoBehaviour<ExceptionManager>.Instance.errorMessages[error_code]);

				// With error 9, a user map sent alongside the error is still stored, so the user
				// model can change even though the request failed.
				if (error_code == 9 && json_root.ContainsKey("user_map") == true)
				{
					try
					{
						SingletonMonoBehaviour<UserMapModel>.Instance.Set(json_root["user_map"]);
					}
					catch
					{
						parseFailure("エラーが発生しました(0)\nタイトルに戻ります");
					}
				}

				return false;
			}

			// A weather id that fails to parse is ignored and the previous weatherId stays in
			// place.
			if (json_root.ContainsKey("weather_id") == true)
			{
				try
				{
					SingletonMonoBehaviour<GameController>.Instance.weatherId = int.Parse((string)json_root["weather_id"]);
				}
				catch
				{
				}
			}

			// Storing happens later in the coroutine, so callers must wait for callback instead of
			// reading the models right after this returns.
			StartCoroutine(parseData(json_root));
		}
		else
		{
			// Null or empty text counts as a transport failure: yes sets resendFlag and later runs
			// resendCallback, and no shows the failure dialog that leads back to the title scene.
			callback = null;
			Instantiate(Resources.Load("UIDialogYesNo"));
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.message.text = "通信に失敗しました\n再送信しますか？";
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.yesCallback = () => { resendFlag = true; };
			SingletonMonoBehaviour<StateDialogYesNo>.Instance.noCallback = () => { parseFailure("タイトルに戻ります"); };
			return false;
		}

		return true;
	}

	/// <summary>
	/// Keys are handled in a fixed order, and each key that is present is followed by a one-frame
	/// wait so large master tables are spread over frames; absent keys cost no frame. A key that
	/// fails shows the failure dialog and clears callback, but the keys after it are still
	/// processed.
	/// </summary>
	IEnumerator parseData(Dictionary<string, object> json)
	{
		// The first wait puts every model change after the frame in which ParseResponse returned.
		yield return null;

		if (json.ContainsKey("user_map") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserMapModel>.Instance.Set(json["user_map"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(1)\nタイトルに戻ります");
			}
			
			yield return null;
		}

		if (json.ContainsKey("master_area") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterAreaListModel>.Instance.Set((Dictionary<string, object>)json["master_area"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(2)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_character") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Set((Dictionary<string, object>)json["master_character"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(3)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_combo_challenge") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterComboChallengeListModel>.Instance.Set((Dictionary<string, object>)json["master_combo_challenge"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(3.4)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_combo_challenge_reward") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterComboChallengeRewardListModel>.Instance.Set((Dictionary<string, object>)json["master_combo_challenge_reward"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(3.5)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_constants") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterConstantsListModel>.Instance.Set((Dictionary<string, object>)json["master_constants"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(3.7)\nタイトルに戻ります");
			}
			
			yield return null;
		}

		if (json.ContainsKey("master_enemy") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterEnemyListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_enemy"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(4)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_enemy_attack") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterEnemyAttackListModel>.Instance.Set((Dictionary<string, object>)json["master_enemy_attack"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(5)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_enemy_skill") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterEnemySkillListModel>.Instance.Set((Dictionary<string, object>)json["master_enemy_skill"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(55)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_growth") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterGrowthListModel>.Instance.Set((Dictionary<string, object>)json["master_growth"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(6)\nタイトルに戻ります");
			}

			yield return null;
		}

		// Each value is parsed as an integer into InformationVersion, overwriting the one before,
		// so the value enumerated last remains.
		if (json.ContainsKey("master_information") == true)
		{
			try
			{
				Dictionary<string, object> master_information_objects = (Dictionary<string, object>)json["master_information"];
				foreach (object master_information_object in master_information_objects.Values)
				{
					SingletonMonoBehaviour<GameController>.Instance.InformationVersion = int.Parse(master_information_object.ToString());
				}
			}
			catch
			{
				parseFailure("エラーが発生しました(17)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_item") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterItemListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_item"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(175)\nタイトルに戻ります");
			}

			yield return null;
		}

		// A failure here is swallowed with no dialog, and processing continues with the next key.
		if (json.ContainsKey("master_location") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterLocationListModel>.Instance.Set((Dictionary<string, object>)json["master_location"]);
			}
			catch
			{
			}

			yield return null;
		}

		if (json.ContainsKey("master_login_bonus") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterLoginBonusListModel>.Instance.Set((Dictionary<string, object>)json["master_login_bonus"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(7)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_mission") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterMissionListModel>.Instance.Set((Dictionary<string, object>)json["master_mission"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(8)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_point_shop") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterPointShopListModel>.Instance.Set((Dictionary<string, object>)json["master_point_shop"]);
			}
			catch (Exception e)
			{
				// Here the exception text is appended to the dialog message.
				parseFailure("エラーが発生しました(8.5)\nタイトルに戻ります" + e);
			}

			yield return null;
		}

		if (json.ContainsKey("master_prefectures") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterPrefecturesListModel>.Instance.Set((Dictionary<string, object>)json["master_prefectures"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(9)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_quest") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterQuestListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_quest"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(10)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_ranking") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterRankingListModel>.Instance.Set((Dictionary<string, object>)json["master_ranking"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(105)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_ranking_quest") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterRankingQuestListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_ranking_quest"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(106)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_ranking_reward_point") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterRankingRewardPointListModel>.Instance.Set((Dictionary<string, object>)json["master_ranking_reward_point"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(107)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_ranking_reward_ranking") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterRankingRewardRankingListModel>.Instance.Set((Dictionary<string, object>)json["master_ranking_reward_ranking"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(108)\nタイトルに戻ります");
			}
			
			yield return null;
		}

		if (json.ContainsKey("master_search") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterSearchListModel>.Instance.Set((Dictionary<string, object>)json["master_search"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(11)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_shop") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterShopListModel>.Instance.Set((Dictionary<string, object>)json["master_shop"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(12)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_skill") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterSkillListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_skill"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(13)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_title") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterTitleListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_title"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(135)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("master_travel") == true)
		{
			try
			{
				SingletonMonoBehaviour<MasterTravelListModel>.Instance.MultiSet((Dictionary<string, object>)json["master_travel"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(137)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("user_character") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserCharacterListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_character"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(14)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("user_character_history") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserCharacterHistoryListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_character_history"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(15)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("user_combo_challenge") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserComboChallengeListModel>.Instance.Set((Dictionary<string, object>)json["user_combo_challenge"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(155)\nタイトルに戻ります");
			}

			yield return null;
		}

		if (json.ContainsKey("user_deck") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserDeckListModel>.Instance.Set((Dictionary<string, object>)json["user_deck"]);
			}
			catch
			{
				parseFailure("エラーが発生しました(16)\nタイトルに戻ります");
			}

			yield return null;
		}

		// From this key through quest_god, a failure does not show a dialog; the model's
		// CreateTable is called instead and callback can still run.
		if (json.ContainsKey("user_god") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserGodListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_god"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserGodListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_god_history") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserGodHistoryListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_god_history"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserGodHistoryListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_mission") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserMissionListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_mission"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserMissionListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_present") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserPresentListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_present"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserPresentListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_quest") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserQuestListModel>.Instance.Set((Dictionary<string, object>)json["user_quest"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserQuestListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_quest_stock") == true)
		{
			try
			{
				// The raw value is passed without a dictionary cast, so the model receives
				// whatever type the JSON held.
				SingletonMonoBehaviour<UserQuestStockModel>.Instance.Set(json["user_quest_stock"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserQuestStockModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_ranking") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserRankingListModel>.Instance.Set((Dictionary<string, object>)json["user_ranking"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserRankingListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_search") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserSearchListModel>.Instance.Set((Dictionary<string, object>)json["user_search"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserSearchListModel>.Instance.CreateTable();
			}
			
			yield return null;
		}

		if (json.ContainsKey("user_search_ticket") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserSearchTicketListModel>.Instance.Set((Dictionary<string, object>)json["user_search_ticket"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserSearchTicketListModel>.Instance.CreateTable();
			}
			
			yield return null;
		}

		if (json.ContainsKey("user_title") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserTitleListModel>.Instance.MultiSet((Dictionary<string, object>)json["user_title"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserTitleListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("user_travel") == true)
		{
			try
			{
				SingletonMonoBehaviour<UserTravelListModel>.Instance.Set((Dictionary<string, object>)json["user_travel"]);
			}
			catch
			{
				SingletonMonoBehaviour<UserTravelListModel>.Instance.CreateTable();
			}

			yield return null;
		}

		if (json.ContainsKey("quest_god") == true)
		{
			try
			{
				SingletonMonoBehaviour<QuestGodListModel>.Instance.Set((Dictionary<string, object>)json["quest_god"]);
			}
			catch
			{
				SingletonMonoBehaviour<QuestGodListModel>.Instance.CreateTable();
			}
			
			yield return null;
		}

		// Clearing after the call means a callback assigned from inside callback itself is
		// discarded.
		if (callback != null)
		{
			callback();
			callback = null;
		}
	}

	/// <summary>
	/// Waits half a second before calling resendCallback, and does nothing if no resend callback is
	/// set.
	/// </summary>
	IEnumerator resend()
	{
		yield return new WaitForSeconds(0.5f);
		if (resendCallback != null)
		{
			resendCallback();
		}
	}

	/// <summary>
	/// Clears callback, resets FadeManager and shows a one-button dialog whose close handler loads
	/// scene "LM". The message is compared by text with errorMessages[10]; when it matches, an
	/// external web page is opened before the scene load.
	/// </summary>
	void parseFailure(string dialog_message)
	{
		callback = null;
		SingletonMonoBehaviour<FadeManager>.Instance.Initialize();
		Instantiate(Resources.Load("UIDialog"));
		SingletonMonoBehaviour<StateDialog>.Instance.message.text = dialog_message;
		SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
		{
			if (dialog_message == SingletonMonoBehaviour<ExceptionManager>.Instance.errorMessages[10])
			{
				Application.OpenURL("https://goo.gl/m13xX2");
			}
			UnityEngine.SceneManagement.SceneManager.LoadScene("LM");
		};
	}

	/// <summary>
	/// Fields: p carries the encrypted endpoint, os and version are fixed, master_data_version and
	/// transfer_version are encrypted numbers, and user_id comes already encrypted from
	/// UserMapModel. LocalData and UserMapModel instances must exist before this is called.
	/// </summary>
	public WWWForm getCommonWWWForm(string end_point)
	{
		WWWForm data = new WWWForm();
		data.AddField("p", EncryptRJ256(end_point));
		data.AddField("os", "android");
		data.AddField("version", "0.7.1");
		data.AddField("master_data_version", EncryptRJ256(SingletonMonoBehaviour<LocalData>.Instance.GetMasterDataVersion().ToString()));
		data.AddField("user_id", SingletonMonoBehaviour<UserMapModel>.Instance.GetUserIdRJ256());
		data.AddField("transfer_version", EncryptRJ256(SingletonMonoBehaviour<UserMapModel>.Instance.Get(true).transferVersion.ToString()));
		return data;
	}

    /// <summary>
    /// Uses Rijndael with a 256-bit block, CBC mode and PKCS7 padding, and returns the ciphertext
    /// as Base64; each call builds a new cipher object.
    /// </summary>
    public string EncryptRJ256(string prm_text_to_encrypt)
    {
        string key = "PLACEHOLDER_KEY_0000000000000000";
        string iv = "PLACEHOLDER_IV_00000000000000000";

        string sToEncrypt = prm_text_to_encrypt;
        RijndaelManaged rj = new RijndaelManaged();

        rj.Padding = PaddingMode.PKCS7;
        rj.Mode = CipherMode.CBC;
        rj.KeySize = 256;
        rj.BlockSize = 256;

        byte[] key2 = new byte[0];
        byte[] IV2 = new byte[0];
        // The key and IV strings must each encode to exactly 32 UTF-8 bytes to match the 256-bit
        // KeySize and BlockSize.
        key2 = System.Text.Encoding.UTF8.GetBytes(key);
        IV2 = System.Text.Encoding.UTF8.GetBytes(iv);
        ICryptoTransform encryptor = rj.CreateEncryptor(key2, IV2);

        MemoryStream msEncrypt = new MemoryStream();
        CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

        // PKCS7 always adds 1 to 32 bytes: a 5-byte input becomes one 32-byte block, which is 44
        // Base64 characters, while a 32-byte input gains a full padding block and becomes 64
        // bytes, which is 88 characters.
        byte[] toEncrypt = Encoding.UTF8.GetBytes(sToEncrypt);

        csEncrypt.Write(toEncrypt, 0, toEncrypt.Length);
        // FlushFinalBlock writes the padded final block; without it, msEncrypt would lack the last
        // block.
        csEncrypt.FlushFinalBlock();

        byte[] encrypted = msEncrypt.ToArray();
        return Convert.ToBase64String(encrypted);
    }

    /// <summary>
    /// Mirrors EncryptRJ256: Base64 decode, then decryption with the same mode, padding, key and
    /// IV, so both methods must change together.
    /// </summary>
    public string DecryptRJ256(string prm_text_to_decrypt)
    {
        string key = "PLACEHOLDER_KEY_0000000000000000";
        string iv = "PLACEHOLDER_IV_00000000000000000";

        string sEncryptedString = prm_text_to_decrypt;
        RijndaelManaged rj = new RijndaelManaged();

        rj.Padding = PaddingMode.PKCS7;
        rj.Mode = CipherMode.CBC;
        rj.KeySize = 256;
        rj.BlockSize = 256;

        Byte[] key2 = new byte[0];
        byte[] IV2 = new byte[0];

        key2 = System.Text.Encoding.UTF8.GetBytes(key);
        IV2 = System.Text.Encoding.UTF8.GetBytes(iv);

        ICryptoTransform decryptor = rj.CreateDecryptor(key2, IV2);

        byte[] sEncrypted = Convert.FromBase64String(sEncryptedString);

        // The buffer is sized to the ciphertext length, which is always larger than the plaintext
        // because padding adds at least one byte, and it is filled by a single Read call.
        byte[] fromEncrypt = new byte[sEncrypted.Length];

        MemoryStream msDecrypt = new MemoryStream(sEncrypted);

        CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

        csDecrypt.Read(fromEncrypt, 0, fromEncrypt.Length);

        return System.Text.Encoding.UTF8.GetString(fromEncrypt);

    }
}
