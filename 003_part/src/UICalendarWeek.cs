/*
 * Lays out a row of seven day widgets, labels and colours them relative to a current date, and
 * lets the row be dragged sideways before it springs back. CreateWidgets builds the slots once,
 * and every entry point calls it lazily, so slots exist before any index is used.
 * GetFirstDayOfWeek fixes which weekday sits in slot 0, and GetIndex and GetDayOfWeek convert
 * between weekdays and slot positions on that basis. ApplyChanges dates every slot by its distance
 * from the current date's slot and styles the current slot apart. Notes are sent to slots by
 * weekday, and clicks are turned back into dates.
 */
using System;
using System.Globalization;

using UnityEngine;

using BRANOLIO.Extensions.UnityEngine;

public class UICalendarWeek : UICalendarWidget
{
	/// <summary>
	/// NaturalWeek starts the row at the FirstDayOfWeek date that GetDate finds; CenterCurrentDate
	/// shows three days on either side of the current date.
	/// </summary>
	public enum DisplayMode
	{
		NaturalWeek,
		CenterCurrentDate,
	}

	#region --Fields (7) --

	/// <summary>
	/// Looked up through Localization.Get and used as format strings for the relative-date label,
	/// with the day distance as argument 0 (its absolute value for the past keys).
	/// </summary>
	public string TodayLocalizationKey;
	public string TomorrowLocalizationKey;
	public string YesterdayLocalizationKey;
	public string WithinXDaysLocalizationKey;
	public string XDaysAgoLocalizationKey;

	/// <summary>
	/// Cloned once per slot by CreateWidgets; its widget width sets the spacing between slots.
	/// </summary>
	public UICalendarDay DayPrefab;
	public DisplayMode Mode = DisplayMode.NaturalWeek;

	public AudioClip SpringAudio;

	/// <summary>
	/// One slot per weekday, with slot 0 the first displayed day; null until CreateWidgets builds
	/// it.
	/// </summary>
	protected UICalendarDay[] _days;
	/// <summary>
	/// Whether any slot was pressed on the previous frame, so the spring sound plays only on the
	/// frame a drag ends.
	/// </summary>
	protected bool _wasPressed;
	protected Transform _transform;
	protected Vector3 _previousPosition;
	/// <summary>
	/// Pulls the row back to the origin after a drag; cached in Awake.
	/// </summary>
	protected SpringPosition _springPosition;

	#endregion --Fields --

	/// <summary>
	/// diff is the weekday distance from date, from -6 to 6 (Sunday is 0). NaturalWeek keeps it as
	/// is, so the result stays in date's Sunday-to-Saturday span; CenterCurrentDate folds it into
	/// -3..3 to reach the nearest such weekday. Example: date a Monday and dayOfWeek Saturday give
	/// diff 5, which NaturalWeek keeps (the Saturday after) and CenterCurrentDate turns into -2
	/// (the Saturday before).
	/// </summary>
	public static DateTime GetDate(Calendar calendar, DateTime date, DayOfWeek dayOfWeek, DisplayMode displayMode)
	{
		int diff = dayOfWeek - calendar.GetDayOfWeek(date);

		if (displayMode == DisplayMode.CenterCurrentDate)
		{
			if (diff > 3)
			{
				diff -= 7;
			}
			else if (diff < -3)
			{
				diff += 7;
			}
		}

		return calendar.AddDays(date, diff);
	}

	/// <summary>
	/// Nothing else restyles the slots, so this must run again after Date, Calendar, Mode or
	/// colours change; base Awake calls it once.
	/// </summary>
	public override void ApplyChanges()
	{
		if (_calendar == null)
		{
			_calendar = new GregorianCalendar();
		}

		if (_days == null)
		{
			CreateWidgets();
		}

		DayOfWeek currentDayOfWeek = _calendar.GetDayOfWeek(_currentTime);
		// 3 in CenterCurrentDate; in NaturalWeek, the distance from the first displayed weekday.
		int currentIndex = GetIndex(currentDayOfWeek);

		for (int i = 0; i < _days.Length; i++)
		{
			UICalendarDay day = _days[i];

			if (i == currentIndex)
			{
				day.StartDayColorTweeners();

				day.InternalNote = GetRelativeDate(_currentTime);
				day.Day = _calendar.GetDayOfMonth(_currentTime);
				day.DayOfWeek = currentDayOfWeek;
				day.BackgroundColor = CurrentDayBackgroundColor;
				day.DayColor = CurrentDayColor;
				day.DayOfWeekColor = CurrentDayOfWeekColor;
				day.NoteColor = CurrentNoteColor;
				day.NoteBackgroundColor = CurrentNoteBackgroundColor;
				day.InternalNoteColor = CurrentInternalNoteColor;
				day.InternalNoteBackgroundColor = CurrentInternalNoteBackgroundColor;
				day.gameObject.transform.localScale = CurrentDayScale;

				Vector3 pos = day.gameObject.transform.localPosition;
				// A z of -1 puts the current slot in front of its neighbours, which are reset to
				// 0.
				pos.z = -1;
				day.gameObject.transform.localPosition = pos;

				if (day.Icon != null)
				{
					day.Icon.enabled = true;
				}

				UIPlaySound playsound = day.GetComponent<UIPlaySound>();

				if (playsound != null)
				{
					playsound.enabled = true;
				}

				// Parent and grandparent are the inner and outer TweenScale holders made by
				// CreateWidgets; only the current slot's pair is left enabled, so only it pulses.
				day.gameObject.transform.parent
					.GetComponent<TweenScale>().enabled = true;

				day.gameObject.transform.parent.parent
					.GetComponent<TweenScale>().enabled = true;
			}
			else
			{
				// Undoes what an earlier ApplyChanges may have set while this slot was current.
				day.gameObject.transform.localScale = Vector3.one;

				Vector3 pos = day.gameObject.transform.localPosition;
				pos.z = 0;
				day.gameObject.transform.localPosition = pos;

				// Dated by its offset from the current slot, e.g. current slot 3 and i = 5 give
				// two days after the current date.
				DateTime day_date = _calendar.AddDays(_currentTime, i - currentIndex);
				day.InternalNote = GetRelativeDate(day_date);
				day.Day = _calendar.GetDayOfMonth(day_date);
				day.DayOfWeek = _calendar.GetDayOfWeek(day_date);
				day.BackgroundColor = m_OtherDaysBackgroundColor;

				// Weekend days come from the base class list, so any set of weekdays can count.
				if (Weekend.Contains(_calendar.GetDayOfWeek(day_date)))
				{
					day.DayColor = WeekendDayColor;
					day.DayOfWeekColor = WeekendDayOfWeekColor;
					day.NoteColor = WeekendNoteColor;
					day.NoteBackgroundColor = WeekendNoteBackgroundColor;
					day.InternalNoteColor = WeekendInternalNoteColor;
					day.InternalNoteBackgroundColor = WeekendInternalNoteBackgroundColor;
				}
				else
				{
					day.DayColor = MidWeekDayColor;
					day.DayOfWeekColor = MidWeekDayOfWeekColor;
					day.NoteColor = MidWeekNoteColor;
					day.NoteBackgroundColor = MidWeekNoteBackgroundColor;
					day.InternalNoteColor = MidWeekInternalNoteColor;
					day.InternalNoteBackgroundColor = MidWeekInternalNoteBackgroundColor;
				}

				if (day.Icon != null)
				{
					day.Icon.enabled = false;
				}

				UIPlaySound playsound = day.GetComponent<UIPlaySound>();

				if (playsound != null)
				{
					playsound.enabled = false;
				}

				day.gameObject.transform.parent
					.GetComponent<TweenScale>().enabled = false;

				day.gameObject.transform.parent.parent
					.GetComponent<TweenScale>().enabled = false;
			}
		}
	}

	public virtual DateTime GetDate(DayOfWeek dayOfWeek)
	{
		return GetDate(_calendar, _currentTime, dayOfWeek, Mode);
	}

	/// <summary>
	/// Date shown in slot 0; GetIndex and GetDayOfWeek use only its weekday. Three days before the
	/// current date puts the current date in slot 3.
	/// </summary>
	public virtual DateTime GetFirstDayOfWeek()
	{
		if (Mode == DisplayMode.NaturalWeek)
		{
			return GetDate(FirstDayOfWeek);
		}
		else
		{
			return _calendar.AddDays(_currentTime, -3);
		}
	}

	public void SetNote(DayOfWeek dayOfWeek, string note)
	{
		SetNote(GetDate(dayOfWeek), note);
	}

	/// <summary>
	/// Stores the note by date in the base dictionary, then writes it to the slot with the same
	/// weekday; the slot is chosen by the date's weekday only.
	/// </summary>
	public override void SetNote(DateTime date, string note)
	{
		base.SetNote(date, note);

		if (_days == null)
		{
			CreateWidgets();
		}

		int index = GetIndex(Calendar.GetDayOfWeek(date));
		_days[index].Note = note;
	}

	public void SetPointsNote(DayOfWeek dayOfWeek, string note)
	{
		SetPointsNote(GetDate(dayOfWeek), note);
	}

	/// <summary>
	/// Unlike SetNote, nothing is kept in the base dictionaries; the text exists only on the slot
	/// picked by the date's weekday.
	/// </summary>
	public void SetPointsNote(DateTime date, string note)
	{
		if (_days == null)
		{
			CreateWidgets();
		}

		int index = GetIndex(Calendar.GetDayOfWeek(date));
		_days[index].Points = note;
	}

	#region --Methods (9) --

	/// <summary>
	/// Each slot is a chain of three objects: an outer TweenScale pulsing width, an inner one
	/// pulsing height after a 0.3 s delay, and the prefab clone under it. Runs only while _days is
	/// null.
	/// </summary>
	protected virtual void CreateWidgets()
	{
		if (_days == null)
		{
			// DayOfWeek has seven names, so there are seven slots.
			int daysCount = Enum.GetNames(typeof(DayOfWeek)).Length;
			_days = new UICalendarDay[daysCount];

			GameObject weekGO = this.gameObject;
			GameObject dayPrefabGO = this.DayPrefab.gameObject;

			// Done on the prefab before cloning, so each clone starts on the week's layer.
			dayPrefabGO.SetLayersRecursively(weekGO.layer, true);
			float dayWidth = dayPrefabGO.transform.CalculateAbsoluteWidgetBounds(true).size.x;

			for (int i = 0; i < daysCount; i++)
			{
				TweenScale weekTweenScale = NGUITools.AddChild<TweenScale>(weekGO);
				TweenScale dayTweenScale = NGUITools.AddChild<TweenScale>(weekTweenScale.gameObject);
				
				weekTweenScale.enabled = false;
				weekTweenScale.from = new Vector3(0.95f, 1, 1);
				weekTweenScale.to = new Vector3(1.05f, 1, 1);
				weekTweenScale.ignoreTimeScale = false;
				weekTweenScale.delay = 0;
				weekTweenScale.duration = .5f;
				weekTweenScale.style = UITweener.Style.PingPong;

				dayTweenScale.enabled = false;
				dayTweenScale.from = new Vector3(1, 0.95f, 1);
				dayTweenScale.to = new Vector3(1, 1.05f, 1);
				dayTweenScale.ignoreTimeScale = false;
				dayTweenScale.delay = .3f;
				dayTweenScale.duration = .5f;
				dayTweenScale.style = UITweener.Style.PingPong;

				GameObject dayGO = NGUITools.AddChild(dayTweenScale.gameObject, dayPrefabGO);
				UICalendarDay day = dayGO.GetComponent<UICalendarDay>();

				Vector3 pos = dayGO.transform.localPosition;
				// Centres the row on this object: with seven slots, x = (i - 3) * dayWidth, so
				// slot 0 is three widths left and slot 3 is at 0.
				pos.x = (i + 0.5f - 0.5f * daysCount) * dayWidth;
				dayGO.transform.localPosition = pos;

				// Each clone drags this transform, so dragging any day moves the whole row; a
				// DragObject already on the prefab keeps its own settings apart from the target.
				UIEventListener.Get(dayGO).onClick += OnDayClicked;
				DragObject dragObject = dayGO.GetComponent<DragObject>();

				if (dragObject == null)
				{
					dragObject = dayGO.AddComponent<DragObject>();
					dragObject.dragMovement = Vector3.right;
					dragObject.dragEffect = DragObject.DragEffect.MomentumAndSpring;
				}

				dragObject.target = this.transform;

				_days[i] = day;
			}
		}
	}

	/// <summary>
	/// Inverse of GetIndex. Example: first shown weekday Monday (1) and index 6 give (6 + 1) % 7 =
	/// 0, Sunday.
	/// </summary>
	protected virtual DayOfWeek GetDayOfWeek(int index)
	{
		if (_days == null)
		{
			CreateWidgets();
		}

		DayOfWeek first = GetFirstDayOfWeek().DayOfWeek;
		int daysCount = _days.Length;
		return (DayOfWeek)((index + (int)first) % daysCount);
	}

	/// <summary>
	/// Adding daysCount keeps the sum non-negative before the modulo. Example: first Monday (1) and
	/// Sunday (0) give (7 + 0 - 1) % 7 = 6, the last slot.
	/// </summary>
	protected virtual int GetIndex(DayOfWeek day)
	{
		if (_days == null)
		{
			CreateWidgets();
		}

		DayOfWeek first = GetFirstDayOfWeek().DayOfWeek;
		int daysCount = _days.Length;
		return (daysCount + day - first) % daysCount;
	}

	/// <summary>
	/// offset is the whole days of dt - Date, truncated toward zero; for slot dates built by adding
	/// days to Date it equals the slot distance. 0, 1 and -1 pick today, tomorrow and yesterday.
	/// Below -1 uses XDaysAgo with the absolute value, e.g. -4 gives 4; above 1 uses WithinXDays.
	/// </summary>
	protected string GetRelativeDate(DateTime dt)
	{
		int offset = (dt - Date).Days;

		if (offset == 0)
		{
			return string.Format(Localization.Get(TodayLocalizationKey), offset);
		}
		else if (offset == -1)
		{
			return string.Format(Localization.Get(YesterdayLocalizationKey), Mathf.Abs(offset));
		}
		else if (offset == 1)
		{
			return string.Format(Localization.Get(TomorrowLocalizationKey), offset);
		}
		else if (offset < -1)
		{
			return string.Format(Localization.Get(XDaysAgoLocalizationKey), Mathf.Abs(offset));
		}
		else
		{
			return string.Format(Localization.Get(WithinXDaysLocalizationKey), offset);
		}
	}

	/// <summary>
	/// Finds which slot owns the clicked object and raises OnClick with that slot's date.
	/// </summary>
	protected virtual void OnDayClicked(GameObject button)
	{
		if (_days == null)
		{
			CreateWidgets();
		}

		for (int i = 0; i < _days.Length; i++)
		{
			if (_days[i].gameObject == button)
			{
				// Dated as ApplyChanges dates the slot: by its distance from the current slot.
				RaiseOnClick(_calendar.AddDays(_currentTime, i - GetIndex(_calendar.GetDayOfWeek(_currentTime))));
			}
		}
	}

	protected void SetInternalNote(DayOfWeek dayOfWeek, string note)
	{
		SetInternalNote(GetDate(dayOfWeek), note);
	}

	/// <summary>
	/// Same routing as SetNote, but for the internal-note dictionary and label.
	/// </summary>
	protected override void SetInternalNote(DateTime date, string note)
	{
		base.SetInternalNote(date, note);

		if (_days == null)
		{
			CreateWidgets();
		}

		int index = GetIndex(Calendar.GetDayOfWeek(date));
		_days[index].InternalNote = note;
	}

	/// <summary>
	/// Removes the click handler that CreateWidgets added to each slot.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (_days != null)
		{
			for (int i = 0; i < _days.Length; i++)
			{
				GameObject dayGO = _days[i].gameObject;
				UIEventListener.Get(dayGO).onClick -= OnDayClicked;
			}
		}
	}

	/// <summary>
	/// base.Awake runs ApplyChanges first, which builds the slots that Update iterates; the
	/// transform, its position and the SpringPosition are cached after that.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_transform = this.transform;
		_previousPosition = _transform.localPosition;
		_springPosition = _transform.GetComponent<SpringPosition>(true);
	}

	/// <summary>
	/// Relies on _days being built, which Awake does through ApplyChanges.
	/// </summary>
	protected virtual void Update()
	{
		bool isDragging = false;

		foreach (UICalendarDay day in _days)
		{
			if (day != null)
			{
				DragObject dragObject = day.GetComponent<DragObject>();

				if (dragObject != null && dragObject.IsPressed)
				{
					isDragging = true;
					break;
				}
			}
		}

		// While no slot is held and the row is away from the world origin, the spring is aimed at
		// zero and enabled every frame; the sound plays only on the first such frame after a drag,
		// and only if an AudioSource is present.
		if (!isDragging && _transform.position != Vector3.zero)
		{
			_springPosition.target = Vector3.zero;
			_springPosition.enabled = true;

			if (_wasPressed && audio)
			{
				audio.clip = SpringAudio;
				audio.Play();
			}
		}

		_wasPressed = isDragging;
	}

	#endregion --Methods --
}
