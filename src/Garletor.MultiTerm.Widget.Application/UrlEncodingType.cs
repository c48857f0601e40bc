namespace Garletor.MultiTerm.Widget.Application
{

    /// <summary>
    /// Enables to pass UTF-8 or Windows-1252 encoded url search strings.
    /// </summary>
    public enum UrlEncodingType
    {
        UTF8,
        Windows1252
    }
}
