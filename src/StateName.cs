/*
 * Runs the name-change popup. Start shows the current name and a faded placeholder in the input
 * label, and Update brightens the input once its text differs from the placeholder. OkButtonEvent
 * validates the text before posting it, and a successful save shows a confirmation dialog and
 * plays the closing animation through CancelButtonEvent. The onPress flag blocks repeat
 * submissions until that dialog's callback clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateName : SingletonMonoBehaviour<StateName>
{

	public delegate void Callback();

	[SerializeField]
	public Animation animations;
	[SerializeField]
	private UILabel nameLabel;
	[SerializeField]
	private UILabel input;
	private bool onPress;
	public StateName.Callback callback;

	public void Awake()
	{
		if (this != Instance)
		{
			// Destroys only this duplicate component and leaves its GameObject in place.
			Destroy(this);
			return;
		}
	}

	private void Start()
	{
		Garveto.UserMapModel.MapModel map_model = SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get();
		// A null or empty name is shown as a row of dashes.
		if (String.IsNullOrEmpty(map_model.name))
		{
			nameLabel.text = "---------";
		}
		else
		{
			nameLabel.text = map_model.name;
		}
		input.text = "にゅうりょく";
		// The placeholder is drawn at 0.2 alpha; Update restores full alpha once the text changes.
		input.color = new Color(input.color.r, input.color.g, input.color.b, .2f);
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
	}

	private void Update()
	{
		if (input.text != "にゅうりょく")
		{
			input.color = new Color(input.color.r, input.color.g, input.color.b, 1);
		}
	}

	public void OkButtonEvent()
	{
		// Empty text or the unchanged placeholder is ignored without any feedback.
		if (String.IsNullOrEmpty(input.text)) { return; }
		if (input.text == "にゅうりょく") { return; }
		// Text containing any of the four words from, insert, delete or update gets the same
		// dialog and is not sent.
		if (input.text.Contains("from"))
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "使用できない文字が含まれているよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
			{
			};
			return;
		}
		if (input.text.Contains("insert"))
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "使用できない文字が含まれているよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
			{
			};
			return;
		}
		if (input.text.Contains("delete"))
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "使用できない文字が含まれているよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate()
			{
			};
			return;
		}
		if (input.text.Contains("update"))
		{
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "使用できない文字が含まれているよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
			{
			};
			return;
		}
		// Checked after validation, so rejected input never sets onPress. Once set, it stays true
		// until the success dialog's callback clears it.
		if (onPress) { return; }
		onPress = true;
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
		SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
		StartCoroutine(connect(input.text));
	}

	public void CancelButtonEvent()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
		animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
	}

	/// <summary>
	/// Runs the caller's callback, if one is set, before the popup object is destroyed.
	/// </summary>
	private void destroy()
	{
		if (callback != null) { callback(); }
		Destroy(gameObject);
	}

	private IEnumerator connect(string input_text)
	{
		WWWForm wwwForm = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("name_save");
		wwwForm.AddField("name", SingletonMonoBehaviour<Model>.Instance.EncryptRJ256(input_text));
		WWW www = new WWW("https://game-server.example/lm/end_point.php", wwwForm);
		yield return www;
		SingletonMonoBehaviour<Model>.Instance.callback = delegate ()
		{
			SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
			Instantiate(Resources.Load("UIDialog"));
			SingletonMonoBehaviour<StateDialog>.Instance.message.text = "名前を変更したよ";
			SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate ()
			{
				onPress = false;
			};
			// Starts the closing animation right after the confirmation dialog is created.
			CancelButtonEvent();
		};
		SingletonMonoBehaviour<Model>.Instance.resendCallback = delegate ()
		{
			//リスポンスに問題があった場合はリトライ
			StartCoroutine(connect(input_text));
		};
		SingletonMonoBehaviour<Model>.Instance.ParseResponse(www.text);
	}

	private void OnDestroy()
	{
		//http://dev.classmethod.jp/smartphone/iphone/massive-memory-warning-solution/#Play
		Resources.UnloadUnusedAssets();
    }
}
