/*
 * Names three connection states: connected, disconnected and reconnecting.
 */
using Garletor.MultiTerm.Widget.Application.Properties;

namespace Garletor.MultiTerm.Widget.Application
{
    public enum ConnectionIconType
    {
        Connected,
        Disconnected,
        Reconnecting
    }
}
