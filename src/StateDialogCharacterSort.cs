/*
 * Lets the player pick one of sixteen character list orders. There is one button per SortType, in
 * ascending and descending pairs for GET, TYPE, RARE, COST, LEVEL, HP, ATTACK and SKILL. Each
 * button passes its value to setSort, which saves it to LocalData, applies it to the user
 * character list and loads the CharacterList state. setSort then runs the callback and plays the
 * close animation. isPress makes only the first press count, so the dialog takes a single choice.
 */
using UnityEngine;

public class StateDialogCharacterSort : SingletonMonoBehaviour<StateDialogCharacterSort>
{
    //==============================
    // SerializeField
    //==============================
    [SerializeField]
    public Animation animations;

    //==============================
    // bool
    //==============================
    bool isPress = false;       // 選択っぱなし禁止

    //==============================
    // delegate
    //==============================
    public delegate void Callback();
    public Callback callback;

	// Use this for initialization
	public void Awake () {
        // A copy that is not the Instance destroys its own GameObject and stops here.
        if (this != Instance)
        {
            Destroy(this.gameObject);
            return;
        }
	}

	// Use this for initialization
	void Start () {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_start");
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Buttons 1 to 16 differ only in the SortType they pass: odd numbers are ascending and even
    /// numbers are descending.
    /// </summary>
    public void Button1PressEvent()
    {
        // All sixteen handlers share this flag, so one press locks out every other button as well.
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.GET_ASC);
    }

    public void Button2PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.GET_DESC);
    }

    public void Button3PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.TYPE_ASC);
    }

    public void Button4PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.TYPE_DESC);
    }

    public void Button5PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.RARE_ASC);
    }

    public void Button6PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.RARE_DESC);
    }

    public void Button7PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.COST_ASC);
    }

    public void Button8PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.COST_DESC);
    }

    public void Button9PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.LEVEL_ASC);
    }

    public void Button10PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.LEVEL_DESC);
    }

    public void Button11PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.HP_ASC);
    }

    public void Button12PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.HP_DESC);
    }

    public void Button13PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.ATTACK_ASC);
    }

    public void Button14PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.ATTACK_DESC);
    }

    public void Button15PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.SKILL_ASC);
    }

    public void Button16PressEvent()
    {
        if (isPress) { return; }
        isPress = true;

        setSort(StateCharacterList.SortType.SKILL_DESC);
    }

    /// <summary>
    /// LocalData stores the enum's int value and the list model receives it, so renumbering
    /// SortType changes what saved choices mean.
    /// </summary>
    void setSort(StateCharacterList.SortType sortType)
    {
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("decide");
        SingletonMonoBehaviour<LocalData>.Instance.SetCharacterSort((int)sortType);
        SingletonMonoBehaviour<Garveto.UserCharacterListModel>.Instance.SetSortUserCharacterListModel((int)sortType);
        // The CharacterList state is requested with 0.5f first, and the dialog's callback and
        // close follow in the same call.
        SingletonMonoBehaviour<FadeManager>.Instance.LoadLevel(State.GameState.CharacterList, 0.5f);
        if (callback != null)
        {
            callback();
        }
        SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("popup_end");
        animations.PlayQueued("PopupEnd", QueueMode.PlayNow);
    }

    //==============================
    // アニメーションイベント
    //==============================
    //終了時に呼ばれる
    void destroy()
    {
        Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        // Frees assets that are no longer referenced once the dialog is gone.
        Resources.UnloadUnusedAssets ();
    }
}
