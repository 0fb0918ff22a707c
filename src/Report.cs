/*
 * Accumulates an execution report as one in-memory string and writes it to disk at the end. The
 * constructor lays down a boxed header with the project, build version, UTC date, user, machine,
 * OS and CPU. Write, WriteLine, LineBreak, ConcludeReport and ReportException then append to the
 * same string in the order they are called. Nothing reaches disk until SaveToFile appends the
 * whole text to a fixed file name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;


namespace BrideVan.CommonComponents.Configuration
{
    class Report
    {
        /// <summary>
        /// Holds the whole report so far. Each append builds a new string from it.
        /// </summary>
        string content = string.Empty;

        internal Report(string ProjectName)
        {
            content = string.Empty;
            content = string.Format("{0}{1}{2}", content, ".------------------------------------------------------------------------------.", Environment.NewLine);
            content = string.Format("{0}{1}{2}", content, "|                BrideVan Configuration Manager - Execution Report                |", Environment.NewLine);
            content = string.Format("{0}{1}{2}", content, "'------------------------------------------------------------------------------'", Environment.NewLine);
            content = string.Format("{0}{1}{2}{3}",content,"Project Name  : ", ProjectName, Environment.NewLine);
            content = string.Format("{0}{1}{2}{3}", content, "Build Version : ", Assembly.GetExecutingAssembly().GetName().Version.ToString(3), Environment.NewLine);
            // The F pattern gives the full date and long time in the current culture's format with
            // no zone marker, so the time shown is UTC.
            content = string.Format("{0}{1}{2}{3}",content,"Execution Date: ",DateTime.UtcNow.ToString("F"),Environment.NewLine);
            // Reading the Windows identity can throw. The empty catch then leaves the user line
            // out entirely rather than stopping the report.
            try
            {
            content = string.Format("{0}{1}{2}{3}", content, "Execution User: ", WindowsIdentity.GetCurrent().Name,Environment.NewLine);
            }
            catch { }
            content = string.Format("{0}{1}{2}{3}",content,"Machine Name  : ",Environment.MachineName,Environment.NewLine);
            content = string.Format("{0}{1}{2}{3}", content, "Machine OS    : ", Environment.OSVersion, Environment.NewLine);
            // Read from the environment variable; if it is unset, the line ends right after the
            // label.
            content = string.Format("{0}{1}{2}{3}", content, "Machine CPU   : ", Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"), Environment.NewLine);
            content = string.Format("{0}{1}", content, Environment.NewLine);
        }

        internal void Write(string Message)
        {
            content = string.Format("{0}{1}", content, Message);
        }

        internal void WriteLine(string Message)
        {
            content = string.Format("{0}{1}{2}", content, Message, Environment.NewLine);
        }

        internal void LineBreak()
        {
            content = string.Format("{0}{1}", content, Environment.NewLine);
        }

        /// <summary>
        /// Surrounds the message with blank lines so the closing text stands apart from the task
        /// lines.
        /// </summary>
        internal void ConcludeReport(string Message)
        {
            content = string.Format("{0}{1}", content, Environment.NewLine);
            content = string.Format("{0}{1}{2}", content, Message, Environment.NewLine);
            content = string.Format("{0}{1}", content, Environment.NewLine);
        }

        /// <summary>
        /// Indents the block so it sits under the task line that reported the failure. The stack
        /// trace is written as one value after a blank indented line.
        /// </summary>
        internal void ReportException(Exception Ex)
        {
            content = string.Format("{0}    --- Exception -------------------------------------------------------------------------------{1}", content, Environment.NewLine);
            content = string.Format("{0}     {1}{2}", content, Ex.Message, Environment.NewLine);
            content = string.Format("{0}     {1}",content,Environment.NewLine);
            content = string.Format("{0}  {1}{2}", content, Ex.StackTrace, Environment.NewLine);
            content = string.Format("{0}    ---------------------------------------------------------------------------------------------{1}", content, Environment.NewLine);
        }

        /// <summary>
        /// Appends rather than overwrites, so repeated runs against the same folder collect their
        /// reports one after another in a single file. A null or empty folder falls back to the
        /// executable's own folder, and a missing folder is created first.
        /// </summary>
        internal void SaveToFile(string targetFolder)
        {
            string outputFileName = @"BrideVan Configuration Manager Report.txt";

            if (string.IsNullOrEmpty(targetFolder))
            {
                targetFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            //save file
            File.AppendAllText(Path.Combine(targetFolder, outputFileName), content);
        }
    }
}
