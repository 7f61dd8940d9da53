/*
 * Shows one error dialog that sends the player back to the "LM" scene once any exception is handed
 * over. Start fills the numbered message table and a default message. Update then polls the shared
 * exception field every frame. When the field is set, it opens the dialog with whatever text is in
 * message at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExceptionManager : SingletonMonoBehaviour<ExceptionManager>
{
    public System.Exception exception = null;
    /// <summary>
    /// Filled in Start with keys 1 to 11; it is also read by the dialog callback.
    /// </summary>
    public Dictionary<int, string> errorMessages;
    /// <summary>
    /// The text the dialog shows; it is read when the dialog opens, so it must be set before
    /// exception.
    /// </summary>
    public string message;
    /// <summary>
    /// Once set, nothing in this class clears it, so at most one dialog is opened per instance.
    /// </summary>
    bool isDialog = false;

    public void Awake()
    {
        // Destroy(this) removes only this component from a duplicate object, leaving its
        // GameObject in place.
        if (this != SingletonMonoBehaviour<ExceptionManager>.Instance) {
            Destroy(this);
        }
    }

    // Use this for initialization
    void Start () {
        setErrorMessages();
        message = "エラーが発生しました\nタイトルに戻ります";
    }
	
    // Update is called once per frame
    void Update () {
        if (!isDialog && exception != null) {
            isDialog = true;
            exceptionDialog ();
        }
    }

    private void setErrorMessages() {
        errorMessages = new Dictionary<int, string> ();
        errorMessages [1] = "エラーが発生しました\nタイトルに戻ります(1)";
        errorMessages [2] = "エラーが発生しました\nタイトルに戻ります(2)";
        errorMessages [3] = "期間が過ぎました\nタイトルに戻ります";
        errorMessages [4] = "引き継ぎ失敗\nタイトルに戻ります";
        errorMessages [5] = "使用できない文字があります\nタイトルに戻ります";
        errorMessages [6] = "登録失敗\nタイトルに戻ります";
        errorMessages [7] = "新しいデータがあります\nタイトルに戻ります";
        errorMessages [8] = "非対応端末です";
        errorMessages [9] = "不正なデータが送られました\n引き継ぎをした場合は\n引き継いだ端末でアクセスしてください";
        errorMessages [10] = "バージョンが更新されました\nストアで更新してください";
        errorMessages[11] = "想定外の位置情報です";
    }

    private void exceptionDialog() {
        SingletonMonoBehaviour<FadeManager>.Instance.Initialize ();
        Instantiate(Resources.Load ("UIDialog"));
        SingletonMonoBehaviour<StateDialog>.Instance.message.text = message;
        // The comparison is by text, so whenever message equals entry 10, the URL is opened before
        // the scene loads.
        SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate() {
            if (message == errorMessages[10]) {
                Application.OpenURL("https://app-store.example/update");
            }
            SceneManager.LoadScene("LM");
        };
    }
}
