using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for StatusControl.xaml: a progress bar while processing, otherwise the status.
    /// </summary>
    public partial class StatusControl : UserControl
    {
        public StatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The value is not scaled, so it reads as a fraction only when the bar's Maximum is 1.
        /// </summary>
        public void setProgress(double fraction)
        {
            progressBar.Value = fraction;
        }

        public void setStatus(StatusType status)
        {
            // Hidden rather than Collapsed keeps the bar's space in the layout in every state.
            progressBar.Visibility = status == StatusType.PROCESSING ? Visibility.Visible : Visibility.Hidden;
            statusText.Foreground = status == StatusType.ERROR ? Brushes.Red : Brushes.Black;
            switch (status)
            {
                case StatusType.READY:
                    statusText.Text = "Ready";
                    break;
                case StatusType.PROCESSING:
                    // The text is cleared while the bar shows progress.
                    statusText.Text = "";
                    break;
                case StatusType.SENDING:
                    statusText.Text = "Sending...";
                    break;
                case StatusType.SUCCESS:
                    statusText.Text = "Done";
                    break;
                case StatusType.ERROR:
                    statusText.Text = "Error";
                    break;
            }
        }
    }
}
