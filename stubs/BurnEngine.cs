// Stand-in for Burn, the WiX bundle engine, which runs only on Windows. It records the log lines
// and the exit code it is given; every other engine command throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Stubs
{
    public class BurnEngine : IBootstrapperEngine
    {
        public List<string> LogLines { get; } = new();

        public int? ExitCode { get; private set; }

        /// <summary>
        /// An Engine over this stand-in. Engine's constructor is internal, so it is created by
        /// reflection, as Burn's host does.
        /// </summary>
        public Engine CreateEngine()
        {
            return (Engine)Activator.CreateInstance(typeof(Engine),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] {this}, null);
        }

        /// <summary>
        /// Burn writes the message to its log at the given level; this stub drops the level and
        /// keeps only the text.
        /// </summary>
        public void Log(LogLevel level, string message)
        {
            LogLines.Add(message);
        }

        /// <summary>
        /// Burn's Quit ends the engine with this code; here it is only stored, so the caller keeps
        /// running.
        /// </summary>
        public void Quit(int exitCode)
        {
            ExitCode = exitCode;
        }

        // Nothing in the tests calls the engine's other commands.
        public void Apply(IntPtr hwndParent) => throw new NotSupportedException();
        public void CloseSplashScreen() => throw new NotSupportedException();
        public void Detect(IntPtr hwndParent) => throw new NotSupportedException();
        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
        public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotSupportedException();
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue) => throw new NotSupportedException();
        public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotSupportedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
        public void Plan(LaunchAction action) => throw new NotSupportedException();
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
        public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotSupportedException();
        public void SetVariableString(string wzVariable, IntPtr wzValue) => throw new NotSupportedException();
        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
    }
}
