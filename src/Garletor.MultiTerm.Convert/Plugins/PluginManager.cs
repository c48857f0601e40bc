using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Garletor.MultiTerm.Convert.Plugins
{
	/// <summary>
	/// Loads the plug-ins in a folder: each public class of the folder's assemblies that implements
	/// one of the filter interfaces is created once.
	/// </summary>
	public class PluginManager : IDisposable
	{
		// Loaded on first use of the indexer
		List<IPlugin> plugins = null;

		/// <summary>
		/// Full names of the interfaces a class must implement (one of them) to be loaded.
		/// </summary>
		public string[] FilterInterfaceNames { get; set; } = new string[0];

		/// <summary>
		/// The folder whose assemblies are searched.
		/// </summary>
		public string PluginsFolder { get; set; }

		/// <summary>
		/// The loaded plug-ins that implement the interface with the given full name.
		/// </summary>
		public IPlugin[] this[string interfaceName]
		{
			get
			{
				return this.Load().FindAll(plugin => plugin.GetType().GetInterface(interfaceName) != null).ToArray();
			}
		}

		/// <summary>
		/// Creates the plug-ins of the folder, the first time only.
		/// </summary>
		private List<IPlugin> Load()
		{
			if (this.plugins == null)
			{
				this.plugins = new List<IPlugin>();
				foreach (string file in Directory.GetFiles(this.PluginsFolder, "*.dll"))
				{
					foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
					{
						if (type.IsClass && !type.IsAbstract && typeof(IPlugin).IsAssignableFrom(type) &&
							Array.Exists(this.FilterInterfaceNames, name => type.GetInterface(name) != null))
						{
							this.plugins.Add((IPlugin)Activator.CreateInstance(type));
						}
					}
				}
			}
			return this.plugins;
		}

		/// <summary>
		/// Releases the loaded plug-ins.
		/// </summary>
		public void Dispose()
		{
			if (this.plugins != null)
			{
				foreach (IPlugin plugin in this.plugins)
				{
					(plugin as IDisposable)?.Dispose();
				}
				this.plugins = null;
			}
		}
	}
}
