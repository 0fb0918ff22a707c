using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// A task's source or target configuration file: its path, kept relative to a base folder so
    /// that it resolves on other machines, and the content stored in the project.
    /// </summary>
    class ConfigFile
    {
        // The bases in the order PathRelativity lists them; the first one holding a file wins.
        private static readonly SortedDictionary<PathRelativity, Environment.SpecialFolder> baseFolders = new SortedDictionary<PathRelativity, Environment.SpecialFolder>()
        {
            { PathRelativity.ApplicationData, Environment.SpecialFolder.ApplicationData },
            { PathRelativity.ApplicationDataCommon, Environment.SpecialFolder.CommonApplicationData },
            { PathRelativity.ProgramFiles, Environment.SpecialFolder.ProgramFiles },
            { PathRelativity.ProgramFilesCommon, Environment.SpecialFolder.CommonProgramFiles },
            { PathRelativity.ProgramFilesx86, Environment.SpecialFolder.ProgramFilesX86 },
            { PathRelativity.ProgramFilesx86Common, Environment.SpecialFolder.CommonProgramFilesX86 },
        };

        private ConfigFileType fileType;
        private PathRelativity relativity = PathRelativity.Absolute;
        private string path = string.Empty;
        private string content = string.Empty;

        internal ConfigFile(ConfigFileType FileType)
        {
            this.fileType = FileType;
        }

        /// <summary>
        /// Reads the ConfigFile element that GetAsXMLElement writes.
        /// </summary>
        internal ConfigFile(XElement XML)
        {
            this.fileType = (ConfigFileType)Enum.Parse(typeof(ConfigFileType), XML.Element("FileType").Value);
            this.relativity = (PathRelativity)Enum.Parse(typeof(PathRelativity), XML.Element("Relativity").Value);
            this.path = XML.Element("Path").Value;
            this.content = XML.Element("Content").Value;
        }

        /// <summary>
        /// Keeps the path relative to the first base folder that holds it, else as it is.
        /// </summary>
        internal void AssignFile(string PhysicalFilePath)
        {
            string fullPath = Path.GetFullPath(PhysicalFilePath);
            this.relativity = PathRelativity.Absolute;
            this.path = fullPath;
            foreach (KeyValuePair<PathRelativity, Environment.SpecialFolder> baseFolder in baseFolders)
            {
                // A base that is empty on this machine never matches.
                string basePath = Environment.GetFolderPath(baseFolder.Value).TrimEnd(Path.DirectorySeparatorChar);
                if ((basePath.Length > 0) && fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    this.relativity = baseFolder.Key;
                    this.path = fullPath.Substring(basePath.Length + 1);
                    break;
                }
            }
        }

        /// <summary>
        /// The stored path resolved against this machine's folder for its relativity.
        /// </summary>
        internal string GetFullPath()
        {
            if (this.relativity == PathRelativity.Absolute)
            {
                return this.path;
            }
            return Path.Combine(Environment.GetFolderPath(baseFolders[this.relativity]), this.path);
        }

        internal bool Exists()
        {
            return File.Exists(this.GetFullPath());
        }

        /// <summary>
        /// Also called for a file that is absent, which is left as it is.
        /// </summary>
        internal void DeleteFile()
        {
            if (this.Exists())
            {
                File.Delete(this.GetFullPath());
            }
        }

        /// <summary>
        /// With Backup set, a copy of the present file is kept beside it, stamped with the time,
        /// before the new content is written.
        /// </summary>
        internal void SaveFile(string Content, bool Backup)
        {
            string fullPath = this.GetFullPath();
            if (Backup && this.Exists())
            {
                File.Copy(fullPath, string.Format("{0}.{1:yyyyMMddHHmmss}.bak", fullPath, DateTime.Now), true);
            }
            File.WriteAllText(fullPath, Content);
        }

        internal string LoadContentFromFile(TaskXMLSourceRefreshType RefreshType)
        {
            return File.ReadAllText(this.GetFullPath());
        }

        /// <summary>
        /// Refreshes the given content's nodes from the file, keeping the content's own structure.
        /// </summary>
        internal string LoadContentFromFile(TaskXMLSourceRefreshType RefreshType, string CurrentContent)
        {
            return XMLParser.MergeXMLContentIntoConfiguration(CurrentContent, this.LoadContentFromFile(RefreshType));
        }

        /// <summary>
        /// The text the target file gets from the task content for the given update type; a
        /// missing target counts as empty when nodes are merged.
        /// </summary>
        internal string CreateTargetConfigurationContent(string TaskConfigurationContent, TaskXMLTargetUpdateType UpdateType)
        {
            switch (UpdateType)
            {
                case TaskXMLTargetUpdateType.ReplaceTargetNodesOnly:
                    return XMLParser.MergeConfigurationInfoTarget(TaskConfigurationContent, this.Exists() ? this.LoadContentFromFile(TaskXMLSourceRefreshType.None) : string.Empty);
                case TaskXMLTargetUpdateType.RemoveTargetFile:
                    return string.Empty;
                default:
                    return TaskConfigurationContent;
            }
        }

        internal XElement GetAsXMLElement()
        {
            XElement xmlConfigFile = new XElement("ConfigFile");
            xmlConfigFile.Add(new XElement("FileType", this.fileType));
            xmlConfigFile.Add(new XElement("Relativity", this.relativity));
            xmlConfigFile.Add(new XElement("Path", this.path));
            xmlConfigFile.Add(new XElement("Content", this.content));
            return xmlConfigFile;
        }

        // Properties
        internal PathRelativity Relativity
        {
            get
            {
                return this.relativity;
            }
        }

        internal bool Assigned
        {
            get
            {
                return !string.IsNullOrEmpty(this.path);
            }
        }

        internal string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                this.content = value;
            }
        }
    }
}
