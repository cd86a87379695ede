/*
 * Keeps Explorer's view of mounted drives in step with the disc library, and drives the
 * disc-related screens of the form. A drive scan walks every drive and recognizes one that carries
 * a launcher page plus a marker file. For such a drive it derives a disc ID from the volume
 * serial, refreshes a per-disc active profile folder from the account library or the default
 * profile, and writes per-user registry keys so Explorer shows a custom label, an icon and a
 * double-click command that opens the launcher through mshta. Unready or unrecognized drives have
 * those keys removed. The manual scan and the new-game wizard share activeTargetDrive and
 * activeDiscID, so a scan must run before the wizard finishes. The rest builds a master ISO, burns
 * an ISO to a chosen burner, and rebuilds the searchable library card grid from the account's
 * profile folders.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        private void AutoApplyExplorerCustomizationsForMountedDrives()
        {
            // Both paths are built by plain concatenation, so baseDataFolder must end in a path
            // separator; currentAccount selects the per-account library.
            string accountProfilesDir = baseDataFolder + "Accounts\\" + currentAccount + "\\Profiles\\";
            string defaultProfileDir = baseDataFolder + "DefaultProfile\\";
            bool arcadeBoxDiscDetectedInAnyDrive = false;

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // 1. Clean up any empty or stale un-inserted Virtual Drives/CD-Rom letters
                if (!drive.IsReady)
                {
                    // An unready drive, such as an empty optical tray, loses any branding left
                    // from an earlier pass, so a stale label or launcher command does not linger
                    // on that letter.
                    ClearWindowsExplorerCustomization(drive.Name);
                    continue;
                }

                // Network, RAM and unknown drive types fall through to the last else branch and
                // are cleared.
                if (drive.DriveType == DriveType.CDRom || 
                    drive.DriveType == DriveType.Removable || 
                    drive.DriveType == DriveType.Fixed)
                {
                    // A drive counts as a disc only if its root holds a Launcher.hta that
                    // IsMasterLauncher accepts and at least one of the two marker files; anything
                    // else on these drive types is cleared in the else branch.
                    if (File.Exists(drive.Name + "Launcher.hta") && IsMasterLauncher(drive.Name + "Launcher.hta") &&
                       (File.Exists(drive.Name + "verification.txt") || File.Exists(drive.Name + "omnibox_key.txt")))
                    {
                        if (drive.DriveType == DriveType.CDRom)
                        {
                            arcadeBoxDiscDetectedInAnyDrive = true;
                        }

                        // Writes the default branding first; when a library profile exists, the
                        // branch below overwrites it in the same pass with the disc's own title
                        // and icon.
                        EnsureDriveDoubleClickHook(drive.Name);

                        uint vSerial = 0, mcLen = 0, fsFlags = 0;
                        StringBuilder volNameBuf = new StringBuilder(256), fsNameBuf = new StringBuilder(256);
                        // A failed call or a zero serial leaves the drive with only the default
                        // branding, and its active profile folder is not refreshed.
                        if (GetVolumeInformation(drive.Name, volNameBuf, 256, ref vSerial, out mcLen, out fsFlags, fsNameBuf, 256) && vSerial != 0)
                        {
                            // The disc ID is the volume serial as eight uppercase hex digits,
                            // zero-padded: a serial of 0x00AB12CD gives "00AB12CD", so the folders
                            // are named Disc_00AB12CD.
                            string discId = vSerial.ToString("X8");

                            // 1. Check account-sync cache storage first (Highest Priority)
                            string accountProfileDir = accountProfilesDir + "Disc_" + discId + "\\";
                            // 2. Fall back to standalone active profile cache second
                            string activeProfileDir = baseDataFolder + "ActiveProfiles\\Disc_" + discId + "\\";

                            // The account library copy wins: the active folder is deleted and
                            // rebuilt from it, so files removed from the library do not survive in
                            // the cache.
                            if (Directory.Exists(accountProfileDir))
                            {
                                if (Directory.Exists(activeProfileDir))
                                    Directory.Delete(activeProfileDir, true);
                                Directory.CreateDirectory(activeProfileDir);
                                CopyDirectoryRecursively(accountProfileDir, activeProfileDir);

                                // A missing title file falls back to a fixed name. A title file
                                // that trims to empty skips branding, which leaves the default
                                // branding written above in place.
                                string discTitle = File.Exists(accountProfileDir + "game_title.txt") ? File.ReadAllText(accountProfileDir + "game_title.txt").Trim() : "ArcadeBox Game";
                                string discIconPath = accountProfileDir + "icon.ico";

                                if (!string.IsNullOrEmpty(discTitle))
                                {
                                    ApplyWindowsExplorerCustomization(drive.Name, discTitle, discIconPath);
                                }
                            }
                            else
                            {
                                // Without a library profile the active folder is still wiped and
                                // refilled from the default profile, so a disc whose library
                                // profile is gone does not keep its old media.
                                if (Directory.Exists(activeProfileDir)) Directory.Delete(activeProfileDir, true);
                                Directory.CreateDirectory(activeProfileDir);
                                
                                string title = File.Exists(defaultProfileDir + "default_title.txt") ? File.ReadAllText(defaultProfileDir + "default_title.txt").Trim() : "ArcadeBox Archive Physical Archive";
                                string icon = defaultProfileDir + "default_icon.ico";
                                // Background and video are optional and each is copied only if its
                                // source exists; in this branch no title or icon file is written
                                // into the active folder.
                                string bg = GetDefaultBgPath();
                                if (!string.IsNullOrEmpty(bg)) SaveAsCleanJpeg(bg, activeProfileDir + "custom_bg.jpg");
                                if (File.Exists(defaultProfileDir + "default_video.mp4")) SafeCopyFile(defaultProfileDir + "default_video.mp4", activeProfileDir + "custom_video.mp4");
                                
                                ApplyWindowsExplorerCustomization(drive.Name, title, icon);
                            }
                        }
                    }
                    else
                    {
                        ClearWindowsExplorerCustomization(drive.Name);
                    }
                }
                else
                {
                    ClearWindowsExplorerCustomization(drive.Name);
                }
            }

            // Automatically mount or dismount the ArcadeBox Stand-In ISO based on physical drive presence
            if (arcadeBoxDiscDetectedInAnyDrive)
            {
                // isStandInMounted keeps the scan from mounting or dismounting again on every pass
                // when the state already matches.
                if (!isStandInMounted)
                {
                    MountStandInIsoSilent();
                }
            }
            else
            {
                if (isStandInMounted)
                {
                    DismountStandInIsoSilent();
                }
            }

            // One global shell refresh after the loop, so Explorer redraws the icon and label of
            // every drive touched above.
            SHChangeNotify(0x08000000, 0, string.Empty, string.Empty);
        }

        /// <summary>
        /// Removes every per-user registry key this code writes for one drive letter: both
        /// DriveIcons paths, plus MountPoints2 by letter and by volume GUID. Any failure, such as a
        /// bad root string, is swallowed, so callers cannot tell whether the removal happened.
        /// </summary>
        private void ClearWindowsExplorerCustomization(string driveRoot)
        {
            try
            {
                // Only the first character is used, so both "e:\" and "E:\ [Label]" become "E" and
                // rebuild the root as "E:\".
                string letter = driveRoot.Substring(0, 1).ToUpper();
                string rootPath = letter + ":\\";

                // 1. Clear legacy and modern DriveIcons entries
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\DriveIcons\" + letter, false);
                // Passing false means a missing key is not an error, so clearing a letter that was
                // never branded does nothing.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\Applications\Explorer.exe\Drives\" + letter, false);
                
                // 2. Clear MountPoints2 by drive letter
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + letter, false);

                // 3. Clear MountPoints2 by Volume GUID
                string volumeGuidName = GetVolumeGuidName(rootPath);
                // An empty result means no volume GUID could be read, for example on an unready
                // drive, so only the letter-based keys are removed.
                if (!string.IsNullOrEmpty(volumeGuidName))
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + volumeGuidName, false);
                }

                // 4. Force Explorer refresh for removal
                SHChangeNotify(0x0008, 0x0005, rootPath, string.Empty);
                SHChangeNotify(0x00020000, 0x0005, rootPath, string.Empty);
                SHChangeNotify(0x08000000, 0, string.Empty, string.Empty); // SHCNE_ASSOCCHANGED
            }
            catch { }
        }

        /// <summary>
        /// Writes a label, an icon and a double-click command under two per-user paths keyed by
        /// drive letter; the command runs mshta on the Launcher.hta at that drive's root. The icon
        /// keys are written only if the icon file exists, so a missing icon leaves any earlier
        /// DefaultIcon value in place.
        /// </summary>
        private void ApplyVirtualDriveCustomization(string driveRoot, string title, string iconPath)
        {
            try
            {
                string driveLetter = driveRoot.Substring(0, 1).ToUpper();
                string rootPath = driveLetter + ":\\";
                string htaPath = rootPath + "Launcher.hta";
                // For drive E the value is "C:\Windows\System32\mshta.exe" "E:\Launcher.hta", with
                // both paths quoted.
                string commandValue = "\"C:\\Windows\\System32\\mshta.exe\" \"" + htaPath + "\"";

                // 1. MS Shell Explorer DriveIcons key
                string driveIconKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\DriveIcons\" + driveLetter;

                // 2. Set DefaultLabel subkey
                using (var labelKey = Registry.CurrentUser.CreateSubKey(driveIconKeyPath + @"\DefaultLabel"))
                {
                    // CreateSubKey opens the key or creates it, so reapplying just overwrites the
                    // default value; the null-conditional call skips a key that came back null.
                    labelKey?.SetValue("", title);
                }

                // 3. Set DefaultIcon subkey
                if (File.Exists(iconPath))
                {
                    using (var iconKey = Registry.CurrentUser.CreateSubKey(driveIconKeyPath + @"\DefaultIcon"))
                    {
                        iconKey?.SetValue("", iconPath);
                    }
                }

                // 4. Set double-click command
                using (var shellKey = Registry.CurrentUser.CreateSubKey(driveIconKeyPath + @"\shell\open\command"))
                {
                    shellKey?.SetValue("", commandValue);
                }

                // 5. Vista+ Applications key
                string appDriveKeyPath = @"Software\Classes\Applications\Explorer.exe\Drives\" + driveLetter;
                // The shell key's default value names "open" as the verb whose command is set
                // below.
                using (var shell = Registry.CurrentUser.CreateSubKey(appDriveKeyPath + @"\shell"))
                {
                    shell?.SetValue("", "open");
                }
                if (File.Exists(iconPath))
                {
                    using (var iconKey = Registry.CurrentUser.CreateSubKey(appDriveKeyPath + @"\DefaultIcon"))
                    {
                        iconKey?.SetValue("", iconPath);
                    }
                }
                using (var cmdKey = Registry.CurrentUser.CreateSubKey(appDriveKeyPath + @"\shell\open\command"))
                {
                    cmdKey?.SetValue("", commandValue);
                }

                // 6. Force Explorer refresh
                SHChangeNotify(0x0008, 0x0005, rootPath, string.Empty);
                // Only the drive root is notified here; the global association refresh is left to
                // ApplyPhysicalDriveCustomization and the scan loop.
                SHChangeNotify(0x00020000, 0x0005, rootPath, string.Empty);
            }
            catch { }
        }

        /// <summary>
        /// For CD-ROM drives, applies the letter-based keys first, then fills MountPoints2 entries
        /// by drive letter and by volume GUID with label, icon, AutoRunStatus and open/autorun
        /// commands, and ends with a global shell refresh. An exception at any step silently skips
        /// the rest, so a failure after the first call leaves only the letter-based keys.
        /// </summary>
        private void ApplyPhysicalDriveCustomization(string driveRoot, string title, string iconPath)
        {
            try
            {
                string driveLetter = driveRoot.Substring(0, 1).ToUpper();
                string rootPath = driveLetter + ":\\";
                string htaPath = rootPath + "Launcher.hta";
                // This is the same command string as the letter-based keys, rebuilt here because
                // the call below does not return it.
                string commandValue = "\"C:\\Windows\\System32\\mshta.exe\" \"" + htaPath + "\"";

                // Apply legacy customization keys
                ApplyVirtualDriveCustomization(driveRoot, title, iconPath);

                // 1. Apply deep OS drive mapping write to MountPoints2\E (Legacy drive letter path)
                string mountPointKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + driveLetter;
                using (var mpKey = Registry.CurrentUser.CreateSubKey(mountPointKeyPath))
                {
                    if (mpKey != null)
                    {
                        // The same title goes into three label value names, and the icon path
                        // below into three icon value names.
                        mpKey.SetValue("_LabelFromAutoRun", title);
                        mpKey.SetValue("_Label", title);
                        mpKey.SetValue("Label", title);
                        mpKey.SetValue("AutoRunStatus", 1);
                        // Icon values are written only when the file exists, the same as for the
                        // letter-based keys.
                        if (File.Exists(iconPath))
                        {
                            mpKey.SetValue("_IconFromAutoRun", iconPath);
                            mpKey.SetValue("_Icon", iconPath);
                            mpKey.SetValue("Icon", iconPath);
                        }
                    }
                }

                // Set autorun shell command key under MountPoints2 letter path
                using (var shellOpen = Registry.CurrentUser.CreateSubKey(mountPointKeyPath + @"\shell"))
                {
                    shellOpen?.SetValue("", "open");
                }
                using (var openCmd = Registry.CurrentUser.CreateSubKey(mountPointKeyPath + @"\shell\open\command"))
                {
                    openCmd?.SetValue("", commandValue);
                }
                // The autorun verb gets the same launcher command as open.
                using (var autoRunCmd = Registry.CurrentUser.CreateSubKey(mountPointKeyPath + @"\shell\autorun\command"))
                {
                    autoRunCmd?.SetValue("", commandValue);
                }

                // 2. Apply deep OS drive mapping write to MountPoints2\{GUID} (Physical CD/DVD drive path)
                string volumeGuidName = GetVolumeGuidName(rootPath);
                // Without a volume GUID, only the letter-based MountPoints2 entry is written.
                if (!string.IsNullOrEmpty(volumeGuidName))
                {
                    string guidKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + volumeGuidName;
                    using (var guidKey = Registry.CurrentUser.CreateSubKey(guidKeyPath))
                    {
                        if (guidKey != null)
                        {
                            guidKey.SetValue("_LabelFromAutoRun", title);
                            guidKey.SetValue("_Label", title);
                            guidKey.SetValue("Label", title);
                            guidKey.SetValue("AutoRunStatus", 1);
                            if (File.Exists(iconPath))
                            {
                                guidKey.SetValue("_IconFromAutoRun", iconPath);
                                guidKey.SetValue("_Icon", iconPath);
                                guidKey.SetValue("Icon", iconPath);
                            }
                        }
                    }

                    using (var shellOpen = Registry.CurrentUser.CreateSubKey(guidKeyPath + @"\shell"))
                    {
                        shellOpen?.SetValue("", "open");
                    }
                    using (var openCmd = Registry.CurrentUser.CreateSubKey(guidKeyPath + @"\shell\open\command"))
                    {
                        openCmd?.SetValue("", commandValue);
                    }
                    using (var autoRunCmd = Registry.CurrentUser.CreateSubKey(guidKeyPath + @"\shell\autorun\command"))
                    {
                        autoRunCmd?.SetValue("", commandValue);
                    }
                }

                // 3. Force OS drive attribute refresh
                SHChangeNotify(0x0008, 0x0005, rootPath, string.Empty);
                SHChangeNotify(0x00020000, 0x0005, rootPath, string.Empty);
                SHChangeNotify(0x08000000, 0, string.Empty, string.Empty);
            }
            catch { }
        }

        /// <summary>
        /// Dispatches on drive type: CD-ROM drives get the letter keys plus the MountPoints2 keys,
        /// every other type only the letter-based keys. If DriveInfo throws, as it does for a root
        /// that is not a valid drive name, the letter-based path is used, and that path swallows
        /// its own errors.
        /// </summary>
        private void ApplyWindowsExplorerCustomization(string driveRoot, string title, string iconPath)
        {
            try
            {
                DriveInfo driveInfo = new DriveInfo(driveRoot);
                if (driveInfo.DriveType == DriveType.CDRom)
                {
                    ApplyPhysicalDriveCustomization(driveRoot, title, iconPath);
                }
                else
                {
                    ApplyVirtualDriveCustomization(driveRoot, title, iconPath);
                }
            }
            catch
            {
                // Fallback to virtual method if driveInfo fails
                ApplyVirtualDriveCustomization(driveRoot, title, iconPath);
            }
        }

        /// <summary>
        /// Puts the default-profile title and icon on a recognized drive on every scan, even when a
        /// library profile overrides it right after. iconPath is passed whether or not the file
        /// exists, and the registry helpers skip the icon values if it is missing.
        /// </summary>
        private void EnsureDriveDoubleClickHook(string driveRoot)
        {
            try
            {
                string defaultProfileDir = baseDataFolder + "DefaultProfile\\";
                string title = File.Exists(defaultProfileDir + "default_title.txt") ? File.ReadAllText(defaultProfileDir + "default_title.txt").Trim() : "ArcadeBox Archive Physical Archive";
                string iconPath = defaultProfileDir + "default_icon.ico";
                
                // Reapply the correct branding metadata on every disk scan check to prevent Windows resets/stripping
                ApplyWindowsExplorerCustomization(driveRoot, title, iconPath);
            }
            catch { }
        }

        // --- Native ISO Writing / Disc Burner Methods ---

        private void PopulateBurnerDriveList()
        {
            // Rebuilds the list from scratch so that burners which have gone away are dropped; the
            // first burner is preselected, so the burn handler has a selection to check.
            cmbBurnDriveSelector.Items.Clear();
            foreach (var burner in NativeDiscBurner.GetPhysicalBurners())
            {
                cmbBurnDriveSelector.Items.Add(burner);
            }
            if (cmbBurnDriveSelector.Items.Count > 0)
            {
                cmbBurnDriveSelector.SelectedIndex = 0;
            }
        }

        private void btnShowBurnUi_Click(object sender, EventArgs e)
        {
            // Swaps the button for the burner panel and loads the drive list each time the panel
            // is revealed.
            btnShowBurnUi.Visible = false;
            pnlBurnerControls.Visible = true;
            PopulateBurnerDriveList();
        }

        private void btnBrowseBurnIso_Click(object sender, EventArgs e)
        {
            using OpenFileDialog ofd = new OpenFileDialog { Filter = "ISO Image Files (*.iso)|*.iso", Title = "Select ISO File to Burn" };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                txtBurnIsoPath.Text = ofd.FileName;
            }
        }

        private void btnRefreshBurners_Click(object sender, EventArgs e)
        {
            PopulateBurnerDriveList();
        }

        /// <summary>
        /// Validates the ISO path and the selected burner and asks for confirmation, then calls
        /// BurnIsoToDisc directly on the UI thread behind a wait cursor.
        /// </summary>
        private void btnBurnIsoToDisc_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtBurnIsoPath.Text) || !File.Exists(txtBurnIsoPath.Text))
            {
                ArcadeBoxDialog.Show("Please select a valid ArcadeBox Master ISO file to burn.", "Selection Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The pattern match checks both that an item is selected and that it is a burner
            // entry, and binds it for the drive letter and unique ID used below.
            if (cmbBurnDriveSelector.SelectedItem is not NativeDiscBurner.BurnerDriveInfo selectedBurner)
            {
                ArcadeBoxDialog.Show("Please select a physical disc burner drive.", "Selection Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            DialogResult dr = ArcadeBoxDialog.Show("Are you sure you want to burn this Master file to the physical disc in Drive " + selectedBurner.DriveLetter + "?\n\nISO: " + Path.GetFileName(txtBurnIsoPath.Text), "Confirm Disc Burn", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.Yes)
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    NativeDiscBurner.BurnIsoToDisc(txtBurnIsoPath.Text, selectedBurner.UniqueID);
                    ArcadeBoxDialog.Show("ISO burned to physical disc successfully on Drive " + selectedBurner.DriveLetter + "!", "Burn Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Only a successful burn collapses the panel and clears the path; after a
                    // failure the selections stay for a retry.
                    pnlBurnerControls.Visible = false;
                    btnShowBurnUi.Visible = true;
                    txtBurnIsoPath.Clear();
                }
                catch (Exception ex)
                {
                    ArcadeBoxDialog.Show("Disc Burning Error: " + ex.Message, "Burn Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Restores the cursor whether the burn succeeded or threw.
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        private void btnRefreshDrives_Click(object sender, EventArgs e)
        {
            PopulateDriveList();
        }

        /// <summary>
        /// Extracts the template resources, then asks for a save location that starts in the
        /// directory remembered from the last run, or on the desktop, and builds the ISO from the
        /// MasterTemplate folder.
        /// </summary>
        private void btnGenerateISO_Click(object sender, EventArgs e)
        {
            ExtractMasterTemplateResources();

            string isoDirTrackerFile = baseDataFolder + "last_iso_dir.dat";
            string defaultDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // Fetch the last known saved directory for the master ISO
            if (File.Exists(isoDirTrackerFile))
            {
                string savedDir = File.ReadAllText(isoDirTrackerFile).Trim();
                // A remembered directory that no longer exists falls back to the desktop.
                if (Directory.Exists(savedDir))
                {
                    defaultDir = savedDir;
                }
            }

            using SaveFileDialog sfd = new SaveFileDialog
            {
                Title = "Save ArcadeBox Master ISO File",
                Filter = "ISO Image File (*.iso)|*.iso",
                FileName = "ArcadeBox_Master_ISO.iso",
                InitialDirectory = defaultDir
            };

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Save the chosen directory for future sessions
                    string? chosenDir = Path.GetDirectoryName(sfd.FileName);
                    if (!string.IsNullOrEmpty(chosenDir))
                    {
                        // The directory is remembered before the ISO is built, so it is kept even
                        // if creation then fails.
                        File.WriteAllText(isoDirTrackerFile, chosenDir);
                    }

                    string templateDir = this.baseDataFolder + "MasterTemplate\\";
                    string outputIsoPath = sfd.FileName;

                    if (File.Exists(outputIsoPath))
                    {
                        // An existing file at the target is deleted before the ISO is built; the
                        // save dialog's overwrite prompt is the only confirmation.
                        File.Delete(outputIsoPath);
                    }

                    IsoCreator.CreateIso(templateDir, outputIsoPath, "");
                    ArcadeBoxDialog.Show($"ArcadeBox Master ISO file created successfully at:\n{outputIsoPath}\n\nYou can now burn this .iso file directly to a blank DVD, or save it to any directory on, or off your PC, where it can then be mounted to create a virtual DVD on you PC!", "Master ISO Created", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // Any creation failure is reported as a warning, and no partial file is
                    // removed here.
                    ArcadeBoxDialog.Show("ISO Creation Error: " + ex.Message, "ISO Generation Notice", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Reads the chosen drive and derives the disc ID from its volume serial. A known disc is
        /// branded and its editor opens; for a new disc the branding is cleared and, if the user
        /// agrees, one token is spent and the wizard starts. activeTargetDrive and activeDiscID set
        /// here are what btnWizardFinish_Click later writes under.
        /// </summary>
        private void btnScanDrive_Click(object sender, EventArgs e)
        {
            if (cmbDriveSelector.SelectedItem == null)
            {
                ArcadeBoxDialog.Show("Please select a target drive from the dropdown list.", "Selection Required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string selected = cmbDriveSelector.SelectedItem?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(selected) || selected.Length < 3)
            {
                ArcadeBoxDialog.Show("Invalid drive selected.", "Selection Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The first three characters are taken as the drive root, so an item whose text begins
            // "E:\" yields "E:\".
            this.activeTargetDrive = selected.Substring(0, 3);

            uint vSerial = 0, mcLen = 0, fsFlags = 0;
            StringBuilder volNameBuf = new StringBuilder(256), fsNameBuf = new StringBuilder(256);

            // A zero serial is rejected like a failed call, so no Disc_00000000 profile is ever
            // created from it.
            if (!GetVolumeInformation(this.activeTargetDrive, volNameBuf, 256, ref vSerial, out mcLen, out fsFlags, fsNameBuf, 256) || vSerial == 0)
            {
                ArcadeBoxDialog.Show($"Unable to read volume information from drive {this.activeTargetDrive}.", "Drive Read Failure", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            this.activeDiscID = vSerial.ToString("X8");

            string accountProfileDir = this.baseDataFolder + "Accounts\\" + this.currentAccount + "\\Profiles\\Disc_" + this.activeDiscID + "\\";

            if (Directory.Exists(accountProfileDir))
            {
                string discTitle = File.Exists(accountProfileDir + "game_title.txt") ? File.ReadAllText(accountProfileDir + "game_title.txt").Trim() : "ArcadeBox Game";
                string discIconPath = accountProfileDir + "icon.ico";
                ApplyWindowsExplorerCustomization(activeTargetDrive, discTitle, discIconPath);
                
                ArcadeBoxDialog.Show($"Disc [VOLSER: {this.activeDiscID}] is already in your library!\nCustom File Explorer Label & Icon applied to drive {this.activeTargetDrive}.", "Registered Disc Recognized", MessageBoxButtons.OK, MessageBoxIcon.Information);
                OpenGameEditorInLibrary(this.activeDiscID);
            }
            else
            {
                // A disc that is not in this account's library loses any branding first, so a
                // leftover label does not remain while the user decides.
                ClearWindowsExplorerCustomization(this.activeTargetDrive);

                DialogResult res = ArcadeBoxDialog.Show($"New game template detected! [VOLSER: {this.activeDiscID}]\n\nWould you like to spend 1 Token to set up this game in your library?", "Confirm Token Expenditure", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.Yes)
                {
                    // The token check runs only after the user agrees; with zero or fewer tokens
                    // nothing is spent and the tokens tab is shown.
                    if (this.userTokenCount <= 0)
                    {
                        ArcadeBoxDialog.Show("Insufficient Tokens available. Please redeem or purchase additional tokens.", "Vault Full", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        SwitchTab("TOKENS");
                        return;
                    }

                    // The token is spent, saved and shown before the profile folder exists and
                    // before the wizard runs.
                    this.userTokenCount--;
                    SaveUserTokenCount();
                    UpdateUserHeaderUI();

                    // Once the library folder exists, a rescan of this disc takes the known-disc
                    // branch.
                    Directory.CreateDirectory(accountProfileDir);
                    StartNewGameWizard(accountProfileDir);
                }
            }
        }

        /// <summary>
        /// Resets the wizard to step one with empty inputs; the profile folders are worked out
        /// again from activeDiscID when the wizard finishes.
        /// </summary>
        private void StartNewGameWizard(string profileDir)
        {
            pnlWizardStep1.Visible = true;
            pnlWizardStep2.Visible = false;
            txtWizardTitle.Clear();
            txtWizardSteamID.Clear();
            txtIconPath.Clear();
            txtImagePath.Clear();
            txtVideoPath.Clear();
        }

        private void btnWizardStep1Next_Click(object sender, EventArgs e)
        {
            // Only the title and the ID are required; the media paths on step two are optional.
            if (string.IsNullOrWhiteSpace(txtWizardTitle.Text) || string.IsNullOrWhiteSpace(txtWizardSteamID.Text))
            {
                ArcadeBoxDialog.Show("Please fill out both the Game Title and Steam Application ID.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            pnlWizardStep1.Visible = false;
            pnlWizardStep2.Visible = true;
        }

        private void btnWizardFinish_Click(object sender, EventArgs e)
        {
            // Both paths come from activeDiscID, so a scan must have set it. The scan already
            // created the library folder, so only the active folder is created here.
            string accountProfileDir = this.baseDataFolder + "Accounts\\" + this.currentAccount + "\\Profiles\\Disc_" + this.activeDiscID + "\\";
            string activeProfileDir = this.baseDataFolder + "ActiveProfiles\\Disc_" + this.activeDiscID + "\\";
            Directory.CreateDirectory(activeProfileDir);

            // Save inside account-specific profile trough
            File.WriteAllText(accountProfileDir + "game_title.txt", txtWizardTitle.Text.Trim());
            File.WriteAllText(accountProfileDir + "steam_id.txt", txtWizardSteamID.Text.Trim());

            // Save inside active profile cache for instant launcher selector hot-reading
            File.WriteAllText(activeProfileDir + "game_title.txt", txtWizardTitle.Text.Trim());
            File.WriteAllText(activeProfileDir + "steam_id.txt", txtWizardSteamID.Text.Trim());

            // Each media file is written twice, once to the library and once to the active cache;
            // a path that does not exist is skipped without notice.
            if (File.Exists(txtIconPath.Text))
            {
                ConvertImageToIcon(txtIconPath.Text, accountProfileDir + "icon.ico");
                ConvertImageToIcon(txtIconPath.Text, activeProfileDir + "icon.ico");
            }
            if (File.Exists(txtImagePath.Text))
            {
                SaveAsCleanJpeg(txtImagePath.Text, accountProfileDir + "custom_bg.jpg");
                SaveAsCleanJpeg(txtImagePath.Text, activeProfileDir + "custom_bg.jpg");
            }
            if (!string.IsNullOrWhiteSpace(txtVideoPath.Text) && File.Exists(txtVideoPath.Text))
            {
                SafeCopyFile(txtVideoPath.Text, accountProfileDir + "custom_video.mp4");
                SafeCopyFile(txtVideoPath.Text, activeProfileDir + "custom_video.mp4");
            }

            // The icon path is passed even when no icon was chosen; the registry helpers then skip
            // the icon values.
            ApplyWindowsExplorerCustomization(activeTargetDrive, txtWizardTitle.Text.Trim(), accountProfileDir + "icon.ico");

            PopulateDriveList();
            UpdateStorageUsageIndicator();
            
            ArcadeBoxDialog.Show($"Profile saved successfully for Disc Serial Number [VOLSER: {this.activeDiscID}]!\n\nFile Explorer label and icon applied to Drive {this.activeTargetDrive}.", "Setup Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            
            pnlWizardStep1.Visible = false;
            pnlWizardStep2.Visible = false;
            SwitchTab("LIBRARY");
        }

        private void ClearAllExplorerDriveCustomizations()
        {
            try
            {
                DismountStandInIsoSilent();

                string[] driveLetters = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
                foreach (string letter in driveLetters)
                {
                    try
                    {
                        // 1. Clear legacy and modern DriveIcons entries
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\DriveIcons\" + letter, false);
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\Applications\Explorer.exe\Drives\" + letter, false);
                        
                        // 2. Clear MountPoints2 by drive letter
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + letter, false);
                    }
                    catch { }
                }
                
                SHChangeNotify(0x08000000, 0, string.Empty, string.Empty);
            }
            catch { }
        }

        /// <summary>
        /// Asks Windows for the volume path of a mount point and keeps only the braced GUID, so
        /// "\\?\Volume{1234}\" returns "{1234}". A failed call, or a string without a brace pair,
        /// returns an empty string, which callers treat as no GUID.
        /// </summary>
        private string GetVolumeGuidName(string driveRoot)
        {
            StringBuilder volumeName = new StringBuilder(256);
            // The mount point must end with a backslash, which the callers' rootPath values do.
            if (GetVolumeNameForVolumeMountPoint(driveRoot, volumeName, (uint)volumeName.Capacity))
            {
                string guidStr = volumeName.ToString();
                int guidStart = guidStr.IndexOf('{');
                int guidEnd = guidStr.IndexOf('}');
                if (guidStart >= 0 && guidEnd > guidStart)
                {
                    return guidStr.Substring(guidStart, guidEnd - guidStart + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// Reapplies the current search text, so refreshing keeps the filter.
        /// </summary>
        private void RefreshLibraryGrid()
        {
            FilterLibraryCards(txtSearchLibrary.Text.Trim());
        }

        /// <summary>
        /// Rebuilds the grid from the account's profile folders. Every existing card is disposed,
        /// then one card is added for each folder whose title contains the search text, ignoring
        /// case; an empty search shows all of them. Clicking the image, the title or the card opens
        /// the editor for that disc ID.
        /// </summary>
        private void FilterLibraryCards(string searchText)
        {
            // Dispose in-memory thumbnails before clearing to prevent holding open file handles on PNG/JPEG files
            foreach (Control child in flpLibraryGrid.Controls.Cast<Control>().ToList())
            {
                if (child is GlassPanel panel)
                {
                    foreach (var item in panel.Controls)
                    {
                        if (item is PictureBox pic && pic.Image != null)
                        {
                            pic.Image.Dispose();
                            pic.Image = null;
                        }
                        else if (item is Label label) label.Font.Dispose();
                    }
                }
                // Each card is disposed as well as removed, because clearing the collection alone
                // only detaches the controls.
                child.Dispose();
            }
            flpLibraryGrid.Controls.Clear();
            string accountProfilesDir = baseDataFolder + "Accounts\\" + currentAccount + "\\Profiles\\";
            // With no library folder, the grid stays empty.
            if (!Directory.Exists(accountProfilesDir)) return;

            foreach (string dir in Directory.GetDirectories(accountProfilesDir))
            {
                string discName = Path.GetFileName(dir) ?? "";
                if (string.IsNullOrEmpty(discName)) continue;

                // A folder named "Disc_00AB12CD" gives the ID "00AB12CD"; a folder without the
                // prefix is used as its own ID.
                string discID = discName.Replace("Disc_", "");
                // The title is shown as stored, without trimming; a missing file shows a
                // placeholder.
                string title = File.Exists(dir + @"\game_title.txt") ? File.ReadAllText(dir + @"\game_title.txt") : "Untitled Disc";
                string imgPath = dir + @"\custom_bg.jpg";

                if (string.IsNullOrEmpty(searchText) || title.ToLower().Contains(searchText.ToLower()))
                {
                    GlassPanel card = new GlassPanel
                    {
                        Width = 480,
                        Height = 300,
                        CornerRadius = 16,
                        FillColor = Color.FromArgb(150, 34, 27, 53),
                        BorderColor = Color.FromArgb(80, 112, 120, 209),
                        Margin = new Padding(15)
                    };

                    PictureBox pic = new PictureBox
                    {
                        Width = 450,
                        Height = 200,
                        SizeMode = PictureBoxSizeMode.Zoom,
                        Left = 15,
                        Top = 15,
                        BackColor = Color.FromArgb(35, 28, 65)
                    };
                    if (File.Exists(imgPath))
                    {
                        // ImageLocation loads the picture from the path, and the dispose loop
                        // above releases it on the next rebuild.
                        pic.ImageLocation = imgPath;
                    }

                    Label lbl = new Label
                    {
                        Text = title,
                        Top = 222,
                        Left = 15,
                        Width = 450,
                        Height = 60,
                        ForeColor = Color.White,
                        Font = new Font("Segoe UI Semibold", 12, FontStyle.Bold),
                        TextAlign = ContentAlignment.MiddleCenter,
                        BackColor = Color.Transparent
                    };

                    card.Controls.Add(lbl);
                    card.Controls.Add(pic);

                    // discID is a fresh variable on each iteration, so each card's handler opens
                    // its own disc.
                    EventHandler clickHandler = (s, e) => OpenGameEditorInLibrary(discID);
                    pic.Click += clickHandler;
                    lbl.Click += clickHandler;
                    card.Click += clickHandler;

                    flpLibraryGrid.Controls.Add(card);
                }
            }
        }

        private void txtSearchLibrary_TextChanged(object sender, EventArgs e)
        {
            // Every text change rebuilds the whole grid from disk.
            FilterLibraryCards(txtSearchLibrary.Text.Trim());
        }
    }
}
