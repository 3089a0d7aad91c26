/*
 * Lists the operations the installer can run; Undefined is the default value.
 */
namespace InstallerUI
{
    public enum InstallOperationType
    {
        Undefined,
        Install,
        Uninstall,
        Update,
        Upgrade,
    }
}
