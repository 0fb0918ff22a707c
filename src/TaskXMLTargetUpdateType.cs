/*
 * How an XML target is updated: file replaced, nodes only replaced, or file removed.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum TaskXMLTargetUpdateType
    {
        ReplaceTargetFile,
        ReplaceTargetNodesOnly,
        RemoveTargetFile,
    }
}
