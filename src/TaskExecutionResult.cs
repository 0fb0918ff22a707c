/*
 * Holds one task's outcome: a result code, info text defaulting to empty, and an exception.
 */
using System;

namespace BrideVan.CommonComponents.Configuration {
    class TaskExecutionResult {
        internal TaskExeuctionResultCode ResultCode;
        internal string ResultInfo = string.Empty;
        internal Exception TaskExecutionException;
    }
}
