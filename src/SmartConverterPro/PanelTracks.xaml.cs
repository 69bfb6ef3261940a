/*
 * Track-selection panel that shows the first video track of the assigned ConversionItem and a list
 * of its audio tracks, each starting as checked. updatePanel must run after conversionItem is set.
 * It builds the audio list only once, and updateConversion later copies each entry's check state
 * to the item by position, so entry i stands for audio track i.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for PanelTracks.xaml
    /// </summary>
    public partial class PanelTracks : UserControl
    {
        private ConversionItem convItem;
        /// <summary>
        /// Each entry holds the track's "name" and its "checked" state; its position in the list is
        /// the track index.
        /// </summary>
        private List<Dictionary<String, Object>> audioTrackList;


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
        
        public PanelTracks()
        {
            InitializeComponent();

            audioTrackList = new List<Dictionary<string, object>>();
            
        }

        public void updatePanel()
        {
            if (convItem == null)
                return;

            if (convItem.videoCount() > 0)
            {
                videoTrackCheckBox.Content = convItem.GetVideoDescription(0);
            }
            else
            {
                videoTrackCheckBox.Visibility = Visibility.Hidden;
                videoTrackLabel.Visibility = Visibility.Hidden;
                // With no video track, the audio label and list move up into the space the hidden
                // video controls leave.
                audioTrackLabel.Margin = videoTrackLabel.Margin;
                // The list box is placed 20 units below the audio label's new top.
                audioTrackListBox.Margin = new Thickness(audioTrackListBox.Margin.Left, audioTrackLabel.Margin.Top + 20, audioTrackListBox.Margin.Right, audioTrackListBox.Margin.Bottom);

            }
            // The track list is filled only once, so later calls keep the user's checkbox choices
            // instead of rebuilding them; the audio label is hidden only when no track is listed.
            if (convItem.audioCount() > 0 && audioTrackList.Count == 0)
            {
                for (int i = 0; i < convItem.audioCount(); i++)
                {
                    audioTrackList.Add(new Dictionary<string, object>() { { "name", convItem.GetAudioDescription(i) }, { "checked", true } });
                }

                audioTrackListBox.ItemsSource = audioTrackList;
            }
            else if (audioTrackList.Count == 0)
            {
                audioTrackLabel.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Unchecked entries become skipped tracks; the item is changed only where its current skip
        /// flag differs.
        /// </summary>
        public void updateConversion()
        {
            for (int i = 0; i < audioTrackList.Count; i++)
            {

                Dictionary<String, Object> dict = audioTrackList[i];

                bool skipAudio = !(bool)dict["checked"];

                if (skipAudio != convItem.GetSkipAudio(i))
                {
                    convItem.SetSkipAudio(i, skipAudio);
                }

            }
        }

        private void onAudioTrackChecked(object sender, RoutedEventArgs e)
        {
            foreach (Dictionary<String, Object> dict in audioTrackList)
            {
                
            }
        }

        private void onAudioTrackUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (Dictionary<String, Object> dict in audioTrackList)
            {
            }
        }
    }
}
