/*
 * Writes a default set of web search providers into the widget's XML settings document and reads
 * providers back from it as WebSearchProvider objects. CreateDefaultSettings appends a help
 * comment, a version element and four provider elements to the first settings root element. Each
 * provider's embedded icon is exported as a PNG into the settings file's directory, and
 * SaveSettings is called once at the end. GetWebSearchProviders walks every SearchProvider
 * element, loads each icon from that same directory, and supplies defaults when the mapping or
 * encoding element is missing. Both paths share _XmlDocument, SettingsPath and SettingsRootElement
 * from the base class.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Drawing;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Resources;
using System.Collections.Generic;
using System.Linq;
using Garletor.MultiTerm.Client.UI;

namespace Garletor.MultiTerm.Widget.Application
{
	internal class WidgetSearchProviders : WidgetSettingsBase
	{
		protected override void CreateDefaultSettings()
		{
			// Create the default search providers
			CreateDefaultSearchProviders();
		}

		// Create a list of predefined web search providers
		private void CreateDefaultSearchProviders()
		{
			GenericLogger.LogFunctionEntry(_Logger);

			var helpText = new XComment("Name: Display Name \n" +
				"\t\t\tURL: sent to web browser with {0} = source language, {1} = target language, {2} = search text \n" +
				"\t\t\tIcon: image to be displayed \n" +
				"\t\t\tLanguageMapping: can be of type None, Iso, English_Name, Table  \n" +
				"\t\t\tPlease refer to the installation guide for more details.");
			// ElementAt(0) throws if the document has no settings root element. Add appends, so
			// the help comment ends up ahead of the provider elements added below.
			_XmlDocument.Elements(SettingsRootElement).ElementAt(0).Add(helpText);

			var versionNumber = new XElement("SearchProviderVersion");
			// The version is written as an attribute, but GetWebSearchProviders never reads it
			// back.
			versionNumber.Add(new XAttribute("Version", "1"));
			_XmlDocument.Elements(SettingsRootElement).ElementAt(0).Add(versionNumber);

			// Create the Google search provider
			SaveSearchProvider(new WebSearchProvider
			{
				Name = "Google",
				IconPath = "google.png",
				Icon = GetIcon("google.png"),
				Url = "http://www.google.com/search?q={2}",
				LanguageMappingType = LanguageMappingType.None,
				UrlEncodingType = UrlEncodingType.UTF8
			});

			SaveSearchProvider(new WebSearchProvider
			{
				Name = "Bing",
				IconPath = "bing.png",
				Icon = GetIcon("bing.png"),
				Url = "http://www.bing.com/search?q={2}",
				LanguageMappingType = LanguageMappingType.None,
				UrlEncodingType = UrlEncodingType.UTF8
			});

			// Per the help text, {0} and {1} take the mapped source and target languages and {2}
			// the search text. English_Name mapping and Windows1252 encoding are stored with the
			// provider.
			SaveSearchProvider(new WebSearchProvider
			{
				Name = "Linguee",
				IconPath = "linguee.png",
				Icon = GetIcon("linguee.png"),
				Url = "http://www.linguee.com/{0}-{1}/search?sourceoverride=none&source={0}&query={2}",
				LanguageMappingType = LanguageMappingType.English_Name,
				UrlEncodingType = UrlEncodingType.Windows1252
			});

			SaveSearchProvider(new WebSearchProvider
			{
				Name = "Wikipedia",
				IconPath = "wikipedia.png",
				Icon = GetIcon("wikipedia.png"),
				Url = "http://en.wikipedia.org/wiki/Special:Search/{2}",
				LanguageMappingType = LanguageMappingType.English_Name,
				UrlEncodingType = UrlEncodingType.UTF8
			});

			// The file is written once, after all four providers have been added to the document.
			SaveSettings();

			GenericLogger.LogFunctionExit(_Logger);
		}

		// Get the image from the embedded resources
		private Bitmap GetIcon(string icon)
		{
			// For google.png this gives the namespace of the runtime type followed by
			// ".Images.google.png", e.g.
			// "Garletor.MultiTerm.Widget.Application.Images.google.png".
			var resourceName = GetType().Namespace + ".Images." + icon;
			// GetManifestResourceStream returns null when the resource name does not match, and
			// FromStream then throws; the name is the class namespace plus ".Images." plus the
			// file name. The copy needs neither the stream nor the loaded image.
			using (Stream imageStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			using (Image image = Bitmap.FromStream(imageStream))
				return new Bitmap(image);
		}

		// Save a Search Provider object to the widget config file
		private void SaveSearchProvider(WebSearchProvider searchProvider)
		{
			GenericLogger.LogFunctionEntry(_Logger);

			XElement providerXmlElement = new XElement("SearchProvider");
			providerXmlElement.Add(new XAttribute("Name", searchProvider.Name));
			providerXmlElement.Add(new XElement("Url", searchProvider.Url));
			providerXmlElement.Add(new XElement("UrlEncoding", searchProvider.UrlEncodingType.ToString()));
			// Only the file name is stored; the reader combines it with the settings directory to
			// locate the image.
			providerXmlElement.Add(new XElement("Icon", searchProvider.IconPath));

			// Save the image to the custom settings directory
			string imagePath = Path.Combine(Path.GetDirectoryName(SettingsPath), searchProvider.IconPath);
			// The save must come before Dispose; after this method returns, the provider's Icon
			// can no longer be used. An existing file with the same name is overwritten.
			searchProvider.Icon.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
			searchProvider.Icon.Dispose();

			XElement mapping = new XElement("LanguageMapping");
			mapping.Add(new XAttribute("Type", searchProvider.LanguageMappingType.ToString()));
			providerXmlElement.Add(mapping);

			// Save to the config file
			_XmlDocument.Elements(SettingsRootElement).ElementAt(0).Add(providerXmlElement);

			GenericLogger.LogFunctionExit(_Logger);
		}

		internal List<WebSearchProvider> GetWebSearchProviders()
		{
			GenericLogger.LogFunctionEntry(_Logger);

			var searchProviders = new List<WebSearchProvider>();
			try
			{
				// Get the search provider objects from the widget config file
				var providersXml = from provider in _XmlDocument.Descendants("SearchProvider")
								 select provider;

				// A missing Name attribute or Url element throws, and the outer catch ends the
				// loop. Providers already added are still returned.
				foreach (var providerXml in providersXml)
				{
					var nextProvider = new WebSearchProvider();

					// Set name attribute
					nextProvider.Name = providerXml.Attribute("Name").Value;

					// Set the url
					nextProvider.Url = providerXml.Element("Url").Value;

					// Set the icon
					try
					{
						// Get the image from the custom settings directory
						string imagePath = Path.Combine(Path.GetDirectoryName(SettingsPath), providerXml.Element("Icon").Value);
						// Image.FromFile keeps the file open for as long as the image lives.
						nextProvider.Icon = (Bitmap)Bitmap.FromFile(imagePath);
					}
					catch (NullReferenceException ex)
					{
						_Logger.Error(System.Reflection.MethodBase.GetCurrentMethod().Name + "Missing icon for Search Provider: " + nextProvider.Name + " with Url " + nextProvider.Url, ex);
					}
					catch (FileNotFoundException ex)
					{
						_Logger.Error(System.Reflection.MethodBase.GetCurrentMethod().Name + "Missing icon for Search Provider: " + nextProvider.Name + " with Url " + nextProvider.Url, ex);
					}
					catch (Exception ex)
					{
						_Logger.Error(System.Reflection.MethodBase.GetCurrentMethod().Name + "Missing icon for Search Provider: " + nextProvider.Name + " with Url " + nextProvider.Url, ex);
					}

					// Set the Language mapping parameters
					var mappingXml = providerXml.Element("LanguageMapping");
					if (mappingXml != null)
					{
						// Enum.Parse is case-sensitive. An unknown type name throws, and the outer
						// catch stops reading all remaining providers.
						var mappingType = (LanguageMappingType)Enum.Parse(typeof(LanguageMappingType), mappingXml.Attribute("Type").Value);
						nextProvider.LanguageMappingType = mappingType;

						if (mappingType == LanguageMappingType.Table)
						{
							// If its of type Table, then get the map data
							foreach (var language in mappingXml.Elements("Language"))
							{
								// The web value is lowercased: iso "de" with web "German" stores
								// "german" under "de".
								nextProvider.LanguageMap.Add(language.Attribute("iso").Value, language.Attribute("web").Value.ToLower());
							}
						}
					}
					else
					{
						// Without a LanguageMapping element the provider falls back to Iso,
						// although defaults written by this class always include one.
						nextProvider.LanguageMappingType = LanguageMappingType.Iso;
					}

					var urlEncodingXml = providerXml.Element("UrlEncoding");
					if (urlEncodingXml != null)
					{
						// The encoding is read from the element text, whereas the mapping type is
						// read from an attribute.
						var urlEncoding = (UrlEncodingType)Enum.Parse(typeof(UrlEncodingType), urlEncodingXml.Value);
						nextProvider.UrlEncodingType = urlEncoding;
					}
					else
					{
						nextProvider.UrlEncodingType = UrlEncodingType.UTF8;
					}

					searchProviders.Add(nextProvider);
				}
			}
			catch (Exception ex)
			{
				// The error text is formatted with SettingsPath as its argument. The list returned
				// afterwards holds whatever providers were read before the failure.
				string errorText = ResourceLibrary.GetString("WebSearchProvidersErrorText");
				errorText = string.Format(errorText, SettingsPath);
				AncillaryWindowManagement.ShowError(
					errorText,
					ResourceLibrary.GetString("WebSearchProvidersErrorCaption"),
					ex);
			}

			GenericLogger.LogFunctionExit(_Logger);
			return searchProviders;
		}
	}
}
