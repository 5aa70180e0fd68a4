// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture, UIAtlas, UISpriteData, UIPanel,
// UIInput): with nothing drawn, each widget keeps the state the game gives it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of everything drawn: colour, size and draw order.</summary>
public abstract class UIWidget : MonoBehaviour
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
}

public class UILabel : UIWidget
{
	[SerializeField] protected string mText = "";

	public string text { get { return mText; } set { mText = value; } }
}

public class UISprite : UIWidget
{
	[SerializeField] protected UIAtlas mAtlas;
	[SerializeField] protected string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIWidget
{
	[SerializeField] protected Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

/// <summary>One sprite of an atlas: its name and pixel size.</summary>
public class UISpriteData
{
	public string name = "";
	public int width;
	public int height;
}

/// <summary>A set of named sprites; a replacement atlas answers in its place.</summary>
public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	/// <summary>Set at run time only (kept out of the scene data, as an atlas may not replace itself).</summary>
	public UIAtlas replacement { get; set; }

	/// <summary>The sprite of that name, or null when the atlas has none.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (replacement != null)
		{
			return replacement.GetSprite(name);
		}
		return spriteList.Find(s => s.name == name);
	}
}

/// <summary>A panel: its clip region (centre x, y and size z, w) gives its size, else the screen does.</summary>
public class UIPanel : MonoBehaviour
{
	[SerializeField] protected Vector4 mClipRange;

	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
	public float width { get { return clipRange.z > 0f ? clipRange.z : Screen.width; } }
	public float height { get { return clipRange.w > 0f ? clipRange.w : Screen.height; } }
}

/// <summary>A text field: value is the typed text, shown on its label (the default text when empty).</summary>
public class UIInput : MonoBehaviour
{
	public UILabel label;
	[SerializeField] protected string mValue = "";
	[SerializeField] protected string mDefaultText = "";

	public string defaultText { get { return mDefaultText; } set { mDefaultText = value; } }

	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? "";
			if (label != null)
			{
				label.text = mValue.Length > 0 ? mValue : mDefaultText;
			}
		}
	}
}
