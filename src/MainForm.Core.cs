using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        private System.ComponentModel.IContainer? components = null;
        private NotifyIcon notifyIcon = null!;

        private GlassPanel pnlHeaderBar = null!, pnlTabLibrary = null!, pnlEditModal = null!, pnlTabSetup = null!, pnlBurnerControls = null!;
        private GlassPanel pnlWizardStep1 = null!, pnlWizardStep2 = null!, pnlTabTokens = null!, pnlTabProfile = null!, pnlTabSettings = null!;
        private PictureBox picHeaderLogo = null!, picUserAvatar = null!, picEditIconPreview = null!, picEditArtPreview = null!, picTokenDisplayArt = null!;
        private Label lblHeaderTitle = null!, lblHeaderUser = null!, lblHeaderTokens = null!, lblEditVideoStatus = null!, lblTokenCountLarge = null!, lblStorageUsage = null!;
        private GlassButton btnTabLibrary = null!, btnTabSetup = null!, btnTabTokens = null!, btnTabSettings = null!;
        private GlassButton btnSaveEdit = null!, btnCloseEdit = null!, btnResetEditGame = null!;
        private GlassButton btnInfoStep1 = null!, btnInfoStep2 = null!, btnInfoStep3 = null!, btnGenerateISO = null!, btnShowBurnUi = null!;
        private GlassButton btnBrowseBurnIso = null!, btnRefreshBurners = null!, btnBurnIsoToDisc = null!, btnRefreshDrives = null!, btnScanDrive = null!;
        private GlassButton btnWizardStep1Next = null!, btnWizardFinish = null!, btnRefreshVault = null!, btnBuyTokens = null!;
        private GlassButton btnChangeAvatar = null!, btnSwitchAccount = null!, btnExportVault = null!, btnAboutLegal = null!;
        private GlassButton btnWipeEntireLibrary = null!, btnInfoScenarioA = null!, btnInfoScenarioB = null!, btnDeployTaskScript = null!;
        private TextBox txtSearchLibrary = null!, txtEditTitle = null!, txtEditSteamID = null!, txtEditIconPath = null!, txtEditImagePath = null!, txtEditVideoPath = null!;
        private TextBox txtBurnIsoPath = null!, txtWizardTitle = null!, txtWizardSteamID = null!, txtIconPath = null!, txtImagePath = null!, txtVideoPath = null!;
        private FlowLayoutPanel flpLibraryGrid = null!;
        private ComboBox cmbDriveSelector = null!, cmbBurnDriveSelector = null!, cmbProfileLanguage = null!;
        private CheckBox chkScenarioA = null!, chkScenarioB = null!;

        private string baseDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ArcadeBox Archive\\";
        private string currentAccount = "Guest";
        private string activeTargetDrive = "";
        private string activeDiscID = "";
        private string editingDiscID = "";
        private int userTokenCount = 0;

        private static readonly string[] LanguageCodes = { "en", "zh", "ru", "es" };

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetVolumeInformation(string lpRootPathName, StringBuilder lpVolumeNameBuffer, int nVolumeNameSize, ref uint lpVolumeSerialNumber, out uint lpMaximumComponentLength, out uint lpFileSystemFlags, StringBuilder lpFileSystemNameBuffer, int nFileSystemNameSize);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, StringBuilder lpszVolumeName, uint cchBufferLength);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern void SHChangeNotify(uint wEventId, uint uFlags, string dwItem1, string dwItem2);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        private string AccountFolder => baseDataFolder + "Accounts\\" + currentAccount + "\\";
        private string AccountProfilesFolder => AccountFolder + "Profiles\\";

        public MainForm()
        {
            if (singleInstanceMutex == null)
            {
                singleInstanceMutex = new Mutex(true, "ArcadeBoxArchive_SingleInstance", out bool createdNew);
                if (!createdNew)
                {
                    PostMessage((IntPtr)0xffff, WM_SHOW_SETUP_TAB, IntPtr.Zero, IntPtr.Zero);
                    Environment.Exit(0);
                }
            }

            InitializeComponent();

            string? supabaseUrl = Environment.GetEnvironmentVariable("SUPABASE_URL");
            if (!string.IsNullOrEmpty(supabaseUrl)) SupabaseService.SupabaseUrl = supabaseUrl;

            Directory.CreateDirectory(baseDataFolder);
            string lastAccountFile = baseDataFolder + "last_account.dat";
            LoadAccount(File.Exists(lastAccountFile) ? File.ReadAllText(lastAccountFile).Trim() : "Guest");

            string automationFile = baseDataFolder + "automation.dat";
            if (File.Exists(automationFile))
            {
                string[] flags = File.ReadAllLines(automationFile);
                chkScenarioA.Checked = flags.Length > 0 && flags[0].Trim() == bool.TrueString;
                chkScenarioB.Checked = flags.Length > 1 && flags[1].Trim() == bool.TrueString;
            }

            notifyIcon.Icon = SystemIcons.Application;
            SwitchTab("LIBRARY");
            StartFloppyDriveMonitor();
            AutoApplyExplorerCustomizationsForMountedDrives();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SHOW_SETUP_TAB)
            {
                ShowAndActivate();
                SwitchTab("SETUP");
            }
            else if (m.Msg == 0x0219)
            {
                AutoApplyExplorerCustomizationsForMountedDrives();
            }
            base.WndProc(ref m);
        }

        private void ShowAndActivate()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        // ==========================================
        // NAVIGATION AND HEADER
        // ==========================================
        private void SwitchTab(string tab)
        {
            pnlTabLibrary.Visible = tab == "LIBRARY";
            pnlTabSetup.Visible = tab == "SETUP";
            pnlTabTokens.Visible = tab == "TOKENS";
            pnlTabSettings.Visible = tab == "SETTINGS";
            pnlTabProfile.Visible = tab == "PROFILE";

            Color active = Color.FromArgb(45, 92, 230);
            btnTabLibrary.NormalColor = active;
            btnTabSetup.NormalColor = tab == "SETUP" ? active : Color.FromArgb(83, 41, 163);
            btnTabTokens.NormalColor = tab == "TOKENS" ? active : Color.FromArgb(83, 41, 163);
            btnTabSettings.NormalColor = tab == "SETTINGS" ? active : Color.FromArgb(35, 28, 65);

            if (tab == "LIBRARY") RefreshLibraryGrid();
            if (tab == "SETUP") PopulateDriveList();
            if (tab == "SETTINGS") UpdateStorageUsageIndicator();
        }

        private void btnTabLibrary_Click(object sender, EventArgs e) => SwitchTab("LIBRARY");
        private void btnTabSetup_Click(object sender, EventArgs e) => SwitchTab("SETUP");
        private void btnTabTokens_Click(object sender, EventArgs e) => SwitchTab("TOKENS");
        private void btnTabSettings_Click(object sender, EventArgs e) => SwitchTab("SETTINGS");
        private void picUserAvatar_Click(object sender, EventArgs e) => SwitchTab("PROFILE");
        private void notifyIcon_DoubleClick(object sender, EventArgs e) => ShowAndActivate();

        private void UpdateUserHeaderUI()
        {
            lblHeaderUser.Text = currentAccount;
            lblHeaderTokens.Text = "Tokens: " + userTokenCount;
            lblTokenCountLarge.Text = userTokenCount.ToString();
            picUserAvatar.Image?.Dispose();
            picUserAvatar.Image = File.Exists(AccountFolder + "avatar.jpg") ? LoadImageUnlocked(AccountFolder + "avatar.jpg") : null;
        }

        private void SaveUserTokenCount()
        {
            Directory.CreateDirectory(AccountFolder);
            File.WriteAllText(AccountFolder + "tokens.dat", userTokenCount.ToString());
        }

        private void LoadAccount(string account)
        {
            currentAccount = account;
            Directory.CreateDirectory(AccountFolder);
            File.WriteAllText(baseDataFolder + "last_account.dat", account);

            string tokensFile = AccountFolder + "tokens.dat";
            userTokenCount = File.Exists(tokensFile) && int.TryParse(File.ReadAllText(tokensFile).Trim(), out int tokens) ? tokens : 0;

            string languageFile = AccountFolder + "language.dat";
            ApplyLanguage(File.Exists(languageFile) ? File.ReadAllText(languageFile).Trim() : "en");

            UpdateUserHeaderUI();
            RefreshLibraryGrid();
        }

        private void ApplyLanguage(string code)
        {
            // Selecting the entry runs cmbProfileLanguage_SelectedIndexChanged, which relabels and saves it
            cmbProfileLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(LanguageCodes, code));
        }

        private int CountLibraryDiscs()
        {
            return Directory.Exists(AccountProfilesFolder) ? Directory.GetDirectories(AccountProfilesFolder).Length : 0;
        }

        // ==========================================
        // LIBRARY EDITOR
        // ==========================================
        private void OpenGameEditorInLibrary(string discID)
        {
            SwitchTab("LIBRARY");
            editingDiscID = discID;
            string profileDir = AccountProfilesFolder + "Disc_" + discID + "\\";

            txtEditTitle.Text = File.Exists(profileDir + "game_title.txt") ? File.ReadAllText(profileDir + "game_title.txt").Trim() : "";
            txtEditSteamID.Text = File.Exists(profileDir + "steam_id.txt") ? File.ReadAllText(profileDir + "steam_id.txt").Trim() : "";

            picEditIconPreview.Image?.Dispose();
            try { picEditIconPreview.Image = File.Exists(profileDir + "icon.ico") ? LoadImageUnlocked(profileDir + "icon.ico") : null; } catch { picEditIconPreview.Image = null; }
            picEditArtPreview.Image?.Dispose();
            picEditArtPreview.Image = File.Exists(profileDir + "custom_bg.jpg") ? LoadImageUnlocked(profileDir + "custom_bg.jpg") : null;

            bool hasVideo = File.Exists(profileDir + "custom_video.mp4");
            lblEditVideoStatus.Text = hasVideo ? "Custom Video Assigned" : "No video selected (Optional)";
            lblEditVideoStatus.ForeColor = hasVideo ? Color.FromArgb(34, 197, 94) : Color.FromArgb(195, 199, 229);

            txtEditIconPath.Clear();
            txtEditImagePath.Clear();
            txtEditVideoPath.Clear();

            pnlEditModal.Visible = true;
            pnlEditModal.BringToFront();
        }

        private void btnSaveEdit_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtEditTitle.Text) || string.IsNullOrWhiteSpace(txtEditSteamID.Text))
            {
                ArcadeBoxDialog.Show("Please fill out both the Game Title and Steam Application ID.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string accountProfileDir = AccountProfilesFolder + "Disc_" + editingDiscID + "\\";
            string activeProfileDir = baseDataFolder + "ActiveProfiles\\Disc_" + editingDiscID + "\\";
            Directory.CreateDirectory(activeProfileDir);

            foreach (string profileDir in new[] { accountProfileDir, activeProfileDir })
            {
                File.WriteAllText(profileDir + "game_title.txt", txtEditTitle.Text.Trim());
                File.WriteAllText(profileDir + "steam_id.txt", txtEditSteamID.Text.Trim());
                if (File.Exists(txtEditIconPath.Text)) ConvertImageToIcon(txtEditIconPath.Text, profileDir + "icon.ico");
                if (File.Exists(txtEditImagePath.Text)) SaveAsCleanJpeg(txtEditImagePath.Text, profileDir + "custom_bg.jpg");
                if (File.Exists(txtEditVideoPath.Text)) SafeCopyFile(txtEditVideoPath.Text, profileDir + "custom_video.mp4");
            }

            pnlEditModal.Visible = false;
            RefreshLibraryGrid();
        }

        private void btnCloseEdit_Click(object sender, EventArgs e)
        {
            pnlEditModal.Visible = false;
        }

        private void ResetSingleGameProfile(string discID, string gameName)
        {
            DialogResult res = ArcadeBoxDialog.Show($"Reset \"{gameName}\" [VOLSER: {discID}]?\n\nIts profile is removed from your library and 1 Token is returned to your vault.", "Confirm Game Reset", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res != DialogResult.Yes) return;

            string accountProfileDir = AccountProfilesFolder + "Disc_" + discID + "\\";
            string activeProfileDir = baseDataFolder + "ActiveProfiles\\Disc_" + discID + "\\";
            if (Directory.Exists(accountProfileDir)) Directory.Delete(accountProfileDir, true);
            if (Directory.Exists(activeProfileDir)) Directory.Delete(activeProfileDir, true);

            userTokenCount++;
            SaveUserTokenCount();
            UpdateUserHeaderUI();
            RefreshLibraryGrid();
            UpdateStorageUsageIndicator();
        }

        // ==========================================
        // MEDIA AND FILE HELPERS
        // ==========================================
        private static Image LoadImageUnlocked(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        private void ConvertImageToIcon(string sourcePath, string destPath)
        {
            using (Image source = LoadImageUnlocked(sourcePath))
            using (Bitmap bitmap = new Bitmap(256, 256))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(source, 0, 0, 256, 256);
                }
                bitmap.Save(png, ImageFormat.Png);

                // ICONDIR header and one ICONDIRENTRY (0 = 256 px), followed by the PNG image
                using (BinaryWriter writer = new BinaryWriter(File.Create(destPath)))
                {
                    writer.Write((short)0);
                    writer.Write((short)1);
                    writer.Write((short)1);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    writer.Write((int)png.Length);
                    writer.Write(6 + 16);
                    writer.Write(png.ToArray());
                }
            }
        }

        private void SaveAsCleanJpeg(string sourcePath, string destPath)
        {
            // A fresh bitmap carries none of the source's metadata, and the source file is closed before writing
            using (Image clean = LoadImageUnlocked(sourcePath))
            using (FileStream dest = File.Create(destPath))
            {
                clean.Save(dest, ImageFormat.Jpeg);
            }
        }

        private void SafeCopyFile(string sourcePath, string destPath)
        {
            if (string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(destPath), StringComparison.OrdinalIgnoreCase)) return;
            File.Copy(sourcePath, destPath, true);
        }

        private void CopyDirectoryRecursively(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(sourceDir))
                CopyDirectoryRecursively(dir, Path.Combine(destDir, Path.GetFileName(dir)));
        }

        private string GetDefaultBgPath()
        {
            string defaultProfileDir = baseDataFolder + "DefaultProfile\\";
            foreach (string name in new[] { "default_bg.jpg", "default_bg.png" })
            {
                if (File.Exists(defaultProfileDir + name)) return defaultProfileDir + name;
            }
            return "";
        }

        // ==========================================
        // SET UP: MASTER TEMPLATE, DRIVES AND STAND-IN ISO
        // ==========================================
        private void ExtractMasterTemplateResources()
        {
            string templateDir = baseDataFolder + "MasterTemplate\\";
            Directory.CreateDirectory(templateDir);
            foreach (string name in new[] { "Launcher.hta", "verification.txt" })
            {
                using (Stream resource = typeof(MainForm).Assembly.GetManifestResourceStream(name)!)
                using (FileStream file = File.Create(templateDir + name))
                {
                    resource.CopyTo(file);
                }
            }
        }

        // Only the launcher this program ships is registered as a drive's command, never another script on the media
        private static bool IsMasterLauncher(string path)
        {
            try
            {
                using (Stream resource = typeof(MainForm).Assembly.GetManifestResourceStream("Launcher.hta")!)
                using (MemoryStream master = new MemoryStream())
                {
                    resource.CopyTo(master);
                    return File.ReadAllBytes(path).SequenceEqual(master.ToArray());
                }
            }
            catch { return false; }
        }

        private void PopulateDriveList()
        {
            cmbDriveSelector.Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.IsReady && (drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Fixed))
                    {
                        cmbDriveSelector.Items.Add(drive.Name + " [" + drive.VolumeLabel + "]");
                    }
                }
                catch { }
            }
            if (cmbDriveSelector.Items.Count > 0)
            {
                cmbDriveSelector.SelectedIndex = 0;
            }
        }

        private void MountStandInIsoSilent()
        {
            try
            {
                string isoPath = baseDataFolder + "StandIn.iso";
                if (!File.Exists(isoPath))
                {
                    ExtractMasterTemplateResources();
                    IsoCreator.CreateIso(baseDataFolder + "MasterTemplate\\", isoPath, "ArcadeBox");
                }
                RunHiddenPowerShell("Mount-DiskImage -ImagePath '" + EscapePowerShellSingleQuoted(isoPath) + "' -StorageType ISO -ErrorAction SilentlyContinue");
                isStandInMounted = true;
            }
            catch { }
        }

        private void DismountStandInIsoSilent()
        {
            try
            {
                RunHiddenPowerShell("Dismount-DiskImage -ImagePath '" + EscapePowerShellSingleQuoted(baseDataFolder + "StandIn.iso") + "' -ErrorAction SilentlyContinue");
                isStandInMounted = false;
            }
            catch { }
        }

        private static void RunHiddenPowerShell(string psCommand)
        {
            string encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(psCommand));
            var ps = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -ExecutionPolicy Bypass -WindowStyle Hidden -EncodedCommand " + encodedCommand)
            {
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            using var proc = Process.Start(ps);
            proc?.WaitForExit(5000);
        }

        // ==========================================
        // TOKENS AND ACCOUNT
        // ==========================================
        private async void btnRefreshVault_Click(object sender, EventArgs e)
        {
            int totalTokens = await SupabaseService.GetTotalTokensFromCloudAsync(currentAccount);
            if (totalTokens == -1)
            {
                ArcadeBoxDialog.Show("The cloud token vault could not be reached. Please check your connection and try again.", "Vault Unreachable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            userTokenCount = totalTokens - CountLibraryDiscs();
            SaveUserTokenCount();
            UpdateUserHeaderUI();
        }

        private void btnBuyTokens_Click(object sender, EventArgs e)
        {
            string url = SupabaseService.SupabaseUrl + "/purchase?email=" + Uri.EscapeDataString(currentAccount);
            try
            {
                // Mono cannot shell-execute a URL, so there the address goes to xdg-open, the desktop's default browser
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", "\"" + url + "\"") : new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ArcadeBoxDialog.Show("Unable to open your web browser: " + ex.Message + "\n\n" + url, "Browser Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private async void btnSwitchAccount_Click(object sender, EventArgs e)
        {
            LoadAccount("Guest");

            string email = PromptDialogInput("Sign In", "Account email (leave empty to stay signed out):");
            if (string.IsNullOrEmpty(email)) return;
            string password = PromptDialogInput("Password", "Password for " + email + ":");

            SupabaseUserProfile? profile = await SupabaseService.GetProfileByEmailAsync(email);
            if (profile != null)
            {
                if (!await SupabaseService.VerifyPasswordWithSupabaseAuthAsync(email, password))
                {
                    ArcadeBoxDialog.Show("The password is incorrect for " + email + ".", "Sign In Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            else
            {
                if (ArcadeBoxDialog.Show("No account exists for " + email + ".\n\nWould you like to create one?", "Create Account", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                string username = PromptDialogInput("Create Account", "Choose a username:");
                bool registered = await SupabaseService.RegisterProfileAsync(Guid.NewGuid().ToString(), username, email, HardwareFingerprint.GetMacAddress(), password, lang: LanguageDictionary.CurrentLanguage);
                profile = registered ? await SupabaseService.GetProfileByEmailAsync(email) : null;
                if (profile == null)
                {
                    ArcadeBoxDialog.Show("The account could not be created. Please try again later.", "Registration Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            string mac = HardwareFingerprint.GetMacAddress();
            if (profile.mac_address != mac) await SupabaseService.UpdateMacAddressAsync(email, mac);

            LoadAccount(email);
            ApplyLanguage(profile.preferred_language);
            userTokenCount = profile.total_tokens - CountLibraryDiscs();
            SaveUserTokenCount();
            UpdateUserHeaderUI();
        }

        // ==========================================
        // PROFILE AND SETTINGS
        // ==========================================
        private void btnChangeAvatar_Click(object sender, EventArgs e)
        {
            using OpenFileDialog ofd = new OpenFileDialog { Filter = "Image Files|*.jpg;*.png", Title = "Select Profile Picture" };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                Directory.CreateDirectory(AccountFolder);
                SaveAsCleanJpeg(ofd.FileName, AccountFolder + "avatar.jpg");
                UpdateUserHeaderUI();
            }
        }

        private void btnExportVault_Click(object sender, EventArgs e)
        {
            using SaveFileDialog sfd = new SaveFileDialog { Title = "Backup Profile Vault", Filter = "ArcadeBox Vault (*.obv)|*.obv", FileName = "ArcadeBox_Vault.obv" };
            if (sfd.ShowDialog() != DialogResult.OK) return;
            try
            {
                string zipPath = Path.GetTempFileName();
                File.Delete(zipPath);
                ZipFile.CreateFromDirectory(AccountFolder, zipPath);
                string payload = Convert.ToBase64String(File.ReadAllBytes(zipPath));
                File.Delete(zipPath);
                File.WriteAllText(sfd.FileName, AesVaultSecurity.Encrypt(payload));
                ArcadeBoxDialog.Show("Profile vault backed up to:\n" + sfd.FileName, "Backup Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                ArcadeBoxDialog.Show("Vault Backup Error: " + ex.Message, "Backup Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UpdateStorageUsageIndicator()
        {
            long bytes = Directory.Exists(AccountProfilesFolder) ? Directory.GetFiles(AccountProfilesFolder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
            lblStorageUsage.Text = $"Total Local Storage Used by Library: {bytes / 1048576.0:0.00} MB";
        }

        private void btnWipeEntireLibrary_Click(object sender, EventArgs e)
        {
            DialogResult res = ArcadeBoxDialog.Show("Clear your entire library?\n\nEvery game profile is deleted and each spent Token is returned to your vault.", "Confirm Library Wipe", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (res != DialogResult.Yes) return;

            userTokenCount += CountLibraryDiscs();
            if (Directory.Exists(AccountProfilesFolder)) Directory.Delete(AccountProfilesFolder, true);
            if (Directory.Exists(baseDataFolder + "ActiveProfiles\\")) Directory.Delete(baseDataFolder + "ActiveProfiles\\", true);
            SaveUserTokenCount();
            ClearAllExplorerDriveCustomizations();

            RefreshLibraryGrid();
            UpdateUserHeaderUI();
            UpdateStorageUsageIndicator();
        }

        private void cmbProfileLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            LanguageDictionary.CurrentLanguage = LanguageCodes[Math.Max(0, cmbProfileLanguage.SelectedIndex)];

            var labelKeys = new Dictionary<Control, string>
            {
                { btnTabLibrary, "btn_library" }, { btnTabSetup, "btn_setup" }, { btnTabTokens, "btn_tokens" },
                { btnGenerateISO, "btn_generate_iso" }, { btnShowBurnUi, "btn_burn_disc" }, { btnScanDrive, "btn_scan_drive" },
                { btnRefreshDrives, "btn_refresh" }, { btnRefreshBurners, "btn_refresh" }, { btnChangeAvatar, "btn_change_avatar" },
                { btnExportVault, "btn_backup_vault" }, { btnSwitchAccount, "btn_switch_account" }, { btnBuyTokens, "btn_buy_tokens" },
                { btnRefreshVault, "btn_refresh_vault" }, { btnDeployTaskScript, "btn_apply_automation" }, { btnCloseEdit, "btn_cancel" },
                { btnSaveEdit, "btn_save_changes" }, { btnResetEditGame, "btn_reset_game" }
            };
            foreach (var pair in labelKeys) pair.Key.Text = LanguageDictionary.GetString(pair.Value);

            Directory.CreateDirectory(AccountFolder);
            File.WriteAllText(AccountFolder + "language.dat", LanguageDictionary.CurrentLanguage);
        }

        private void btnDeployTaskScript_Click(object sender, EventArgs e)
        {
            File.WriteAllLines(baseDataFolder + "automation.dat", new[] { chkScenarioA.Checked.ToString(), chkScenarioB.Checked.ToString() });
            ArcadeBoxDialog.Show("Automation settings saved.", "Settings Applied", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // ==========================================
        // INFO BUTTONS
        // ==========================================
        private void btnInfoStep1_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("Builds the ArcadeBox Master ISO: an image holding the disc launcher. Every disc you burn or mount from it can be set up as one game.", "Step 1: Master ISO");
        private void btnInfoStep2_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("Burns the Master ISO to a blank CD or DVD in a physical burner. You can also mount the ISO as a virtual drive instead.", "Step 2: Burn a Disc");
        private void btnInfoStep3_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("Pick the drive holding your ArcadeBox disc and scan it. A disc already in your library opens its editor; a new one can be set up for 1 Token.", "Step 3: Scan Drive");
        private void btnInfoTitle_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("The game's name. It is shown in the launcher and as the drive's label in File Explorer.", "Game Title");
        private void btnInfoSteamID_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("The game's Steam Application ID, the number in its Steam store address. The launcher's Play button starts that game.", "Steam Application ID");
        private void btnInfoIcon_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("An image turned into the drive's icon in File Explorer.", "Drive Icon");
        private void btnInfoImage_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("The background art shown behind the title in the disc launcher and on the game's Library card.", "Launcher Art");
        private void btnInfoVideo_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("An optional MP4 video that plays when the disc launcher opens.", "Boot Video");
        private void btnInfoTokens_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("Setting up a new disc spends 1 Token. Resetting a game or clearing your library returns its Tokens to the vault.", "Tokens");
        private void btnInfoScenarioA_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("When a removable drive becomes ready, the first ISO image on it is mounted as a virtual drive.", "Scenario A");
        private void btnInfoScenarioB_Click(object sender, EventArgs e) => ArcadeBoxDialog.Show("When a removable drive becomes ready, the ArcadeBox launcher menu opens for it.", "Scenario B");
    }
}
