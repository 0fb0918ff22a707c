/*
 * Platform choice; PlatformAny is explicitly 0 and so the default, the others 1 and 2.
 */
namespace BrideVan.CommonComponents.Configuration
{
    enum MachinePlatform
    {
        PlatformAny = 0,
        Platform32bit,
        Platform64bit,
    }
}
