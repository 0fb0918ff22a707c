/*
 * Checks that a project saved to an .icp file loads back into a fresh Project with its task
 * settings intact and can then run. It also checks that a ConfigFile under a special folder stores
 * its path relative to that folder. The first test compares each saved task property with the
 * loaded one and then runs the loaded project. The second test works in a uniquely named folder
 * under ApplicationData and removes it in finally.
 */
using System;
using System.IO;
using Xunit;

namespace BrideVan.CommonComponents.Configuration.Tests
{
    public class ProjectFileTests : TaskFixture
    {
        [Fact]
        public void SavedProjectLoadsWithItsTasksAndRuns()
        {
            Project savedProject = new Project() { ProjectName = "Round trip" };
            // Both files are written by NewTask, so the target starts as <a>old</a> and the stored
            // content holds <a>new</a>.
            Task savedTask = this.NewTask("saved", "<cfg><a>new</a></cfg>", "<cfg><a>old</a></cfg>", TaskXMLTargetUpdateType.ReplaceTargetNodesOnly);
            savedTask.Description = "kept";
            savedTask.XMLSourceRefreshType = TaskXMLSourceRefreshType.RefreshNodesOnly;
            savedTask.HaltExecOnError = true;
            savedProject.AddTask(savedTask);
            string projectPath = Path.Combine(this.Folder, "saved.icp");

            savedProject.SaveProject(projectPath);
            Project loadedProject = new Project();
            loadedProject.LoadProject(projectPath);

            Assert.True(savedProject.Saved);
            Assert.Equal("Round trip", loadedProject.ProjectName);
            Task loadedTask = Assert.Single(loadedProject.Tasks);
            // The task ID must survive the round trip, not be regenerated on load.
            Assert.Equal(savedTask.ID, loadedTask.ID);
            Assert.Equal("kept", loadedTask.Description);
            Assert.Equal(TaskXMLSourceRefreshType.RefreshNodesOnly, loadedTask.XMLSourceRefreshType);
            Assert.Equal(TaskXMLTargetUpdateType.ReplaceTargetNodesOnly, loadedTask.XMLTargetUpdateType);
            Assert.True(loadedTask.HaltExecOnError);
            Assert.Equal(savedTask.SourceFile.Content, loadedTask.SourceFile.Content);
            Assert.Equal(savedTask.TargetFile.GetFullPath(), loadedTask.TargetFile.GetFullPath());
            // The loaded task has to report itself ready, so its status is set on load rather than
            // carried over.
            Assert.Equal("Task ready.", loadedTask.StatusInfo);
            Assert.Equal(ProjectExecutionResult.Success, loadedProject.RunProject(true, true, this.Folder));
            Assert.Contains("<a>new</a>", File.ReadAllText(loadedTask.TargetFile.GetFullPath()));
        }

        [Fact]
        public void FileUnderABaseFolderIsKeptRelativeToIt()
        {
            string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // A GUID-based folder name avoids clashing with real folders under ApplicationData.
            string appFolder = Path.Combine(baseFolder, "bvcm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appFolder);
            try
            {
                ConfigFile relativeFile = new ConfigFile(ConfigFileType.Source);
                relativeFile.AssignFile(Path.Combine(appFolder, "app.config"));

                Assert.Equal(PathRelativity.ApplicationData, relativeFile.Relativity);
                // The serialized Path element must not contain the base folder, so the path is
                // stored relative to it.
                Assert.DoesNotContain(baseFolder, relativeFile.GetAsXMLElement().Element("Path").Value);
                // A ConfigFile rebuilt from that XML element must resolve back to the same
                // absolute path.
                Assert.Equal(Path.Combine(appFolder, "app.config"), new ConfigFile(relativeFile.GetAsXMLElement()).GetFullPath());
            }
            finally
            {
                // A recursive delete in finally removes the folder even when an assertion fails.
                Directory.Delete(appFolder, true);
            }
        }
    }
}
