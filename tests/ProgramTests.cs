/*
 * Runs the built console program as a separate Mono process and checks what it prints for
 * different argument strings. RunProgram passes the assembly path of Program, then the raw
 * argument text, and asserts a zero exit code on every run, so even the usage, warning and
 * missing-file cases must exit with 0. The test saves a one-task project into the fixture folder
 * and runs it twice. The first run writes a report file and the second run must print nothing and
 * write no report.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BrideVan.CommonComponents.Configuration.Tests
{
    public class ProgramTests : TaskFixture
    {
        /// <summary>
        /// Runs the built ConfigurationManager.exe under Mono and returns what it printed.
        /// </summary>
        private string RunProgram(string Arguments)
        {
            // The assembly path is quoted so that a path with spaces stays one argument. Arguments
            // is appended as given, so each call supplies its own quoting.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", typeof(Program).Assembly.Location, Arguments))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process programProcess = Process.Start(startInfo))
            {
                // Reading all of standard output before WaitForExit keeps the child from blocking
                // on a full output pipe while the test waits for it to exit.
                string output = programProcess.StandardOutput.ReadToEnd();
                programProcess.WaitForExit();
                Assert.Equal(0, programProcess.ExitCode);
                return output;
            }
        }

        [Fact]
        public void CommandLineArgumentsChooseWhatRuns()
        {
            Assert.Contains("Command Options:", this.RunProgram(""));
            // An empty value after "projectfile=" must bring both the warning and the usage text.
            string noName = this.RunProgram("projectfile=");
            Assert.Contains("Warning! No configuration project file name specified.", noName);
            Assert.Contains("Command Options:", noName);
            Assert.Contains("could not be found", this.RunProgram(string.Format("projectfile=\"{0}\"", Path.Combine(this.Folder, "missing.icp"))));

            Project runProject = new Project() { ProjectName = "Command line" };
            // The null target content leaves the target file unwritten, so the first run has to
            // create it.
            runProject.AddTask(this.NewTask("target", "<cfg><a>new</a></cfg>", null, TaskXMLTargetUpdateType.ReplaceTargetFile));
            string projectPath = Path.Combine(this.Folder, "run.icp");
            runProject.SaveProject(projectPath);
            string logFolder = Path.Combine(this.Folder, "log");
            string reportPath = Path.Combine(logFolder, "BrideVan Configuration Manager Report.txt");

            // Names match whatever their case, and a name given twice keeps the later value.
            string logged = this.RunProgram(string.Format("ProjectFile=\"{0}\", disablelog=yes, DISABLELOG=no, logfolder=\"{1}\"", projectPath, logFolder));
            Assert.Contains("Task completed, target configuration created.", logged);
            Assert.Contains("Project Name  : Command line", File.ReadAllText(reportPath));
            File.Delete(reportPath);

            // These arguments are separated by spaces rather than the commas used above, and
            // silent=yes must suppress all output.
            Assert.Equal(string.Empty, this.RunProgram(string.Format("projectfile=\"{0}\" silent=yes disablelog=yes logfolder=\"{1}\"", projectPath, logFolder)));
            Assert.False(File.Exists(reportPath));
        }
    }
}
