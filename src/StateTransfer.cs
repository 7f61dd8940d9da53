/*
 * Popup that takes a transfer code typed by the player and posts it as transfer_save. The input
 * label starts with a placeholder at 0.2 alpha, and Update makes it opaque once the text differs.
 * OkButtonEvent filters the text and starts connect, whose Model callback shows a result dialog.
 * onPress blocks repeated taps, and the owner's callback runs on cancel.
 */
using UnityEngine;
using System.Collections;
using Garveto;
using UnityEngine.SceneManagement;

public class StateTransfer : SingletonMonoBehaviour<StateTransfer>
{
	public delegate void Callback();

	[SerializeField]
	public Animation animations;

	[SerializeField]
	private UILabel transferCode, input;

	public Callback callback;

	private bool onPress;

	public void Awake()
	{
		if (this != Instance)
		{
			// A duplicate removes only this component and leaves its GameObject in place.
			Destroy(this);
			return;
		}
	}

	private void Start()
	{
		// The transferCode label is optional; when it is present, it shows the player's own stored
		// transfer code.
		if (transferCode != null)
		{
			transferCode.text = SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).transferCode;
		}

		input.text = "にゅうりょく";
		input.color = new Color(input.color.r, input.color.g, input.color.b, 0.2f);

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
	}

	private void Update()
	{
		if (input.text != "にゅうりょく")
		{
			input.color = new Color(input.color.r, input.color.g, input.color.b, 1.0f);
		}
	}

	public void OkButtonEvent()
	{
		// Empty text, the untouched placeholder, and any text containing the lowercase words from,
		// insert, delete or update are all ignored without feedback.
		if (string.IsNullOrEmpty(input.text))
		{
			return;
		}

		if (input.text == "にゅうりょく")
		{
			return;
		}

		if (input.text.Contains("from"))
		{
			return;
		}
		else if (input.text.Contains("insert"))
		{
			return;
		}
		else if (input.text.Contains("delete"))
		{
			return;
		}
		else if (input.text.Contains("update"))
		{
			return;
		}

		if (onPress)
		{
			return;
		}

		onPress = true;

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(connect(input.text));
	}

	/// <summary>
	/// Runs the owner's callback first, then plays the closing clip. onPress stays set, so no
	/// button reacts while the popup closes.
	/// </summary>
	public void CancelButtonEvent()
	{
		if (onPress)
		{
			return;
		}

		onPress = true;

		if (callback != null)
		{
			callback();
		}

		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
		animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
	}

	private void destroy()
	{
		Destroy(gameObject);
	}

	private System.Collections.IEnumerator connect(string input_text)
	{
		var form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("transfer_save");
		form.AddField("transfer_code", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(input_text));
		var www = new WWW("https://api.game-server.example/lm/end_point.php", form);

		yield return www;

		SingletonMonoBehaviour<Model>.Instance.callback = delegate
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);

			var dic = MiniJSON.Json.Deserialize(www.text) as System.Collections.Generic.Dictionary<string, object>;

			// Only the results success and failure are handled. Success shows a dialog whose
			// callback loads the LM scene; failure shows one whose callback clears onPress so
			// another code can be tried.
			if (dic.ContainsKey("result"))
			{
				if (dic["result"].ToString() == "success")
				{
					Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "引き継ぎ成功！";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate
					{
						SceneManager.LoadScene("LM");
					};

					CancelButtonEvent();
				}
				else if (dic["result"].ToString() == "failure")
				{
					Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "引き継ぎ失敗\n引き継ぎコードを確認してね";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate
					{
						onPress = false;
					};
				}
			}

		};

		// On resend, the same code is posted again through a new coroutine.
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate
		{
			StartCoroutine(connect(input_text));
		};

		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}
}
