/*
 * Builds a TextBlock line of plain text around a clickable link, and a click on the link passes
 * its URL to the operating system.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using FontStyles = System.Windows.FontStyles;
using Hyperlink = System.Windows.Documents.Hyperlink;
using Inline = System.Windows.Documents.Inline;

namespace HyperFlasher.Common.Util
{
    class TextBlockUtil
    {
        public static void AddTextWithHyperlink(string text, string linkUrl, string linkText, TextBlock textBlock)
        {
            // The text must contain a '#'. For "See # for details" the block shows "See ", then
            // the link, then " for details". Text after a second '#' is dropped, and text with no
            // '#' throws.
            var textSplit = text.Split('#');

            textBlock.Inlines.Add(textSplit[0]);

            var link = new Hyperlink {NavigateUri = new System.Uri(linkUrl)};
            link.Inlines.Add(linkText);
            link.RequestNavigate += Hyperlink_RequestNavigate;
            
            textBlock.Inlines.Add(link);

            textBlock.Inlines.Add(textSplit[1]);
        }

        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs eventArgs)
        {
            OpenUrl(eventArgs.Uri.ToString());
        }

        private static void OpenUrl(string address)
        {
            Process.Start(address);
        }
    }
}
