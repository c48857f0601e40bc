using Garletor.MultiTerm.Desktop.Platform;
using Garletor.Core.PluginFramework;

namespace Garletor.MultiTerm.Studio.Application
{
    /// <summary>
    /// Describes the product implementation.
    /// </summary>
    class MultiTermStudioProduct : IProduct
    {
        #region IProduct Members

        /// <summary>
        /// Gets a list of required Studio plugins.
        /// </summary>
        public PluginId[] RequiredPlugins
        {
            get
            {
                // A new array is built on every read, so changing the returned array does not
                // alter what later reads return.
                return new[]
                       {
                           new PluginId("Garletor.MultiTerm.Studio.Editor"),
                           new PluginId("Garletor.MultiTerm.Studio.Catalogue"),
                           new PluginId("Garletor.MultiTerm.Studio.Administrator"),
                           new PluginId("Garletor.MultiTerm.Desktop.Platform.ServerConnectionPlugin")
                       };
            }
        }

        /// <summary>
        /// Gets a boolean value specifying whether to load third party plugins
        /// </summary>
        public bool AllowThirdPartyPlugins
        {
            // Always true, so plugins beyond the four required ones are also loaded.
            get { return true; }
        }

        #endregion
    }
}
