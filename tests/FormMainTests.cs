/*
 * Runs one console instance that adds a task and saves. A second instance reopens the project,
 * edits the task through the editor fields, saves, and shows the three comparisons against a
 * target written afterwards. A separate Project then loads the file to check what was saved.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace BrideVan.CommonComponents.Configuration.Tests
{
    /// <summary>
    /// Drives the management console through the methods its menu items call; needs a display,
    /// such as the one xvfb-run gives.
    /// </summary>
    public class FormMainTests : TaskFixture
    {
        [Fact]
        public void ConsoleOpensEditsAndSavesAProject()
        {
            string projectPath = Path.Combine(this.Folder, "console.icp");
            string targetPath = Path.Combine(this.Folder, "other.config");
            using (FormMain consoleForm = new FormMain())
            {
                // Passing a path skips the open dialog.
                consoleForm.AddTaskFromFile(this.WriteFile("app.config", "<cfg><a>new</a></cfg>"));
                // Passing a path skips the save dialog.
                consoleForm.SaveProject(projectPath);
            }
            using (FormMain consoleForm = new FormMain())
            {
                // A given path opens without the unsaved-changes prompt or dialog.
                consoleForm.OpenProject(projectPath);
                consoleForm.Show();
                // Selecting raises SelectedIndexChanged, so ShowSelectedTask fills and enables the
                // editor before the fields are overwritten.
                consoleForm.taskListView.Items[0].Selected = true;
                consoleForm.nameTextBox.Text = "edited";
                consoleForm.targetUpdateComboBox.SelectedItem = TaskXMLTargetUpdateType.ReplaceTargetNodesOnly;
                // A path other than the stored one makes ApplyTaskEdit reassign the target.
                consoleForm.targetFileTextBox.Text = targetPath;
                consoleForm.contentTextBox.Text = "<cfg><a>edited</a></cfg>";
                consoleForm.ApplyTaskEdit();
                Assert.EndsWith(" *", consoleForm.Text);
                consoleForm.SaveProject(projectPath);
                Assert.EndsWith("console.icp", consoleForm.Text);

                // The target is written after the edit because every comparison reads it at the
                // time of the call.
                File.WriteAllText(targetPath, "<cfg><a>old</a><b>kept</b></cfg>");
                consoleForm.ShowComparison(CompareOutputType.CurrentTargetFile);
                Assert.Equal("<cfg><a>old</a><b>kept</b></cfg>", consoleForm.compareTextBox.Text);
                consoleForm.ShowComparison(CompareOutputType.MergedWithTargetFile);
                // Parsed and written without formatting, so only the nodes are compared: a takes
                // the edited value and b stays.
                Assert.Equal("<cfg><a>edited</a><b>kept</b></cfg>", XElement.Parse(consoleForm.compareTextBox.Text).ToString(SaveOptions.DisableFormatting));
                consoleForm.ShowComparison(CompareOutputType.ReplacedTargetFile);
                // Replacing returns the Content box text unchanged.
                Assert.Equal("<cfg><a>edited</a></cfg>", consoleForm.compareTextBox.Text);
            }

            Project savedProject = new Project();
            savedProject.LoadProject(projectPath);
            Task savedTask = Assert.Single(savedProject.Tasks);
            Assert.Equal("edited", savedTask.Name);
            Assert.Equal(TaskXMLTargetUpdateType.ReplaceTargetNodesOnly, savedTask.XMLTargetUpdateType);
            // The target, an absolute path under the test folder, resolves back to the same path.
            Assert.Equal(targetPath, savedTask.TargetFile.GetFullPath());
            Assert.Equal("<cfg><a>edited</a></cfg>", savedTask.SourceFile.Content);
        }
    }
}
