/*
 * Starts and stops reporting; neither call takes arguments or returns a value.
 */
namespace Synovia.Core.Reporting
{
    public interface IReporter
    {
        void StartReporting();
        void StopReporting();
    }
}
