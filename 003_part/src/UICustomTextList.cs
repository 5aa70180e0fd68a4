/*
 * Text list that shows a single entry, initialText, translated through Localization when localized
 * is set, and rebuilds it on Start, on each later enable and from OnLocalize.
 */
using UnityEngine;

public class UICustomTextList : UITextList
{
    public bool localized;
    public string initialText;

    private string _currentLanguage;
    private bool _init;

    public float scrolling
    {
        get
        {
            return mScroll;
        }
        set
        {
            // Negative scroll values are clamped to 0.
            mScroll = Mathf.Max(0.0f, value);
        }
    }

    public void Localize()
    {
        string localizedText = initialText;

        // The key is translated each time, in the current language.
        if (localized)
        {
            localizedText = string.IsNullOrEmpty(localizedText) ? string.Empty : Localization.Get(localizedText);
            _currentLanguage = Localization.language;
        }

        // Clearing first makes repeated calls replace the entry instead of appending another.
        Clear();
        Add(localizedText);
    }

    protected virtual void OnLocalize(Localization loc)
    {
        Localize();
    }

    protected virtual void Start()
    {
        _init = true;
        Localize();
    }

    protected virtual void OnEnable()
    {
        // OnEnable runs before Start the first time, so _init keeps the text from being built
        // twice on startup.
        if (_init)
        {
            Localize();
        }
    }
}
