using System;
using System.Threading;
using System.Windows.Forms;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// Last-chance handlers that Program attaches before anything else runs; each reports the
    /// exception's message and stack.
    /// </summary>
    static class ApplicationExceptionHandlers
    {
        internal static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ReportException((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// An exception on the user interface thread also shows its message in a message box, and
        /// the console stays open.
        /// </summary>
        internal static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ReportException(e.Exception);
            MessageBox.Show(e.Exception.Message, "BrideVan Configuration Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void ReportException(Exception Ex)
        {
            Console.WriteLine(string.Format("The following unexpected error occurred:{0}{0}{1}{0}{0}{2}", Environment.NewLine, Ex.Message, Ex.StackTrace));
        }
    }
}
