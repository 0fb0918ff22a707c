/*
 * Keeps a set of tasks keyed by task ID, tracks whether there are unsaved changes, and reads and
 * writes them as an XML file with a Project root holding an Outline (name and dates) and a Tasks
 * list. AddTask, EditTask and RemoveTask clear the saved flag and then raise onTaskContentChange
 * with the change type and the task. LoadProject replaces the name, dates and tasks from a file,
 * and SaveProject writes them back after stamping the modified date. RunProject runs the tasks in
 * the order the dictionary enumerates them, all writing into one shared Report, then concludes
 * that report and saves it if asked.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// Tells subscribers of onTaskContentChange which kind of change happened and which task it
    /// concerned.
    /// </summary>
    internal class TaskContentChangeEventArgs: EventArgs
    {
        internal ContentChangeType ChangeType;
        internal Task RelatedTask;
    }

    internal class Project
    {
        #region Member Variables

        private string projectName = string.Empty;
        private DateTime createDate = DateTime.UtcNow;
        private DateTime modifiedDate;
        /// <summary>
        /// Keyed by Task.ID, so adding a task whose ID is already present throws an
        /// ArgumentException from Dictionary.Add.
        /// </summary>
        private Dictionary<Guid, Task> tasks = new Dictionary<Guid, Task>();
        /// <summary>
        /// Set to false by every add, edit or remove, and set to true by Reset, LoadProject and
        /// SaveProject.
        /// </summary>
        private bool saved = false;

        /// <summary>
        /// Raised synchronously after the change is applied. Callers check it for null because it
        /// has no handlers until one subscribes.
        /// </summary>
        internal event EventHandler<TaskContentChangeEventArgs> onTaskContentChange = null;

        #endregion

        #region Constructors

        internal Project()
        {
            // Reset overwrites the field initialisers, so a new project starts empty, with both
            // dates set to now and with no unsaved changes.
            this.Reset();
        }

        #endregion

        #region Public Properties

        internal string ProjectName
        {
            get { return this.projectName; }
            set { this.projectName = value; }
        }

        internal bool Saved
        {
            get { return this.saved; }
            set { this.saved = value; }
        }

        /// <summary>
        /// ToList builds a new list on every call. Adding to or removing from that list does not
        /// change the project, so use AddTask or RemoveTask instead.
        /// </summary>
        internal List<Task> Tasks
        {
            get { return this.tasks.Values.ToList(); }
        }

        #endregion

        #region Public Methods

        internal void Reset()
        {
            this.tasks = new Dictionary<Guid, Task>();
            this.projectName = string.Empty;
            this.createDate = DateTime.UtcNow;
            this.modifiedDate = DateTime.UtcNow;
            this.saved = true;

        }

        internal void AddTask(Task NewTask)
        {
            // A duplicate ID throws here, before the saved flag or the event are touched, so the
            // project is left unchanged.
            this.tasks.Add(NewTask.ID, NewTask);
            this.saved = false;
            if (this.onTaskContentChange != null)
            {
                this.onTaskContentChange(this, new TaskContentChangeEventArgs()
                {
                    ChangeType = ContentChangeType.Add,
                    RelatedTask = NewTask
                });
            }
        }

        /// <summary>
        /// The dictionary is neither updated nor checked for this task. The method only marks the
        /// project unsaved and notifies listeners.
        /// </summary>
        internal void EditTask(Task TaskEdited)
        {
            this.saved = false;
            if (this.onTaskContentChange != null)
            {
                this.onTaskContentChange(this, new TaskContentChangeEventArgs()
                {
                    ChangeType = ContentChangeType.Update,
                    RelatedTask = TaskEdited
                });
            }
        }

        internal void RemoveTask(Task TaskToRemove)
        {
            // Removing an ID that is not present is silently ignored, but the project is still
            // marked unsaved and the Remove event still fires.
            this.tasks.Remove(TaskToRemove.ID);
            this.saved = false;
            if (this.onTaskContentChange != null)
            {
                this.onTaskContentChange(this, new TaskContentChangeEventArgs()
                {
                    ChangeType = ContentChangeType.Remove,
                    RelatedTask = TaskToRemove
                });
            }
        }

        /// <summary>
        /// Asks every task to refresh itself and always returns true.
        /// </summary>
        internal bool RefreshTaskContent()
        {
            foreach (Task LoopTask in this.tasks.Values)
            {
                LoopTask.RefreshContent();
            }

            return true;
        }

        internal void LoadProject(string ProjectFilePath)
        {
            if (string.IsNullOrEmpty(ProjectFilePath))
            {
                throw new ArgumentNullException("No file path was specified for the project.");
            }
            // A missing Project, Outline, Name, date or Tasks element makes Element return null
            // and throws a NullReferenceException. Fields assigned before the failure keep their
            // new values.
            XDocument BrideVanProjectDoc = XDocument.Parse(File.ReadAllText(ProjectFilePath));
            this.projectName = BrideVanProjectDoc.Element("Project").Element("Outline").Element("Name").Value;
            this.createDate = DateTime.Parse(BrideVanProjectDoc.Element("Project").Element("Outline").Element("CreateDate").Value);
            this.modifiedDate = DateTime.Parse(BrideVanProjectDoc.Element("Project").Element("Outline").Element("ModifiedDate").Value);
            // Tasks are replaced only after the outline has been read. No change events are raised
            // while loading.
            this.tasks = new Dictionary<Guid, Task>();
            foreach (XElement LoopElement in BrideVanProjectDoc.Element("Project").Element("Tasks").Elements())
            {
                Task NewTask = new Task(LoopElement);
                this.tasks.Add(NewTask.ID, NewTask);
                // Each task is validated after it is stored. A duplicate ID in the file throws on
                // the Add above.
                NewTask.ValidateTask(TaskValidationMode.Editing);
            }
            this.saved = true;
        }

        internal void SaveProject(string ProjectFilePath)
        {
            if (string.IsNullOrEmpty(ProjectFilePath))
            {
                throw new ArgumentNullException("No file path was specified for the project.");
            }
            // The modified date is updated even if the write below fails.
            this.modifiedDate = DateTime.UtcNow;

            XDocument BrideVanProjectDoc = new XDocument();
            BrideVanProjectDoc.Add(new XComment("BrideVan Installation Configuration Management Project"));
            XElement Project = new XElement("Project");
            BrideVanProjectDoc.Add(Project);

            XElement Outline = new XElement("Outline");
            Outline.Add(new XElement("Name", this.projectName));
            // The sortable "s" format drops the time zone, so DateTime.Parse in LoadProject reads
            // the UTC value back with an unspecified kind.
            Outline.Add(new XElement("CreateDate", this.createDate.ToString("s")));
            Outline.Add(new XElement("ModifiedDate", this.modifiedDate.ToString("s")));
            Project.Add(Outline);

            XElement Tasks = new XElement("Tasks");
            foreach (Task LoopTask in this.tasks.Values)
            {
                Tasks.Add(LoopTask.GetAsXMLElement());
            }
            Project.Add(Tasks);

            // Any existing file is deleted first. If Save then fails, the old file is already
            // gone.
            if (File.Exists(ProjectFilePath))
            {
                File.Delete(ProjectFilePath);
            }
            BrideVanProjectDoc.Save(ProjectFilePath);
            this.saved = true;
        }

        internal ProjectExecutionResult RunProject(bool silent, bool reportDisabled, string reportTargetFolder)
        {
            // Starts as Success and is only downgraded: to WithErrors by a failing task, or to
            // HaltedOnError by a failing task that has HaltExecOnError set.
            ProjectExecutionResult ProjectResult = ProjectExecutionResult.Success;
            Report ProjectReport = new Report(this.projectName);
        
            Program.ShowConsoleMessage("");
            Program.ShowConsoleMessage(string.Format(" Project: {0}", this.projectName));
            Program.ShowConsoleMessage("");

            foreach (Task LoopTask in this.tasks.Values)
            {
                // Every task appends its output to the same report, so the log follows execution
                // order.
                if (LoopTask.ExecuteTask(ProjectReport).ResultCode == TaskExeuctionResultCode.Failure)
                {
                    if (LoopTask.HaltExecOnError)
                    {
                        ProjectResult = ProjectExecutionResult.HaltedOnError;
                        ProjectReport.WriteLine("    Note: This task caused the process to be aborted and no further tasks were processed.");
                        Program.ShowConsoleMessage(string.Format("Task execution failed  - see execution report log file for details: {0}", Environment.NewLine));
                        break;
                    }
                    else
                    {
                        // Execution continues with later tasks. A later failing task that has
                        // HaltExecOnError set still overrides this with HaltedOnError.
                        ProjectResult = ProjectExecutionResult.WithErrors;
                    }
                }
            }

            // For example, with three tasks where the second fails without halting, the result is
            // WithErrors and the report ends with the "completed with tasks errors" line.
            switch (ProjectResult)
            {
                case ProjectExecutionResult.Success:
                    ProjectReport.ConcludeReport(string.Format("Process Execution completed successfully @ {0}", DateTime.UtcNow.ToString("F")));
                    break;
                case ProjectExecutionResult.HaltedOnError:
                    ProjectReport.ConcludeReport(string.Format("Process execution was halted due to a task level error @ {0}", DateTime.UtcNow.ToString("F")));
                    break;
                case ProjectExecutionResult.WithErrors:
                    ProjectReport.ConcludeReport(string.Format("Process execution completed with tasks errors @ {0}", DateTime.UtcNow.ToString("F")));
                    break;
            }
            // The report is always concluded above, but it is written to reportTargetFolder only
            // when reporting is enabled.
            if (reportDisabled == false)
            {
                ProjectReport.SaveToFile(reportTargetFolder);
            }
            return ProjectResult;
        }
        #endregion
    }
}
