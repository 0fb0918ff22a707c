/*
 * Attribute rule read through ConfigAttributes in XMLParser: merge, source wins, or target wins.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum XMLAttributeUpdate
    {
        Merge,
        SourceWins,
        TargetWins,
    }
}
