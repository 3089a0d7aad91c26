namespace InstallerUI.Properties
{
    /// <summary>
    /// The end-user licence agreement ships beside the installer assembly, at this relative path.
    /// </summary>
    internal static class Eula
    {
        public const string FilePath = @"Eula\eula.rtf";
    }
}
