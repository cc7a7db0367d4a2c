using System.Windows;
using System.Windows.Controls;

namespace HyperFlasher.Common.Controls
{
    /// <summary>
    /// A running progress bar that shows only while the control is enabled.
    /// </summary>
    public class UpdateSpinnerControl : UserControl
    {
        public UpdateSpinnerControl()
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(5) };
            IsEnabledChanged += (sender, e) => Visibility = IsEnabled ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
