// Stand-in for the desktop platform that the Studio application runs on: the splash screen
// and the main window in which it runs a product.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garletor.MultiTerm.Desktop.Common;
using Garletor.MultiTerm.Desktop.Platform.CommandBars;

namespace Garletor.MultiTerm.Desktop.Platform
{
    /// <summary>
    /// The platform's two windows.
    /// </summary>
    public static class StudioPlatform
    {
        public static Studio Studio { get; } = new Studio();

        public static SplashScreen SplashScreen { get; } = new SplashScreen();
    }

    /// <summary>
    /// The splash: its image with the added messages drawn on it.
    /// </summary>
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// The key of the message the platform writes its progress to.
        /// </summary>
        public string ProgressMessageKey { get; } = "progress";

        public IDictionary<string, FormMessage> Messages { get; } = new Dictionary<string, FormMessage>();

        public Image Image
        {
            get { return BackgroundImage; }
            set
            {
                BackgroundImage = value;
                ClientSize = value.Size;
            }
        }

        public void AddMessage(string key, FormMessage message)
        {
            Messages[key] = message;
            Invalidate();
        }

        /// <summary>
        /// Writes the progress message, near the bottom unless one was added under its key, and
        /// draws it at once.
        /// </summary>
        internal void ShowProgress(string text)
        {
            if (!Messages.TryGetValue(ProgressMessageKey, out var progress))
            {
                Messages[ProgressMessageKey] = progress = new FormMessage(text, new Point(Font.Height, ClientSize.Height - 2 * Font.Height), Font);
            }
            progress.Text = text;
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var message in Messages.Values)
            {
                e.Graphics.DrawString(message.Text, message.Font, Brushes.Black, message.Location);
            }
        }
    }

    /// <summary>
    /// Runs a product in the main window.
    /// </summary>
    public class Studio
    {
        private Form _mainWindow;

        public Icon ApplicationIcon { get; set; }

        public bool AllowMultipleInstances { get; set; }

        public bool DefaultInitialView { get; set; }

        public Image AboutDialogImage { get; set; }

        /// <summary>
        /// Loads the product's plug-ins under the splash, closes it and shows the main window until it closes:
        /// the required plug-ins listed, a menu with each action of the product's assembly, Help > About.
        /// </summary>
        public void Run(IProduct product)
        {
            var splash = StudioPlatform.SplashScreen;
            var plugins = new ListBox { Dock = DockStyle.Fill, Name = "plugins" };
            foreach (var plugin in product.RequiredPlugins)
            {
                splash.ShowProgress("Loading " + plugin);
                plugins.Items.Add(plugin.Id);
            }
            splash.Close();

            var actions = new ToolStripMenuItem("&File") { Name = "actions" };
            foreach (var type in product.GetType().Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(AbstractDynamicAction)) && !t.IsAbstract))
            {
                var action = (AbstractDynamicAction)Activator.CreateInstance(type, true);
                actions.DropDownItems.Add(action.Text, null, (sender, e) => action.Execute());
            }
            var help = new ToolStripMenuItem("&Help");
            help.DropDownItems.Add("&About", null, (sender, e) => ShowAbout());
            var menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { actions, help });

            _mainWindow = new Form { Text = Application.ProductName, Icon = ApplicationIcon, Size = new Size(640, 480), StartPosition = FormStartPosition.CenterScreen };
            _mainWindow.Controls.Add(plugins);
            _mainWindow.Controls.Add(new Label { Dock = DockStyle.Top, Text = product.AllowThirdPartyPlugins ? "Required plug-ins (third-party plug-ins allowed):" : "Required plug-ins:" });
            _mainWindow.Controls.Add(menu);
            _mainWindow.MainMenuStrip = menu;
            Application.Run(_mainWindow);
        }

        /// <summary>
        /// Closes the main window, which ends Run.
        /// </summary>
        public void Close()
        {
            _mainWindow?.Close();
        }

        private void ShowAbout()
        {
            using (var about = new Form { Text = "About " + Application.ProductName, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                about.Controls.Add(new PictureBox { Image = AboutDialogImage, SizeMode = PictureBoxSizeMode.AutoSize });
                about.ClientSize = AboutDialogImage?.Size ?? new Size(300, 200);
                about.ShowDialog(_mainWindow);
            }
        }
    }
}
