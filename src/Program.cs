/*
 * Serves as the entry point. It turns the command line into an Arguments collection of name/value
 * pairs and reads the run-wide settings silent, disablelog and logfolder from it. It then either
 * runs a configuration project from a file, opens the FormMain window, or prints usage help. The
 * settings are stored in static fields before any output, because ShowConsoleMessage reads
 * silentRunning on every call and the project run receives the other two. LocalMachine is created
 * once, when the class is initialised, and Task reads it when it assigns and checks platforms.
 */
using System;
using System.Windows.Forms;

namespace BrideVan.CommonComponents.Configuration
{
    static class Program
    {
        private static bool silentRunning = false;
        /// <summary>
        /// Built during static initialisation before Main runs, so the platform and install drive
        /// stay the same for the whole process.
        /// </summary>
        internal static MachineDefinition LocalMachine = new MachineDefinition();
        private static bool reportLogDisabled = false;
        private static string reportTargetFolder = string.Empty;

        [STAThread]
        private static void Main(string[] args)
        {
            // Both handlers are attached before any parsing, so an exception from the rest of
            // Main, or from the UI thread once FormMain runs, reaches the shared handlers.
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ApplicationExceptionHandlers.UnhandledException);
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ApplicationExceptionHandlers.ApplicationThreadException);

            //Build simulated command argument collection
            Arguments consoleCommands = new Arguments();
            foreach (string arg in args)
            {
                // Only name=value arguments are split here. The name is the text before the first
                // '=' in upper case, and the value is everything after it with trailing commas,
                // semicolons and colons removed. For the help example the shell passes
                // projectfile=My Configuration.icp, which gives name PROJECTFILE and value 'My
                // Configuration.icp' once the trailing comma is trimmed.
                if (arg.IndexOf('=') >= 0)
                {
                    string argName = arg.Substring(0, arg.IndexOf('=')).ToUpper();
                    string argValue = arg.Substring(arg.IndexOf('=') + 1).TrimEnd(',', ';', ':');
                    consoleCommands.Add(argName, argValue);
                }

                // The bare showmanager switch has no '=', so it is stored with the value 'yes' and
                // its name is kept as typed, not upper-cased.
                if (arg.Equals("showmanager"))
                {
                    consoleCommands.Add(arg, "yes");
                }
            }

            //Extract run-wide console command settings from line
            if (consoleCommands.Exists("silent"))
            {
                // Only the exact lower-case value 'yes' turns silent mode on; 'Yes' or 'true'
                // leave it off.
                silentRunning = (consoleCommands["silent"] == "yes" ? true : false);
            }

            if (consoleCommands.Exists("disablelog"))
            {
                reportLogDisabled = (consoleCommands["disablelog"] == "yes" ? true : false);
            }

            // Taken as given, with no check here that the folder exists.
            if (consoleCommands.Exists("logfolder"))
            {
                reportTargetFolder = consoleCommands["logfolder"];
            }

            // These banner lines are already muted in silent mode, because silentRunning was set
            // above.
            ShowConsoleMessage("");
            ShowConsoleMessage("BrideVan Configuration Manager");
            ShowConsoleMessage("---------------------------");

            //Execute requested functionality
            if (consoleCommands.Exists("projectfile"))
            {
                // A projectfile argument takes precedence, and showmanager is only looked at when
                // projectfile is absent.
                string projectFileName = consoleCommands["projectfile"];
                if (!string.IsNullOrEmpty(projectFileName))
                {
                    try
                    {
                        Project tempProject = new Project();
                        tempProject.LoadProject(projectFileName);
                        tempProject.RunProject(silentRunning, reportLogDisabled, reportTargetFolder);
                    }
                    catch (System.IO.FileNotFoundException pEx) //failed to load project
                    {
                        ShowConsoleMessage("");
                        // Errors are written with Console.WriteLine rather than
                        // ShowConsoleMessage, so they still appear when silent=yes was given.
                        Console.WriteLine(string.Format("The following project file (or related target file) could not be found:{0}{0}{1}", Environment.NewLine, pEx.Message));
                    }
                    catch (Exception Ex)
                    {
                        ShowConsoleMessage("");
                        // Covers any other failure from loading or running and prints both the
                        // message and the stack trace.
                        Console.WriteLine(string.Format("The following general error occurred running the specified configuration project:{0}{0}{1}{0}{0}{2}", Environment.NewLine, Ex.Message, Ex.StackTrace));
                    }
                }
                else
                {
                    ShowConsoleMessage("");
                    ShowConsoleMessage("Warning! No configuration project file name specified.");
                    // The help goes straight to the console, so it is shown even in silent mode.
                    ShowConsoleHelp();
                    // There is no message loop here, so the return is what ends the run.
                    return;
                }
            }
            else
            {
                if (consoleCommands.Exists("showmanager"))
                {
                    System.Windows.Forms.Application.EnableVisualStyles();
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                    // Blocks until the main form closes, after which Main returns.
                    System.Windows.Forms.Application.Run(new FormMain());
                }
                else
                {
                    // With neither projectfile nor showmanager given, only the usage help is
                    // printed.
                    ShowConsoleHelp();
                }
            }

        } //main

        internal static void ShowConsoleMessage(string Message)
        {
            ShowConsoleMessage(Message, false);
        }

        /// <summary>
        /// Every status message goes through here, so silent mode mutes them all in one place.
        /// SuppressLineBreak lets a caller start a line and finish it later, as Task.ExecuteTask
        /// does with its padded task name.
        /// </summary>
        internal static void ShowConsoleMessage(string Message, bool SuppressLineBreak)
        {
            if (!silentRunning)
            {
                if (SuppressLineBreak)
                {
                    Console.Write(Message);
                }
                else
                {
                    Console.WriteLine(Message);
                }
            }
        }

        /// <summary>
        /// Uses Console.WriteLine directly, so the help is printed whatever the silent setting.
        /// </summary>
        internal static void ShowConsoleHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("Command Options:");
            Console.WriteLine("");
            Console.WriteLine("    showmanager");
            Console.WriteLine("    > shows the management console");
            Console.WriteLine("");
            Console.WriteLine("    projectfile=<configuration project filename>");
            Console.WriteLine("    > Runs the specified project configuration.");
            Console.WriteLine("");
            Console.WriteLine("    silent=yes");
            Console.WriteLine("    > Executes the project configuration process silently");
            Console.WriteLine("");
            Console.WriteLine("    disablelog=yes");
            Console.WriteLine("    > Disables the automatic creation of a report log file");
            Console.WriteLine("");
            Console.WriteLine("    logfolder=<output folder for report log>");
            Console.WriteLine("    > Specifies the target folder to create the report log file");
            Console.WriteLine("");
            Console.WriteLine("Example usage:");
            Console.WriteLine("");
            Console.WriteLine("    ConfigurationManager.exe projectfile=\"My Configuration.icp\", logfolder=\"C:\\temp\"");
        }

    } //program
}
