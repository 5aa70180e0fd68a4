using UnityEngine;

/// <summary>
/// Popup of the trophy room with the name, description and locked or unlocked sprite of one
/// trophy; Close asks the quiz manager to close it.
/// </summary>
public class UITrophiesRoomDetailPanel : UISlidingPanel
{
	public QuizlyBackend Backend;
	public QuizGUI QuizManager;

	public UILabel NameLabel;
	public UILabel DescriptionLabel;
	public UISprite IconSprite;
	public UIButton CloseButton;

	protected AchievementProgress _achievement;

	public AchievementProgress Achievement
	{
		get { return _achievement; }
		set
		{
			_achievement = value;
			NameLabel.text = value.Name;
			DescriptionLabel.text = value.Description;
			IconSprite.spriteName = value.Achieved ? value.UnlockedSpriteName : value.LockedSpriteName;
		}
	}

	public override void Hide(float time)
	{
		UIEventListener.Get(this.CloseButton.gameObject).onClick -= this.OnClick;
		this.Hide_Impl(time);
	}

	protected override void OnShowFinished()
	{
		// Hooked only on a fresh show, pairing with the removal in Hide.
		if (!this._wasAlreadyVisible)
		{
			UIEventListener.Get(this.CloseButton.gameObject).onClick += this.OnClick;
		}
		this.OnShowFinished_Impl();
	}

	protected virtual void OnClick(GameObject button)
	{
		if (button == this.CloseButton.gameObject)
		{
			QuizManager.CloseTrophiesRoomDetail();
		}
	}
}
