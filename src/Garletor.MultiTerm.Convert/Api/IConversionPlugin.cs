using Garletor.MultiTerm.Convert.Plugins;

namespace Garletor.MultiTerm.Convert.Api
{
	/// <summary>
	/// A terminology format that can be converted to MultiTerm XML.
	/// </summary>
	public interface IConversionPlugin : IPlugin
	{
		/// <summary>
		/// Converts the input file into a MultiTerm XML file.
		/// </summary>
		/// <returns>The number of concepts written.</returns>
		int Convert(string inputFile, string outputFile);
	}
}
