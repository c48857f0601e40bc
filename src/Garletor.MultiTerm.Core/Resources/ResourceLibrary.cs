using System.Resources;

namespace Garletor.MultiTerm.Core.Resources
{
    /// <summary>
    /// The user interface texts of the widget, in the current UI culture.
    /// </summary>
    public static class ResourceLibrary
    {
        private static readonly ResourceManager _Resources = new ResourceManager("Garletor.MultiTerm.Core.Resources.Strings", typeof(ResourceLibrary).Assembly);

        /// <summary>
        /// The text stored under the key; null for an unknown key.
        /// </summary>
        public static string GetString(string key)
        {
            return _Resources.GetString(key);
        }
    }
}
