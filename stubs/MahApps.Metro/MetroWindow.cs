// Stand-in for MahApps.Metro (not served by NuGet here): only the window type the program uses,
// a plain WPF Window, reachable from XAML under the MahApps controls namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
