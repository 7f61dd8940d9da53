using UnityEngine;
using Garveto;

/// <summary>
/// The opening (GameState.Tutorial, prefab UITutorial): shown after tutorial_start and from the
/// title's opening button. Its end completes the first of the five tutorial parts and leads to the
/// map, where the map's tutorial goes on.
/// </summary>
public class StateTutorial : SingletonMonoBehaviour<StateTutorial>
{
	bool isPressed = false;     // 選択っぱなし禁止

	public void Awake()
	{
		if (this != Instance)
		{
			Destroy(gameObject);
			return;
		}
	}

	// オープニング終了
	public void OkButtonEvent()
	{
		if (isPressed)
		{
			return;
		}
		isPressed = true;

		// A replay by a player past the first part goes straight to the map.
		if (SingletonMonoBehaviour<UserMapModel>.Instance.Get(false).tutorialProgress != UserMapModel.TutorialProgress.Finish1)
		{
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
			return;
		}

		Instantiate(Resources.Load("UIDialogTutorialProgress"));
		SingletonMonoBehaviour<StateDialogTutorialProgress>.Instance.Play1stComplete();
		StateDialogTutorialProgress.callback = delegate()
		{
			SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.Map, 0.5f);
		};
	}
}
