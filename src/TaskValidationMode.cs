/*
 * Whether a task is validated while it is being edited or for execution.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum TaskValidationMode {
        Editing,
        Execution,
    }
}
