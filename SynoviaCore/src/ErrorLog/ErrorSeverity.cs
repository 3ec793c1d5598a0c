/*
 * Error severity ordered from no error up to fatal, with numeric values 0 to 5.
 */
namespace Synovia.Core.ErrorLog
{
    public enum ErrorSeverity
    {
        NoError = 0,
        Warning = 1,
        Low = 2,
        Normal = 3,
        High = 4,
        Fatal = 5
    }
}
