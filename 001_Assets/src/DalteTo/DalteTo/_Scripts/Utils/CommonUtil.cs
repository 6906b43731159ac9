/*
 * Static helpers for list paging and shuffling, Unix-time conversion to local time, random strings
 * and floats, an HTML tag check and a reflection property copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class CommonUtil
{
    /// <summary>Cuts the list into pages of at most perPage items.</summary>
    public static List<List<T>> SplitList<T>(this List<T> list, int perPage)
    {
        var pages = new List<List<T>>();
        // 10 items at 4 per page give pages of 4, 4 and 2; an empty list gives none.
        for (var i = 0; i < list.Count; i += perPage)
        {
            pages.Add(list.GetRange(i, Math.Min(perPage, list.Count - i)));
        }
        return pages;
    }

    public static List<T> ShuffleList<T>(List<T> list)
    {
        return list.OrderBy(item => UnityEngine.Random.Range(0f, 1f)).ToList();
    }

    public static DateTime ConvertToDateTimeFromLong(long milliseconds)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
    }

    public static DateTime ConvertToDateTimeFromDouble(double seconds)
    {
        // Seconds become whole milliseconds, with the remainder truncated: 1.5 gives 1500.
        return ConvertToDateTimeFromLong((long)(seconds * 1000));
    }

    public static string GetRandomStringByGuid(int length)
    {
        // The "N" format has 32 hex characters, so length must be 0 to 32 or Substring throws.
        return Guid.NewGuid().ToString("N").Substring(0, length);
    }

    public static float GetRandomPositiveFloat(float max)
    {
        return UnityEngine.Random.Range(0f, max);
    }

    public static string GetVersion()
    {
        return Application.version;
    }

    public static bool CheckHasHtmlTag(string tag, string html)
    {
        // The tag must be followed by whitespace, '>' or '/': "b" matches "<b>" and "<B class",
        // but not "<br>".
        return !string.IsNullOrEmpty(html) && Regex.IsMatch(html, $"<{tag}[\\s>/]", RegexOptions.IgnoreCase);
    }

    /// <summary>Copies every writable property of source onto target.</summary>
    public static void CopyPropertiesTo<T>(T source, T target)
    {
        // Readable, writable, non-indexer properties of the static type T; values are assigned as
        // they are, so reference-type values end up shared.
        foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
        {
            property.SetValue(target, property.GetValue(source));
        }
    }
}
