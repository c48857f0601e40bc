using System;
using System.Windows.Forms;
using Garletor.MultiTerm.Convert.Plugins;

namespace Garletor.MultiTerm.Convert.Api
{
	/// <summary>
	/// The conversion API over the loaded conversion plug-ins.
	/// </summary>
	public class Main
	{
		// The conversion plug-ins the wizard offers
		IConversionPlugin[] plugins = null;

		/// <summary>
		/// Takes the plug-ins that implement IConversionPlugin.
		/// </summary>
		public Main(IPlugin[] plugins)
		{
			this.plugins = Array.ConvertAll(plugins, plugin => (IConversionPlugin)plugin);
		}

		/// <summary>
		/// Shows the conversion wizard modally; with no plug-in loaded it says so instead.
		/// </summary>
		public void CreateWithWizard(ProcessStyles style)
		{
			if (this.plugins.Length == 0)
			{
				MessageBox.Show("No conversion plug-ins are loaded.", "Conversion Wizard");
				return;
			}
			using (ConversionWizard wizard = new ConversionWizard(this.plugins))
			{
				wizard.ShowDialog();
			}
		}
	}
}
