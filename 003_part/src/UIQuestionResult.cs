/*
 * Marker for one question's state in a results row. Awake creates a sprite from Atlas, and the
 * public methods switch it between not answered, selected, correct and wrong by changing the
 * sprite name, scale and position.
 */
using UnityEngine;

public class UIQuestionResult : MonoBehaviour
{
    public UIAtlas Atlas;
    public string CorrectAnswerSpriteName;
    public string IncorrectAnswerSpriteName;
    public string NotAnsweredSpriteName;
    public string ArrowSpriteName;
    public string HaloSpriteName;
    public Vector3 SpriteScale = Vector3.one;

    protected UISprite _sprite;

    public virtual void ClearResult()
    {
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.localPosition = Vector3.zero;

        _sprite.spriteName = NotAnsweredSpriteName;
    }

    public virtual void SelectQuestion()
    {
        // The selected arrow is stretched 30% taller and moved 3.5 units down; every other state
        // restores unit scale and zero offset, so states can be switched in any order.
        Vector3 vectorScale = new Vector3(1.0f, 1.3f, 1.0f);
        _sprite.transform.localScale = vectorScale;

        vectorScale = new Vector3(0.0f, -3.5f, 0.0f);
        _sprite.transform.localPosition = vectorScale;

        _sprite.spriteName = ArrowSpriteName;
    }

    public virtual void CorrectAnswer()
    {
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.localPosition = Vector3.zero;

        _sprite.spriteName = CorrectAnswerSpriteName;
    }

    public virtual void WrongAnswer()
    {
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.localPosition = Vector3.zero;

        _sprite.spriteName = IncorrectAnswerSpriteName;
    }

    protected virtual void CreateSprite()
    {
        _sprite = NGUITools.AddWidget<UISprite>(this.gameObject);
        _sprite.atlas = Atlas;
        _sprite.depth = 11;
        // SpriteScale gives the pixel size, rounded: 23.6 wide becomes 24.
        _sprite.width = Mathf.RoundToInt(SpriteScale.x);
        _sprite.height = Mathf.RoundToInt(SpriteScale.y);
    }

    protected virtual void Awake()
    {
        CreateSprite();
    }
}
