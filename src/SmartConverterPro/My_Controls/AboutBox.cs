using System.Windows;
using System.Windows.Controls;
using Daldebex.Common;

namespace SmartConverterPro.My_Controls
{
    /// <summary>
    /// Shows the product name and its full version.
    /// </summary>
    public class AboutBox : Window
    {
        public AboutBox()
        {
            Title = "About " + BuildInfo.getProductName();
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // CenterOwner only centres when the caller sets Owner. Without it, WPF places the
            // window as if Manual were set.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Text = BuildInfo.getProductName() + "\nVersion " + BuildInfo.getFullVersionString(),
                Margin = new Thickness(30),
                TextAlignment = TextAlignment.Center
            };
        }
    }
}
