/*
 * Tests the widget's settings, web search providers, cross references and entries against real
 * files. The constructor points XDG_DATA_HOME and GARLETOR_TERMBASES at folders in a Hosted root
 * and writes two MultiTerm XML termbases there, which TerminologyAccess then lists as local
 * termbases. Settings and provider lists are read back through fresh WidgetSettings and
 * WidgetSearchProviders instances to show they persist on disk. ClosingMessageBox lets code that
 * shows a message box run unattended, and Dispose deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Widget.Application;
using Xunit;

namespace Garletor.Tests
{
	/// <summary>
	/// The widget's settings, web search providers, cross references and entries, with its
	/// settings folder (XDG_DATA_HOME under Mono) and termbase folder in a temporary folder.
	/// </summary>
	public sealed class WidgetTests : IDisposable
	{
		/// <summary>
		/// Created first so its Root exists before the constructor sets the variables; disposing it
		/// removes everything the tests wrote.
		/// </summary>
		private readonly Hosted host = new Hosted();
		private readonly string termbases;

		public WidgetTests()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(host.Root, "data"));
			termbases = Directory.CreateDirectory(Path.Combine(host.Root, "termbases")).FullName;
			Environment.SetEnvironmentVariable("GARLETOR_TERMBASES", termbases);
			WriteTermbase(Path.Combine(termbases, "Glossary.xml"), "house|Haus", "car|Auto", "carpet|Teppich");
			WriteTermbase(Path.Combine(termbases, "Legal.xml"), "contract|Vertrag");
		}

		public void Dispose() => host.Dispose();

		/// <summary>
		/// Folder where the widget writes its settings files, given the XDG_DATA_HOME set above.
		/// </summary>
		private string SettingsFolder => Path.Combine(host.Root, "data", "GARLETOR", "MultiTerm Widget");

		/// <summary>
		/// A MultiTerm XML termbase: one concept an "english|german" pair.
		/// </summary>
		private static void WriteTermbase(string file, params string[] concepts)
		{
			// Concepts are numbered from 1 in list order, so 'car' in Glossary is concept 2. Zip
			// pairs the first term with English/EN-US and the second with German/DE-DE; a concept
			// with one term gets only the English group.
			new XElement("mtf", concepts.Select((concept, i) => new XElement("conceptGrp", new XElement("concept", i + 1),
				concept.Split('|').Zip(new[] { "English|EN-US", "German|DE-DE" }, (term, language) => new XElement("languageGrp",
					new XElement("language", new XAttribute("type", language.Split('|')[0]), new XAttribute("lang", language.Split('|')[1])),
					new XElement("termGrp", new XElement("term", term))))))).Save(file);
		}

		private static Termbase Connected(TerminologyAccess access, string name)
		{
			// Single fails the test if the name is absent or repeated, and the termbase is
			// connected so that its indices and entries can be read.
			var termbase = access.LocalRepository.GenericTermbases.Single(t => t.PhysicalName == name);
			termbase.Connect();
			return termbase;
		}

		/// <summary>
		/// Runs the action; a message box it shows is closed at once. Returns the box's caption, or null.
		/// </summary>
		private static string ClosingMessageBox(Action action)
		{
			string caption = null;
			using (var timer = new Timer { Interval = 100 })
			{
				// Ticks every 100 ms while the action's message box runs its own loop. The first
				// open form found is taken as the box: its title is kept and the form is closed.
				timer.Tick += (sender, e) =>
				{
					foreach (Form form in Application.OpenForms)
					{
						caption = form.Text;
						form.Close();
						return;
					}
				};
				timer.Start();
				// If no form opens while the action runs, the caption stays null.
				action();
			}
			return caption;
		}

		[Fact]
		public void SettingsKeepIndicesAndTermbasesByLabelAndName()
		{
			var access = new TerminologyAccess();
			Connected(access, "Glossary");
			var settings = new WidgetSettings();

			// With nothing saved, both source and target default to English.
			var indices = settings.SetDefaultIndices(access);
			Assert.Equal("English", indices.Key.Label);
			Assert.Equal("English", indices.Value.Label);
			var german = settings.GetIndexFromLabel("German", access);
			Assert.Equal("DE-DE", german.Locale);
			// A label that the connected termbases do not have gives null.
			Assert.Null(settings.GetIndexFromLabel("French", access));
			settings.SetIndex(IndexType.TargetIndex, german);
			// The target set here is saved, and a new instance returns the same index object from
			// access.
			Assert.Same(german, new WidgetSettings().SetDefaultIndices(access).Value);

			settings.WriteLocalTermbaseSettings(access);
			// Every local termbase is recorded by name, with true only for the connected one.
			Assert.Equal(new Dictionary<string, bool> { ["Glossary"] = true, ["Legal"] = false }, new WidgetSettings().ReadLocalTermbaseSettings());

			var serverFolder = Directory.CreateDirectory(Path.Combine(host.Root, "server")).FullName;
			WriteTermbase(Path.Combine(serverFolder, "Shared.xml"), "tree|Baum");
			// The server repository is a folder URI holding Shared.xml; saved server settings are
			// keyed by its absolute URI.
			var server = access.GetServerRepository(new Uri(serverFolder + "/"));
			server.Termbases[0].Connect();
			settings.WriteServerTermbaseSettings(access);
			var servers = new WidgetSettings().ReadServerTermbaseSettings();
			Assert.Equal(new[] { "Shared" }, servers[server.Location.AbsoluteUri]);
			// Glossary and Shared are both connected at this point.
			Assert.Equal(2, access.ConnectedTermbases.Count);
		}

		[Fact]
		public void SettingsWriteTheirDefaultsOnFirstReadAndKeepCaptureKeys()
		{
			var settings = new WidgetSettings();
			// The first get finds no file and writes the defaults, so WidgetSettings.xml exists
			// afterwards with a Length of 25.
			Assert.Equal(25, settings.GetSearchResultsLength());
			Assert.Equal(Keys.Control | Keys.Alt | Keys.F8, settings.GetGlobalHotKey());
			Assert.Equal(1, settings.GetMouseButtonActivation());
			Assert.False(settings.IsAutoSearchEnabled());
			var file = XDocument.Load(Path.Combine(SettingsFolder, "WidgetSettings.xml"));
			Assert.Equal("25", file.Root.Element("SearchResults").Attribute("Length").Value);

			// Each setter saves its value, so a new instance reads the values back.
			settings.SetGlobalHotKey(Keys.Shift | Keys.F2);
			settings.SetMouseButtonActivation(2);
			settings.SetMouseKeyActivation(4);
			settings.SetAutoSearchEnabled(true);
			var again = new WidgetSettings();
			Assert.Equal(Keys.Shift | Keys.F2, again.GetGlobalHotKey());
			Assert.Equal(2, again.GetMouseButtonActivation());
			Assert.Equal(4, again.GetMouseKeyActivation());
			Assert.True(again.IsAutoSearchEnabled());
		}

		[Fact]
		public void SearchProvidersAreWrittenWithIconsAndCustomOnesReadBack()
		{
			// With no providers file, four defaults are written, each with a lower-cased .png icon
			// in the settings folder.
			var defaults = new WidgetSearchProviders().GetWebSearchProviders();
			Assert.Equal(new[] { "Google", "Bing", "Linguee", "Wikipedia" }, defaults.Select(p => p.Name));
			Assert.All(defaults, p => Assert.True(File.Exists(Path.Combine(SettingsFolder, p.Name.ToLowerInvariant() + ".png"))));
			Assert.All(defaults, p => Assert.NotNull(p.Icon));
			// The third default maps languages by English name and encodes text as Windows-1252.
			Assert.Equal(LanguageMappingType.English_Name, defaults[2].LanguageMappingType);
			Assert.Equal(UrlEncodingType.Windows1252, defaults[2].UrlEncodingType);

			// In this custom file, the first provider has a table mapping and an icon file that
			// does not exist; the second has no mapping element.
			File.WriteAllText(Path.Combine(SettingsFolder, "WidgetSearchProviders.xml"),
				"<WidgetSearchProviders><SearchProvider Name='Termwiki'><Url>http://terms.example/{0}/{1}?q={2}</Url><Icon>none.png</Icon>" +
				"<LanguageMapping Type='Table'><Language iso='en-US' web='EN' /><Language iso='de' web='Deutsch' /></LanguageMapping></SearchProvider>" +
				"<SearchProvider Name='Plain'><Url>http://plain.example/{2}</Url></SearchProvider></WidgetSearchProviders>");
			var custom = new WidgetSearchProviders().GetWebSearchProviders();
			Assert.Equal(LanguageMappingType.Table, custom[0].LanguageMappingType);
			// Table values are stored lower-cased: 'EN' becomes 'en' and 'Deutsch' becomes
			// 'deutsch'.
			Assert.Equal("en", custom[0].LanguageMap["en-US"]);
			// A missing icon file leaves Icon null instead of failing.
			Assert.Null(custom[0].Icon);
			// UTF8 is the encoding when none is given, and Iso is the mapping type when no mapping
			// element is present.
			Assert.Equal(UrlEncodingType.UTF8, custom[0].UrlEncodingType);
			Assert.Equal(LanguageMappingType.Iso, custom[1].LanguageMappingType);
			// Worked case: EN-US maps to en, DE-DE has no entry of its own and takes the entry for
			// 'de', and spaces become plus signs.
			Assert.Equal("http://terms.example/en/deutsch?q=Haus+und+Hof", custom[0].GetSearchUrl("Haus und Hof", "EN-US", "DE-DE"));
		}

		[Fact]
		public void BadlyFormedProviderFilesAreReported()
		{
			Directory.CreateDirectory(SettingsFolder);
			var file = Path.Combine(SettingsFolder, "WidgetSearchProviders.xml");
			// A Type of 'table' in lower case is not accepted: a box titled Web search providers
			// is shown and no providers are returned.
			File.WriteAllText(file, "<WidgetSearchProviders><SearchProvider Name='X'><Url>u</Url><LanguageMapping Type='table' /></SearchProvider></WidgetSearchProviders>");
			List<WebSearchProvider> providers = null;
			Assert.Equal("Web search providers", ClosingMessageBox(() => providers = new WidgetSearchProviders().GetWebSearchProviders()));
			Assert.Empty(providers);

			// An unclosed element makes the file unreadable as XML; the box is shown and the file
			// is left as it was, not replaced by defaults.
			File.WriteAllText(file, "<WidgetSearchProviders><SearchProvider Name='Unclosed'><Url>http://example/{2}</Url></WidgetSearchProviders>");
			Assert.Equal("Badly formed settings file", ClosingMessageBox(() => new WidgetSearchProviders()));
			Assert.Contains("Unclosed", File.ReadAllText(file));

			// A bare opening tag yields the four defaults.
			File.WriteAllText(file, "<WidgetSearchProviders>");
			Assert.Equal(4, new WidgetSearchProviders().GetWebSearchProviders().Count);
		}

		[Fact]
		public void WebSearchUrlsMapLanguagesAndEncodeTheText()
		{
			var providers = new WidgetSearchProviders().GetWebSearchProviders();
			// The first provider encodes é as UTF-8, giving %c3%a9. The third uses Windows-1252,
			// giving the single byte %e9, and turns FR-FR and EN-US into french and english.
			Assert.Equal("http://www.google.com/search?q=caf%c3%a9+cr%c3%a8me", providers[0].GetSearchUrl("café crème", "FR-FR", "EN-US"));
			Assert.Equal("http://www.linguee.com/french-english/search?sourceoverride=none&source=french&query=caf%e9+cr%e8me",
				providers[2].GetSearchUrl("café crème", "FR-FR", "EN-US"));
			var provider = new WebSearchProvider { Url = "{0}|{1}|{2}", LanguageMappingType = LanguageMappingType.Iso };
			// Iso mapping keeps the lower-cased part before the hyphen, so FR-FR gives fr.
			Assert.Equal("fr|en|%c3%a9", provider.GetSearchUrl("é", "FR-FR", "EN-US"));
			provider.LanguageMappingType = LanguageMappingType.None;
			// With None the codes pass through unchanged, even an unknown one.
			Assert.Equal("FR-FR|xx-unknown|%c3%a9", provider.GetSearchUrl("é", "FR-FR", "xx-unknown"));
		}

		[Fact]
		public void CrossReferencesLeadToEntriesByTermAndByNumber()
		{
			var access = new TerminologyAccess();
			var glossary = Connected(access, "Glossary");
			var english = glossary.Indices.Single(i => i.Label == "English");
			var german = glossary.Indices.Single(i => i.Label == "German");

			// A reference names an index label and a term; 'car' is concept 2 in Glossary, and the
			// entry holds both languages.
			var entry = CrossReferenceHandler.GetReferencedEntry(glossary, "English:car", english, german);
			Assert.Equal(2, entry.Id);
			Assert.Equal(new[] { "car", "Auto" }, entry.Indexes.Select(i => i.Terms[0].Value));
			// The partial term Tep, a prefix of Teppich, still finds concept 3.
			Assert.Equal(3, CrossReferenceHandler.GetReferencedEntry(glossary, "German:Tep", english, german).Id);
			// An unknown label or an unmatched term gives null.
			Assert.Null(CrossReferenceHandler.GetReferencedEntry(glossary, "French:car", english, german));
			Assert.Null(CrossReferenceHandler.GetReferencedEntry(glossary, "English:tree", english, german));
			// CLINK:n selects concept n directly; a non-numeric n throws FormatException, and a
			// number with no concept gives null.
			Assert.Equal("house", CrossReferenceHandler.GetReferencedEntryByNumber(glossary, "CLINK:1", english, german).Indexes[0].Terms[0].Value);
			Assert.Throws<FormatException>(() => CrossReferenceHandler.GetReferencedEntryByNumber(glossary, "CLINK:one", english, german));
			Assert.Null(CrossReferenceHandler.GetReferencedEntryByNumber(glossary, "CLINK:9", english, german));
			// When source and target are the same index, the entry holds only that one index.
			Assert.Single(CrossReferenceHandler.GetReferencedEntryByNumber(glossary, "CLINK:1", english, english).Indexes);
		}

		[Fact]
		public void EntryIndexesAreFlaggedSourceAndTargetByLanguage()
		{
			var glossary = Connected(new TerminologyAccess(), "Glossary");
			var english = glossary.Indices.Single(i => i.Label == "English");
			var german = glossary.Indices.Single(i => i.Label == "German");
			// WPFEntry wraps concept 1 read for both indices and flags each index and its terms as
			// source or target.
			var entry = new WPFEntry(glossary, glossary.GetEntry(1, new List<DefinitionIndex> { english, german }), english, german);

			Assert.Equal(new[] { true, false }, entry.Indexes.Select(i => i.IsSource));
			Assert.Equal(new[] { false, true }, entry.Indexes.Select(i => i.IsTarget));
			Assert.True(entry.Indexes[1].Terms[0].IsTarget);
			var same = new WPFEntry(glossary, glossary.GetEntry(1, new List<DefinitionIndex> { english }), english, english);
			// With English as both source and target, the single index carries both flags.
			Assert.True(same.Indexes.Single().IsSource && same.Indexes.Single().IsTarget);
		}
	}
}
