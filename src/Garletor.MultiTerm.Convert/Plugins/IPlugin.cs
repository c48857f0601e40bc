namespace Garletor.MultiTerm.Convert.Plugins
{
	/// <summary>
	/// Implemented by every plug-in that the PluginManager loads.
	/// </summary>
	public interface IPlugin
	{
		/// <summary>
		/// The name the user sees.
		/// </summary>
		string Name { get; }
	}
}
