/*
 * Result codes for a task run; OK is 0 and therefore the default.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum TaskExeuctionResultCode {
        OK,
        WithErrors,
        Failure,
    }
}
