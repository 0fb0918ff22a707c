/*
 * Outcome of a project run: success, halted on an error, or finished with errors.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum ProjectExecutionResult {
        Success,
        HaltedOnError,
        WithErrors,
    }
}
