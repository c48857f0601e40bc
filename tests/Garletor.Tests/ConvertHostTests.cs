/*
 * Exercises the term-conversion host end to end. RunWizard starts AppMain.Init and, through a
 * timer that ticks inside the wizard's modal loop, clicks through the ConversionWizard and reads
 * its outcome text. The tests check the MultiTerm XML written from a tab-delimited file and the
 * failure text for a missing input. They also check which plug-ins PluginManager returns depending
 * on FilterInterfaceNames, and how the spreadsheet plug-in handles semicolons, empty rows and
 * empty input. Tests that write files do so in a Hosted temporary folder, which is deleted when
 * disposed.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Garletor.MultiTerm.Convert.Api;
using Garletor.MultiTerm.Convert.Host;
using Garletor.MultiTerm.Convert.Plugins;
using Xunit;

namespace Garletor.Tests
{
	/// <summary>
	/// The conversion host loads the plug-ins built into its Plugins folder and runs the complete wizard.
	/// </summary>
	public class ConvertHostTests
	{
		/// <summary>
		/// Resolved beside the assembly holding AppMain, so plug-ins are read from the build output
		/// rather than from the working directory.
		/// </summary>
		private static readonly string Plugins = Path.Combine(Path.GetDirectoryName(typeof(AppMain).Assembly.Location), "Plugins");

		/// <summary>
		/// Runs AppMain.Init, driving the wizard from inside its modal loop: next page, the files, convert.
		/// Returns what the outcome page says.
		/// </summary>
		private static string RunWizard(string input, string output)
		{
			string outcome = null;
			// Init blocks in a modal loop until the wizard closes, so the code that drives the
			// wizard has to run from a WinForms timer ticking every 100 ms inside that loop.
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					var wizard = Application.OpenForms.OfType<ConversionWizard>().FirstOrDefault();
					// Early ticks can come before the wizard form is open; they return and let the
					// timer try again.
					if (wizard == null)
						return;
					// Stopped before anything else so the wizard is driven only once.
					timer.Stop();
					// The first click moves to the page with the file fields; the second, after
					// they are filled, runs the conversion and shows the outcome page.
					wizard.next.PerformClick();
					wizard.input.Text = input;
					wizard.output.Text = output;
					wizard.next.PerformClick();
					outcome = wizard.outcome.Text;
					// Closing the wizard ends the modal loop, so Init returns and the timer is
					// disposed.
					wizard.Close();
				};
				timer.Start();
				new AppMain().Init();
			}
			// Stays null if the wizard never opened.
			return outcome;
		}

		[Fact]
		public void WizardConvertsADelimitedFileToMultiTermXml()
		{
			using (var host = new Hosted())
			{
				string input = Path.Combine(host.Root, "terms.txt"), output = Path.Combine(host.Root, "terms.xml");
				// The header row names the two locales, and the 'tree' row has an empty German
				// cell; three concepts are expected, the second with only an English group.
				File.WriteAllText(input, "en-US\tde-DE\nhouse\tHaus\ntree\t\ncar\tAuto\n");

				Assert.Contains("converted 3 concepts", RunWizard(input, output));

				var concepts = XDocument.Load(output).Root.Elements("conceptGrp").ToList();
				Assert.Equal(3, concepts.Count);
				var terms = concepts.Select(concept => string.Join("|", concept.Elements("languageGrp").Select(group =>
					group.Element("language").Attribute("lang").Value + "=" + group.Element("termGrp").Element("term").Value)));
				// Locale codes come out upper-cased, and an empty cell yields no language group
				// rather than an empty term.
				Assert.Equal(new[] { "EN-US=house|DE-DE=Haus", "EN-US=tree", "EN-US=car|DE-DE=Auto" }, terms);
				// The type attribute holds the language name for the locale; here DE-DE gives
				// German.
				Assert.Equal("German", concepts[0].Elements("languageGrp").Last().Element("language").Attribute("type").Value);
			}
		}

		[Fact]
		public void WizardReportsAMissingInputFile()
		{
			using (var host = new Hosted())
			{
				// The input path does not exist, so the outcome should carry the failure prefix
				// and name the file.
				string outcome = RunWizard(Path.Combine(host.Root, "missing.txt"), Path.Combine(host.Root, "out.xml"));
				Assert.StartsWith("The conversion failed:", outcome);
				Assert.Contains("missing.txt", outcome);
			}
		}

		[Fact]
		public void PluginManagerCreatesOnlyClassesOfTheFilterInterfaces()
		{
			// With the filter set to IDisposable, nothing is returned for the conversion
			// interface. With IPlugin as the filter, exactly one plug-in is returned, and asking
			// for IDisposable then gives nothing.
			using (var manager = new PluginManager { FilterInterfaceNames = new[] { "System.IDisposable" }, PluginsFolder = Plugins })
				Assert.Empty(manager["Garletor.MultiTerm.Convert.Api.IConversionPlugin"]);
			using (var manager = new PluginManager { FilterInterfaceNames = new[] { "Garletor.MultiTerm.Convert.Plugins.IPlugin" }, PluginsFolder = Plugins })
			{
				Assert.Equal("Spreadsheet / database exchange format", Assert.Single(manager["Garletor.MultiTerm.Convert.Api.IConversionPlugin"]).Name);
				Assert.Empty(manager["System.IDisposable"]);
			}
		}

		[Fact]
		public void SpreadsheetPluginTakesSemicolonsAndSkipsEmptyRows()
		{
			using (var host = new Hosted())
			{
				string input = Path.Combine(host.Root, "terms.csv"), output = Path.Combine(host.Root, "terms.xml");
				// Semicolon-separated input with an unknown second locale, a row with only a
				// French term, and a row with both cells empty; the empty row must be skipped, so
				// one concept results.
				File.WriteAllText(input, "fr;xx-unknown\nmaison;\n;\n");
				var plugin = (IConversionPlugin)new PluginManager { FilterInterfaceNames = new[] { "Garletor.MultiTerm.Convert.Plugins.IPlugin" }, PluginsFolder = Plugins }["Garletor.MultiTerm.Convert.Api.IConversionPlugin"][0];

				Assert.Equal(1, plugin.Convert(input, output));
				var language = XDocument.Load(output).Descendants("language").Single();
				// Only the French language element is written; the unrecognised locale column
				// produces none.
				Assert.Equal("French", language.Attribute("type").Value);

				// An empty file has no header row, and the plug-in rejects it with
				// InvalidDataException.
				File.WriteAllText(input, "");
				Assert.Throws<InvalidDataException>(() => plugin.Convert(input, output));
			}
		}
	}
}
