/*
 * Owns the XML document behind a settings class. Each subclass gets a file named after its runtime
 * type, with a root element of the same name, in the local user settings folder given by
 * SettingsIO. The constructor loads that file or creates a fresh one, runs the
 * CreateDefaultSettings hook only when a fresh file was made, and then resolves _SettingsRoot.
 * Subclasses read and write under _SettingsRoot and call SaveSettings to write the whole document
 * back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Resources;
using Garletor.MultiTerm.Core.Settings;

namespace Garletor.MultiTerm.Widget.Application
{
    internal abstract class WidgetSettingsBase
    {
        #region Protected fields
        protected XDocument _XmlDocument = new XDocument();
        public string SettingsPath;
        protected XElement _SettingsRoot = null;
        readonly string SettingsFileName = null;
        protected readonly string SettingsRootElement = null;
        #endregion

        #region Private fields and constants
        protected static readonly ILog _Logger = GenericLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected static ISettingsIO _SettingsIo = new SettingsIO();
        #endregion

        protected WidgetSettingsBase()
        {
            // For WidgetSettings this yields the root element WidgetSettings in
            // WidgetSettings.xml.
            SettingsRootElement = GetType().Name;
            SettingsFileName = SettingsRootElement + ".xml";

            // CreateDefaultSettings is virtual and called from the base constructor, so an
            // override runs before the subclass constructor body.
            if (CreateSettingsFile())
                CreateDefaultSettings();

            _SettingsRoot = _XmlDocument.Element(SettingsRootElement);
        }

        protected virtual void CreateDefaultSettings()
        { }

        #region Protected Methods
        protected void SaveSettings()
        {
            // Overwrites the file with the entire in-memory document each time.
            _XmlDocument.Save(SettingsPath);
        }
        #endregion

        #region Private methods
        private bool CreateSettingsFile()
        {
            SettingsPath = GetLocalUserSettingsFile();
            if (File.Exists(SettingsPath))
            {
                try
                {
                    // On success the method returns false: the file already existed, so no
                    // defaults are created.
                    _XmlDocument = XDocument.Load(SettingsPath);
                    return false;
                }
                catch (XmlException ex)
                {
                    _Logger.Fatal(MethodBase.GetCurrentMethod().Name + "Xml Parse Exception :" + ex.ToString());

                    //make sure that the file we loaded is really small
                    //and therefore suitable for deletion (and potential recreation)
                    if (new FileInfo(SettingsPath).Length <= 70)
                    {
                        // Returning true makes the constructor create default settings for the
                        // recreated file.
                        CreateFreshSettingsFile();
                        return true;
                    }

                    // Larger unparsable files are left on disk and reported in an error window
                    // that names the path.
                    string basicMessage = ResourceLibrary.GetString("BadlyFormedXmlErrorText");
                    string fullMessage = string.Format(basicMessage, SettingsPath);

                    AncillaryWindowManagement.ShowError(fullMessage, ResourceLibrary.GetString("BadlyFormedXmlErrorCaption"), ex);
                }
                catch (Exception ex)
                {
                    _Logger.Fatal(MethodBase.GetCurrentMethod().Name + "Xml Parse Exception :" + ex.ToString());
                }
            }
            else
            {
                CreateFreshSettingsFile();
                return true;
            }
            return false;
        }

        private void CreateFreshSettingsFile()
        {
            // Removes any existing file first. On both calling paths the in-memory document is
            // still the empty initial one, so adding a root cannot collide with an existing root.
            if (File.Exists(SettingsPath))
                File.Delete(SettingsPath);

            if (!Directory.Exists(Path.GetDirectoryName( SettingsPath)))
                CreateDirectory();
            CreateFile();
            CreateDocumentRoot();
        }

        private string GetLocalUserSettingsFile()
        {
            return Path.Combine(_SettingsIo.GetLocalUserSettingsPath(), SettingsFileName);
        }

        private void CreateFile()
        {
            // Creates an empty file and closes the handle at once; CreateDocumentRoot then
            // overwrites it with the root element through SaveSettings.
            FileStream fileStream = File.Create(SettingsPath);
            fileStream.Close();
        }

        private void CreateDirectory()
        {
            Directory.CreateDirectory(Path.GetDirectoryName( SettingsPath));
        }

        private void CreateDocumentRoot()
        {
            XElement rootElement = new XElement(SettingsRootElement);
            _XmlDocument.Add(rootElement);
            SaveSettings();
        }
        #endregion
    }
}
