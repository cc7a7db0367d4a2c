/*
 * Fills the about dialog's text blocks once, when it is built: a version line from the running
 * assembly's version plus a build-type postfix, and two text blocks that each get resource text
 * with an appended hyperlink. A mouse-down handler passes the Patreon address to Process.Start.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Input;
using HyperFlasher.Common.Util;
using HyperFlasher.Properties;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

namespace HyperFlasher.General.About.Dialog
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog
    {
        public AboutDialog()
        {
            // Must run before the Set calls, because they write into the named text blocks that
            // InitializeComponent creates.
            InitializeComponent();
            SetVersion();
            SetHyperFlashInfo();
            SetThunderstruckInfo();
        }

        private void SetThunderstruckInfo()
        {
            TextBlockUtil.AddTextWithHyperlink(Properties.Resources.Text_Patreon, "https://www.patreon.com/exampleprojects", "Patreon", TextBlockHyperThunderstruckInfo);
        }

        private void SetHyperFlashInfo()
        {
            TextBlockUtil.AddTextWithHyperlink(Properties.Resources.Text_HF32Info, "https://hyperflash-info.example/index.php/hyperflash32/", "hyperflash-info.example", TextBlockHyperFlasherInfo);
        }

        private void SetVersion()
        {
            // If the assembly has no version, the null-conditional makes the middle part null,
            // which concatenates as empty, so the line becomes the version label followed directly
            // by the postfix.
            TextBlockVersion.Text = Properties.Resources.Text_Version + Assembly.GetExecutingAssembly().GetName().Version?.ToString()
                + BuildTypeUtil.GetVersionPostfix();
        }


        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.patreon.com/exampleprojects");
        }
    }
}
