using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using Garletor.MultiTerm.Convert.Api;
using Garletor.MultiTerm.Convert.Plugins;

namespace Garletor.MultiTerm.Convert.Host
{
	public class AppMain
	{
		// API
		Main apiMain = null;

		// Plug in
		PluginManager pluginMgr = null;

		/// <summary>
		/// Run once to initialise
		/// </summary>
		public void Init()
		{
			this.InitPluginManager();

			// Create the API object
			this.apiMain = new Main(this.pluginMgr["Garletor.MultiTerm.Convert.Api.IConversionPlugin"]);
			this.apiMain.CreateWithWizard(ProcessStyles.CompleteWizard);
		}

		public void Dispose()
		{
			// Runs only after Init returns, so the plug-ins stay loaded for the whole wizard
			// session. If Init throws, this is skipped and the plug-ins are never released.
			this.pluginMgr.Dispose();
			Application.Exit();
		}
			
		/// <summary>
		/// Windows Forms dialogs and message boxes need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				// Do it
				AppMain app = new AppMain();
				app.Init();
				app.Dispose();
			}
			catch (Exception ex)
			{
				// Every failure ends here and the program then exits.
				MessageBox.Show(ex.Message, "An Error Has Occurred");
			}
		}

		/// <summary>
		/// Initialise the plugin manager
		/// </summary>
		private void InitPluginManager()
		{
			// Check it has not been initialised before
			if (this.pluginMgr == null)
			{
				// Create it
				this.pluginMgr = new PluginManager();
				// Tell it to only return the IPlugin plugins
				this.pluginMgr.FilterInterfaceNames =
					new string[]{"Garletor.MultiTerm.Convert.Plugins.IPlugin"};

				// Set the path                              
				FileInfo assemblyLocation = 
					new FileInfo(Assembly.GetExecutingAssembly().Location);
				// The folder is found from the program's own location, not the working directory,
				// so starting it from a shortcut elsewhere still finds the plug-ins.
				this.pluginMgr.PluginsFolder = assemblyLocation.DirectoryName + "\\Plugins";
			}
		}

	}
}
