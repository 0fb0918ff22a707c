/*
 * Models one configuration task: a source and a target ConfigFile, plus settings for how the
 * source content is refreshed and how the target is updated. A task is either created new or
 * rebuilt from an XML element, and GetAsXMLElement writes the same element names back, so the two
 * must stay in step. ValidateTask checks the task against Program.LocalMachine and records an icon
 * and message in the status fields. ExecuteTask runs that validation in Execution mode, then
 * replaces, merges into or deletes the target file, writing progress to both the console and the
 * caller's Report. RefreshContent reloads the stored source content from disk.
 */
using System;
using System.Windows.Forms;
using System.Xml.Linq;

namespace BrideVan.CommonComponents.Configuration
{
    class Task
    {
        // Fields
        private Guid id;
        /// <summary>
        /// Identity saved and restored through TaskID. The parameterless constructor creates a new
        /// one; otherwise it is only read from XML.
        /// </summary>
        private string name;
        private string description;
        /// <summary>
        /// Status text and statusIcon are set only by SetTaskStatus and RefreshContent. They are
        /// not saved to XML, so a loaded task starts with empty status.
        /// </summary>
        private string statusInfo = string.Empty;
        private bool enabled;
        private bool validated;
        private TaskOperation operation;
        /// <summary>
        /// ReplaceWithSource is the refresh mode for new tasks; a loaded task takes its mode from
        /// SoureRefreshType.
        /// </summary>
        private TaskXMLSourceRefreshType xmlSourceRefreshType = TaskXMLSourceRefreshType.ReplaceWithSource;
        private TaskXMLTargetUpdateType xmlTargetUpdateType;
        /// <summary>
        /// Starts as 32-bit; AssignConfigurationFile and BuildFromXML overwrite it.
        /// </summary>
        private MachinePlatform taskPlatform = MachinePlatform.Platform32bit;
        /// <summary>
        /// Set only when ValidateTask fails on the platform check, so callers can tell that failure
        /// apart from the others.
        /// </summary>
        private bool platformValidationConflict;
        private bool haltExecOnError;
        private bool backupTargetBeforeUpdate;
        private MessageBoxIcon statusIcon;
        /// <summary>
        /// Both file objects are created here with their type, so a new task always has them.
        /// BuildFromXML replaces both with objects read from XML.
        /// </summary>
        private ConfigFile sourceFile = new ConfigFile(ConfigFileType.Source);
        private ConfigFile targetFile = new ConfigFile(ConfigFileType.Target);

        // Methods
        internal Task()
        {
            // Only new tasks get a fresh identity and start enabled; every other setting keeps its
            // field default.
            this.id = Guid.NewGuid();
            this.enabled = true;
        }

        internal Task(XElement XML)
        {
            // Every element that BuildFromXML reads is required; missing or malformed input throws
            // from there and no task is built.
            this.BuildFromXML(XML);
        }

        /// <summary>
        /// Points both source and target at the same physical path, so by default the task updates
        /// the file it was captured from. The platform is then recomputed from the local machine
        /// and the source path's relativity. On a 32-bit machine the task is always 32-bit, and on
        /// a 64-bit machine only the two ProgramFilesx86 relativities make it 64-bit.
        /// </summary>
        internal void AssignConfigurationFile(string PhysicalFilePath)
        {
            this.sourceFile.AssignFile(PhysicalFilePath);
            this.targetFile.AssignFile(PhysicalFilePath);
            this.taskPlatform = MachinePlatform.Platform32bit;
            switch (Program.LocalMachine.Platform)
            {
                case MachinePlatform.Platform32bit:
                    this.taskPlatform = MachinePlatform.Platform32bit;
                    break;
                case MachinePlatform.Platform64bit:
                    switch (this.sourceFile.Relativity)
                    {
                        case PathRelativity.ProgramFilesx86:
                        case PathRelativity.ProgramFilesx86Common:
                            this.taskPlatform = MachinePlatform.Platform64bit;
                            break;
                        // For the ProgramFiles bases, the 32-bit default set above is kept.
                        case PathRelativity.ProgramFiles:
                        case PathRelativity.ProgramFilesCommon:
                            break;
                        default:
                            this.taskPlatform = MachinePlatform.Platform32bit;
                            break;
                    }
                    break;
                default:
                    break;
            }

        }

        internal string CreateTargetConfigurationContent()
        {
            // The two shorter overloads fill in the stored source content and the stored update
            // type. All three then leave building the new content to the target file.
            return this.CreateTargetConfigurationContent(this.sourceFile.Content, this.xmlTargetUpdateType);
        }

        internal string CreateTargetConfigurationContent(string TaskConfigurationContent)
        {
            return this.CreateTargetConfigurationContent(TaskConfigurationContent, this.xmlTargetUpdateType);
        }

        internal string CreateTargetConfigurationContent(string TaskConfigurationContent, TaskXMLTargetUpdateType UpdateType)
        {
            return this.targetFile.CreateTargetConfigurationContent(TaskConfigurationContent, UpdateType);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure returns at once with its message and
        /// an Exclamation icon in the status fields. Editing mode also requires an assigned target
        /// and a source file that exists on this machine; Execution mode skips those two checks. In
        /// both modes empty source content is accepted only when the update type is
        /// RemoveTargetFile, since deleting needs no content.
        /// </summary>
        internal bool ValidateTask(TaskValidationMode Mode)
        {
            // Validation starts optimistic and clears the status and the platform conflict, so an
            // earlier warning does not persist after a successful check.
            this.validated = true;
            this.platformValidationConflict = false;
            this.SetTaskStatus(MessageBoxIcon.None, "");
            switch (Mode)
            {
                case TaskValidationMode.Editing:
                    // A 64-bit task cannot run on a 32-bit machine.
                    if ((this.taskPlatform == MachinePlatform.Platform64bit) && (Program.LocalMachine.Platform == MachinePlatform.Platform32bit))
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "Warning! - This task is defined as a 64 bit task which cannot be managed on a 32 bit machine.");
                        this.validated = false;
                        this.platformValidationConflict = true;
                        return false;
                    }
                    if (!this.sourceFile.Assigned)
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "Warning! - Source/target configuration file has not been defined for this task.");
                        this.validated = false;
                        return false;
                    }
                    if (!this.targetFile.Assigned)
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "Warning! - Target configuration file has not been defined for this task.");
                        this.validated = false;
                        return false;
                    }
                    if (!this.sourceFile.Exists())
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "Warning! - Source configuration file does not exist of this machine.");
                        this.validated = false;
                        return false;
                    }
                    if ((string.IsNullOrEmpty(this.sourceFile.Content)) && (this.XMLTargetUpdateType != TaskXMLTargetUpdateType.RemoveTargetFile))
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "Warning! - This task must be refreshed on the template machine.");
                        this.validated = false;
                        return false;
                    }
                    break;
                case TaskValidationMode.Execution:
                    // The same platform rule as editing, with wording meant for a run.
                    if ((taskPlatform == MachinePlatform.Platform64bit) && (Program.LocalMachine.Platform == MachinePlatform.Platform32bit))
                    {
                        SetTaskStatus(MessageBoxIcon.Exclamation, "This task is defined as a 64 bit task which cannot execute on a 32 bit machine");
                        this.validated = false;
                        this.platformValidationConflict = true;
                        return false;
                    }
                    if (!this.sourceFile.Assigned)
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "Source/target configuration has not been defined for this task");
                        this.validated = false;
                        return false;
                    }
                    if ((string.IsNullOrEmpty(this.sourceFile.Content)) && (this.XMLTargetUpdateType != TaskXMLTargetUpdateType.RemoveTargetFile))
                    {
                        this.SetTaskStatus(MessageBoxIcon.Exclamation, "This task must be refreshed on the template machine before it can execute.");
                        this.validated = false;
                        return false;
                    }
                    break;
                // An unrecognised mode makes no checks and falls through to the ready status.
                default:
                    break;
            }

            // Reached only when every check for the mode passed, so validated is still true here.
            this.SetTaskStatus(MessageBoxIcon.Asterisk, "Task ready.");
            return this.validated;
        }

        internal void SetTaskStatus(MessageBoxIcon Icon, string Status)
        {
            this.statusIcon = Icon;
            this.statusInfo = Status;
        }


        /// <summary>
        /// Returns a new TaskExecutionResult. This method sets its ResultCode to Failure and
        /// attaches any caught exception; otherwise it leaves the object as constructed. Console
        /// output for one task stays on one line: the padded name is written without a line break
        /// and the outcome follows it.
        /// </summary>
        internal TaskExecutionResult ExecuteTask(Report RelatedReport)
        {
            TaskExecutionResult returnResult = new TaskExecutionResult();

            string tempMessage;
            // PadRight(75) lines the outcomes up in a column. For a task named Update, the prefix
            // " > Task: 'Update' " is 18 characters and gets 57 spaces added. Longer names are not
            // cut.
            string lineText = string.Format(" > Task: '{0}' ", this.name).PadRight(75);
            Program.ShowConsoleMessage(lineText, true);
            RelatedReport.Write(lineText);
            // Only the report gets the 'Result:' label; on the console the outcome follows the
            // name directly.
            RelatedReport.Write("Result: ");
            if (this.enabled)
            {
                if (!this.ValidateTask(TaskValidationMode.Execution))
                {
                    tempMessage = "Task validation failure:";
                    Program.ShowConsoleMessage(tempMessage);
                    RelatedReport.WriteLine(tempMessage);
                    // ValidateTask left its reason in statusInfo, which is copied into the report
                    // indented under the failure line.
                    RelatedReport.WriteLine(string.Format("         ({0})", this.statusInfo));
                    returnResult.ResultCode = TaskExeuctionResultCode.Failure;
                    return returnResult;
                }

                try
                {
                    // With an existing target, ReplaceTargetFile writes the stored source content
                    // over it, ReplaceTargetNodesOnly writes content merged by
                    // CreateTargetConfigurationContent, and RemoveTargetFile deletes it. Only the
                    // two writes pass on the backup setting.
                    if (this.targetFile.Exists())
                    {
                        switch (xmlTargetUpdateType)
                        {
                            case TaskXMLTargetUpdateType.ReplaceTargetFile:
                                this.targetFile.SaveFile(this.sourceFile.Content, backupTargetBeforeUpdate);
                                tempMessage = string.Format("Task completed, target configuration replaced (\"{0}\")", this.targetFile.GetFullPath());
                                Program.ShowConsoleMessage(tempMessage, true);
                                RelatedReport.Write(tempMessage);
                                break;
                            case TaskXMLTargetUpdateType.ReplaceTargetNodesOnly:
                                this.targetFile.SaveFile(this.CreateTargetConfigurationContent(this.sourceFile.Content, this.xmlTargetUpdateType), this.backupTargetBeforeUpdate);
                                tempMessage = string.Format("Task completed, target configuration updated (\"{0}\")", this.targetFile.GetFullPath());
                                Program.ShowConsoleMessage(tempMessage, true);
                                RelatedReport.Write(tempMessage);
                                break;
                            case TaskXMLTargetUpdateType.RemoveTargetFile:
                                this.targetFile.DeleteFile();
                                tempMessage = string.Format("Task completed, target configuration removed (\"{0}\")", this.targetFile.GetFullPath());
                                Program.ShowConsoleMessage(tempMessage, true);
                                RelatedReport.Write(tempMessage);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // With no target on disk, both replace modes write the full source content
                        // with backup off, since there is nothing to back up or merge into.
                        switch (this.xmlTargetUpdateType)
                        {
                            case TaskXMLTargetUpdateType.ReplaceTargetFile:
                            case TaskXMLTargetUpdateType.ReplaceTargetNodesOnly:
                                this.targetFile.SaveFile(this.sourceFile.Content, false);
                                tempMessage = "Task completed, target configuration created.";
                                Program.ShowConsoleMessage(tempMessage, true);
                                RelatedReport.Write(tempMessage);
                                break;
                            case TaskXMLTargetUpdateType.RemoveTargetFile:
                                // DeleteFile is still called though the target was not found, and
                                // the message reports that it does not exist.
                                this.targetFile.DeleteFile();
                                tempMessage = "Task completed, target configuration does not exist.";
                                Program.ShowConsoleMessage(tempMessage, true);
                                RelatedReport.Write(tempMessage);
                                break;
                            default:
                                break;
                        }
                    }

                    // Ends the line begun by the no-break writes above. An unknown update type
                    // also reaches here and prints no outcome.
                    Program.ShowConsoleMessage("");
                    RelatedReport.WriteLine("");
                }
                catch (Exception Ex)
                {
                    // A failure while writing or deleting is stored in the result instead of being
                    // rethrown, so the caller decides what happens next. The full exception detail
                    // goes only to the report.
                    returnResult.TaskExecutionException = Ex;
                    returnResult.ResultCode = TaskExeuctionResultCode.Failure;
                    Program.ShowConsoleMessage("Task failed! - see log file report");
                    RelatedReport.WriteLine("Task failed! - see exception details:");
                    RelatedReport.ReportException(Ex);
                }
            }
            else
            {
                // Within this branch enabled is false, so the message reads "Task skipped
                // (disabled).".
                string reportMessage = string.Format("Task skipped ({0}).", (enabled ? "not defined" : "disabled"));
                Program.ShowConsoleMessage(reportMessage);
                RelatedReport.WriteLine(reportMessage);
            }

            return returnResult;
        }

        /// <summary>
        /// Resets the status to an Information icon with empty text, then reloads the stored source
        /// content from the source file if that file exists. A missing file leaves the stored
        /// content unchanged and sets a Warning. RefreshNodesOnly differs only by also passing the
        /// current stored content to LoadContentFromFile. The method returns true in every case, so
        /// callers must read StatusIcon to see the warning.
        /// </summary>
        internal bool RefreshContent()
        {
            statusInfo = string.Empty;
            statusIcon = MessageBoxIcon.Information;
            switch (this.xmlSourceRefreshType)
            {
                case TaskXMLSourceRefreshType.ReplaceWithSource:
                    if (this.sourceFile.Exists())
                    {
                        this.sourceFile.Content = this.sourceFile.LoadContentFromFile(TaskXMLSourceRefreshType.ReplaceWithSource);
                        statusInfo = "Content replaced.";
                    }
                    else
                    {
                        statusInfo = "Source file not available on this machine to perform content refresh.";
                       statusIcon = MessageBoxIcon.Warning;
                    }
                    break;
                case TaskXMLSourceRefreshType.RefreshNodesOnly:
                    if (this.sourceFile.Exists())
                    {
                        this.sourceFile.Content = this.sourceFile.LoadContentFromFile(TaskXMLSourceRefreshType.ReplaceWithSource, this.sourceFile.Content);
                        statusInfo = "Content refreshed.";
                    }
                    else
                    {
                        statusInfo = "Source file not available on this machine to perform content refresh.";
                        statusIcon = MessageBoxIcon.Warning;
                    }
                    break;
                // None leaves both the content and the cleared status as they are.
                case TaskXMLSourceRefreshType.None:
                    break;
                default:
                    break;
            }

            return true;
        }

        // XML handling

        private void BuildFromXML(XElement XML)
        {
            // Each element is looked up by name and read through Value. A missing element makes
            // Element return null and causes a NullReferenceException. A malformed GUID, an
            // unknown enum name or a value other than true/false also throws.
            this.id = new Guid(XML.Element("TaskID").Value);
            this.name = XML.Element("Name").Value;
            this.description = XML.Element("Description").Value;
            this.operation = (TaskOperation)Enum.Parse(typeof(TaskOperation), XML.Element("Operation").Value);
            this.taskPlatform = (MachinePlatform)Enum.Parse(typeof(MachinePlatform), XML.Element("TaskPlatform").Value);
            this.enabled = bool.Parse(XML.Element("Enabled").Value);
            this.sourceFile = new ConfigFile(XML.Element("ConfigurationSource").Element("ConfigFile"));
            this.targetFile = new ConfigFile(XML.Element("ConfigurationTarget").Element("ConfigFile"));
            // The element name SoureRefreshType must keep this exact spelling, because
            // GetAsXMLElement writes the same name and saved projects contain it.
            this.xmlSourceRefreshType = (TaskXMLSourceRefreshType)Enum.Parse(typeof(TaskXMLSourceRefreshType), XML.Element("SoureRefreshType").Value);
            this.xmlTargetUpdateType = (TaskXMLTargetUpdateType)Enum.Parse(typeof(TaskXMLTargetUpdateType), XML.Element("TargetUpdateType").Value);
            this.backupTargetBeforeUpdate = bool.Parse(XML.Element("BackupTargetBeforeUpdate").Value);
            this.haltExecOnError = bool.Parse(XML.Element("HaltOnError").Value);
        }

        /// <summary>
        /// Enum values are written as their names and bools as 'true'/'false', which are the forms
        /// Enum.Parse and bool.Parse read back in BuildFromXML. The status fields and the validated
        /// flag are not written.
        /// </summary>
        internal XElement GetAsXMLElement()
        {
            XElement xmlTask = new XElement("Task");
            xmlTask.Add(new XElement("TaskID", this.id.ToString()));
            xmlTask.Add(new XElement("Name", this.name));
            xmlTask.Add(new XElement("Description", this.description));
            xmlTask.Add(new XElement("Operation", this.operation));
            xmlTask.Add(new XElement("TaskPlatform", this.taskPlatform));
            xmlTask.Add(new XElement("Enabled", this.enabled));

            XElement configSource = new XElement("ConfigurationSource");
            configSource.Add(this.sourceFile.GetAsXMLElement());
            xmlTask.Add(configSource);

            XElement configTarget = new XElement("ConfigurationTarget");
            configTarget.Add(this.targetFile.GetAsXMLElement());
            xmlTask.Add(configTarget);

            xmlTask.Add(new XElement("SoureRefreshType", this.xmlSourceRefreshType));
            xmlTask.Add(new XElement("TargetUpdateType", this.xmlTargetUpdateType));
            xmlTask.Add(new XElement("BackupTargetBeforeUpdate", this.backupTargetBeforeUpdate));
            xmlTask.Add(new XElement("HaltOnError", this.haltExecOnError));

            return xmlTask;
        }

        // Properties
        internal Guid ID
        {
            get
            {
                return this.id;
            }
        }

        internal string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        internal string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        internal string StatusInfo
        {
            get
            {
                return this.statusInfo;
            }
        }

        internal MessageBoxIcon StatusIcon
        {
            get
            {
                return this.statusIcon;
            }
        }

        internal bool PlatformValidationConflict
        {
            get
            {
                return this.platformValidationConflict;
            }
        }

        internal bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// Every ValidateTask call overwrites this, so a value set here lasts only until the next
        /// validation.
        /// </summary>
        internal bool Validated
        {
            get
            {
                return this.validated;
            }
            set
            {
                this.validated = value;
            }
        }

        internal TaskOperation Operation
        {
            get
            {
                return this.operation;
            }
            set
            {
                this.operation = value;
            }
        }

        /// <summary>
        /// AssignConfigurationFile recomputes this and replaces any value set here.
        /// </summary>
        internal MachinePlatform ExecutionPlatform
        {
            get
            {
                return this.taskPlatform;
            }
            set
            {
                this.taskPlatform = value;
            }
        }

        internal TaskXMLSourceRefreshType XMLSourceRefreshType
        {
            get
            {
                return this.xmlSourceRefreshType;
            }
            set
            {
                this.xmlSourceRefreshType = value;
            }
        }

        internal TaskXMLTargetUpdateType XMLTargetUpdateType
        {
            get
            {
                return this.xmlTargetUpdateType;
            }
            set
            {
                this.xmlTargetUpdateType = value;
            }
        }

        /// <summary>
        /// Returns the live object, so changes made through it affect what this task validates,
        /// executes and saves.
        /// </summary>
        internal ConfigFile SourceFile
        {
            get
            {
                return this.sourceFile;
            }
        }

        internal ConfigFile TargetFile
        {
            get
            {
                return this.targetFile;
            }
        }

        /// <summary>
        /// Saved and loaded with the task, but nothing in this class reads it while executing.
        /// </summary>
        internal bool HaltExecOnError
        {
            get
            {
                return this.haltExecOnError;
            }
            set
            {
                this.haltExecOnError = value;
            }
        }

        /// <summary>
        /// Passed to SaveFile only when an existing target is overwritten or merged.
        /// </summary>
        internal bool BackupTargetBeforeUpdate
        {
            get
            {
                return this.backupTargetBeforeUpdate;
            }
            set
            {
                this.backupTargetBeforeUpdate = value;
            }
        }
    }

}
