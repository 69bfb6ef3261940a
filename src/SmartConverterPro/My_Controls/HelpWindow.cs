using System.Windows;
using System.Windows.Controls;

namespace SmartConverterPro.My_Controls
{
    /// <summary>
    /// Shows the user guide in a web browser.
    /// </summary>
    public class HelpWindow : Window
    {
        internal WebBrowser webBrowser = new WebBrowser();

        public HelpWindow()
        {
            Title = "User Guide";
            Width = 900;
            Height = 700;
            Content = webBrowser;
        }
    }
}
