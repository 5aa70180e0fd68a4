using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One day of UICalendarWeek; each setter shows its value on the day's labels and sprites.
/// </summary>
public class UICalendarDay : MonoBehaviour
{
	public UILabel DayLabel;
	public UILabel DayOfWeekLabel;
	public UILabel NoteLabel;
	public UILabel InternalNoteLabel;
	public UILabel PointsLabel;
	public UISprite Background;
	public UISprite NoteBackground;
	public UISprite InternalNoteBackground;
	public UISprite Icon;

	/// <summary>
	/// Colour tweens played on the current day only.
	/// </summary>
	public TweenColor[] DayColorTweeners;

	protected int _day;
	protected DayOfWeek _dayOfWeek;

	public int Day
	{
		get { return _day; }
		set
		{
			_day = value;
			DayLabel.text = value.ToString();
		}
	}

	/// <summary>
	/// Shown as the abbreviated day name of the current language, or of the device when the
	/// language is not a known culture.
	/// </summary>
	public DayOfWeek DayOfWeek
	{
		get { return _dayOfWeek; }
		set
		{
			_dayOfWeek = value;
			CultureInfo culture;
			try { culture = new CultureInfo(Localization.language); }
			catch { culture = CultureInfo.CurrentCulture; }
			DayOfWeekLabel.text = culture.DateTimeFormat.GetAbbreviatedDayName(value);
		}
	}

	public string Note
	{
		get { return NoteLabel.text; }
		set { NoteLabel.text = value; }
	}

	public string InternalNote
	{
		get { return InternalNoteLabel.text; }
		set { InternalNoteLabel.text = value; }
	}

	public string Points
	{
		get { return PointsLabel.text; }
		set { PointsLabel.text = value; }
	}

	public Color BackgroundColor
	{
		get { return Background.color; }
		set { Background.color = value; }
	}

	public Color DayColor
	{
		get { return DayLabel.color; }
		set { DayLabel.color = value; }
	}

	public Color DayOfWeekColor
	{
		get { return DayOfWeekLabel.color; }
		set { DayOfWeekLabel.color = value; }
	}

	public Color NoteColor
	{
		get { return NoteLabel.color; }
		set { NoteLabel.color = value; }
	}

	public Color NoteBackgroundColor
	{
		get { return NoteBackground.color; }
		set { NoteBackground.color = value; }
	}

	public Color InternalNoteColor
	{
		get { return InternalNoteLabel.color; }
		set { InternalNoteLabel.color = value; }
	}

	public Color InternalNoteBackgroundColor
	{
		get { return InternalNoteBackground.color; }
		set { InternalNoteBackground.color = value; }
	}

	public void StartDayColorTweeners()
	{
		foreach (TweenColor tweener in DayColorTweeners)
		{
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}
}
