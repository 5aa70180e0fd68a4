/*
 * Runs the top title bar and its two messages buttons plus a side-bar button. Setting ShowButtons
 * or EnableButtons calls UpdateButtons. That enables only one messages button, chosen by
 * HasNewMessages, and shows or hides each button through the alpha of its colors. A backend URL
 * label is shown only in debug builds.
 */
using UnityEngine;

public class UITitleBar : UISlidingPanel
{
	public GameObject rightAnchor;
	public GameObject m_TopBar;
	public UIButton MessagesButton;
	public UIButton MessagesButton2;
	public UIButton m_SideBarButton;
	public GameObject m_URLWrapper;
	public UILabel m_URLLabel;
	public QuizGUI m_QuizManager;
	public UISprite m_LeftBackground;
	public UISprite m_CenterBackground;
	public UISprite m_RightBackground;
	
	/// <summary>
	/// Changing this does not refresh the buttons on its own. The change takes effect the next time
	/// ShowButtons or EnableButtons is set.
	/// </summary>
	public bool HasNewMessages = false;
	
	protected bool _showButtons = false;
	protected bool _enableButtons = false;
	
	public bool ShowButtons
	{
		get { return _showButtons; }
		set { _showButtons = value; UpdateButtons(); }
	}
	
	public bool EnableButtons
	{
		get { return _enableButtons; }
		set { _enableButtons = value; UpdateButtons(); }
	}
	
	public void OnEnable()
	{
		if (!Debug.isDebugBuild)
		{
			m_URLWrapper.SetActive (false);
		}
		else
		{
			m_URLLabel.text = m_QuizManager.BackendUrl;
		}
	}
	
	public override void Hide(float time)
	{
		// Always passes -1 to Hide_Impl, whatever time is given.
		this.Hide_Impl(-1.0f);
	}
	
	protected virtual void ChangeButtonColor(UIButton button, bool isVisible, bool isEnabled)
	{
		Color defaultColor = button.defaultColor;
		// Buttons are hidden by setting color alpha to 0 in both the normal and disabled states.
		// The button can still be enabled while hidden this way.
		defaultColor.a     = isVisible ? 1.0f : 0.0f;
		button.defaultColor = defaultColor;
		
		Color disabledColor = button.disabledColor;
		disabledColor.a = isVisible ? 1.0f : 0.0f;
		button.disabledColor = disabledColor;
		
		// UpdateColor gets false as its second argument while this object is active in the
		// hierarchy, and true otherwise.
		if (this.gameObject.activeInHierarchy)
		{
			button.UpdateColor(isEnabled, false);
		}
		else
		{
			button.UpdateColor(isEnabled, true);
		}
	}
	
	protected virtual void UpdateButtons()
	{
		bool isEnabled = EnableButtons;
		bool isVisible = ShowButtons;
		
		// Only one of the two messages buttons is enabled at a time: the second when
		// HasNewMessages is true, the first otherwise. Both are disabled when EnableButtons is
		// false.
		MessagesButton.isEnabled = (isEnabled && !HasNewMessages);
		MessagesButton2.isEnabled = (isEnabled && HasNewMessages);
		m_SideBarButton.isEnabled = isEnabled;
		
		ChangeButtonColor(MessagesButton, isVisible, isEnabled && !HasNewMessages);
		ChangeButtonColor(MessagesButton2, isVisible, isEnabled && HasNewMessages);
		ChangeButtonColor(this.m_SideBarButton, isVisible, isEnabled);
	}
}
