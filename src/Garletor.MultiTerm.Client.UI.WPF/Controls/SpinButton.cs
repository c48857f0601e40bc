using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Garletor.MultiTerm.Client.UI.WPF.Controls
{
    /// <summary>
    /// A whole number from 1 to 500 in a text box, stepped by its up and down buttons.
    /// </summary>
    public class SpinButton : UserControl
    {
        private const int Minimum = 1;
        private const int Maximum = 500;
        private readonly TextBox _Text = new TextBox { Width = 50, VerticalContentAlignment = VerticalAlignment.Center };

        public SpinButton()
        {
            var up = new RepeatButton { Content = "\u25B4", Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "\u25BE", Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (sender, e) => UpdateNumericText((GetSpinLength() + 1).ToString(CultureInfo.InvariantCulture));
            down.Click += (sender, e) => UpdateNumericText((GetSpinLength() - 1).ToString(CultureInfo.InvariantCulture));
            var buttons = new StackPanel();
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_Text);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// The number shown, kept within its bounds; the minimum when the text is no number.
        /// </summary>
        public int GetSpinLength()
        {
            int value;
            if (!int.TryParse(_Text.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
                value = Minimum;
            return System.Math.Max(Minimum, System.Math.Min(Maximum, value));
        }

        /// <summary>
        /// Shows the number the text holds, kept within its bounds.
        /// </summary>
        public void UpdateNumericText(string text)
        {
            _Text.Text = text;
            _Text.Text = GetSpinLength().ToString(CultureInfo.CurrentCulture);
        }
    }
}
