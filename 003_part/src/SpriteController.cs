/*
 * On start, recentres the assigned sprite and then shifts it 15 units left, leaving its local
 * position at (-15, 0, 0).
 */
using UnityEngine;

public class SpriteController : MonoBehaviour
{
    public UISprite m_Sprite;

    private void Start()
    {
        m_Sprite.transform.localPosition = Vector3.zero;
        var move = m_Sprite.transform.localPosition;
        move.x += -15f;
        m_Sprite.transform.localPosition = move;
    }
}
