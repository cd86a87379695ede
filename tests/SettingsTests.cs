/*
 * Covers settings and profile actions of MainForm through the Ui harness: storing an avatar and
 * exporting the vault, wiping the library, and language and automation settings surviving a
 * restart. It also checks that a device-change message caches a disc's profile. Tests seed the
 * data folder before start, act on named controls and check the files written to the account and
 * data folders.
 */
using System.IO.Compression;
using System.Text;

namespace ArcadeBoxArchive.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AvatarIsStoredAsTheAccountsPictureAndTheVaultBackupHoldsTheAccount()
        {
            using var ui = new Ui(data => Ui.Disc("Guest", "0000AAAA", "Portal"));
            ui.Click("picUserAvatar");
            ui.Click("btnChangeAvatar", Ui.Picture("me.png", Color.Orange));
            // FF D8 shows the PNG avatar was stored re-encoded as JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Ui.Account("Guest") + "avatar.jpg").Take(2));
            Assert.NotNull(ui.Get<PictureBox>("picUserAvatar").Image);

            string vault = Ui.Temp + "backup.obv";
            File.Delete(vault);
            ui.Click("btnExportVault", vault, DialogResult.OK);
            Assert.Contains("Backup Complete", ui.Dialogs.Last());
            // The .obv vault is Base64 text of a ZIP archive. Entry names are compared with
            // backslashes turned into slashes.
            using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(File.ReadAllText(vault))));
            Assert.Contains(zip.Entries, e => e.FullName.Replace('\\', '/') == "Profiles/Disc_0000AAAA/game_title.txt");
        }

        [Fact]
        public void ClearingTheLibraryDeletesEveryProfileAndReturnsItsTokens()
        {
            using var ui = new Ui(data =>
            {
                // The 1048576-byte video is exactly 1024 × 1024, which shows as 1.00 MB; the other
                // small files round away.
                File.WriteAllBytes(Ui.Disc("Guest", "0000AAAA", "Portal") + "custom_video.mp4", new byte[1048576]);
                Ui.Disc("Guest", "0000BBBB", "Half-Life");
                Directory.CreateDirectory(data + "ActiveProfiles/Disc_0000AAAA");
                File.WriteAllText(Ui.Account("Guest") + "tokens.dat", "1");
            });
            ui.Click("btnTabSettings");
            Assert.Equal("Total Local Storage Used by Library: 1.00 MB", ui.Text("lblStorageUsage"));

            ui.Click("btnWipeEntireLibrary", DialogResult.No);
            Assert.Equal(2, Directory.GetDirectories(Ui.Account("Guest") + "Profiles").Length);

            // The wipe returns one token per disc, 1 + 2 = 3, and deletes both Profiles and
            // ActiveProfiles.
            ui.Click("btnWipeEntireLibrary", DialogResult.Yes);
            Assert.False(Directory.Exists(Ui.Account("Guest") + "Profiles"));
            Assert.False(Directory.Exists(Ui.DataFolder + "ActiveProfiles"));
            Assert.Equal("Tokens: 3", ui.Text("lblHeaderTokens"));
            Assert.Equal("3", File.ReadAllText(Ui.Account("Guest") + "tokens.dat"));
            Assert.Equal("Total Local Storage Used by Library: 0.00 MB", ui.Text("lblStorageUsage"));
        }

        [Fact]
        public void LanguageAndAutomationSettingsRelabelAndAreReadBackAtStart()
        {
            using (var ui = new Ui())
            {
                // Index 2 selects Russian, which relabels the form at once and writes ru to
                // language.dat.
                ui.Get<ComboBox>("cmbProfileLanguage").SelectedIndex = 2;
                Assert.Equal("Библиотека", ui.Text("btnTabLibrary"));
                Assert.Equal("Сбросить игру", ui.Text("btnResetEditGame"));
                Assert.Equal("ru", File.ReadAllText(Ui.Account("Guest") + "language.dat"));

                ui.Get<CheckBox>("chkScenarioA").Checked = false;
                ui.Click("btnDeployTaskScript", DialogResult.OK);
                Assert.Contains("Automation settings saved", ui.Dialogs.Last());
            }

            // keepData reuses the same data folder, so the new form should read back Russian and
            // scenario A still unchecked.
            using var restarted = new Ui(keepData: true);
            Assert.Equal("Библиотека", restarted.Text("btnTabLibrary"));
            Assert.False(restarted.Get<CheckBox>("chkScenarioA").Checked);
            Assert.True(restarted.Get<CheckBox>("chkScenarioB").Checked);
            MainForm.LanguageDictionary.CurrentLanguage = "en";
        }

        [Fact]
        public void DriveWatchCachesTheProfileOfAnArcadeBoxDiscOnADeviceChange()
        {
            using var ui = new Ui(data =>
            {
                Directory.CreateDirectory(data + "DefaultProfile");
                File.Copy(Ui.Picture("default.png", Color.Gray), data + "DefaultProfile/default_bg.png");
            });
            try
            {
                // Files are written at the filesystem root, so this test needs write access there.
                // A Launcher.hta with other content should not count as an ArcadeBox disc.
                File.WriteAllText("/Launcher.hta", "another launcher");
                File.WriteAllText("/verification.txt", "");
                // These are the arguments for GetVolumeInformation called on the root. Call writes
                // the out values back into the array, and index 3 holds the serial. The cache
                // folder uses its 8-digit uppercase hex form, so serial 0x1A2B gives
                // Disc_00001A2B.
                object[] volume = { "/", new StringBuilder(256), 256, 0u, 0u, 0u, new StringBuilder(256), 256 };
                Assert.True((bool)ui.Call("GetVolumeInformation", volume)!);
                string active = Ui.DataFolder + "ActiveProfiles/Disc_" + ((uint)volume[3]).ToString("X8") + "/";

                // 0x0219 is the Windows WM_DEVICECHANGE message.
                ui.SendMessage(0x0219);
                Assert.False(Directory.Exists(active));

                // Copying the embedded Launcher.hta makes the root match. The cached profile then
                // takes the default background, re-encoded as JPEG.
                using (Stream launcher = typeof(MainForm).Assembly.GetManifestResourceStream("Launcher.hta")!)
                using (FileStream file = File.Create("/Launcher.hta")) launcher.CopyTo(file);
                ui.SendMessage(0x0219);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(active + "custom_bg.jpg").Take(2));

                // Once the account holds a profile for that serial, the next device change caches
                // it instead, so the default art is gone.
                Ui.Disc("Guest", ((uint)volume[3]).ToString("X8"), "Portal");
                ui.SendMessage(0x0219);
                Assert.Equal("Portal", File.ReadAllText(active + "game_title.txt"));
                Assert.False(File.Exists(active + "custom_bg.jpg"));
            }
            finally
            {
                // The root files are removed even if an assertion fails.
                File.Delete("/Launcher.hta");
                File.Delete("/verification.txt");
            }
        }
    }
}
