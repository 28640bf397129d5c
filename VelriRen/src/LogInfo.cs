/*
 * Carries a log file name and the active task, state handler and screen that are passed to work
 * items.
 */
namespace VelriRen
{
    public class LogInfo
    {
        public string activeTask;
        public string activeStateHandler;
        public string activeScreen;
        public string logFileName;

        public LogInfo(string logFileName)
        {
            this.logFileName = logFileName;
        }
    }
}
