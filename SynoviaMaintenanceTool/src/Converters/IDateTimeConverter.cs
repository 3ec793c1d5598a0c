/*
 * Contract for turning one DateTime into separate localized time and date strings.
 */
using System;

namespace Synovia.MaintenanceTool.Converters
{
    public interface IDateTimeConverter
    {
        string DateTimeToLocalizedTimeString(DateTime dateTime);

        string DateTimeToLocalizedDateString(DateTime dateTime);
    }
}
