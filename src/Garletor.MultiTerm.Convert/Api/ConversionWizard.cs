using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garletor.MultiTerm.Convert.Api
{
	/// <summary>
	/// The complete conversion wizard: choose the format, choose the input and output files, convert,
	/// see the outcome.
	/// </summary>
	internal class ConversionWizard : Form
	{
		IConversionPlugin[] plugins;
		Panel[] pages;
		/// <summary>
		/// Page indices: 0 format, 1 files, 2 outcome.
		/// </summary>
		int page = 0;
		internal ListBox formats = new ListBox { Name = "formats", Location = new Point(12, 36), Size = new Size(456, 150) };
		internal TextBox input = new TextBox { Name = "input", Location = new Point(12, 36), Width = 370 };
		internal TextBox output = new TextBox { Name = "output", Location = new Point(12, 96), Width = 370 };
		internal Label outcome = new Label { Name = "outcome", Location = new Point(12, 12), Size = new Size(456, 170) };
		internal Button back = new Button { Name = "back", Text = "< &Back", Location = new Point(232, 212) };
		internal Button next = new Button { Name = "next", Text = "&Next >", Location = new Point(312, 212) };
		Button close = new Button { Name = "close", Text = "Cancel", Location = new Point(392, 212), DialogResult = DialogResult.Cancel };

		public ConversionWizard(IConversionPlugin[] plugins)
		{
			this.plugins = plugins;
			this.Text = "Conversion Wizard";
			this.ClientSize = new Size(480, 248);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			// Enter presses Next. Escape presses Cancel, whose DialogResult closes the form.
			this.AcceptButton = this.next;
			this.CancelButton = this.close;

			foreach (IConversionPlugin plugin in plugins)
			{
				this.formats.Items.Add(plugin.Name);
			}
			// This throws ArgumentOutOfRangeException when there are no plug-ins; Main checks for
			// that before creating the wizard.
			this.formats.SelectedIndex = 0;

			Button browseInput = new Button { Text = "&Browse...", Location = new Point(390, 35) };
			browseInput.Click += (sender, e) => this.Browse(new OpenFileDialog(), this.input);
			Button browseOutput = new Button { Text = "B&rowse...", Location = new Point(390, 95) };
			// The open dialog has no filter, so any input file type can be chosen.
			browseOutput.Click += (sender, e) => this.Browse(new SaveFileDialog { DefaultExt = "xml", Filter = "MultiTerm XML (*.xml)|*.xml" }, this.output);

			// The order must match the page indices used by ShowPage, Next and the ActiveControl
			// array.
			this.pages = new Panel[]
			{
				Page(new Label { Text = "Choose the format of the file to convert:", Location = new Point(12, 12), AutoSize = true }, this.formats),
				Page(new Label { Text = "&Input file:", Location = new Point(12, 16), AutoSize = true }, this.input, browseInput,
					new Label { Text = "&Output file (MultiTerm XML):", Location = new Point(12, 76), AutoSize = true }, this.output, browseOutput),
				Page(this.outcome)
			};
			// All pages dock at the top with the same height, and only one is visible at a time.
			this.Controls.AddRange(this.pages);
			this.Controls.AddRange(new Control[] { this.back, this.next, this.close });
			this.back.Click += (sender, e) => this.ShowPage(this.page - 1);
			this.next.Click += (sender, e) => this.Next();
			this.ShowPage(0);
		}

		private static Panel Page(params Control[] controls)
		{
			Panel panel = new Panel { Dock = DockStyle.Top, Height = 200 };
			panel.Controls.AddRange(controls);
			return panel;
		}

		private void Browse(FileDialog dialog, TextBox box)
		{
			// Each click creates a new dialog, which is disposed here.
			using (dialog)
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					box.Text = dialog.FileName;
				}
			}
		}

		private void ShowPage(int number)
		{
			this.page = number;
			for (int i = 0; i < this.pages.Length; i++)
			{
				this.pages[i].Visible = i == number;
			}
			// Back works only from the files page. The outcome page offers only Finish.
			this.back.Enabled = number == 1;
			this.next.Enabled = number < 2;
			this.next.Text = number == 1 ? "&Convert" : "&Next >";
			this.close.Text = number == 2 ? "&Finish" : "Cancel";
			// One focus target per page, in page order.
			this.ActiveControl = new Control[] { this.formats, this.input, this.close }[number];
		}

		/// <summary>
		/// Moves on from the format page, or converts from the files page and shows the outcome.
		/// </summary>
		private void Next()
		{
			if (this.page == 1)
			{
				// The list was filled in plug-in order, so the selected index is the plug-in's
				// index.
				IConversionPlugin plugin = this.plugins[this.formats.SelectedIndex];
				try
				{
					// Any exception ends up as its message on the outcome page.
					int concepts = plugin.Convert(this.input.Text, this.output.Text);
					this.outcome.Text = String.Format("{0}: converted {1} concepts from\n{2}\ninto\n{3}.", plugin.Name, concepts, this.input.Text, this.output.Text);
				}
				catch (Exception ex)
				{
					this.outcome.Text = "The conversion failed:\n" + ex.Message;
				}
			}
			// From the files page, this moves to the outcome page whether the conversion succeeded
			// or failed.
			this.ShowPage(this.page + 1);
		}
	}
}
