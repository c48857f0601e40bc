using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Garletor.MultiTerm.Client.UI.WPF.Controls
{
    /// <summary>
    /// A button that runs its current item; its arrow (or a right click) drops down the other items,
    /// and choosing one makes it current and runs it.
    /// </summary>
    public class SplitButton : Button
    {
        private readonly ContentControl _Current = new ContentControl();
        private MenuItem _CurrentItem;

        public SplitButton()
        {
            ContextMenu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
            var arrow = new Button { Content = "\u25BE", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0) };
            arrow.Click += (sender, e) =>
            {
                e.Handled = true;
                ContextMenu.IsOpen = true;
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_Current);
            panel.Children.Add(arrow);
            Content = panel;
        }

        /// <summary>
        /// The items of the drop-down.
        /// </summary>
        public ItemCollection Items => ContextMenu.Items;

        /// <summary>
        /// Adds an item that becomes current and runs when chosen.
        /// </summary>
        public MenuItem AddItem(object header, object icon, object tag)
        {
            var item = new MenuItem { Header = header, Icon = icon, Tag = tag };
            item.Click += (sender, e) =>
            {
                CurrentItem = item;
                OnClick();
            };
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// The item the button runs; the button shows its icon and header.
        /// </summary>
        public MenuItem CurrentItem
        {
            get { return _CurrentItem; }
            set
            {
                _CurrentItem = value;
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                if (value?.Icon is UIElement icon)
                    panel.Children.Add(new Image { Source = (icon as Image)?.Source, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
                panel.Children.Add(new TextBlock { Text = value?.Header as string });
                _Current.Content = panel;
            }
        }
    }
}
