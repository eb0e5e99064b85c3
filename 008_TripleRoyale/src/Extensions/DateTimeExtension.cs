/*
 * Returns midnight of the same calendar date, dropping the time of day and the Kind.
 */
using System;

namespace Extensions
{
    public static class DateTimeExtension
    {
        public static DateTime GetCurrentDay(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }
    }
}
