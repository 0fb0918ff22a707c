/*
 * Distinguishes a source configuration file from a target one; Source is 0, the default.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum ConfigFileType
    {
        Source,
        Target,
    }
}
