/*
 * Contract with paired on and off switches for file logging and for detailed logging, each toggled
 * separately.
 */
namespace Synovia.MaintenanceTool
{
    public interface ILoggingManager
    {
        void EnableFileLogging();
        void DisableFileLogging();
        void EnableDetailedLogging();
        void DisableDetailedLogging();
    }
}
