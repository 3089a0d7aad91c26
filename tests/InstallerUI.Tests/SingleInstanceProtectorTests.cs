/*
 * Checks that a second SingleInstanceProtector, created while the first is alive, logs a message
 * and quits its engine with 0, leaving the first engine untouched.
 */
using InstallerUI.Stubs;
using Xunit;

namespace InstallerUI.Tests
{
    public class SingleInstanceProtectorTests
    {
        [Fact]
        public void SecondInstanceLogsAndQuitsWhileTheFirstHoldsTheLock()
        {
            BurnEngine first = new();
            BurnEngine second = new();

            SingleInstanceProtector protector = new(first.CreateEngine());
            new SingleInstanceProtector(second.CreateEngine());
            // Release comes after the second construction so the first still holds the lock then.
            protector.Release();

            Assert.Null(first.ExitCode);
            Assert.Empty(first.LogLines);
            Assert.Equal(0, second.ExitCode);
            Assert.Contains("Another instance of this application is running. Run only one instance at a time.",
                second.LogLines);
        }
    }
}
