/*
 * Selects the source or target index; WidgetSettings uses the member names as XML element names.
 */
namespace Garletor.MultiTerm.Widget.Application
{
    internal enum IndexType
    {
        SourceIndex,
        TargetIndex,
    }
}
