using System.Windows.Controls;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml: a busy spinner.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
