using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ShedConverterLib;
using SmartConverterPro;

namespace SmartConverterCommon
{
    /// <summary>
    /// One toggle per converter destination; choosing one tells the main window.
    /// </summary>
    public class ButtonBar : UserControl
    {
        private WrapPanel buttons = new WrapPanel();
        private Dictionary<string, ConversionDestination> destinations = new Dictionary<string, ConversionDestination>();
        private ConversionDestination selected;

        /// <summary>
        /// Call this once before use, because each call adds another full set of buttons to the
        /// same panel.
        /// </summary>
        public void init()
        {
            for (int i = 0; i < ConverterInterface.destinationCount(); i++)
            {
                string code = ConverterInterface.destinationAt(i);
                ConversionDestination destination = new ConversionDestination(code, ConverterInterface.destinationNameFor(code));
                destinations[code] = destination;
                ToggleButton button = new ToggleButton();
                button.Content = destination.name;
                button.Tag = destination;
                button.Margin = new Thickness(2);
                button.Padding = new Thickness(8, 2, 8, 2);
                button.Click += button_Click;
                buttons.Children.Add(button);
            }
            Content = buttons;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Every other toggle is unchecked so the bar acts as a single choice. Clicking the
            // checked button toggles it off, and this loop checks it again.
            foreach (ToggleButton button in buttons.Children)
            {
                button.IsChecked = button == sender;
            }
            selected = (ConversionDestination)((ToggleButton)sender).Tag;
            ((MainWindow)Window.GetWindow(this)).destChanged();
        }

        /// <summary>
        /// Null until a destination is chosen.
        /// </summary>
        public string getDestinationCode()
        {
            return selected == null ? null : selected.code;
        }

        public ConversionDestination getDestination()
        {
            return selected;
        }

        public ConversionDestination GetDestinationForCode(string code)
        {
            ConversionDestination destination;
            // An unknown code gives null. A null code makes TryGetValue throw
            // ArgumentNullException.
            destinations.TryGetValue(code, out destination);
            return destination;
        }
    }
}
