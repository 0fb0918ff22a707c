/*
 * Base a path is relative to: absolute, or one of six application-data or program-files folders.
 */
namespace BrideVan.CommonComponents.Configuration {
    enum PathRelativity {
        Absolute,
        ApplicationData,
        ApplicationDataCommon,
        ProgramFiles,
        ProgramFilesCommon,
        ProgramFilesx86,
        ProgramFilesx86Common,
    }
}
