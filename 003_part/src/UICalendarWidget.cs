/*
 * Base for calendar widgets. It holds the calendar, the current date, display colours and two note
 * dictionaries keyed by date with the time part dropped. Subclasses implement ApplyChanges, which
 * Awake calls once and which turns these settings into visible widgets. The note setters are
 * virtual so that subclasses can also copy notes onto their widgets. Listeners are told about
 * clicks through RaiseOnClick and the OnClick event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

public abstract class UICalendarWidget : MonoBehaviour
{
	#region --Fields (7) --

	/// <summary>
	/// In UICalendarWeek's NaturalWeek mode this sets the weekday of the first slot.
	/// </summary>
	public DayOfWeek FirstDayOfWeek = DayOfWeek.Monday;
	/// <summary>
	/// Checked with Contains when styling days that are not current.
	/// </summary>
	public List<DayOfWeek> Weekend = new List<DayOfWeek>(
		new DayOfWeek[] { DayOfWeek.Saturday, DayOfWeek.Sunday });

	public Color CurrentDayBackgroundColor = Color.blue;

	public Color
		m_OtherDaysBackgroundColor = Color.blue,
		CurrentMonthBackgroundColor = Color.white,
		DifferentMonthBackgroundColor = Color.grey;

	public Color CurrentDayColor = Color.white;
	public Color CurrentDayOfWeekColor = Color.white;
	public Color MidWeekDayColor = Color.black;
	public Color MidWeekDayOfWeekColor = Color.black;
	public Color WeekendDayColor = Color.red;
	public Color WeekendDayOfWeekColor = Color.red;

	public Color CurrentNoteColor = Color.white;
	public Color CurrentNoteBackgroundColor = Color.gray;
	public Color MidWeekNoteColor = Color.black;
	public Color MidWeekNoteBackgroundColor = Color.gray;
	public Color WeekendNoteColor = Color.black;
	public Color WeekendNoteBackgroundColor = Color.gray;
	public Color CurrentInternalNoteColor = Color.white;
	public Color CurrentInternalNoteBackgroundColor = Color.gray;
	public Color MidWeekInternalNoteColor = Color.black;
	public Color MidWeekInternalNoteBackgroundColor = Color.gray;
	public Color WeekendInternalNoteColor = Color.black;
	public Color WeekendInternalNoteBackgroundColor = Color.gray;

	public Vector3 CurrentDayScale = Vector3.one;

	/// <summary>
	/// UICalendarWeek.ApplyChanges replaces null with a new GregorianCalendar.
	/// </summary>
	protected Calendar _calendar = new GregorianCalendar();
	/// <summary>
	/// Starts at the current time with the time of day included; note keys drop the time, and
	/// relative labels count whole days.
	/// </summary>
	protected DateTime _currentTime = DateTime.Now;
	/// <summary>
	/// Keys are midnight dates built by the Get/Set methods, so two times on the same day share one
	/// entry.
	/// </summary>
	protected Dictionary<DateTime, string> _notes = new Dictionary<DateTime, string>();
	protected Dictionary<DateTime, string> _internalNotes = new Dictionary<DateTime, string>();

	#endregion --Fields --

	#region --Events (1) --

	public event OnClickDelegate OnClick;

	#endregion --Events --

	#region --Properties (2) --

	public delegate void OnClickDelegate(UICalendarWidget widget, DateTime date);

	public virtual Calendar Calendar
	{
		get
		{
			return _calendar;
		}
		set
		{
			_calendar = value;
		}
	}

	/// <summary>
	/// Setting only stores the value; the shown slots change on the next ApplyChanges.
	/// </summary>
	public virtual DateTime Date
	{
		get
		{
			return _currentTime;
		}
		set
		{
			_currentTime = value;
		}
	}

	public virtual Dictionary<DateTime, string> Notes
	{
		get
		{
			return _notes;
		}		
		// Copies the entries through the virtual SetNote so subclasses update their widgets. A
		// null value only clears; the entries are read from a copy, as the value may be this
		// very dictionary.
		set
		{
			value = (value != null) ? new Dictionary<DateTime, string>(value) : null;
			_notes.Clear();

			if (value != null)
			{
				foreach (KeyValuePair<DateTime, string> pair in value)
				{
					SetNote(pair.Key, pair.Value);
				}
			}
		}
	}

	protected virtual Dictionary<DateTime, string> InternalNotes
	{
		get
		{
			return _internalNotes;
		}
		// Clears, then routes each entry through the virtual SetInternalNote so subclasses update
		// their widgets; null only clears.
		set
		{
			_internalNotes.Clear();

			if (value != null)
			{
				foreach (KeyValuePair<DateTime, string> pair in value)
				{
					SetInternalNote(pair.Key, pair.Value);
				}
			}
		}
	}

	#endregion --Properties (2)--

	#region --Methods (6) --

	public abstract void ApplyChanges();

	#region -- Get/Set notes --

	/// <summary>
	/// Drops the time part, so 14:30 on a day looks up that day's midnight key; returns null when
	/// no note is stored.
	/// </summary>
	public virtual string GetNote(DateTime date)
	{
		DateTime justDate = new DateTime(date.Year, date.Month, date.Day);
		string retVal;

		if (_notes.TryGetValue(justDate, out retVal))
		{
			return retVal;
		}
		else
		{
			return null;
		}
	}

	public virtual void SetNote(DateTime date, string note)
	{
		DateTime justDate = new DateTime(date.Year, date.Month, date.Day);
		_notes[justDate] = note;
	}

	public virtual string GetInternalNote(DateTime date)
	{
		DateTime justDate = new DateTime(date.Year, date.Month, date.Day);
		string retVal;

		if (_internalNotes.TryGetValue(justDate, out retVal))
		{
			return retVal;
		}
		else
		{
			return null;
		}
	}

	#endregion --Get/Set notes --

	/// <summary>
	/// Does nothing when there are no subscribers.
	/// </summary>
	protected void RaiseOnClick(DateTime date)
	{
		if (OnClick != null)
		{
			OnClick.Invoke(this, date);
		}
	}

	protected virtual void SetInternalNote(DateTime date, string note)
	{
		DateTime justDate = new DateTime(date.Year, date.Month, date.Day);
		_internalNotes[justDate] = note;
	}

	/// <summary>
	/// Builds and styles the widget once at startup; UICalendarWeek calls this before caching its
	/// own references.
	/// </summary>
	protected virtual void Awake()
	{
		ApplyChanges();
	}

	#endregion --Methods --
}
