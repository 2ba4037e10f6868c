/*
 * Sets up one process-wide Serilog logger that writes asynchronously to MevWebDriver.log and drops
 * every event until logging is switched on. Init creates the single instance under a lock.
 * SetEnabled then flips the flag that the logger's filter reads on each event, and does nothing if
 * Init has not run.
 */
using Serilog;
using Serilog.Events;

namespace MevWebDriver
{
    public class MevWebLogManager
    {
        private static object Lock = new();
        private static MevWebLogManager? Instance;
        private bool IsEnabled = false;

        public static void Init()
        {
            lock (Lock)
            {
                if (Instance is null)
                {
                    Instance = new MevWebLogManager();
                    // The object initializer runs after the constructor, so the switch's effective
                    // minimum level is Debug, not Information.
                    Log.Logger = new LoggerConfiguration()
                        .MinimumLevel.ControlledBy(new Serilog.Core.LoggingLevelSwitch(LogEventLevel.Information) { MinimumLevel = LogEventLevel.Debug })
                        .Filter.ByExcluding(_ => !Instance.IsEnabled)
                        .WriteTo.Async(w => w.File("MevWebDriver.log"))
                        .CreateLogger();
                }
            }
        }

        private MevWebLogManager()
        {
            IsEnabled = false;
        }

        public static void SetEnabled(bool enabled)
        {
            if(Instance is not null)
                Instance.IsEnabled = enabled;
        }
    }
}
