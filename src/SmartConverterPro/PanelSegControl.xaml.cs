/*
 * Works as a four-button tab strip: a click stores that button's position in selectedIndex, tells
 * the owning ConversionPanel to show the panel at that position, then repaints the buttons so only
 * the selected one is light blue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using System.Windows.Threading;

namespace SmartConverterPro
{
	/// <summary>
	/// Interaction logic for PanelSegControl.xaml
	/// </summary>
	public partial class PanelSegControl : UserControl
	{
		/// <summary>
		/// Starts at 0, so the first button is highlighted by the constructor's repaint before any
		/// click.
		/// </summary>
		public int selectedIndex;
		public ConversionPanel owner;
		private Button[] buttons;

		public PanelSegControl()
		{
			InitializeComponent();
			// The array's order gives each button its index, which must match the index each click
			// handler sets and the owner's panel order.
			buttons = new Button[] { infoButton, tracksButton, subtitleButton, advancedButton };
			updateSelection();
		}

		private void infoButton_Click(object sender, RoutedEventArgs e)
		{
			selectedIndex = 0;
			// owner must be set before the first click or this throws; ConversionPanel sets it in
			// its constructor.
			owner.segControlChanged(selectedIndex);
			updateSelection();
		}

		private void tracksButton_Click(object sender, RoutedEventArgs e)
		{
			selectedIndex = 1;
			owner.segControlChanged(selectedIndex);
			updateSelection();
		}

		private void subtitleButton_Click(object sender, RoutedEventArgs e)
		{
			selectedIndex = 2;
			owner.segControlChanged(selectedIndex);
			updateSelection();
		}

		private void advancedButton_Click(object sender, RoutedEventArgs e)
		{
			selectedIndex = 3;
			owner.segControlChanged(selectedIndex);
			updateSelection();
		}

		private void updateSelection()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				Button b = buttons[i];
				if (i == selectedIndex)
				{
					b.Background = Brushes.LightBlue;
				}
				else
				{
					b.Background = Brushes.Transparent;
				}
			}

		}

	}
}
