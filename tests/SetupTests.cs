/*
 * Exercises MainForm's Setup tab through the Ui helper: generating and burning a master ISO,
 * scanning a disc drive, spending tokens, the two-step wizard and the info buttons. Disc scans go
 * through ScanDisc, which bind-mounts a temp folder at /E:, seeds a Guest account with a token
 * count before the form is built, selects that drive and clicks scan with the queued dialog
 * answers. Each test builds its own Ui, which wipes the shared data folder, so the tests rely on
 * running one at a time and on disposing the Ui to stop its dialog timer.
 */
namespace ArcadeBoxArchive.Tests
{
    public class SetupTests
    {
        /// <summary>A disc drive here is a folder bind-mounted at /E: (the README's way), listed as "/E: [/E:]".</summary>
        private static void InsertDisc()
        {
            // Returns early if an earlier test already mounted the drive, so repeated calls do not
            // mount it again.
            if (DriveInfo.GetDrives().Any(d => d.Name == "/E:")) return;
            Directory.CreateDirectory(Ui.Temp + "disc");
            // Shells out to create /E: and bind the temp disc folder onto it; WaitForExit makes
            // sure the mount has finished before DriveInfo is read again.
            using var mount = System.Diagnostics.Process.Start("/bin/sh", $"-c \"mkdir -p /E: && mount --bind '{Ui.Temp}disc' /E:\"");
            mount.WaitForExit();
            // Fails here, rather than later at the drive combo, if the mount did not take effect.
            Assert.Contains(DriveInfo.GetDrives(), d => d.Name == "/E:");
        }

        /// <summary>
        /// Opens a fresh form whose Guest account holds the given number of tokens, picks the /E:
        /// drive and scans it, feeding the answers to the dialogs the scan opens; for example
        /// ScanDisc(2, Yes) accepts the token prompt and leaves one token.
        /// </summary>
        private static Ui ScanDisc(int tokens, params object[] answers)
        {
            InsertDisc();
            // The seeding callback runs after the data folder is wiped and recreated but before
            // MainForm is built, so the form reads this token file when it starts.
            var ui = new Ui(data =>
            {
                Directory.CreateDirectory(Ui.Account("Guest"));
                File.WriteAllText(Ui.Account("Guest") + "tokens.dat", tokens.ToString());
            });
            try
            {
                ui.Click("btnTabSetup");
                ComboBox drives = ui.Get<ComboBox>("cmbDriveSelector");
                // Single picks the one combo entry for the mounted drive and throws if it is
                // missing or listed twice.
                drives.SelectedItem = drives.Items.Cast<string>().Single(d => d.StartsWith("/E:"));
                ui.Click("btnScanDrive", answers);
                return ui;
            }
            catch
            {
                // Disposes the form and stops the answer timer before rethrowing, since the
                // caller's using never receives this Ui.
                ui.Dispose();
                throw;
            }
        }

        [Fact]
        public void GenerateIsoExtractsTheMasterTemplateAndRemembersTheFolder()
        {
            using var ui = new Ui();
            // Removes any earlier output so the run starts without a master.iso.
            File.Delete(Ui.Temp + "master.iso");
            // The path is typed into the save dialog's file name box, and OK answers the message
            // box that follows.
            ui.Click("btnGenerateISO", Ui.Temp + "master.iso", DialogResult.OK);

            string template = Ui.DataFolder + "MasterTemplate/";
            Assert.Contains("steam://rungameid/", File.ReadAllText(template + "Launcher.hta"));
            Assert.True(File.Exists(template + "verification.txt"));
            // The remembered folder is stored without a trailing slash, so the temp path is
            // trimmed before comparing.
            Assert.Equal(Ui.Temp.TrimEnd('/'), File.ReadAllText(Ui.DataFolder + "last_iso_dir.dat"));
            // The test expects the last dialog to be the ISO creation error while the template
            // files and the remembered folder are still written.
            Assert.Contains("ISO Creation Error", ui.Dialogs.Last());
        }

        [Fact]
        public void BurnPanelListsBurnersAndChecksTheIsoAndTheBurner()
        {
            using var ui = new Ui();
            ui.Click("btnTabSetup");
            ui.Click("btnShowBurnUi");
            Assert.True(ui.Shown("pnlBurnerControls"));
            // The test expects no burner to be listed, so the burn drive combo stays empty.
            Assert.Empty(ui.Get<ComboBox>("cmbBurnDriveSelector").Items);

            // With no ISO path filled in, burning is refused first with the master ISO message.
            ui.Click("btnBurnIsoToDisc", DialogResult.OK);
            Assert.Contains("valid ArcadeBox Master ISO", ui.Dialogs.Last());

            // Once a file exists at the path, the next refusal concerns the physical burner
            // instead.
            File.WriteAllText(Ui.Temp + "master.iso", "iso");
            ui.Get<TextBox>("txtBurnIsoPath").Text = Ui.Temp + "master.iso";
            ui.Click("btnBurnIsoToDisc", DialogResult.OK);
            Assert.Contains("physical disc burner", ui.Dialogs.Last());
        }

        [Fact]
        public void ScanningANewDiscWithNoTokensOpensTheTokensTab()
        {
            // Yes accepts the token prompt and OK closes the insufficient-tokens box, after which
            // the form switches to the Tokens tab.
            using var ui = ScanDisc(0, DialogResult.Yes, DialogResult.OK);
            Assert.Contains("Insufficient Tokens", ui.Dialogs.Last());
            Assert.True(ui.Shown("pnlTabTokens"));
            // No profile folder is created under the account.
            Assert.Empty(Directory.GetDirectories(Ui.Account("Guest")));
        }

        [Fact]
        public void NewDiscSpendsATokenAndTheWizardSavesItToTheLibrary()
        {
            using var ui = ScanDisc(2, DialogResult.Yes);
            // activeDiscID is read by reflection; the scan sets it to eight uppercase hex digits.
            string disc = ui.Get<string>("activeDiscID");
            Assert.Matches("^[0-9A-F]{8}$", disc);
            // Two seeded tokens minus the one spent leave 1, shown both in the header label and in
            // tokens.dat.
            Assert.Equal("Tokens: 1", ui.Text("lblHeaderTokens"));
            Assert.Equal("1", File.ReadAllText(Ui.Account("Guest") + "tokens.dat"));
            Assert.True(ui.Shown("pnlWizardStep1"));

            ui.Get<TextBox>("txtWizardTitle").Text = "Portal";
            // A title without a Steam ID fails validation and keeps the wizard on step 1.
            ui.Click("btnWizardStep1Next", DialogResult.OK);
            Assert.Contains("Validation Error", ui.Dialogs.Last());
            Assert.True(ui.Shown("pnlWizardStep1"));

            ui.Get<TextBox>("txtWizardSteamID").Text = "400";
            ui.Click("btnWizardStep1Next");
            Assert.True(ui.Shown("pnlWizardStep2"));
            // Picture writes solid-colour PNGs into Temp to serve as icon and background sources.
            ui.Get<TextBox>("txtIconPath").Text = Ui.Picture("icon.png", Color.Blue);
            ui.Get<TextBox>("txtImagePath").Text = Ui.Picture("art.png", Color.Green);
            ui.Click("btnWizardFinish", DialogResult.OK);

            Assert.Contains("Setup Complete", ui.Dialogs.Last());
            // The profile is saved twice, under the account's Profiles and under the data folder's
            // ActiveProfiles, with the same files in each.
            foreach (string dir in new[] { Ui.Account("Guest") + "Profiles/Disc_" + disc + "/", Ui.DataFolder + "ActiveProfiles/Disc_" + disc + "/" })
            {
                Assert.Equal("Portal", File.ReadAllText(dir + "game_title.txt"));
                Assert.Equal("400", File.ReadAllText(dir + "steam_id.txt"));
                Assert.True(File.Exists(dir + "icon.ico") && File.Exists(dir + "custom_bg.jpg"));
            }
            Assert.True(ui.Shown("pnlTabLibrary"));
            Assert.Single(ui.Get<FlowLayoutPanel>("flpLibraryGrid").Controls);

            ui.Click("btnTabSetup");
            ComboBox drives = ui.Get<ComboBox>("cmbDriveSelector");
            drives.SelectedItem = drives.Items.Cast<string>().Single(d => d.StartsWith("/E:"));
            // Scanning the same disc again finds it in the library and opens the edit modal on it
            // without spending a token, so the count stays at 1.
            ui.Click("btnScanDrive", DialogResult.OK);
            Assert.Contains("already in your library", ui.Dialogs.Last());
            Assert.True(ui.Shown("pnlEditModal"));
            Assert.Equal("Portal", ui.Text("txtEditTitle"));
            Assert.Equal("Tokens: 1", ui.Text("lblHeaderTokens"));
        }

        [Fact]
        public void DecliningTheTokenSpendsNothing()
        {
            // No declines the spend, so no token is taken, the wizard stays hidden and no profile
            // folder is written.
            using var ui = ScanDisc(1, DialogResult.No);
            Assert.Equal("Tokens: 1", ui.Text("lblHeaderTokens"));
            Assert.False(ui.Shown("pnlWizardStep1"));
            Assert.False(Directory.Exists(Ui.Account("Guest") + "Profiles"));
        }

        [Fact]
        public void EveryInfoButtonExplainsItsStepOrField()
        {
            using var ui = new Ui();
            // Info buttons are GlassButtons captioned i, found anywhere in the form's control
            // tree; the test requires exactly eleven.
            var buttons = Ui.All(ui.Form).OfType<GlassButton>().Where(b => b.Text == "i").ToList();
            Assert.Equal(11, buttons.Count);
            foreach (GlassButton button in buttons) ui.Click(button, DialogResult.OK);
            // Each click must open exactly one dialog, no two dialogs may share text, and the
            // length check rules out near-empty explanations.
            Assert.Equal(buttons.Count, ui.Dialogs.Count);
            Assert.Equal(buttons.Count, ui.Dialogs.Distinct().Count());
            Assert.All(ui.Dialogs, d => Assert.True(d.Length > 40));
        }
    }
}
