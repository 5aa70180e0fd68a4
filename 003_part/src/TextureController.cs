/*
 * On awake, rewinds the attached position tween and sets its start height to half of how far the
 * scaled texture is taller than the anchor panel.
 */
using UnityEngine;

public class TextureController : MonoBehaviour
{
    public UIPanel m_Anchorn;

    private void Awake()
    {
        gameObject.GetComponent<TweenPosition>().ResetToBeginning();

        var panelHeight = m_Anchorn.height;
        var textureHeight = GetComponent<UITexture>().height;
        var localScale = this.transform.localScale.y;

        // For example, scale 1, texture height 1000 and panel height 600 give from.y = 200.
        float move = ((localScale * textureHeight) - panelHeight) / 2;
        gameObject.GetComponent<TweenPosition>().from.y = move;
    }
}
