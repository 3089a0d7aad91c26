/*
 * Names the installer states: initializing, the detection results, applying, applied and failed.
 */
namespace InstallerUI
{
    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed
    }
}
