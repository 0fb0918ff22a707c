/*
 * Enumerates three kinds of compare output relative to a target file, numbered 0 to 2.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum CompareOutputType
    {
        CurrentTargetFile,
        MergedWithTargetFile,
        ReplacedTargetFile,
    }
}
