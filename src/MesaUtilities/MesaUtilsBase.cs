using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;

namespace MesaUtilities
{
    /// <summary>
    /// Parsing, formatting and logging helpers shared by every part. The Parse methods never
    /// throw: a value that is missing or unreadable gives the default passed in.
    /// </summary>
    public static class MesaUtilsBase
    {
        #region Parsing

        /// <summary>
        /// Reads a date; an empty or unreadable text gives DateTime.MinValue, which means no date.
        /// </summary>
        public static DateTime ParseDate(string value)
        {
            DateTime result;
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.MinValue;
        }

        public static bool ParseBoolean(object value, bool defaultValue)
        {
            bool result;
            return bool.TryParse(ParseString(value), out result) ? result : defaultValue;
        }

        public static int ParseInteger(object value, int defaultValue)
        {
            int result;
            return int.TryParse(ParseString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static decimal ParseDecimal(object value, decimal defaultValue)
        {
            decimal result;
            return decimal.TryParse(ParseString(value), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Gives Guid.Empty for a missing or unreadable value.
        /// </summary>
        public static Guid ParseGuid(this object value)
        {
            Guid result;
            return Guid.TryParse(ParseString(value), out result) ? result : Guid.Empty;
        }

        /// <summary>
        /// Formats with the invariant culture; null gives an empty string.
        /// </summary>
        public static string ParseString(this object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        #endregion

        #region Collections and enums

        public static bool CollectionIsNullOrEmpty(this IEnumerable collection)
        {
            return collection == null || !collection.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// The text of the member's Description attribute, or the member's name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? value.ToString() : attribute.Description;
        }

        /// <summary>
        /// True when every bit of the flag is set in the value.
        /// </summary>
        public static bool EnumHasSetting(int value, Enum flag)
        {
            int bits = Convert.ToInt32(flag, CultureInfo.InvariantCulture);
            return (value & bits) == bits;
        }

        #endregion

        #region Keys, dates and numbers

        /// <summary>
        /// The key under which a field's value is sent to the server, e.g. object type 15 and
        /// field 3 give "15_3".
        /// </summary>
        public static string GetFieldId(this int objectType, int fieldId)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", objectType, fieldId);
        }

        /// <summary>
        /// ISO 8601 without a zone, e.g. 2026-12-14T09:30:00.
        /// </summary>
        public static string ToIsoString(this DateTime value)
        {
            return value.ToString("s", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A Guid with a value is valid; with excludeEmpty, Guid.Empty is not.
        /// </summary>
        public static bool IsGuidValid(this Guid? value, bool excludeEmpty)
        {
            return value.HasValue && (!excludeEmpty || value.Value != Guid.Empty);
        }

        public static bool IsGuidValid(this Guid value, bool excludeEmpty)
        {
            return IsGuidValid((Guid?)value, excludeEmpty);
        }

        /// <summary>
        /// Rounds towards negative infinity at the given places: 9.9999 gives 9.99.
        /// </summary>
        public static decimal RoundDecimalDown(decimal value, int places)
        {
            decimal factor = (decimal)Math.Pow(10, places);
            return Math.Floor(value * factor) / factor;
        }

        /// <summary>
        /// Rounds towards positive infinity at the given places: 1.2987 gives 1.30.
        /// </summary>
        public static decimal RoundDecimalUp(decimal value, int places)
        {
            decimal factor = (decimal)Math.Pow(10, places);
            return Math.Ceiling(value * factor) / factor;
        }

        public static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            return (int)statusCode >= 200 && (int)statusCode <= 299;
        }

        #endregion

        #region Logging

        /// <summary>
        /// Writes an entry to the Application event log under the source, creating the source on
        /// first use.
        /// </summary>
        public static void WriteToEventLog(string source, string message, EventLogEntryType entryType)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }
            EventLog.WriteEntry(source, message, entryType);
        }

        /// <summary>
        /// Appends the message, preceded by the local time, to the file.
        /// </summary>
        public static void WriteToDebugLog(string message, string filePath)
        {
            File.AppendAllText(filePath, string.Format(CultureInfo.InvariantCulture, "{0:s} {1}{2}", DateTime.Now, message, Environment.NewLine));
        }

        #endregion
    }

    public static class DateMethods
    {
        public static string ToIsoString(DateTime value)
        {
            return MesaUtilsBase.ToIsoString(value);
        }
    }
}
