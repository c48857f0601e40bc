using System;
using System.Diagnostics;
using System.Windows.Forms;
using Garletor.MultiTerm.Studio.Application.Properties;
using Garletor.MultiTerm.Desktop.Platform;
using Garletor.MultiTerm.Desktop.Common;
using Garletor.MultiTerm.Desktop.Platform.Services;

namespace Garletor.MultiTerm.Studio.Application
{
    /// <summary>
    /// The MultiTerm Studio control Library entry point.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Static logger, used only to record failures while reading the build version.
        /// </summary>
        private static ILog _log = GlobalServices.LoggingService.GetLogger(typeof(Program).FullName);
        private const string CopyrightMessageKey = "copyrightMessageKey";
        private const string VersionMessageKey = "versionMessageKey";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            DpiAwareUtil.FixDefaultFontSize();
            StudioPlatform.Studio.ApplicationIcon            = (System.Drawing.Icon)PluginResources.ResourceManager.GetObject("Application");
            StudioPlatform.Studio.AllowMultipleInstances = false;
            StudioPlatform.Studio.DefaultInitialView = true;
            StudioPlatform.Studio.AboutDialogImage = (System.Drawing.Image)PluginResources.ResourceManager.GetObject("HelpAbout");
            StudioPlatform.SplashScreen.Icon = (System.Drawing.Icon)PluginResources.ResourceManager.GetObject("Application");
            StudioPlatform.SplashScreen.Image = DpiAwareUtil.GetImageForCurrentDpi(PluginResources.ResourceManager, PluginResources.Culture, "splash");
            // The handler is attached before Show so that it is in place when the splash screen
            // loads.
            StudioPlatform.SplashScreen.Load += new EventHandler(SplashScreen_Load);
            StudioPlatform.SplashScreen.Show();
            // All Studio and splash settings above must be assigned before this call, since Run
            // starts the Studio with them.
            StudioPlatform.Studio.Run(new MultiTermStudioProduct());
        }


        /// <summary>
        /// Handler called when splash screen loads. Adds message to splash screen.
        /// </summary>
        public static void SplashScreen_Load(object sender, EventArgs e)
        {
            var copyrightFont = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold);
            var copyrightPoint = DpiAwareUtil.GetPointAdjustedForCurrentDpi(140, 185);
            var copyrightMessage = new FormMessage(PluginResources.Copyright, copyrightPoint, copyrightFont);
            StudioPlatform.SplashScreen.AddMessage(CopyrightMessageKey, copyrightMessage);

            string buildVersion = GetBuildVersion();
            // The build version fills the resource's format placeholder; an empty version leaves
            // only the surrounding text.
            string version = string.Format(PluginResources.Version, buildVersion);
            var versionPoint = DpiAwareUtil.GetPointAdjustedForCurrentDpi(140, 147);
            var versionFont = new System.Drawing.Font("Segoe UI", 8.25f);
            var versionMessage = new FormMessage(version, versionPoint, versionFont);
            StudioPlatform.SplashScreen.AddMessage(VersionMessageKey, versionMessage);
        }

        private static string GetBuildVersion()
        {
            // Stays empty when the version cannot be read, so the splash screen still shows
            // without a number.
            var buildVersion = string.Empty;
            try
            {
                // A null entry assembly makes the Location access throw, which the catch below
                // logs.
                var assembly = System.Reflection.Assembly.GetEntryAssembly();
                string path = assembly.Location;
                buildVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to read application version: ", ex);
            }

            if (!string.IsNullOrEmpty(buildVersion))
            {
                buildVersion = "- " + buildVersion;
            }

            return buildVersion;
        }
    }
}
