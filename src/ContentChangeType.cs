/*
 * Three kinds of content change: add, update and remove, numbered 0 to 2.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum ContentChangeType {
        Add,
        Update,
        Remove,
    }
}
