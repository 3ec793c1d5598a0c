using System;
using Synovia.Core.ErrorLog;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// One error of the error log (or an active error), with its description when there is one.
    /// </summary>
    public class ErrorViewModel
    {
        public ErrorViewModel(IError error, ErrorDescription description, bool isActive, bool displayDate)
        {
            Error = error;
            Description = description;
            IsActive = isActive;
            DisplayDate = displayDate;
        }

        public IError Error { get; }

        public ErrorDescription Description { get; }

        public DateTime Timestamp => Error.Timestamp;

        /// <summary>
        /// Shown on the first row of each day.
        /// </summary>
        public bool DisplayDate { get; }

        public bool IsActive { get; }

        public ErrorSeverity Severity => Description?.Severity ?? Error.ErrorSeverity;

        public string Title => Description == null ? Error.ErrorNumber.ToString() : $"{Error.ErrorNumber} {Description.Title}";
    }
}
