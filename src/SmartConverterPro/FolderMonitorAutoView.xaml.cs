/*
 * Shows one ConversionItem's title, progress and status in a folder-monitor row, and refreshes
 * them whenever the item raises ConversionItemChanged. Assigning Conversion unhooks the previous
 * item, copies the display title into the label and subscribes to the new item. The handler routes
 * updates through the application dispatcher, so the controls are changed on its thread whichever
 * thread raised the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for FolderMonitorAutoView.xaml
    /// </summary>
    public partial class FolderMonitorAutoView : UserControl
	{
        /// <summary>
        /// This signature only lets ItemChanged be passed to Dispatcher.Invoke, and the string
        /// argument is ignored.
        /// </summary>
        public delegate void AutoChangeDelegate(string s);

        public string VideoName { get; set; }
        private ConversionItem item;
        public ConversionItem Conversion
        {
            get
            {
                return item;
            }

            set
            {
                // The previous item no longer drives this view.
                if (item != null) { item.ConversionItemChanged -= new EventHandler<EventArgs>(ConversionItemChanged); }
                item = value;
                VideoName = item.metaManager.getDisplayTitle();
                VideoNameLabel.Content = VideoName;
                // Nothing is drawn when the item is assigned, so progress and status first appear
                // on the item's first change event.
                item.ConversionItemChanged += new EventHandler<EventArgs>(ConversionItemChanged);
            }
        }

        public FolderMonitorAutoView()
        {
            InitializeComponent();
        }

        private void ConversionItemChanged(object sender, EventArgs eventArgs)
        {
            // Invoke blocks the raising thread until ItemChanged finishes, and the empty string
            // fills the delegate's unused parameter.
            Application.Current.Dispatcher.Invoke(new AutoChangeDelegate(ItemChanged), "");
        }

        private void ItemChanged(string s)
        {
            AutoStatusControl.setProgress(item.Progress);
            // Progress is read as a fraction and truncated, so 0.456 becomes (int)45.6, which
            // shows as 45%.
            ProgressLabel.Content = (int)(item.Progress * 100) + "%";
            if(item.getState() != ConversionState.STATE_CONVERTING)
            {
                ProgressLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                ProgressLabel.Visibility = Visibility.Visible;
            }
            // Opening and ready both map to READY, while open-error and any unlisted state leave
            // the previous status in place.
            switch (item.getState())
            {
                case ConversionState.STATE_OPENING:
                    AutoStatusControl.setStatus(StatusType.READY);
                    break;
                case ConversionState.STATE_READY:
                    AutoStatusControl.setStatus(StatusType.READY);
                    break;
                case ConversionState.STATE_CONVERTING:
                    AutoStatusControl.setStatus(StatusType.PROCESSING);
                    break;
                case ConversionState.STATE_SENDING:
                    AutoStatusControl.setStatus(StatusType.SENDING);
                    break;
                case ConversionState.STATE_SUCCESS:
                    AutoStatusControl.setStatus(StatusType.SUCCESS);
                    break;
                case ConversionState.STATE_ERROR:
                    AutoStatusControl.setStatus(StatusType.ERROR);
                    break;
                case ConversionState.STATE_OPENERROR:
                    break;
                default:
                    break;
            }
        }
	}
}
