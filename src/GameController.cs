using UnityEngine;
using Garveto;

/// <summary>
/// シーン全体の管理
/// A component of scene "LM": it sets up the database when the scene starts, shows and hides the
/// header, footer and loading overlays, and keeps the values that the screens share.
/// </summary>
public class GameController : SingletonMonoBehaviour<GameController>
{
	/// <summary>ヘッダー</summary>
	[SerializeField]
	private StateHeader header;

	/// <summary>フッター</summary>
	[SerializeField]
	private StateFooter footer;

	/// <summary>ロード画面</summary>
	[SerializeField]
	private StateNowLoading nowLoading;

	/// <summary>背景画像</summary>
	[SerializeField]
	private GameObject backgroundSprite;

	/// <summary>背景のちりパーティクル</summary>
	[SerializeField]
	private GameObject dustParticle;

	/// <summary>クエストの3Dカメラ</summary>
	public Camera QuestCamera;

	public UnityAdsManager UnityAdsManager;
	public UnityIAPManager UnityIAPManager;

	/// <summary>Facebookへの投稿を許可するか</summary>
	public bool IsArrowrdFacebook;

	public string DB_PATH;
	public string webViewUrl;
	public int weatherId;
	public string ReviewVersion;
	public int InformationVersion;

	// The UI is laid out for 640 x 1136; the height is fixed and the width follows the screen.
	private const float UI_ROOT_HEIGHT = 1136f;

	public void Awake()
	{
		if (this != Instance)
		{
			Destroy(gameObject);
			return;
		}

		// The screens read the database from their first Start, so it is set up before any of them.
		DB_PATH = Application.persistentDataPath + "/db/garveto.db";
		SingletonMonoBehaviour<Database>.Instance.DBCopy();
	}

	public void setHeaderObject(bool is_active)
	{
		header.gameObject.SetActive(is_active);
	}

	public void setFooterObject(bool is_active)
	{
		footer.gameObject.SetActive(is_active);
	}

	public void setNowLoadingObject(bool is_active)
	{
		nowLoading.gameObject.SetActive(is_active);
	}

	public void SetBackgroundSprite(bool is_active)
	{
		backgroundSprite.SetActive(is_active);
	}

	public void IsDustParticle(bool is_active)
	{
		dustParticle.SetActive(is_active);
	}

	/// <summary>The width of the UI in UI units.</summary>
	public float GetWidth()
	{
		return UI_ROOT_HEIGHT * Screen.width / Screen.height;
	}

	/// <summary>World units per UI unit (the UI root's scale).</summary>
	public float GetUIRootRatio()
	{
		return 2f / UI_ROOT_HEIGHT;
	}
}
