using System;
using System.IO;

namespace BrideVan.CommonComponents.Configuration.Tests
{
    /// <summary>
    /// A temporary folder for a test's configuration files, and tasks made the way the console
    /// makes them.
    /// </summary>
    public abstract class TaskFixture : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "bvcm-" + Guid.NewGuid().ToString("N"));

        protected TaskFixture()
        {
            Directory.CreateDirectory(this.Folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.Folder, true);
        }

        protected string WriteFile(string Name, string Content)
        {
            string filePath = Path.Combine(this.Folder, Name);
            File.WriteAllText(filePath, Content);
            return filePath;
        }

        /// <summary>
        /// A task whose content is taken from a new source file and whose target is TargetName,
        /// written first when TargetContent is not null.
        /// </summary>
        internal Task NewTask(string Name, string SourceContent, string TargetContent, TaskXMLTargetUpdateType UpdateType)
        {
            Task newTask = new Task() { Name = Name, XMLTargetUpdateType = UpdateType };
            newTask.AssignConfigurationFile(this.WriteFile(Name + ".source.config", SourceContent));
            newTask.RefreshContent();
            string targetPath = Path.Combine(this.Folder, Name + ".config");
            if (TargetContent != null)
            {
                File.WriteAllText(targetPath, TargetContent);
            }
            newTask.TargetFile.AssignFile(targetPath);
            return newTask;
        }

        internal ProjectExecutionResult Run(params Task[] Tasks)
        {
            Project runProject = new Project() { ProjectName = "Test run" };
            foreach (Task LoopTask in Tasks)
            {
                runProject.AddTask(LoopTask);
            }
            return runProject.RunProject(true, false, this.Folder);
        }

        protected string Report()
        {
            return File.ReadAllText(Path.Combine(this.Folder, "BrideVan Configuration Manager Report.txt"));
        }
    }
}
