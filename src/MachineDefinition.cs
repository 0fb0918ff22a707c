using System;
using System.IO;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// Detects the local machine's bitness and system drive once; Program holds a single shared
    /// instance that tasks consult for platform checks.
    /// </summary>
    class MachineDefinition
    {
        private MachinePlatform platform = MachinePlatform.Platform32bit;
        private string baseInstallDrive = @"C:\";

        internal MachineDefinition()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                platform = MachinePlatform.Platform64bit;
            }
            else
            {
                platform = MachinePlatform.Platform32bit;
            }

            // The drive is taken from the common program files folder rather than assumed, so a
            // system installed on a drive other than C: is handled.
            // Where the folder is empty, as under Mono, the default drive stays.
            string commonProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            baseInstallDrive = (commonProgramFiles.Length > 0 ? Path.GetPathRoot(commonProgramFiles) : baseInstallDrive);
        }

        internal MachinePlatform Platform
        {
            get
            {
                return platform;
            }
        }

        internal string BaseInstallationDrive
        {
            get
            {
                return baseInstallDrive;
            }
        }
    }
}
