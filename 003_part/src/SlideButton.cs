/*
 * On/off slider widget: clicks on the on, off or toggle collider change Selected, and every
 * property setter calls UpdateGUI so the colors and knob position follow at once. Click handlers
 * are attached in OnEnable and removed in OnDisable, so repeated enable cycles never stack
 * subscriptions.
 */
using UnityEngine;

public class SlideButton : MonoBehaviour
{
	public UISprite Background;

	public UISprite Foreground;

	public Collider OnCollider;
	
	public Collider OffCollider;

	public Collider ToggleCollider;

	public UILabel OnLabel;
	
	public UILabel OffLabel;
	
	[SerializeField]
	protected bool _selected = true;

	[SerializeField]
	protected Color _onBackgroundColor = Color.blue;

	[SerializeField]
	protected Color _offBackgroundColor = Color.gray;
	
	[SerializeField]
	protected Color _onFontColor = Color.white;
	
	[SerializeField]
	protected Color _offFontColor = Color.white;

	[SerializeField]
	protected int _margin = 10;

	#region Properties

	public int Margin
	{
		get
		{
			return _margin;
		}

		set
		{
			_margin = value;
			UpdateGUI();
		}
	}

	public Color OnBackgroundColor
	{
		get
		{
			return _onBackgroundColor;
		}

		set
		{
			_onBackgroundColor = value;
			UpdateGUI();
		}
	}

	public Color OffBackgroundColor
	{
		get
		{
			return _offBackgroundColor;
		}

		set
		{
			_offBackgroundColor = value;
			UpdateGUI();
		}
	}
	
	public Color OnFontColor
	{
		get
		{
			return _onFontColor;
		}
		
		set
		{
			_onFontColor = value;
			UpdateGUI();
		}
	}
	
	public Color OffFontColor
	{
		get
		{
			return _offFontColor;
		}
		
		set
		{
			_offFontColor = value;
			UpdateGUI();
		}
	}
	
	public bool Selected
	{
		get
		{
			return _selected;
		}

		set
		{
			_selected = value;
			UpdateGUI();
		}
	}

	#endregion
	
	#region Methods

	protected virtual void OnClick()
	{
	}

	/// <summary>
	/// Colliders are matched in the order on, off, toggle, so if one object serves two roles the
	/// earlier role decides.
	/// </summary>
	protected virtual void OnClick(GameObject button)
	{
		if (button != null)
		{
			if (OnCollider != null && button.Equals(OnCollider.gameObject))
			{
				Selected = true;
			}
			else if (OffCollider != null && button.Equals(OffCollider.gameObject))
			{
				Selected = false;
			}
			else if (ToggleCollider != null && button.Equals(ToggleCollider.gameObject))
			{
				Selected = !Selected;
			}
		}
	}

	/// <summary>
	/// Background, Foreground and both labels are used without null checks and must be assigned.
	/// Both labels take the current state's font color.
	/// </summary>
	protected virtual void UpdateGUI()
	{
		if (Selected)
		{
			OnLabel.color = OnFontColor;
			OffLabel.color = OnFontColor;
			Background.color = OnBackgroundColor;
			
			// The knob moves within the background width minus the margin on each side: a width of
			// 200, a knob of 80 and a margin of 10 give x = 50 when on and -50 when off.
			Foreground.transform.localPosition = new Vector3(
				0.5f * (Background.width - Foreground.width - 2 * Margin),
				0f,
				0f);
		} 
		else
		{
			OnLabel.color = OffFontColor;
			OffLabel.color = OffFontColor;
			Background.color = OffBackgroundColor;
			
			Foreground.transform.localPosition = new Vector3(
				-0.5f * (Background.width - Foreground.width - 2 * Margin),
				0f,
				0f);
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// Refreshing first makes the visuals match the serialized state before any click arrives.
	/// </summary>
	protected virtual void OnEnable()
	{
		UpdateGUI();
		
		if (OnCollider != null)
		{
			UIEventListener.Get(OnCollider.gameObject).onClick += OnClick;
		}

		if (OffCollider != null)
		{
			UIEventListener.Get(OffCollider.gameObject).onClick += OnClick;
		}

		if (ToggleCollider != null)
		{
			UIEventListener.Get(ToggleCollider.gameObject).onClick += OnClick;
		}
	}

	protected virtual void OnDisable()
	{
		if (OnCollider != null)
		{
			UIEventListener.Get(OnCollider.gameObject).onClick -= OnClick;
		}
		
		if (OffCollider != null)
		{
			UIEventListener.Get(OffCollider.gameObject).onClick -= OnClick;
		}
		
		if (ToggleCollider != null)
		{
			UIEventListener.Get(ToggleCollider.gameObject).onClick -= OnClick;
		}
	}

	#endregion
}
