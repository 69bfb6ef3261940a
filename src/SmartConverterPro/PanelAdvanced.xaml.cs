/*
 * Advanced-settings panel that lets the user pick a lower output resolution, or force conversion,
 * for the ConversionItem it is given. The item must be assigned to conversionItem before
 * updatePanel runs. updatePanel then fills the radio list with the current size plus each preset
 * below it, or hides the resolution controls for audio-only items. Checking a radio button stores
 * its label in selection, and updateConversion matches the label's prefix to pass the chosen size
 * to the item. The check-box handlers and updateConversion do nothing while no item is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for PanelAdvanced.xaml
    /// </summary>
    public partial class PanelAdvanced : UserControl
    {
        private ConversionItem convItem;
        /// <summary>
        /// Presets, each a name and a scanline count; the names begin with the digits
        /// updateConversion tests for.
        /// </summary>
        List<Dictionary<String, Object>> options;
        List<String> resolutions;
        /// <summary>
        /// Full label of the checked entry; null until one is checked.
        /// </summary>
        String selection;

        public ConversionItem conversionItem
        {
            get
            {
                return convItem;
            }
            set
            {
                convItem = value;
            }
        }

        public PanelAdvanced()
        {
            InitializeComponent();

            resolutions = new List<String>();

            options = new List<Dictionary<String, Object>>()
            { new Dictionary<String,Object>(){{"name","720p"},{"scanlines",720}},new Dictionary<String,Object>(){{"name","480p"},{"scanlines",480}},
                new Dictionary<String,Object>(){{"name","240p"},{"scanlines",240}}};
        }

        public void updatePanel()
        {
            if (convItem == null)
                return;
            if (convItem.IsAudioOnly)
            {
                forceResolutionLabel.Visibility = Visibility.Hidden;
                resolutionListBox.Visibility = Visibility.Hidden;
                // Moves the checkbox to the top so it takes the place of the hidden resolution
                // controls.
                forceConversionCheckBox.Margin = new Thickness(forceConversionCheckBox.Margin.Left,
                    0,
                    forceConversionCheckBox.Margin.Right,
                    forceConversionCheckBox.Margin.Bottom);
                    
                return;
            }

            Size currentSize = convItem.getResolution();

            resolutions.Clear();

            // Always first, and its label begins with "Current", the prefix both updateConversion
            // and OnRadioLoaded look for.
            resolutions.Add("Current Resolution (" + currentSize.Width + " x " + currentSize.Height + ")");
            foreach (Dictionary<String, Object> dict in options)
            {
                int scanline = (int)dict["scanlines"];
                // Only presets strictly below the source height are offered, so a 720-line source
                // lists 480p and 240p only.
                if (currentSize.Height > scanline)
                {

                    Size newSize = calculateNewSize(currentSize, scanline);
                    resolutions.Add(dict["name"] + " (" + newSize.Width + " x " + newSize.Height + ")");
                }
            }

            resolutionListBox.DataContext = resolutions;

            resolutionListBox.ItemsSource = resolutions;
                        
        }

        private void updateConversion()
        {
            if (convItem == null)
                return;

            if (!String.IsNullOrEmpty(selection))
            {
                if (selection.StartsWith("Current"))
                {
                    // The Current entry passes an empty size rather than the source's own size.
                    convItem.SetForceResolution(new Size(0,0));
                }
                if (selection.StartsWith("720"))
                {
                    convItem.SetForceResolution(calculateNewSize(convItem.getResolution(), 720));
                }
                if (selection.StartsWith("480"))
                {
                    convItem.SetForceResolution(calculateNewSize(convItem.getResolution(), 480));
                }
                if (selection.StartsWith("240"))
                {
                    convItem.SetForceResolution(calculateNewSize(convItem.getResolution(), 240));
                }
            }

        }

        /// <summary>
        /// Keeps the aspect ratio and rounds the width down to a multiple of 16; e.g. 1920 x 1080
        /// at 480 lines gives 853.3, then 853, then 848.
        /// </summary>
        private Size calculateNewSize(Size oldSize, int scanlines)
        {
            int width = (int)((oldSize.Width / oldSize.Height) * scanlines);
            width = width/16 * 16;

            return new Size(width, scanlines);
        }

        private void OnForceConversionChecked(object sender, RoutedEventArgs e)
        {
            if (convItem != null)
                convItem.ForceConversion = true;
        }

        private void OnForceConversionUnchecked(object sender, RoutedEventArgs e)
        {
            if (convItem != null)
                convItem.ForceConversion = false;
        }

        private void OnRadioLoaded(object sender, RoutedEventArgs e)
        {

            RadioButton rb = sender as RadioButton;

            // Each time the list is shown the entry of the current selection is checked, the
            // "Current" entry while there is none.
            if (rb != null && rb.Content.ToString().StartsWith(String.IsNullOrEmpty(selection) ? "Current" : selection))
                rb.IsChecked = true;

        }

        private void OnResolutionChecked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null)
            {
                // The whole label is stored; updateConversion only looks at its leading prefix.
                selection = rb.Content.ToString();
                updateConversion();
            }
        }
    }
}
