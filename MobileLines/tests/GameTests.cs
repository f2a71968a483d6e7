/*
 * Tests that starting the game fails its licence check and that Settings survive a save and
 * reload.
 */
using System.ComponentModel;
using System.IO;
using Xunit;

namespace MobileLines.Tests
{
    public class GameTests
    {
        /// <summary>
        /// MainForm's assembly folder, the same folder Settings reads and writes.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Module.FullyQualifiedName);

        [Fact]
        public void StartEndsInLicenceRefusal()
        {
            // The game's key is a placeholder, so its licence check refuses here, as it should.
            LicenseException oRefusal = Assert.Throws<LicenseException>(() => new MainForm());
            Assert.Equal("License file doesn't exist: " + Path.Combine(Folder, "License", "MobileLines.lic"), oRefusal.Message);
        }

        [Fact]
        public void SettingsReadBackWhatWasSaved()
        {
            string sFile = Path.Combine(Folder, "Settings.xml");
            // Removing the file first makes the constructor fall back to both settings being on.
            File.Delete(sFile);
            Settings oSettings = new Settings();
            Assert.True(oSettings.AllowSound);
            Assert.True(oSettings.ShowTip);

            oSettings.AllowSound = false;
            oSettings.Save();
            Settings oRead = new Settings();
            Assert.False(oRead.AllowSound);
            // ShowTip stays on because Save writes both attributes, not just the changed one.
            Assert.True(oRead.ShowTip);
            File.Delete(sFile);
        }
    }
}
