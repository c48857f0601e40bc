/*
 * Delegate signatures for captured-text notifications, a pre-capture signal, and web searches over
 * a source and target index.
 */
namespace Garletor.MultiTerm.Widget.Application
{
    public delegate void CaptureTextHandler(string text, bool hasCapturedText);
    public delegate void PreCaptureTextHandler();
    public delegate void WebSearchHandler(string searchText, WebSearchProvider provider, Client.Api.DefinitionIndex source, Client.Api.DefinitionIndex target);
}
