/*
 * How an XML source is refreshed: not at all, replaced wholesale, or nodes only.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum TaskXMLSourceRefreshType
    {
        None,
        ReplaceWithSource,
        RefreshNodesOnly,
    }
}
