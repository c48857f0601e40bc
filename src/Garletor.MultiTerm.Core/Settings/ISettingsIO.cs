namespace Garletor.MultiTerm.Core.Settings
{
    /// <summary>
    /// Where the widget keeps its settings files.
    /// </summary>
    public interface ISettingsIO
    {
        /// <summary>
        /// The folder of the current user's local (not roaming) settings for the widget.
        /// </summary>
        string GetLocalUserSettingsPath();
    }
}
