using System.Windows;

namespace HyperFlasher
{
    public partial class App : Application
    {
    }
}
