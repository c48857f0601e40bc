/*
 * Enumerates four language-mapping modes, with None as the first value.
 */
namespace Garletor.MultiTerm.Widget.Application
{
    public enum LanguageMappingType
    {
        None,
        Iso,
        English_Name, 
        Table
    }
}
