using HyperFlasher.Common.Model;

namespace HyperFlasher.Common.Handler
{
    public interface ILogOutputHandler
    {
        void LogLine(string text, LogType logType = LogType.None);

        void LogText(string text, LogType logType = LogType.None);

        void ClearLog();

        void ShowLog();

        void HideLog();
    }
}
