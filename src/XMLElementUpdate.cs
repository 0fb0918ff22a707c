/*
 * Whether XMLParser inserts task elements missing from the target or only updates existing ones.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum XMLElementUpdate {
        AddMissingElement,
        UpdateOnlyExistingElement,
    }
}
