using System.Windows;
using System.Windows.Controls;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for ConversionPanel.xaml: the item's info, tracks, subtitles and advanced
    /// panels under the segment control, one shown at a time.
    /// </summary>
    public partial class ConversionPanel : UserControl
    {
        private ConversionItem convItem;

        public ConversionPanel(ConversionItem item)
        {
            InitializeComponent();
            convItem = item;
            segControl.owner = this;
            panelMeta.conversionItem = item;
            panelTracks.conversionItem = item;
            panelSubtitles.conversionItem = item;
            panelAdvanced.conversionItem = item;
        }

        /// <summary>
        /// Shows panel index (the segment control's order) and refreshes it from the item.
        /// </summary>
        public void segControlChanged(int index)
        {
            panelMeta.Visibility = index == 0 ? Visibility.Visible : Visibility.Collapsed;
            panelTracks.Visibility = index == 1 ? Visibility.Visible : Visibility.Collapsed;
            panelSubtitles.Visibility = index == 2 ? Visibility.Visible : Visibility.Collapsed;
            panelAdvanced.Visibility = index == 3 ? Visibility.Visible : Visibility.Collapsed;
            if (index == 0)
                panelMeta.updatePanel();
            if (index == 1)
                panelTracks.updatePanel();
            if (index == 2)
                panelSubtitles.updatePanel();
            if (index == 3)
                panelAdvanced.updatePanel();
        }

        public void CollapsePanel()
        {
            convItem.panelToggle.IsChecked = false;
        }
    }
}
