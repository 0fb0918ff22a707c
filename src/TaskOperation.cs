/*
 * Task operation kinds; XMLManipulation is the only member, with value 0.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum TaskOperation {
        XMLManipulation,
    }
}
