using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Infrastructure;

/// <summary>
/// Static helper class for DateTime and DateTimeOffset related methods
/// </summary>
public static class DateTimeHelper
{
	private const string IsoDateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

	/// <summary>
	/// Returns earlier time from two specified times.
	/// </summary>
	/// <param name="time1">Time to compare</param>
	/// <param name="time2">Time to compare</param>
	/// <returns>Earlier time</returns>
	public static DateTime GetMinTime(DateTime time1, DateTime time2)
	{
		return time1 < time2 ? time1 : time2;
	}

	/// <summary>
	/// Returns later time from two specified times.
	/// </summary>
	/// <param name="time1">Time to compare</param>
	/// <param name="time2">Time to compare</param>
	/// <returns>Later time</returns>
	public static DateTime GetMaxTime(DateTime time1, DateTime time2)
	{
		return time1 > time2 ? time1 : time2;
	}

	/// <summary>
	/// Creates a new DateTimeOffset from the local time and its UTC equivalent.
	/// </summary>
	/// <param name="localTime">Local time</param>
	/// <param name="utcTime">Equivalent UTC time</param>
	/// <returns>New DateTimeOffset</returns>
	public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime)
	{
		return new DateTimeOffset(localTime, localTime - utcTime);
	}

	/// <summary>
	/// Formats the date time offset to ISO 8601 format
	/// </summary>
	/// <param name="time">Time to format</param>
	/// <returns>String representation of time value</returns>
	public static String FormatIso8601(this DateTimeOffset time)
	{
		return time.ToString(IsoDateTimeFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Formats the time to SQL format
	/// </summary>
	/// <param name="time">Time to format</param>
	/// <returns>String representation of time value</returns>
	public static String ToSqlString(this DateTime time)
	{
		return ((DateTime?)time).ToSqlString();
	}

	/// <summary>
	/// Formats the time to SQL format
	/// </summary>
	/// <param name="time">Time to format</param>
	/// <returns>String representation of time value</returns>
	public static String ToSqlString(this DateTime? time)
	{
		if (!time.HasValue)
		{
			throw new NullReferenceException("time");
		}
		return String.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", time);
	}

	/// <summary>
	/// Formats the time to SQL format
	/// </summary>
	/// <param name="time">Time to format</param>
	/// <returns>String representation of time value</returns>
	public static String ToSqlString(this DateTimeOffset time)
	{
		return ((DateTimeOffset?)time).ToSqlString();
	}

	/// <summary>
	/// Formats the time to SQL format
	/// </summary>
	/// <param name="time">Time to format</param>
	/// <returns>String representation of time value</returns>
	public static String ToSqlString(this DateTimeOffset? time)
	{
		if (!time.HasValue)
		{
			throw new NullReferenceException("time");
		}
		return String.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", time);
	}

	/// <summary>
	/// Tries to parse string as JSON formatted datetime value
	/// </summary>
	/// <param name="time">JSON representation of time</param>
	/// <returns>DateTime</returns>
	public static DateTime ParseJsonDateTime(this String time)
	{
		DateTime result;
		return DateTime.TryParseExact(time, IsoDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result)
			? result
			: DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
	}

	/// <summary>
	/// Tries to parse string as JSON formatted datetime value
	/// </summary>
	/// <param name="time">JSON representation of time</param>
	/// <returns>DateTimeOffset</returns>
	public static DateTimeOffset ParseJsonDateTimeOffset(this String time)
	{
		DateTimeOffset result;
		return DateTimeOffset.TryParseExact(time, IsoDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result)
			? result
			: DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
	}

	/// <summary>
	/// Gets duration between startTime and endTime, limited to the day of the given date
	/// </summary>
	/// <param name="date">Date</param>
	/// <param name="startTime">Day start</param>
	/// <param name="endTime">Day end</param>
	/// <returns>Duration of day as TimeSpan</returns>
	public static TimeSpan GetDateDuration(this DateTime date, DateTime startTime, DateTime endTime)
	{
		var dayStart = date.Date;
		var dayEnd = dayStart.AddDays(1);

		var modStartTime = new[] { dayStart, startTime }.Max();
		var modEndTime = new[] { dayEnd, endTime }.Min();

		var dayDuration = modEndTime - modStartTime;

		return dayDuration;
	}

	/// <summary>
	/// Returns an enumeration of days between 2 dates only if its day of week is in days of week enumeration.
	/// </summary>
	/// <param name="start">Start date</param>
	/// <param name="end">End date</param>
	/// <param name="daysOfWeek">Days of week to return</param>
	/// <returns>Enumeration of days</returns>
	public static IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, DayOfWeek[] daysOfWeek)
	{
		DateTime day = start.Date;
		DateTime realEnd = end.Date;

		while (day <= realEnd)
		{
			if (daysOfWeek == null || daysOfWeek.Contains(day.DayOfWeek))
			{
				yield return day;
			}
			day = day.AddDays(1);
		}
	}
	
	/// <summary>
	/// Returns day of provided date.
	/// If day of provided date is not matching specified week start day, returns first day of week of provided date.
	/// </summary>
	/// <param name="date">Date for which to return day found</param>
	/// <param name="firstDayOfWeek">First day of week of specified date</param>
	/// <returns>Day of specified date or first day of its week if specified date is not start day of week</returns>
	public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek)
	{
		DayOfWeek dayOfWeek = firstDayOfWeek;//day we need
		DayOfWeek currentDayOfWeek;
		int difference;

		currentDayOfWeek = date.DayOfWeek;

		if (dayOfWeek == currentDayOfWeek)
		{
			return date.Date;
		}

		if (firstDayOfWeek > date.DayOfWeek)
		{
			currentDayOfWeek = date.DayOfWeek;
			difference = 7 - (((int)firstDayOfWeek) - ((int)date.DayOfWeek));
		}
		else
		{
			currentDayOfWeek = date.DayOfWeek;
			difference = ((int)date.DayOfWeek) - ((int)firstDayOfWeek);
		}
		date = date.AddDays(-difference);
		return date.Date;
	}

	/// <summary>
	/// Returns first day of month
	/// </summary>
	public static DateTime GetMonthFirstDate(this DateTime date)
	{
		return new DateTime(date.Year, date.Month, 1);
	}

	/// <summary>
	/// Returns first day of month
	/// </summary>
	public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date)
	{
		return new DateTimeOffset(new DateTime(date.Year, date.Month, 1));
	}

	/// <summary>
	/// Returns first day of year
	/// </summary>
	public static DateTime GetYearFirstDate(this DateTime date)
	{
		return new DateTime(date.Year, 1, 1);
	}
}
