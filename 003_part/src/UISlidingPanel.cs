/*
 * Shows and hides its object either by sliding it with a TweenPosition to or from an offset of its
 * own size on a chosen side, or by toggling it at once. Each path ends in OnShowFinished or
 * OnHideFinished, reached through the tween callbacks created in Awake or one frame later on the
 * instant path, and these fire OnShow or OnHide. Init lazily caches the camera, object, transform
 * and tween; the show, hide and finish paths call it first.
 */
using DGP.Extensions.UnityEngine;
using UnityEngine;

[RequireComponent(typeof(TweenPosition))]
public class UISlidingPanel : MonoBehaviour {
	
	public enum Direction
	{
		Default,
		Left,
		Right,
		Top,
		Bottom,
		None
	};
	
	public Direction direction;

	public AudioClip showSound;

	public AudioClip hideSound;

	protected Camera _camera;
	
	protected GameObject _gameObject;
	
	protected Transform _transform;
	
	protected TweenPosition _tween;
	
	protected EventDelegate onHideEventDelegate;
	
	protected EventDelegate onShowEventDelegate;

	protected bool _wasAlreadyVisible;

	public delegate void OnShowDelegate(UISlidingPanel panel);

	public event OnShowDelegate OnShow;
	
	public void Hide()
	{
		// Only Default slides, using the tween's configured duration; every other direction hides
		// at once through a zero time.
		if (this.direction == Direction.Default)
		{
			this.Init();
			this.Hide(this._tween.duration);
		}
		else
		{
			this.Hide(0f);
		}
	}

	public virtual void Hide(float time)
	{
		Hide_Impl(time);
	}
	
	public virtual void Show()
	{
		if (this.direction == Direction.Default)
		{
			this.Init();
			this.Show(this._tween.duration);
		}
		else
		{
			// -1 falls under the epsilon test in Show_Impl, so non-Default directions show
			// instantly here.
			this.Show(-1f);
		}
	}
	
	public virtual void Show(float time)
	{
		Show_Impl(time);
	}
	
	public event OnHideDelegate OnHide;

	public delegate void OnHideDelegate(UISlidingPanel panel);

	protected void Hide_Impl(float time)
	{
		this.Init();
		if (this._gameObject.activeSelf)
		{
			// A zero time, None, or an object not active in the hierarchy skips the slide, since a
			// tween on an inactive object would not run.
			if (time < float.Epsilon || this.direction == Direction.None || !this._gameObject.activeInHierarchy)
			{
				this._gameObject.SetActive(false);
				CoroutineExtensions.DelayOneFrame(() => this.OnHideFinished());
			}
			else
			{
				Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(this._transform).size;
				// Default keeps the tween's own from and to, while the other sides get an offset
				// of one panel size past that side, with z of -1.
				if (this.direction != Direction.Default)
				{
					this._tween.ResetToBeginning();
					this._tween.to = Vector3.zero;
					if (this.direction == Direction.Left)
					{
						this._tween.from = new Vector3(-size.x, 0f, -1f);
					}
					else if (this.direction == Direction.Right)
					{
						this._tween.from = new Vector3(size.x, 0f, -1f);
					}
					else if (this.direction == Direction.Top)
					{
						this._tween.from = new Vector3(0f, size.y, -1f);
					}
					else
					{
						this._tween.from = new Vector3(0f, -size.y, -1f);
					}
				}
				
				// The finish callback is attached for this run and detached in OnHideFinished_Impl
				// when the slide completes.
				if (onHideEventDelegate != null)
					_tween.onFinished.Add(onHideEventDelegate);
				this._tween.duration = time;
				// Playing in reverse moves the panel from to, at zero, out toward the offset in
				// from.
				this._tween.Play(false);
				// The hide sound plays only when the tween actually moves.
				if (base.audio != null && this.hideSound != null && this._tween.from != this._tween.to)
				{
					base.audio.Stop();
					base.audio.clip = this.hideSound;
					base.audio.Play();
				}
			}
		}
		else
		{
			CoroutineExtensions.DelayOneFrame(() => this.OnHideFinished());
		}
	}

	protected virtual void Init()
	{
		if (this._camera == null)
		{
			this._camera = NGUITools.FindCameraForLayer(base.gameObject.layer);
		}
		if (this._gameObject == null)
		{
			this._gameObject = base.gameObject;
		}
		if (this._transform == null)
		{
			this._transform = base.transform;
		}
		if (this._tween == null)
		{
			this._tween = base.gameObject.GetComponent<TweenPosition>();
		}
	}

	protected virtual void OnHideFinished()
	{
		OnHideFinished_Impl();
	}
	
	protected virtual void OnHideFinished_Impl()
	{
		this.Init();
		
		if (onHideEventDelegate != null)
			_tween.RemoveOnFinished(onHideEventDelegate);
		
		// This is needed on the sliding path, where the object stays active until the tween ends.
		this._gameObject.SetActive(false);
		if (OnHide != null)
		{
			OnHide(this);
		}
	}

	protected virtual void OnShowFinished()
	{
		OnShowFinished_Impl();
	}
	protected void Show_Impl(float time)
	{
		this.Init();
		// Recorded before activation; an already visible panel skips the slide and only gets
		// OnShowFinished a frame later.
		_wasAlreadyVisible = this._gameObject.activeSelf;
		if (!this._wasAlreadyVisible)
		{
			// As on the hide path, an inactive parent means instant show, as a tween there would
			// not run.
			if (time < float.Epsilon || this.direction == Direction.None || (this._transform.parent != null && !this._transform.parent.gameObject.activeInHierarchy))
			{
				this._gameObject.SetActive(true);
				CoroutineExtensions.DelayOneFrame(() => this.OnShowFinished());
			}
			else
			{
				// Activated before measuring and playing, since the tween runs only on an active
				// object.
				this._gameObject.SetActive(true);
				Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(this._transform).size;
				if (this.direction != Direction.Default)
				{
					this._tween.ResetToBeginning();
					if (this.direction == Direction.Left)
					{
						this._tween.from = new Vector3(-size.x, 0f, -1f);
					}
					else if (this.direction == Direction.Right)
					{
						this._tween.from = new Vector3(size.x, 0f, -1f);
					}
					else if (this.direction == Direction.Top)
					{
						this._tween.from = new Vector3(0f, size.y, -1f);
					}
					else if (this.direction == Direction.Bottom)
					{
						this._tween.from = new Vector3(0f, -size.y, -1f);
					}
					else
					{
						this._tween.from = new Vector3(0f, 0f, -1f);
					}
					this._tween.to = Vector3.zero;
				}
				
				if (onShowEventDelegate != null)
					_tween.onFinished.Add(onShowEventDelegate);
				this._tween.duration = time;
				// Forward play moves the panel from the offset in from to its rest position at
				// zero.
				this._tween.Play(true);
				if (base.audio != null && this.showSound != null && this._tween.from != this._tween.to)
				{
					base.audio.Stop();
					base.audio.clip = this.showSound;
					base.audio.Play();
				}
			}
		}
		else
		{
			CoroutineExtensions.DelayOneFrame(() => this.OnShowFinished());
		}
	}

	protected void OnShowFinished_Impl()
	{
		// Unlike the hide finish, this leaves the object active.
		this.Init();

		if (onShowEventDelegate != null)
			_tween.RemoveOnFinished(onShowEventDelegate);
		
		if (OnShow != null)
		{
			OnShow(this);
		}
	}

	protected virtual void Awake() {
		// Created once here; if Show or Hide runs before Awake these are null and no tween
		// callback is attached.
		onHideEventDelegate = new EventDelegate(() => { OnHideFinished(); });
		onShowEventDelegate = new EventDelegate(() => { OnShowFinished(); });
	}
}
