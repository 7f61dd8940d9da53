/*
 * Sets the material render queue of each direct child's Renderer to 3000 plus depth at Start;
 * deeper descendants and later-added children are left unchanged.
 */
using UnityEngine;

/// <summary>
/// 2DのUIレイヤーを管理する
/// </summary>
public class LayerManager : MonoBehaviour {
    [SerializeField]
    public int depth;

    // Use this for initialization
    void Start () {
        // 直下の子要素のRendererを取得して書き換える
        Transform layer_objects = transform;
        for (int i = 0; i < layer_objects.childCount; i++)
        {
            Renderer render = layer_objects.GetChild(i).gameObject.GetComponent<Renderer>();
            if (render != null) {
                // With depth 5 this gives 3005; reading material gives each renderer its own
                // material instance.
                render.material.renderQueue = 3000 + depth;
            }
        }
    }
}
