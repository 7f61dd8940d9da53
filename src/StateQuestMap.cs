/*
 * Loads two street-view textures as the quest backdrop, one for the lower mesh and one for the
 * upper mesh. It requests them with the values -70 and 20. The second request is made inside the
 * first callback, so the sub-state only advances after both textures have arrived. At that point
 * it moves to Wait if tutorialProgress is 3, and to BattleStart otherwise. The two gray-out
 * overlays start transparent, and SetGrayOut and ResetGrayOut switch their alpha between 1 and 0.
 */
using UnityEngine;

public class StateQuestMap : SingletonMonoBehaviour<StateQuestMap> {
    [SerializeField]
    private MeshRenderer mapUnderMeshRenderer;
    [SerializeField]
    private MeshRenderer mapUpperMeshRenderer;
    [SerializeField]
    private UISprite grayOutUnder;
    [SerializeField]
    private UISprite grayOutUpper;

	private void Start () {
        // The overlays are hidden at start by setting alpha to 0 while keeping the colour
        // channels.
        grayOutUnder.color = new Color(grayOutUnder.color.r, grayOutUnder.color.g, grayOutUnder.color.b, 0f);
        grayOutUpper.color = new Color(grayOutUnder.color.r, grayOutUnder.color.g, grayOutUnder.color.b, 0f);
        SingletonMonoBehaviour<GoogleMapManager>.Instance.SetGoogleMap(GoogleMapManager.MapType.StreetView, -70f,
            (Texture texture) => {
                mapUnderMeshRenderer.material.mainTexture = texture;
                SingletonMonoBehaviour<GoogleMapManager>.Instance.SetGoogleMap(GoogleMapManager.MapType.StreetView, 20f,
                    (Texture upperTexture) => {
                        mapUpperMeshRenderer.material.mainTexture = upperTexture;
                        if (SingletonMonoBehaviour<StateQuest>.Instance.userMapModel.tutorialProgress == 3) {
                            SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.Wait;
                        } else {
                            SingletonMonoBehaviour<StateQuest>.Instance.questSubState = StateQuest.QuestSubState.BattleStart;
                        }
                    }
                );
            }
        );
	}

	private void Update () {
        
	}

    public void SetGrayOut() {
        grayOutUnder.color = new Color(grayOutUnder.color.r, grayOutUnder.color.g, grayOutUnder.color.b, 1f);
        grayOutUpper.color = new Color(grayOutUnder.color.r, grayOutUnder.color.g, grayOutUnder.color.b, 1f);
    }

    public void ResetGrayOut() {
        grayOutUnder.color = new Color(grayOutUnder.color.r, grayOutUnder.color.g, grayOutUnder.color.b, 0f);
        grayOutUpper.color = new Color(grayOutUnder.color.r, grayOutUnder.color.g, grayOutUnder.color.b, 0f);
    }

}
