using System;
using System.Windows;
using System.Windows.Controls;
using Garletor.MultiTerm.Client.Api;

namespace Garletor.MultiTerm.Client.UI.WPF.Controls
{
    /// <summary>
    /// Plays a sound or video of an entry in an expander.
    /// </summary>
    public class MediaControl : UserControl
    {
        private readonly Expander _Expander = new Expander();
        private readonly MediaElement _Player = new MediaElement { LoadedBehavior = MediaState.Manual, MaxHeight = 240 };
        private string _MediaId;

        public delegate void ExpansionChangedHandler(string mediaId, bool isExpanded);

        /// <summary>
        /// Raised when the user opens or closes the player.
        /// </summary>
        public event ExpansionChangedHandler ExpansionChanged;

        /// <summary>
        /// Raised when the control's size changes with the player opening or closing.
        /// </summary>
        public event Action ResizeRequired;

        public MediaControl()
        {
            var play = new Button { Content = "\u25B6", Width = 24 };
            play.Click += (sender, e) =>
            {
                _Player.Stop();
                _Player.Play();
            };
            var panel = new StackPanel();
            panel.Children.Add(_Player);
            panel.Children.Add(play);
            _Expander.Content = panel;
            _Expander.Expanded += (sender, e) => OnExpansionChanged(true);
            _Expander.Collapsed += (sender, e) => OnExpansionChanged(false);
            Content = _Expander;
        }

        public bool IsMediaExpanded
        {
            get { return _Expander.IsExpanded; }
            set { _Expander.IsExpanded = value; }
        }

        /// <summary>
        /// Loads the media from its file; a sound shows no picture.
        /// </summary>
        public void SetMedia(byte[] data, MultiMediaType type, string fileUrl)
        {
            _MediaId = fileUrl;
            _Expander.Header = System.IO.Path.GetFileName(fileUrl);
            _Player.Visibility = type == MultiMediaType.Sound ? Visibility.Collapsed : Visibility.Visible;
            _Player.Source = new Uri(fileUrl);
        }

        private void OnExpansionChanged(bool isExpanded)
        {
            ExpansionChanged?.Invoke(_MediaId, isExpanded);
            ResizeRequired?.Invoke();
        }
    }
}
