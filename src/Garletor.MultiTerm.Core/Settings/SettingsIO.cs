using System;
using System.IO;

namespace Garletor.MultiTerm.Core.Settings
{
    /// <summary>
    /// Keeps the widget's settings in the user's local application data folder.
    /// </summary>
    public class SettingsIO : ISettingsIO
    {
        public string GetLocalUserSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GARLETOR", "MultiTerm Widget");
        }
    }
}
