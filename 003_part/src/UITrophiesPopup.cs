/*
 * Shows a popup for one unlocked achievement, with an OK button and a close button. Setting
 * Achievement fills in or hides the name and icon. OnShowFinished adds click listeners on the
 * first show and Hide removes them. OnClick raises OnTrophiesRoomRequested for OK and OnClosePopup
 * for close.
 */
using UnityEngine;

public class UITrophiesPopup : UISlidingPanel
{
	public UniRate m_RateManager;
	public UILabel NameLabel;
	public UISprite IconSprite;
	public Collider CloseButton;
	public Collider OkButton;
	
	
	public delegate void OnTrophiesRoomRequestedDelegate(Achievement achievement);
	
	public delegate void OnClosePopupDelegate();

	public event OnTrophiesRoomRequestedDelegate OnTrophiesRoomRequested;
	public event OnClosePopupDelegate OnClosePopup;
	
	
	protected Achievement _achievement = null;
	
	public Achievement Achievement
	{
		get { return _achievement; }
		set
		{
			// A non-null value shows the name and unlocked icon. null clears both and hides them.
			_achievement = value;
			
			if (_achievement != null)
			{
				NameLabel.text = _achievement.Name;
				NameLabel.gameObject.SetActive(true);
				IconSprite.spriteName = _achievement.UnlockedSpriteName;
				IconSprite.gameObject.SetActive(true);
			}
			else
			{
				NameLabel.text = string.Empty;
				NameLabel.gameObject.SetActive(false);
				IconSprite.spriteName = string.Empty;
				IconSprite.gameObject.SetActive(false);
			}
		}
	}
	
	public override void Hide(float time)
	{
		UIEventListener.Get(this.OkButton.gameObject).onClick -= this.OnClick;
		UIEventListener.Get(this.CloseButton.gameObject).onClick -= this.OnClick;
		
		this.Hide_Impl(time);
	}

	protected override void OnShowFinished()
	{
		if (this._wasAlreadyVisible == false)
		{
			// Listeners are added only when _wasAlreadyVisible is false, matching the removal in
			// Hide.
			UIEventListener.Get(this.OkButton.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClick);
			UIEventListener.Get(this.CloseButton.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClick);
		}
		
		this.OnShowFinished_Impl();
	}
	
	protected virtual void OnClick(GameObject button)
	{
		if (button == OkButton.gameObject)
		{
			if (this.OnTrophiesRoomRequested != null)
			{
				// Passes whatever achievement is currently set, which can be null.
				this.OnTrophiesRoomRequested(_achievement);
			}
		}
		else if (button == this.CloseButton.gameObject)
		{
			if (this.OnClosePopup != null)
			{
				this.OnClosePopup();
			}
		}
	}
}
