/*
 * Toggles the Spanish and English prize sprites independently, so callers decide which language
 * versions show, and both may be on at once.
 */
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class PanelPrizesManager : MonoBehaviour
{
  
    public GameObject Sprite_ES;
    public GameObject Sprite_EN;

    public void SetEnableEnglishSprite(bool enabled)
    {
            Sprite_EN.SetActive(enabled);
    }

    public void SetEnableSpanishSprite(bool enabled)
    {
            Sprite_ES.SetActive(enabled);
    }
}
