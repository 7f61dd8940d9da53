/*
 * Shows one of the player's titles and selects it on a tap. Start reads the master title for
 * userTitleModel.titleId into the two labels. A press and release less than 25 pixels apart saves
 * the title id, refreshes the user info title and closes the title list dialog.
 */
using UnityEngine;
using Garveto;

public class TitleListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel titleLabel;
    
    [SerializeField]
    private UILabel conditionLabel;

    public UserTitleListModel.UserTitleModel userTitleModel;

    private Vector3 position;
    
    // Use this for initialization
    void Start()
    {
        MasterTitleListModel.MasterTitleModel masterTitleModel = MasterTitleListModel.Instance.Get(userTitleModel.titleId);

        // Line breaks in the name are removed for this label only.
        string title = masterTitleModel.name.Replace("\n", string.Empty);
        this.titleLabel.text = title;
        
        this.conditionLabel.text = masterTitleModel.description;
    }
    
    // Update is called once per frame
    void Update()
    {

    }

    public void PressStartEvent() {
        this.position = Input.mousePosition;
    }
    
    public void PressEndEvent() {
        
        float move = Vector3.Distance(this.position, Input.mousePosition);
        if( move < 25f )
        {
            LocalData.Instance.SetTitleId(this.userTitleModel.titleId);
        
            StateUserInfo.Instance.SetTitle();
        
            StateDialogTitleList.Instance.BackButtonEvent();
        }
    }
}
