/*
 * Event handler signature for progress stream reports, taking the sender and the report arguments.
 */
namespace Synovia.Core.Http
{
    public delegate void ProgressStreamReportDelegate(object sender, ProgressStreamReportEventArgs args);
}
