/*
 * Runs the management console as a Windows Forms window. The constructor builds the menu, the task
 * list and the editor table, then hands the starting project to SetProject. SetProject rebuilds
 * the list and moves the onTaskContentChange subscription to the new project.
 * Project_TaskContentChange then removes or redraws list items, keyed by the task's ID.
 * AddTaskFromFile and RemoveSelectedTask never touch the list themselves, so it changes only
 * through SetProject and that handler. The editor works on selectedTask, which ShowSelectedTask
 * sets from the list. ApplyTaskEdit copies the fields back into that task and passes it to the
 * project's EditTask.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// The management console: makes, opens and saves configuration projects and edits their
    /// tasks. Errors raised by its commands reach ApplicationExceptionHandlers, which shows them
    /// and keeps the console open.
    /// </summary>
    class FormMain : Form
    {
        /// <summary>
        /// Each filter is pairs of description and pattern separated by "|"; within a pattern, ";"
        /// separates extensions.
        /// </summary>
        private const string ProjectFileFilter = "Configuration projects (*.icp)|*.icp|All files (*.*)|*.*";
        private const string ConfigurationFileFilter = "Configuration files (*.config;*.xml)|*.config;*.xml|All files (*.*)|*.*";

        /// <summary>
        /// Always set; SetProject replaces it and moves the event subscription along with it.
        /// </summary>
        private Project project = new Project();
        private string projectFilePath = string.Empty;
        /// <summary>
        /// Null when the list has no selection; only ShowSelectedTask assigns it.
        /// </summary>
        private Task selectedTask;

        internal TextBox projectNameTextBox = new TextBox() { Dock = DockStyle.Top };
        internal ListView taskListView = new ListView();
        private TableLayoutPanel editorTable = new TableLayoutPanel();
        /// <summary>
        /// The editor fields are assigned in the constructor by AddEditorRow, in the order of their
        /// rows.
        /// </summary>
        internal TextBox nameTextBox;
        internal TextBox descriptionTextBox;
        internal CheckBox enabledCheckBox;
        internal ComboBox platformComboBox;
        internal ComboBox sourceRefreshComboBox;
        internal ComboBox targetUpdateComboBox;
        internal CheckBox haltOnErrorCheckBox;
        internal CheckBox backupCheckBox;
        private TextBox sourceFileTextBox;
        internal TextBox targetFileTextBox;
        private TabControl contentTabs = new TabControl();
        internal TextBox contentTextBox = new TextBox();
        internal TextBox compareTextBox = new TextBox();

        internal FormMain()
        {
            this.Size = new Size(1100, 720);

            MenuStrip mainMenu = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&New", null, (sender, e) => this.NewProject());
            // Null asks to keep or discard changes first, then shows the open dialog.
            fileMenu.DropDownItems.Add("&Open...", null, (sender, e) => this.OpenProject(null));
            // On a project never saved, projectFilePath is empty, so Save falls through to the
            // dialog, like Save As.
            fileMenu.DropDownItems.Add("&Save", null, (sender, e) => this.SaveProject(this.projectFilePath));
            fileMenu.DropDownItems.Add("Save &As...", null, (sender, e) => this.SaveProject(null));
            fileMenu.DropDownItems.Add("E&xit", null, (sender, e) => this.Close());
            ToolStripMenuItem taskMenu = new ToolStripMenuItem("&Tasks");
            // Null makes AddTaskFromFile ask for the file in a dialog.
            taskMenu.DropDownItems.Add("&Add Task...", null, (sender, e) => this.AddTaskFromFile(null));
            taskMenu.DropDownItems.Add("&Remove Task", null, (sender, e) => this.RemoveSelectedTask());
            taskMenu.DropDownItems.Add("Re&fresh Task", null, (sender, e) => this.RefreshTasks(false));
            taskMenu.DropDownItems.Add("Refresh A&ll Tasks", null, (sender, e) => this.RefreshTasks(true));
            ToolStripMenuItem compareMenu = new ToolStripMenuItem("&Compare");
            foreach (CompareOutputType LoopType in Enum.GetValues(typeof(CompareOutputType)))
            {
                // The copy gives each menu lambda its own value, whatever the compiler's rules for
                // capturing a foreach variable.
                CompareOutputType outputType = LoopType;
                compareMenu.DropDownItems.Add(outputType.ToString(), null, (sender, e) => this.ShowComparison(outputType));
            }
            // Also fires when SetProject fills the box; RenameProject then sees an equal name and
            // leaves Saved alone.
            this.projectNameTextBox.TextChanged += (sender, e) => this.RenameProject();
            mainMenu.Items.AddRange(new ToolStripItem[] { fileMenu, taskMenu, compareMenu });

            // The list shows each task's status with the icon that matches its StatusIcon.
            ImageList statusImages = new ImageList();
            // Keys are the icon's integer value as text, the form ShowTaskItem uses for ImageKey.
            // A status whose value isn't one of these four keys shows no image.
            statusImages.Images.Add(((int)MessageBoxIcon.Error).ToString(), SystemIcons.Error);
            statusImages.Images.Add(((int)MessageBoxIcon.Question).ToString(), SystemIcons.Question);
            statusImages.Images.Add(((int)MessageBoxIcon.Warning).ToString(), SystemIcons.Warning);
            statusImages.Images.Add(((int)MessageBoxIcon.Information).ToString(), SystemIcons.Information);
            this.taskListView.SmallImageList = statusImages;
            this.taskListView.View = View.Details;
            this.taskListView.FullRowSelect = true;
            this.taskListView.MultiSelect = false;
            this.taskListView.HideSelection = false;
            this.taskListView.Dock = DockStyle.Fill;
            // The column order matches sub-items 0 to 3 in ShowTaskItem.
            this.taskListView.Columns.Add("Name", 140);
            this.taskListView.Columns.Add("Enabled", 60);
            this.taskListView.Columns.Add("Source", 200);
            this.taskListView.Columns.Add("Status", 200);
            this.taskListView.SelectedIndexChanged += (sender, e) => this.ShowSelectedTask();

            // Labels take their own width in the first column, and fields fill the rest of the
            // width.
            this.editorTable.Dock = DockStyle.Fill;
            this.editorTable.ColumnCount = 2;
            this.editorTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.editorTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.nameTextBox = this.AddEditorRow("Name:", new TextBox());
            this.descriptionTextBox = this.AddEditorRow("Description:", new TextBox());
            this.enabledCheckBox = this.AddEditorRow("Enabled:", new CheckBox());
            // The combo boxes hold the enum values themselves, so ShowSelectedTask selects by
            // value and ApplyTaskEdit casts back.
            this.platformComboBox = this.AddEditorRow("Platform:", this.CreateEnumComboBox(typeof(MachinePlatform)));
            this.sourceRefreshComboBox = this.AddEditorRow("Source refresh:", this.CreateEnumComboBox(typeof(TaskXMLSourceRefreshType)));
            this.targetUpdateComboBox = this.AddEditorRow("Target update:", this.CreateEnumComboBox(typeof(TaskXMLTargetUpdateType)));
            this.haltOnErrorCheckBox = this.AddEditorRow("Halt on error:", new CheckBox());
            this.backupCheckBox = this.AddEditorRow("Backup target:", new CheckBox());
            this.sourceFileTextBox = this.AddEditorRow("Source file:", new TextBox() { ReadOnly = true });
            this.targetFileTextBox = this.AddEditorRow("Target file:", new TextBox());

            // The stored XML content is edited on one tab and the compared target shown on the
            // other.
            foreach (TextBox LoopTextBox in new TextBox[] { this.contentTextBox, this.compareTextBox })
            {
                LoopTextBox.Multiline = true;
                LoopTextBox.ScrollBars = ScrollBars.Both;
                LoopTextBox.WordWrap = false;
                LoopTextBox.Dock = DockStyle.Fill;
                // Content is tab 0 and Compare tab 1; ShowComparison depends on this order.
                TabPage contentPage = new TabPage(LoopTextBox == this.contentTextBox ? "Content" : "Compare");
                contentPage.Controls.Add(LoopTextBox);
                this.contentTabs.TabPages.Add(contentPage);
            }
            this.compareTextBox.ReadOnly = true;
            this.contentTabs.Dock = DockStyle.Fill;
            // Each AddEditorRow call adds one row, so after the ten fields RowCount is 10. The
            // tabs go to row 10 with this 100 percent style, the button to row 11, and RowCount
            // becomes 12.
            this.editorTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            this.editorTable.Controls.Add(this.contentTabs, 0, this.editorTable.RowCount);
            this.editorTable.SetColumnSpan(this.contentTabs, 2);
            Button applyButton = new Button() { Text = "Apply", AutoSize = true };
            applyButton.Click += (sender, e) => this.ApplyTaskEdit();
            this.editorTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The button sits in the field column, under the tabs.
            this.editorTable.Controls.Add(applyButton, 1, this.editorTable.RowCount + 1);
            this.editorTable.RowCount += 2;

            SplitContainer mainSplit = new SplitContainer() { Dock = DockStyle.Fill };
            mainSplit.Panel1.Controls.Add(this.taskListView);
            // Docked controls are laid out from the last one added, so the label takes the top,
            // the name box goes under it, and the list, added first, fills the rest.
            mainSplit.Panel1.Controls.Add(this.projectNameTextBox);
            mainSplit.Panel1.Controls.Add(new Label() { Text = "Project name:", Dock = DockStyle.Top, AutoSize = true });
            mainSplit.Panel2.Controls.Add(this.editorTable);
            this.Controls.Add(mainSplit);
            mainSplit.SplitterDistance = 500;
            // Added after the split container, so it is laid out first and keeps the top edge
            // above the filled split.
            this.Controls.Add(mainMenu);
            this.MainMenuStrip = mainMenu;

            // Closing is cancelled when the user cancels the prompt or the save dialog it leads
            // to.
            this.FormClosing += (sender, e) => e.Cancel = !this.ConfirmDiscardChanges();
            // Unsubscribing from a project that has no handler yet does nothing, so the starting
            // project ends up with exactly one subscription.
            this.SetProject(this.project, string.Empty);
        }

        /// <summary>
        /// Adds a label and field in the next row and moves RowCount on. It returns the field
        /// typed, so the constructor assigns it without a cast.
        /// </summary>
        private T AddEditorRow<T>(string LabelText, T Field) where T : Control
        {
            this.editorTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.editorTable.Controls.Add(new Label() { Text = LabelText, AutoSize = true, Anchor = AnchorStyles.Left }, 0, this.editorTable.RowCount);
            Field.Dock = DockStyle.Fill;
            this.editorTable.Controls.Add(Field, 1, this.editorTable.RowCount);
            this.editorTable.RowCount++;
            return Field;
        }

        private ComboBox CreateEnumComboBox(Type EnumType)
        {
            ComboBox enumComboBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            enumComboBox.Items.AddRange(Enum.GetValues(EnumType).Cast<object>().ToArray());
            return enumComboBox;
        }

        /// <summary>
        /// Asks for a file name with the given dialog; null when the user cancels.
        /// </summary>
        private string AskFileName(FileDialog Dialog, string Filter)
        {
            // Disposes the dialog that the caller creates for this one call.
            using (Dialog)
            {
                Dialog.Filter = Filter;
                return (Dialog.ShowDialog(this) == DialogResult.OK ? Dialog.FileName : null);
            }
        }

        // Project handling

        private void SetProject(Project NewProject, string FilePath)
        {
            // Unhooked before the field changes, so the old project can no longer redraw this
            // list.
            this.project.onTaskContentChange -= this.Project_TaskContentChange;
            this.project = NewProject;
            this.project.onTaskContentChange += this.Project_TaskContentChange;
            this.projectFilePath = FilePath;
            // Also raises TextChanged, which RenameProject ignores because the names match.
            this.projectNameTextBox.Text = this.project.ProjectName;
            this.taskListView.Items.Clear();
            foreach (Task LoopTask in this.project.Tasks)
            {
                // The list was just cleared, so each task gets a new item.
                this.ShowTaskItem(LoopTask);
            }
            // After the clear nothing is selected, so selectedTask becomes null and the editor is
            // disabled.
            this.ShowSelectedTask();
            this.UpdateTitle();
        }

        /// <summary>
        /// True when the project is saved, or the user chose to save it or to let the changes go.
        /// </summary>
        private bool ConfirmDiscardChanges()
        {
            if (this.project.Saved)
            {
                return true;
            }
            switch (MessageBox.Show(this, "The project has unsaved changes. Save them first?", this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    // Yes saves to the current file, or asks for one. Cancelling that dialog
                    // returns false, so the pending action stops.
                    return this.SaveProject(this.projectFilePath);
                case DialogResult.No:
                    return true;
                default:
                    return false;
            }
        }

        private void NewProject()
        {
            if (this.ConfirmDiscardChanges())
            {
                this.SetProject(new Project(), string.Empty);
            }
        }

        /// <summary>
        /// Opens the given project file, or one picked in a dialog when FilePath is null. The file
        /// is read into a new project, so a file that fails to load leaves the open one as it is.
        /// </summary>
        internal void OpenProject(string FilePath)
        {
            // Only a call without a path prompts about unsaved changes; a given path opens
            // directly.
            if (FilePath == null)
            {
                if (!this.ConfirmDiscardChanges())
                {
                    return;
                }
                FilePath = this.AskFileName(new OpenFileDialog(), ProjectFileFilter);
            }
            if (FilePath != null)
            {
                Project loadedProject = new Project();
                loadedProject.LoadProject(FilePath);
                // Reached only when LoadProject returns, so the project and path are swapped
                // together.
                this.SetProject(loadedProject, FilePath);
            }
        }

        /// <summary>
        /// Saves to the given file, or to one picked in a dialog when FilePath is empty; false when
        /// the user cancels.
        /// </summary>
        internal bool SaveProject(string FilePath)
        {
            // Null or empty both lead to the dialog.
            if (string.IsNullOrEmpty(FilePath))
            {
                FilePath = this.AskFileName(new SaveFileDialog(), ProjectFileFilter);
                if (FilePath == null)
                {
                    return false;
                }
            }
            this.project.SaveProject(FilePath);
            // Set only after the project's SaveProject returns, so a save that throws keeps the
            // previous path.
            this.projectFilePath = FilePath;
            this.UpdateTitle();
            return true;
        }

        private void RenameProject()
        {
            // Only a real change marks the project unsaved; refilling the box with the same name
            // does not.
            if (this.projectNameTextBox.Text != this.project.ProjectName)
            {
                this.project.ProjectName = this.projectNameTextBox.Text;
                this.project.Saved = false;
                this.UpdateTitle();
            }
        }

        private void UpdateTitle()
        {
            // For example, an unsaved project from C:\p\console.icp shows "BrideVan Configuration
            // Manager - console.icp *", and a new one shows "(new project)".
            this.Text = string.Format("BrideVan Configuration Manager - {0}{1}", (string.IsNullOrEmpty(this.projectFilePath) ? "(new project)" : Path.GetFileName(this.projectFilePath)), (this.project.Saved ? string.Empty : " *"));
        }

        // Task handling

        private void Project_TaskContentChange(object sender, TaskContentChangeEventArgs e)
        {
            if (e.ChangeType == ContentChangeType.Remove)
            {
                // RemoveByKey does nothing when no item has that key.
                this.taskListView.Items.RemoveByKey(e.RelatedTask.ID.ToString());
            }
            else
            {
                // Every other change adds the task's item, or redraws it if present.
                this.ShowTaskItem(e.RelatedTask);
            }
            // Redrawn so the unsaved marker follows the project's Saved state after the change.
            this.UpdateTitle();
        }

        private void ShowTaskItem(Task ListedTask)
        {
            // The ID is the key, so a renamed task keeps its item.
            string itemKey = ListedTask.ID.ToString();
            if (!this.taskListView.Items.ContainsKey(itemKey))
            {
                // Four empty texts create sub-items 0 to 3 up front; sub-item 0 is the item's own
                // text.
                this.taskListView.Items.Add(new ListViewItem(new string[4]) { Name = itemKey, Tag = ListedTask });
            }
            ListViewItem taskItem = this.taskListView.Items[itemKey];
            taskItem.SubItems[0].Text = ListedTask.Name;
            taskItem.SubItems[1].Text = ListedTask.Enabled.ToString();
            // Shows the path resolved on this machine, not the stored relative form.
            taskItem.SubItems[2].Text = ListedTask.SourceFile.GetFullPath();
            taskItem.SubItems[3].Text = ListedTask.StatusInfo;
            taskItem.ImageKey = ((int)ListedTask.StatusIcon).ToString();
        }

        /// <summary>
        /// Fills the editor from the selected task; a task with a platform conflict is shown but
        /// can't be edited.
        /// </summary>
        private void ShowSelectedTask()
        {
            // Tag holds the task that ShowTaskItem stored with the item.
            this.selectedTask = (this.taskListView.SelectedItems.Count > 0 ? (Task)this.taskListView.SelectedItems[0].Tag : null);
            // Without a selection, the fields keep the previous task's values but are disabled.
            this.editorTable.Enabled = ((this.selectedTask != null) && !this.selectedTask.PlatformValidationConflict);
            if (this.selectedTask != null)
            {
                this.nameTextBox.Text = this.selectedTask.Name;
                this.descriptionTextBox.Text = this.selectedTask.Description;
                this.enabledCheckBox.Checked = this.selectedTask.Enabled;
                this.platformComboBox.SelectedItem = this.selectedTask.ExecutionPlatform;
                this.sourceRefreshComboBox.SelectedItem = this.selectedTask.XMLSourceRefreshType;
                this.targetUpdateComboBox.SelectedItem = this.selectedTask.XMLTargetUpdateType;
                this.haltOnErrorCheckBox.Checked = this.selectedTask.HaltExecOnError;
                this.backupCheckBox.Checked = this.selectedTask.BackupTargetBeforeUpdate;
                this.sourceFileTextBox.Text = this.selectedTask.SourceFile.GetFullPath();
                this.targetFileTextBox.Text = this.selectedTask.TargetFile.GetFullPath();
                // Shows the content stored in the project, not the file on disk.
                this.contentTextBox.Text = this.selectedTask.SourceFile.Content;
                // Cleared so a comparison from the previously shown task isn't left on screen.
                this.compareTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Adds a task for the given configuration file, or one picked in a dialog when FilePath is
        /// null; its content is loaded from the file and it is validated before it is added.
        /// </summary>
        internal void AddTaskFromFile(string FilePath)
        {
            FilePath = (FilePath ?? this.AskFileName(new OpenFileDialog(), ConfigurationFileFilter));
            if (FilePath != null)
            {
                // The task is named after the file, for example "app.config".
                Task newTask = new Task() { Name = Path.GetFileName(FilePath) };
                newTask.AssignConfigurationFile(FilePath);
                newTask.RefreshContent();
                newTask.ValidateTask(TaskValidationMode.Editing);
                // Added only after the earlier steps return, so a step that throws leaves the
                // project without the task.
                this.project.AddTask(newTask);
            }
        }

        /// <summary>
        /// Expects a selected task; the Apply button sits in editorTable, which ShowSelectedTask
        /// disables when there is none.
        /// </summary>
        internal void ApplyTaskEdit()
        {
            Task editedTask = this.selectedTask;
            editedTask.Name = this.nameTextBox.Text;
            editedTask.Description = this.descriptionTextBox.Text;
            editedTask.Enabled = this.enabledCheckBox.Checked;
            editedTask.ExecutionPlatform = (MachinePlatform)this.platformComboBox.SelectedItem;
            editedTask.XMLSourceRefreshType = (TaskXMLSourceRefreshType)this.sourceRefreshComboBox.SelectedItem;
            editedTask.XMLTargetUpdateType = (TaskXMLTargetUpdateType)this.targetUpdateComboBox.SelectedItem;
            editedTask.HaltExecOnError = this.haltOnErrorCheckBox.Checked;
            editedTask.BackupTargetBeforeUpdate = this.backupCheckBox.Checked;
            // The target is reassigned only when the user changed it, so its relativity stays.
            if (this.targetFileTextBox.Text != editedTask.TargetFile.GetFullPath())
            {
                // AssignFile picks the relativity again from the new path.
                editedTask.TargetFile.AssignFile(this.targetFileTextBox.Text);
            }
            editedTask.SourceFile.Content = this.contentTextBox.Text;
            editedTask.ValidateTask(TaskValidationMode.Editing);
            this.project.EditTask(editedTask);
            // Refills the editor from the task, so the fields show the values the task now holds.
            this.ShowSelectedTask();
        }

        private void RemoveSelectedTask()
        {
            if (this.selectedTask != null)
            {
                this.project.RemoveTask(this.selectedTask);
                // Rereads the list's selection, so selectedTask stops pointing at the removed task
                // once its item is gone.
                this.ShowSelectedTask();
            }
        }

        /// <summary>
        /// Refreshes the selected task's content, or every task's; the list then shows the status
        /// that the refresh left.
        /// </summary>
        private void RefreshTasks(bool AllTasks)
        {
            if (AllTasks)
            {
                // All content is refreshed first. Each task then goes through EditTask, as a
                // single refreshed task does below.
                this.project.RefreshTaskContent();
                foreach (Task LoopTask in this.project.Tasks)
                {
                    this.project.EditTask(LoopTask);
                }
            }
            else if (this.selectedTask != null)
            {
                this.selectedTask.RefreshContent();
                this.project.EditTask(this.selectedTask);
            }
            this.ShowSelectedTask();
        }

        /// <summary>
        /// Shows the selected task's target as it is, merged with the content being edited, or
        /// replaced by it.
        /// </summary>
        internal void ShowComparison(CompareOutputType OutputType)
        {
            // With nothing selected, the Compare tab stays as it was.
            if (this.selectedTask == null)
            {
                return;
            }
            string comparedContent = string.Empty;
            switch (OutputType)
            {
                case CompareOutputType.CurrentTargetFile:
                    // A missing target shows as empty text.
                    if (this.selectedTask.TargetFile.Exists())
                    {
                        comparedContent = this.selectedTask.TargetFile.LoadContentFromFile(TaskXMLSourceRefreshType.None);
                    }
                    break;
                case CompareOutputType.MergedWithTargetFile:
                    // Uses the Content box text, so edits not yet applied are compared too.
                    comparedContent = this.selectedTask.CreateTargetConfigurationContent(this.contentTextBox.Text, TaskXMLTargetUpdateType.ReplaceTargetNodesOnly);
                    break;
                case CompareOutputType.ReplacedTargetFile:
                    comparedContent = this.selectedTask.CreateTargetConfigurationContent(this.contentTextBox.Text, TaskXMLTargetUpdateType.ReplaceTargetFile);
                    break;
            }
            this.compareTextBox.Text = comparedContent;
            // Index 1 is the Compare tab, built second in the constructor.
            this.contentTabs.SelectedIndex = 1;
        }
    }
}
