/*
 * Runs tasks through a project against files in the fixture's temporary folder and checks the
 * target file, any backup and the report text. It covers each target update type, a disabled task,
 * a validation failure with and without halting, and source refresh. Run wraps the given tasks in
 * a new project. Report then reads the report that run wrote into the same folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BrideVan.CommonComponents.Configuration.Tests
{
    public class ProjectRunTests : TaskFixture
    {
        /// <summary>
        /// Source renames the server element and changes its value.
        /// </summary>
        private const string Source = "<cfg><server name=\"beta\">new</server></cfg>";
        /// <summary>
        /// Target also has a port attribute and an &lt;other&gt; element that Source lacks, so a
        /// merge shows what the target keeps.
        /// </summary>
        private const string Target = "<cfg><server name=\"alpha\" port=\"80\">old</server><other>kept</other></cfg>";

        [Fact]
        public void ReplaceTaskWritesStoredContentAndBacksUpTheOldTarget()
        {
            Task replaceTask = this.NewTask("replace", Source, Target, TaskXMLTargetUpdateType.ReplaceTargetFile);
            replaceTask.BackupTargetBeforeUpdate = true;

            Assert.Equal(ProjectExecutionResult.Success, this.Run(replaceTask));

            // Replacing writes the stored content back byte for byte, with no reformatting.
            Assert.Equal(Source, File.ReadAllText(replaceTask.TargetFile.GetFullPath()));
            // Exactly one backup must exist, and it holds the old target text unchanged.
            Assert.Equal(Target, File.ReadAllText(Directory.GetFiles(this.Folder, "replace.config.*.bak").Single()));
            Assert.Contains("Result: Task completed, target configuration replaced", this.Report());
        }

        [Fact]
        public void MergeTaskUpdatesTheTargetsNodes()
        {
            Task mergeTask = this.NewTask("merge", Source, Target, TaskXMLTargetUpdateType.ReplaceTargetNodesOnly);
            // The braces check that the task name reaches the report exactly as written.
            mergeTask.Name = "merge {a}";

            this.Run(mergeTask);

            XElement merged = XElement.Load(mergeTask.TargetFile.GetFullPath());
            // The name and value come from the source, while port, which exists only in the
            // target, is kept.
            Assert.Equal("<server name=\"beta\" port=\"80\">new</server>", merged.Element("server").ToString());
            Assert.Equal("kept", merged.Element("other").Value);
            // BackupTargetBeforeUpdate was not set, so no backup may appear.
            Assert.Empty(Directory.GetFiles(this.Folder, "*.bak"));
            Assert.Contains("Task: 'merge {a}'", this.Report());
        }

        [Fact]
        public void RemoveTaskDeletesTheTarget()
        {
            Task removeTask = this.NewTask("remove", Source, Target, TaskXMLTargetUpdateType.RemoveTargetFile);

            this.Run(removeTask);

            Assert.False(removeTask.TargetFile.Exists());
        }

        [Fact]
        public void MissingTargetIsCreatedFromStoredContent()
        {
            // The null target content means no target file exists before the run.
            Task createTask = this.NewTask("create", Source, null, TaskXMLTargetUpdateType.ReplaceTargetNodesOnly);

            this.Run(createTask);

            // The created file equals the stored content, even though the update type is a merge.
            Assert.Equal(Source, File.ReadAllText(createTask.TargetFile.GetFullPath()));
            Assert.Contains("target configuration created", this.Report());
        }

        [Fact]
        public void DisabledTaskIsSkipped()
        {
            Task disabledTask = this.NewTask("disabled", Source, Target, TaskXMLTargetUpdateType.RemoveTargetFile);
            disabledTask.Enabled = false;

            // Skipping a disabled task still counts as success, and its target is left untouched.
            Assert.Equal(ProjectExecutionResult.Success, this.Run(disabledTask));

            Assert.True(disabledTask.TargetFile.Exists());
            Assert.Contains("Result: Task skipped (disabled).", this.Report());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TaskFailingValidationFailsAndHaltsTheRunWhenItSaysSo(bool HaltOnError)
        {
            // This task has no source or target file assigned, which is what makes its validation
            // fail.
            Task unassignedTask = new Task() { Name = "unassigned", HaltExecOnError = HaltOnError };
            Task laterTask = this.NewTask("later", Source, Target, TaskXMLTargetUpdateType.RemoveTargetFile);

            // When halting, the run stops before laterTask. Otherwise laterTask still runs,
            // deletes its target and the run ends WithErrors.
            Assert.Equal(HaltOnError ? ProjectExecutionResult.HaltedOnError : ProjectExecutionResult.WithErrors, this.Run(unassignedTask, laterTask));

            // A halted run leaves the later task's target in place.
            Assert.Equal(HaltOnError, laterTask.TargetFile.Exists());
            Assert.Contains("Result: Task validation failure:", this.Report());
            Assert.Contains("Source/target configuration has not been defined for this task", this.Report());
        }

        [Fact]
        public void RefreshNodesOnlyTakesValuesFromTheSourceFileForStoredNodes()
        {
            // The file on disk holds the fresh values, and no target file is written.
            Task refreshTask = this.NewTask("refresh", "<cfg><server name=\"alpha\" port=\"80\">old</server><add key=\"a\" value=\"new\" QGCFGAttributeUpdate=\"SourceWins\" /></cfg>", null, TaskXMLTargetUpdateType.ReplaceTargetFile);
            // The stored content replaces what NewTask loaded. Its <own> element is absent from
            // the file, and its add element carries value="old" and its own QGCFG settings.
            refreshTask.SourceFile.Content = "<cfg><server>stored</server><own>mine</own><add QGCFGAttributeUpdate=\"SourceWins\" QGCFGValueUpdate=\"TargetWins\" value=\"old\" /></cfg>";
            refreshTask.XMLSourceRefreshType = TaskXMLSourceRefreshType.RefreshNodesOnly;

            refreshTask.RefreshContent();

            Assert.Equal("Content refreshed.", refreshTask.StatusInfo);
            // Expected: server takes the file's attributes and value, own stays, and add takes key
            // and value="new" from the file while keeping its stored QGCFGValueUpdate.
            Assert.Equal(XElement.Parse("<cfg><server name=\"alpha\" port=\"80\">old</server><own>mine</own><add key=\"a\" value=\"new\" QGCFGAttributeUpdate=\"SourceWins\" QGCFGValueUpdate=\"TargetWins\" /></cfg>").ToString(), refreshTask.SourceFile.Content);
        }
    }
}
