using System;

namespace Obvilin.Core.Common.LocalDatabase
{
    public static class SqliteTableTypeConversions
    {
        /// <summary>
        /// Stored values are unboxed as they are, so the stored runtime type must match T exactly;
        /// a long stored for an int column throws InvalidCastException.
        /// </summary>
        public static T FromStoredValue<T>(object storedValue)
        {
            if (typeof(T) == typeof(long)) return (T) storedValue;
            if (typeof(T) == typeof(int)) return (T) storedValue;
            if (typeof(T) == typeof(string)) return (T) storedValue;
            if (typeof(T) == typeof(bool)) return (T) storedValue;

            // DateTime is stored as its tick count, for example 0 becomes DateTime.MinValue.
            if (typeof(T) == typeof(DateTime)) return (T) (object) new DateTime((long) storedValue);

            if (typeof(T) == typeof(Guid)) return (T) storedValue;

            if (typeof(T) == typeof(byte[])) return (T) storedValue;


            throw new ArgumentException(typeof(T) + " is not a supported type.");
        }

        /// <summary>
        /// The form a value is stored in: a DateTime as its tick count, the mirror of FromStoredValue;
        /// every other supported type as it is.
        /// </summary>
        public static object ToStoredValue<T>(T value)
        {
            if (value is DateTime dateTime) return dateTime.Ticks;

            return value;
        }
    }
}
