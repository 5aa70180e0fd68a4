/// <summary>
/// A UIDragObject that also tells whether the player is holding it down.
/// </summary>
public class DragObject : UIDragObject
{
	public bool IsPressed { get; protected set; }

	protected virtual void OnPress(bool pressed)
	{
		IsPressed = pressed;
	}
}
