using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Garletor.MultiTerm.Convert.Api;

namespace Garletor.MultiTerm.Convert.Plugins.SpreadsheetExchange
{
	/// <summary>
	/// Converts the spreadsheet / database exchange format to MultiTerm XML: delimited text (tab,
	/// semicolon or comma) whose first row names the languages and whose further rows are one
	/// concept each, with a term per language. Empty cells are skipped.
	/// </summary>
	public class SpreadsheetExchangePlugin : IConversionPlugin
	{
		/// <summary>
		/// The name the user sees.
		/// </summary>
		public string Name
		{
			get { return "Spreadsheet / database exchange format"; }
		}

		/// <summary>
		/// Writes one conceptGrp per row that holds a term.
		/// </summary>
		/// <returns>The number of concepts written.</returns>
		public int Convert(string inputFile, string outputFile)
		{
			string[] rows = File.ReadAllLines(inputFile);
			if (rows.Length == 0)
			{
				throw new InvalidDataException(inputFile + " has no row naming the languages.");
			}
			char delimiter = Array.Find(new[] { '\t', ';', ',' }, c => rows[0].IndexOf(c) >= 0);
			string[] languages = rows[0].Split(delimiter);

			int concepts = 0;
			using (XmlWriter writer = XmlWriter.Create(outputFile, new XmlWriterSettings { Indent = true }))
			{
				writer.WriteStartElement("mtf");
				for (int row = 1; row < rows.Length; row++)
				{
					string[] cells = rows[row].Split(delimiter);
					if (Array.TrueForAll(cells, cell => cell.Trim().Length == 0))
					{
						continue;
					}
					concepts++;
					writer.WriteStartElement("conceptGrp");
					writer.WriteElementString("concept", concepts.ToString(CultureInfo.InvariantCulture));
					for (int column = 0; column < cells.Length && column < languages.Length; column++)
					{
						string term = cells[column].Trim();
						if (term.Length == 0)
						{
							continue;
						}
						writer.WriteStartElement("languageGrp");
						writer.WriteStartElement("language");
						writer.WriteAttributeString("type", LanguageName(languages[column].Trim()));
						writer.WriteAttributeString("lang", languages[column].Trim().ToUpperInvariant());
						writer.WriteEndElement();
						writer.WriteStartElement("termGrp");
						writer.WriteElementString("term", term);
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			return concepts;
		}

		/// <summary>
		/// The English name of the language a column names by its code, e.g. "German" for "de-DE";
		/// the column's own text when it is no language code.
		/// </summary>
		private static string LanguageName(string code)
		{
			try
			{
				CultureInfo culture = CultureInfo.GetCultureInfo(code);
				return (culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture ? culture : culture.Parent).EnglishName;
			}
			catch (CultureNotFoundException)
			{
				return code;
			}
		}
	}
}
