/*
 * Lets the player drag this object left and right, and snaps it back when the button is released.
 * A small state machine in Update moves from IDLE to DRAGGING when the button is held, no tutorial
 * is running and none of the listed dialogs is open. Changes go through stepNext, so beginDragging
 * runs once, on entry to DRAGGING. While dragging, doDragging follows the cursor's x and clamps
 * local x to within plus or minus distance.
 */
using UnityEngine;
using Garveto;

public class MapScript : SingletonMonoBehaviour<MapScript>
{
    private STEP step;
    
    private Vector3 defaultPosition;
    private Vector3 screenPoint;
    private Vector3 offset;
    private Vector3 mousePosition;
    
    // ステージング用の変数
    private STEP stepNext = STEP.NONE;
    
    /// <summary>
    /// Local x stays within -200 to 200 while dragging.
    /// </summary>
    private float distance = 200f;
    
    // Use this for initialization
    void Start()
    {
        this.step = STEP.IDLE;
    }
    
    // Update is called once per frame
    void Update()
    {
        switch (this.step) {
            case STEP.IDLE:
                if (Input.GetMouseButton(0)) {
                    // A non-zero tutorial progress returns from Update at once, so no drag can
                    // start.
                    if(UserMapModel.Instance.Get(false).tutorialProgress != 0){
                        return;
                    }
                
                    if (StateDialog.Instance != null || StateDialogGet.Instance != null || StateQuestConfirm.Instance != null || StateQuestConfirmDeck.Instance != null || StateLoginBonus.Instance != null || StatePresent.Instance != null) {
                        return;
                    }

                    this.stepNext = STEP.DRAGGING;
                }
                break;

            case STEP.DRAGGING:
                if (!Input.GetMouseButton(0)) {	
                    // On release, local x and z go back to 0 and y is kept.
                    this.gameObject.transform.localPosition = new Vector3(0, this.gameObject.transform.localPosition.y, 0);
                    this.stepNext = STEP.IDLE;
                }
                break;
        }

        // Applies the pending change and runs the entry action of the new step, so beginDragging
        // runs only once per drag.
        while (this.stepNext != STEP.NONE) {
            this.step = this.stepNext;
            this.stepNext = STEP.NONE;
            switch (this.step) {
                case STEP.DRAGGING:
                    this.beginDragging();
                    break;
            
                case STEP.IDLE:
                    break;
            }
        }

        switch (this.step) {
            case STEP.DRAGGING:
                doDragging();
                break;
        }
    }
    
    private void beginDragging() {
        this.screenPoint = Camera.main.WorldToScreenPoint(this.gameObject.transform.position);
        float moveX = Input.mousePosition.x;
        // Stores the gap between the object and the cursor, so the object keeps its place under
        // the cursor instead of jumping to it. Only the cursor's x is used; the object's own
        // screen y and depth are kept.
        this.offset = this.gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(moveX, this.screenPoint.y, this.screenPoint.z));
    }
    
    private void doDragging() {
        float moveX = Input.mousePosition.x;
        Vector3 cursorPoint = new Vector3(moveX, this.screenPoint.y, this.screenPoint.z);
        Vector3 cursorPosition = Camera.main.ScreenToWorldPoint(cursorPoint) + this.offset;
        this.gameObject.transform.position = cursorPosition; 
        
        // Example: a drag to local x -230 is set back to -200, and z is set to 0.
        if (this.gameObject.transform.localPosition.x <= -1 * this.distance) {
            this.gameObject.transform.localPosition = new Vector3(-1 * this.distance, this.gameObject.transform.localPosition.y, 0);
        } else if (this.distance <= this.gameObject.transform.localPosition.x) {
            this.gameObject.transform.localPosition = new Vector3(this.distance, this.gameObject.transform.localPosition.y, 0);
        }
    }
    
    /// <summary>
    /// NONE is used only as the "no pending change" value of stepNext.
    /// </summary>
    private enum STEP
    {
        NONE = -1,
        IDLE = 0,
        DRAGGING,
    }
}
