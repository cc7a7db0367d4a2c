/*
 * Shows a log window that appends colored text to a RichTextBox. Each entry is inserted at the
 * document end. It is colored by an explicit LogType or, when the type is None, by keywords in the
 * text. Closing only hides the window, so the same instance keeps its content and can be shown
 * again with ShowLog.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using HyperFlasher.Common.Handler;
using HyperFlasher.Common.Model;

namespace HyperFlasher.Common.Window
{
    public partial class LogWindow : MetroWindow, ILogOutputHandler
    {
        /// <summary>
        /// Both color lookups use these colors, and white is the fallback when nothing matches.
        /// </summary>
        private Color _errorColor = Colors.Red;
        private Color _normalColor = Colors.White;
        private Color _warningColor = Colors.Orange;
        private Color _successColor = Colors.LimeGreen;

        public LogWindow()
        {
            InitializeComponent();
        }

        public void LogLine(string text, LogType logType = LogType.None)
        {
            if (text == null)
            {
                return;
            }
            
            // The trailing carriage return ends the entry's line.
            LogText(text + "\r", logType);
        }

        public void ShowLog()
        {
            Show();
        }

        public void HideLog()
        {
            Hide();
        }

        public void LogText(string text, LogType logType = LogType.None)
        {
            if (text == null)
            {
                return;
            }

            // A range from ContentEnd to ContentEnd is empty. Setting its Text inserts at the end,
            // and the range then covers only the inserted text, so only this entry gets recolored.
            var range = new TextRange(RichTextBoxOutput.Document.ContentEnd, RichTextBoxOutput.Document.ContentEnd)
            {
                Text = text
            };

            var color = GetColorForText(text, logType);

            range.ApplyPropertyValue(TextElement.ForegroundProperty, color);

            RichTextBoxOutput.ScrollToEnd();
        }

        public void ClearLog()
        {
            RichTextBoxOutput.Document.Blocks.Clear();
        }

        private object GetColorForText(string text, LogType logType)
        {
            var colorName = GetColorName(text, logType);

            var converter = new BrushConverter();

            // BrushConverter parses the "#AARRGGBB" string from Color.ToString() into a brush for
            // the Foreground property.
            return converter.ConvertFromString(colorName);
        }

        private string GetColorName(string text, LogType logType)
        {
            string colorName;

            if (logType == LogType.None)
            {
                colorName = GetColorNameByText(text);
            }
            else
            {
                colorName = GetColorNameByLogType(logType);   
            }

            return colorName;
        }

        private string GetColorNameByText(string text)
        {
            var colorName = _normalColor.ToString();
            // The checks ignore case and run in order, so the first match wins. "Warning: error
            // skipped" is red, and "done with warnings" is orange.
            if (text.ToLower().Contains("error"))
            {
                colorName = _errorColor.ToString();
            }
            else if (text.ToLower().Contains("warning"))
            {
                colorName = _warningColor.ToString();
            }
            else if (text.ToLower().Contains("done"))
            {
                colorName = _successColor.ToString();
            }

            return colorName;
        }

        private string GetColorNameByLogType(LogType logType)
        {
            // Any LogType other than Warning, Error or Success falls back to white.
            var colorName = _normalColor.ToString();
            if (logType == LogType.Warning)
            {
                colorName = _warningColor.ToString();
            }
            else if (logType == LogType.Error)
            {
                colorName = _errorColor.ToString();
            }
            else if (logType == LogType.Success)
            {
                colorName = _successColor.ToString();
            }

            return colorName;
        }

        private void Window_OnClosing(object sender, CancelEventArgs e)
        {
            // Hiding is queued at Background priority, so it runs after the closing event has been
            // handled rather than inside it.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate
                {
                    Hide();
                    return null;
                }), null);

            // Cancelling the close keeps the window object alive for later ShowLog calls.
            e.Cancel = true;
        }
    }
}
