/*
 * Holds one error code's id, severity, and title, reason and repair texts, all set once in the
 * constructor and exposed through get-only properties.
 */
namespace Synovia.Core.ErrorLog
{
    public class ErrorDescription
    {
        public int ErrorId { get; }
        public ErrorSeverity Severity { get; }
        public string Title { get; }
        public string Reason { get; }
        public string Repair { get; }

        public ErrorDescription(int errorId, ErrorSeverity severity, string title, string reason, string repair)
        {
            ErrorId = errorId;
            Severity = severity;
            Title = title;
            Reason = reason;
            Repair = repair;
        }
    }
}
