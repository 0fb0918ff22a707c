/*
 * Value rule in XMLParser: SourceWins copies leaf text over, while TargetWins keeps the existing
 * text.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum XMLValueUpdate
    {
        SourceWins,
        TargetWins,

    }
}
