using UnityEngine;

/// <summary>
/// スキルのエフェクトのコントロール
/// </summary>
public class SkillAnimationScript : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// 処理終わり処理
    /// </summary>
    public void playFinishSkillAnimation()
    {
        // The effect object is deactivated, not destroyed, so it remains available for reuse.
        gameObject.SetActive(false);
    }
}
