/*
 * Checks that install locking follows the version lock dates held in the overridden properties. A
 * version whose date has passed is locked, and one with a future date or no entry is not.
 * Replacing the layer takes effect at the next IsInstallLocked call.
 */
using System.Collections.Generic;
using TCG.Controller;
using Xunit;

namespace TCG.Tests.Foundation
{
    public class GameLockTests : GameTest
    {
        [Fact]
        public void VersionWhoseLockDateHasPassedIsLockedAndOneWithoutDateIsNot()
        {
            RootController.Create(BundledProperties);
            var gameLock = RootController.Instance.GameLockController;
            Assert.False(gameLock.IsInstallLocked());

            RootController.Instance.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string> { { "game.versionLockDates", "1.3.0@2017-01-01T00:00:00Z, 1.4.0@2999-01-01T00:00:00Z" } });

            // The date for 1.3.0 is in the past, so it is locked, while the date for 1.4.0 lies
            // ahead.
            Assert.True(gameLock.IsInstallLocked("1.3.0"));
            Assert.False(gameLock.IsInstallLocked("1.4.0"));
            Assert.False(gameLock.IsInstallLocked());

            // A version taken off the lock list is free again, though it was locked before.
            RootController.Instance.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string>());
            Assert.False(gameLock.IsInstallLocked("1.3.0"));
        }
    }
}
