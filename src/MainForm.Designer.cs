using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Net.Http;
using System.Text.Json;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Diagnostics;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        // ============================================================================
        // MASTER BEZEL HEADER AND UI WIDGETS
        // ============================================================================
        private void InitializeComponent()
        {
            pnlHeaderBar = new GlassPanel { CornerRadius = 0, FillColor = Color.FromArgb(170, 14, 16, 38), BorderColor = Color.FromArgb(80, 112, 120, 209) };
            picHeaderLogo = new PictureBox();
            lblHeaderTitle = new Label();
            picUserAvatar = new PictureBox();
            lblHeaderUser = new Label();
            lblHeaderTokens = new Label();
            
            btnTabLibrary = new GlassButton { CornerRadius = 12 };
            btnTabSetup = new GlassButton { CornerRadius = 12 };
            btnTabTokens = new GlassButton { CornerRadius = 12 };
            btnTabSettings = new GlassButton { CornerRadius = 12 };

            pnlTabLibrary = new GlassPanel { CornerRadius = 0, FillColor = Color.Transparent, BorderColor = Color.Transparent };
            txtSearchLibrary = new TextBox();
            flpLibraryGrid = new FlowLayoutPanel();

            pnlEditModal = new GlassPanel { CornerRadius = 16, FillColor = Color.FromArgb(230, 34, 27, 53), BorderColor = Color.FromArgb(140, 222, 76, 167) };

            pnlTabSetup = new GlassPanel { CornerRadius = 0, FillColor = Color.Transparent, BorderColor = Color.Transparent };

            pnlWizardStep1 = new GlassPanel { CornerRadius = 16, FillColor = Color.FromArgb(150, 34, 27, 53), BorderColor = Color.FromArgb(80, 112, 120, 209) };
            pnlWizardStep2 = new GlassPanel { CornerRadius = 16, FillColor = Color.FromArgb(150, 34, 27, 53), BorderColor = Color.FromArgb(80, 112, 120, 209) };

            pnlTabTokens = new GlassPanel { CornerRadius = 0, FillColor = Color.Transparent, BorderColor = Color.Transparent };
            picTokenDisplayArt = new PictureBox();

            pnlTabProfile = new GlassPanel { CornerRadius = 0, FillColor = Color.Transparent, BorderColor = Color.Transparent };

            pnlTabSettings = new GlassPanel { CornerRadius = 0, FillColor = Color.Transparent, BorderColor = Color.Transparent };
            cmbProfileLanguage = new ComboBox();
            
            notifyIcon = new NotifyIcon { Text = "ArcadeBox Archive - Background Listener", Visible = true };
            notifyIcon.DoubleClick += notifyIcon_DoubleClick!;
            pnlHeaderBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(picHeaderLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(picUserAvatar)).BeginInit();
            pnlTabLibrary.SuspendLayout();
            pnlTabSetup.SuspendLayout();
            pnlTabTokens.SuspendLayout();
            pnlTabProfile.SuspendLayout();
            pnlTabSettings.SuspendLayout();
            SuspendLayout();

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(14, 16, 38);
            ClientSize = new Size(920, 640);
            Font = new Font("Segoe UI", 9F);
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ArcadeBox Archive - Physical Game Archive Manager";

            // HEADER BAR DESIGN
            pnlHeaderBar.Dock = DockStyle.Top;
            pnlHeaderBar.Height = 70;
            
            picHeaderLogo.Location = new Point(15, 12);
            picHeaderLogo.Size = new Size(45, 45);
            picHeaderLogo.SizeMode = PictureBoxSizeMode.Zoom;
            picHeaderLogo.BackColor = Color.Transparent;

            lblHeaderTitle.Location = new Point(65, 20);
            lblHeaderTitle.Size = new Size(110, 30);
            lblHeaderTitle.Text = "ArcadeBox Archive";
            lblHeaderTitle.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold);
            lblHeaderTitle.ForeColor = Color.White;
            lblHeaderTitle.BackColor = Color.Transparent;

            btnTabLibrary.Location = new Point(180, 16);
            btnTabLibrary.Size = new Size(105, 38);
            btnTabLibrary.Text = "Library";
            btnTabLibrary.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            btnTabLibrary.NormalColor = Color.FromArgb(45, 92, 230);
            btnTabLibrary.HoverColor = Color.FromArgb(222, 76, 167);
            btnTabLibrary.Click += btnTabLibrary_Click!;

            btnTabSetup.Location = new Point(295, 16);
            btnTabSetup.Size = new Size(145, 38);
            btnTabSetup.Text = "Set Up New Game";
            btnTabSetup.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            btnTabSetup.NormalColor = Color.FromArgb(83, 41, 163);
            btnTabSetup.HoverColor = Color.FromArgb(222, 76, 167);
            btnTabSetup.Click += btnTabSetup_Click!;

            btnTabTokens.Location = new Point(450, 16);
            btnTabTokens.Size = new Size(105, 38);
            btnTabTokens.Text = "Tokens";
            btnTabTokens.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            btnTabTokens.NormalColor = Color.FromArgb(83, 41, 163);
            btnTabTokens.HoverColor = Color.FromArgb(222, 76, 167);
            btnTabTokens.Click += btnTabTokens_Click!;

            btnTabSettings.Location = new Point(565, 16);
            btnTabSettings.Size = new Size(45, 38);
            btnTabSettings.Text = "⚙";
            btnTabSettings.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            btnTabSettings.NormalColor = Color.FromArgb(35, 28, 65);
            btnTabSettings.HoverColor = Color.FromArgb(222, 76, 167);
            btnTabSettings.Click += btnTabSettings_Click!;

            picUserAvatar.Location = new Point(845, 12);
            picUserAvatar.Size = new Size(46, 46);
            picUserAvatar.SizeMode = PictureBoxSizeMode.Zoom;
            picUserAvatar.Cursor = Cursors.Hand;
            picUserAvatar.BackColor = Color.Transparent;
            picUserAvatar.Click += picUserAvatar_Click!;

            lblHeaderUser.Location = new Point(610, 16);
            lblHeaderUser.Size = new Size(225, 20);
            lblHeaderUser.TextAlign = ContentAlignment.MiddleRight;
            lblHeaderUser.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            lblHeaderUser.ForeColor = Color.White;
            lblHeaderUser.BackColor = Color.Transparent;

            lblHeaderTokens.Location = new Point(610, 38);
            lblHeaderTokens.Size = new Size(225, 20);
            lblHeaderTokens.TextAlign = ContentAlignment.MiddleRight;
            lblHeaderTokens.ForeColor = Color.FromArgb(195, 199, 229);
            lblHeaderTokens.BackColor = Color.Transparent;

            pnlHeaderBar.Controls.AddRange(new Control[] { picHeaderLogo, lblHeaderTitle, btnTabLibrary, btnTabSetup, btnTabTokens, btnTabSettings, picUserAvatar, lblHeaderUser, lblHeaderTokens });

            // 1. LIBRARY TAB
            pnlTabLibrary.Location = new Point(0, 70);
            pnlTabLibrary.Size = new Size(920, 570);
            
            Label lblSearch = new Label { Text = "Search Library:", Left = 25, Top = 18, Width = 110, ForeColor = Color.FromArgb(195, 199, 229), Font = new Font("Segoe UI Semibold", 9.5F), BackColor = Color.Transparent };
            txtSearchLibrary.Location = new Point(140, 15);
            txtSearchLibrary.Size = new Size(420, 26);
            txtSearchLibrary.BackColor = Color.FromArgb(35, 28, 65);
            txtSearchLibrary.ForeColor = Color.White;
            txtSearchLibrary.BorderStyle = BorderStyle.FixedSingle;
            txtSearchLibrary.TextChanged += txtSearchLibrary_TextChanged!;

            flpLibraryGrid.AutoScroll = true;
            flpLibraryGrid.WrapContents = false;
            flpLibraryGrid.FlowDirection = FlowDirection.LeftToRight;
            flpLibraryGrid.Location = new Point(15, 55);
            flpLibraryGrid.Size = new Size(890, 500);
            flpLibraryGrid.BackColor = Color.Transparent;

            pnlEditModal.Location = new Point(210, 35);
            pnlEditModal.Size = new Size(500, 470);
            pnlEditModal.Visible = false;

            Label lblModalTitle = new Label { Text = "Edit Registered Drive Profile", Top = 18, Left = 30, Width = 440, Font = new Font("Segoe UI Semibold", 13F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent };
            Label lblEditTitleL = new Label { Text = "Game Title / Explorer Label:", Top = 46, Left = 30, Width = 250, Height = 18, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            txtEditTitle = new TextBox { Left = 30, Top = 68, Width = 440, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            
            Label lblEditSteamL = new Label { Text = "Steam Application ID:", Top = 100, Left = 30, Width = 250, Height = 18, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            txtEditSteamID = new TextBox { Left = 30, Top = 122, Width = 440, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };

            txtEditIconPath = new TextBox { Visible = false };
            txtEditImagePath = new TextBox { Visible = false };
            txtEditVideoPath = new TextBox { Visible = false };

            Label lblIconE = new Label { Text = "Drive Icon:", Top = 165, Left = 30, Width = 100, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            picEditIconPreview = new PictureBox { Left = 140, Top = 155, Width = 38, Height = 38, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(35, 28, 65) };
            GlassButton btnBrowseIcon = new GlassButton { Text = "Change Icon", Left = 330, Top = 160, Width = 140, Height = 30, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnBrowseIcon.Click += btnEditBrowseIcon_Click!;

            Label lblArtE = new Label { Text = "Launcher Art:", Top = 210, Left = 30, Width = 100, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            picEditArtPreview = new PictureBox { Left = 140, Top = 200, Width = 68, Height = 38, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(35, 28, 65) };
            GlassButton btnBrowseArt = new GlassButton { Text = "Change Art", Left = 330, Top = 205, Width = 140, Height = 30, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnBrowseArt.Click += btnEditBrowseImage_Click!;

            Label lblVideoE = new Label { Text = "Boot Video:", Top = 255, Left = 30, Width = 100, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            lblEditVideoStatus = new Label { Text = "No video selected (Optional)", Top = 255, Left = 140, Width = 180, Height = 25, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            GlassButton btnBrowseVideo = new GlassButton { Text = "Change Video", Left = 330, Top = 250, Width = 140, Height = 30, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnBrowseVideo.Click += btnEditBrowseVideo_Click!;

            btnSaveEdit = new GlassButton { Text = "Save Changes", Left = 30, Top = 310, Width = 210, Height = 38, CornerRadius = 12, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            btnSaveEdit.Click += btnSaveEdit_Click!;

            btnCloseEdit = new GlassButton { Text = "Cancel", Left = 260, Top = 310, Width = 210, Height = 38, CornerRadius = 12, NormalColor = Color.FromArgb(35, 28, 65), HoverColor = Color.FromArgb(83, 41, 163) };
            btnCloseEdit.Click += btnCloseEdit_Click!;

            btnResetEditGame = new GlassButton { Text = "Reset Game", Left = 145, Top = 360, Width = 210, Height = 36, CornerRadius = 12, NormalColor = Color.FromArgb(222, 76, 167), HoverColor = Color.FromArgb(239, 68, 68) };
            btnResetEditGame.Click += btnResetEditGame_Click!;

            pnlEditModal.Controls.AddRange(new Control[] { lblModalTitle, lblEditTitleL, txtEditTitle, lblEditSteamL, txtEditSteamID, txtEditIconPath, txtEditImagePath, txtEditVideoPath, lblIconE, picEditIconPreview, btnBrowseIcon, lblArtE, picEditArtPreview, btnBrowseArt, lblVideoE, lblEditVideoStatus, btnBrowseVideo, btnSaveEdit, btnCloseEdit, btnResetEditGame });
            pnlTabLibrary.Controls.Add(lblSearch);
            pnlTabLibrary.Controls.Add(txtSearchLibrary);
            pnlTabLibrary.Controls.Add(pnlEditModal);
            pnlTabLibrary.Controls.Add(flpLibraryGrid);

            // 2. SETUP WIZARD TAB
            pnlTabSetup.Location = new Point(0, 70);
            pnlTabSetup.Size = new Size(920, 570);
            
            btnInfoStep1 = new GlassButton { Text = "i", Left = 30, Top = 18, Width = 28, Height = 24, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnInfoStep1.Click += btnInfoStep1_Click!;

            Label lblStep1 = new Label { Text = "Step 1: Generate Master ISO Package", Top = 20, Left = 68, Width = 450, Font = new Font("Segoe UI Semibold", 11.5F, FontStyle.Bold), ForeColor = Color.FromArgb(222, 76, 167), BackColor = Color.Transparent };
            btnGenerateISO = new GlassButton { Text = "Generate Master ISO File...", Left = 68, Top = 52, Width = 320, Height = 38, CornerRadius = 12, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnGenerateISO.Click += btnGenerateISO_Click!;

            btnInfoStep2 = new GlassButton { Text = "i", Left = 30, Top = 103, Width = 28, Height = 24, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnInfoStep2.Click += btnInfoStep2_Click!;

            Label lblStep2 = new Label { Text = "Step 2: Burn ISO to Physical DVD or Mount to Virtual Drive", Top = 105, Left = 68, Width = 550, Font = new Font("Segoe UI Semibold", 11.5F, FontStyle.Bold), ForeColor = Color.FromArgb(222, 76, 167), BackColor = Color.Transparent };
            btnShowBurnUi = new GlassButton { Text = "Burn a Disc", Left = 68, Top = 135, Width = 200, Height = 38, CornerRadius = 12, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnShowBurnUi.Click += btnShowBurnUi_Click!;

            pnlBurnerControls = new GlassPanel { CornerRadius = 12, FillColor = Color.FromArgb(120, 34, 27, 53), BorderColor = Color.FromArgb(80, 112, 120, 209), Location = new Point(68, 135), Size = new Size(560, 95), Visible = false };
            txtBurnIsoPath = new TextBox { Left = 15, Top = 15, Width = 380, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            btnBrowseBurnIso = new GlassButton { Text = "Browse ISO", Left = 405, Top = 13, Width = 130, Height = 28, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnBrowseBurnIso.Click += btnBrowseBurnIso_Click!;
            cmbBurnDriveSelector = new ComboBox { Location = new Point(15, 52), Size = new Size(270, 25), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnRefreshBurners = new GlassButton { Text = "Refresh", Left = 295, Top = 50, Width = 100, Height = 28, CornerRadius = 10, NormalColor = Color.FromArgb(35, 28, 65), HoverColor = Color.FromArgb(83, 41, 163) };
            btnRefreshBurners.Click += btnRefreshBurners_Click!;
            btnBurnIsoToDisc = new GlassButton { Text = "Burn ISO to Disc", Left = 405, Top = 50, Width = 130, Height = 28, CornerRadius = 10, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            btnBurnIsoToDisc.Click += btnBurnIsoToDisc_Click!;
            pnlBurnerControls.Controls.AddRange(new Control[] { txtBurnIsoPath, btnBrowseBurnIso, cmbBurnDriveSelector, btnRefreshBurners, btnBurnIsoToDisc });

            btnInfoStep3 = new GlassButton { Text = "i", Left = 30, Top = 238, Width = 28, Height = 24, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnInfoStep3.Click += btnInfoStep3_Click!;

            Label lblStep3 = new Label { Text = "Step 3: Select & Scan Drive", Top = 240, Left = 68, Width = 350, Font = new Font("Segoe UI Semibold", 11.5F, FontStyle.Bold), ForeColor = Color.FromArgb(222, 76, 167), BackColor = Color.Transparent };
            cmbDriveSelector = new ComboBox { Location = new Point(68, 273), Size = new Size(270, 25), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnRefreshDrives = new GlassButton { Text = "Refresh", Left = 348, Top = 270, Width = 110, Height = 30, CornerRadius = 10, NormalColor = Color.FromArgb(35, 28, 65), HoverColor = Color.FromArgb(83, 41, 163) };
            btnRefreshDrives.Click += btnRefreshDrives_Click!;

            btnScanDrive = new GlassButton { Text = "Scan Drive", Left = 468, Top = 270, Width = 150, Height = 30, CornerRadius = 10, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            btnScanDrive.Click += btnScanDrive_Click!;

            pnlWizardStep1.Location = new Point(68, 315);
            pnlWizardStep1.Size = new Size(800, 230);
            pnlWizardStep1.Visible = false;
            Label lblWzTitle1 = new Label { Text = "Game Identification Matrix", Top = 12, Left = 30, Width = 350, Font = new Font("Segoe UI Semibold", 11.5F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent };
            Label lblWzTitleLab = new Label { Text = "Game Title / Explorer Label:", Top = 42, Left = 30, Width = 250, Height = 18, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            txtWizardTitle = new TextBox { Left = 30, Top = 65, Width = 620, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            GlassButton btnInfoWzTitle = new GlassButton { Text = "i", Left = 660, Top = 63, Width = 32, Height = 26, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnInfoWzTitle.Click += btnInfoTitle_Click!;
            
            Label lblWzSteamLab = new Label { Text = "Steam Application ID:", Top = 100, Left = 30, Width = 250, Height = 18, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            txtWizardSteamID = new TextBox { Left = 30, Top = 123, Width = 620, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            GlassButton btnInfoWzSteamID = new GlassButton { Text = "i", Left = 660, Top = 121, Width = 32, Height = 26, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnInfoWzSteamID.Click += btnInfoSteamID_Click!;

            btnWizardStep1Next = new GlassButton { Text = "Next ->", Left = 30, Top = 168, Width = 160, Height = 38, CornerRadius = 12, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            btnWizardStep1Next.Click += btnWizardStep1Next_Click!;
            pnlWizardStep1.Controls.AddRange(new Control[] { lblWzTitle1, lblWzTitleLab, txtWizardTitle, btnInfoWzTitle, lblWzSteamLab, txtWizardSteamID, btnInfoWzSteamID, btnWizardStep1Next });

            pnlWizardStep2.Location = new Point(68, 315);
            pnlWizardStep2.Size = new Size(800, 230);
            pnlWizardStep2.Visible = false;
            Label lblWzTitle2 = new Label { Text = "Custom Artwork & Media Assignment", Top = 12, Left = 30, Width = 400, Font = new Font("Segoe UI Semibold", 11.5F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent };

            txtIconPath = new TextBox { Left = 30, Top = 45, Width = 520, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            GlassButton btnWzBrowseIcon = new GlassButton { Text = "Browse Icon", Left = 560, Top = 43, Width = 110, Height = 26, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            GlassButton btnInfoWzIcon = new GlassButton { Text = "i", Left = 680, Top = 43, Width = 32, Height = 26, CornerRadius = 8, NormalColor = Color.FromArgb(35, 28, 65), HoverColor = Color.FromArgb(83, 41, 163) };
            btnWzBrowseIcon.Click += btnBrowseIcon_Click!;
            btnInfoWzIcon.Click += btnInfoIcon_Click!;

            txtImagePath = new TextBox { Left = 30, Top = 88, Width = 520, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            GlassButton btnWzBrowseArt = new GlassButton { Text = "Browse Art", Left = 560, Top = 86, Width = 110, Height = 26, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            GlassButton btnInfoWzArt = new GlassButton { Text = "i", Left = 680, Top = 86, Width = 32, Height = 26, CornerRadius = 8, NormalColor = Color.FromArgb(35, 28, 65), HoverColor = Color.FromArgb(83, 41, 163) };
            btnWzBrowseArt.Click += btnBrowseImage_Click!;
            btnInfoWzArt.Click += btnInfoImage_Click!;

            txtVideoPath = new TextBox { Left = 30, Top = 131, Width = 520, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            GlassButton btnWzBrowseVideo = new GlassButton { Text = "Browse Video", Left = 560, Top = 129, Width = 110, Height = 26, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            GlassButton btnInfoWzVid = new GlassButton { Text = "i", Left = 680, Top = 129, Width = 32, Height = 26, CornerRadius = 8, NormalColor = Color.FromArgb(35, 28, 65), HoverColor = Color.FromArgb(83, 41, 163) };
            btnWzBrowseVideo.Click += btnBrowseVideo_Click!;
            btnInfoWzVid.Click += btnInfoVideo_Click!;

            btnWizardFinish = new GlassButton { Text = "Finish & Save to Library", Left = 30, Top = 175, Width = 230, Height = 38, CornerRadius = 12, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            btnWizardFinish.Click += btnWizardFinish_Click!;
            pnlWizardStep2.Controls.AddRange(new Control[] { lblWzTitle2, txtIconPath, btnWzBrowseIcon, btnInfoWzIcon, txtImagePath, btnWzBrowseArt, btnInfoWzArt, txtVideoPath, btnWzBrowseVideo, btnInfoWzVid, btnWizardFinish });

            pnlTabSetup.Controls.AddRange(new Control[] { lblStep1, btnInfoStep1, btnGenerateISO, lblStep2, btnInfoStep2, btnShowBurnUi, pnlBurnerControls, lblStep3, btnInfoStep3, cmbDriveSelector, btnRefreshDrives, btnScanDrive, pnlWizardStep1, pnlWizardStep2 });

            // 3. TOKENS PURCHASE PORTAL TAB
            pnlTabTokens.Location = new Point(0, 70);
            pnlTabTokens.Size = new Size(920, 570);
            
            Label lblVaultHeader = new Label { Text = "Available Token Vault", Top = 40, Left = 50, Width = 220, Font = new Font("Segoe UI Semibold", 15F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent };
            lblTokenCountLarge = new Label { Text = "3", Top = 80, Left = 50, Width = 200, Font = new Font("Segoe UI Semibold", 52F, FontStyle.Bold), ForeColor = Color.FromArgb(222, 76, 167), BackColor = Color.Transparent };
            GlassButton btnInfoTokens = new GlassButton { Text = "i", Left = 280, Top = 40, Width = 30, Height = 30, CornerRadius = 10, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnInfoTokens.Click += btnInfoTokens_Click!;

            btnRefreshVault = new GlassButton { Text = "Refresh Token Vault", Left = 50, Top = 200, Width = 320, Height = 45, CornerRadius = 14, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnRefreshVault.Click += btnRefreshVault_Click!;

            btnBuyTokens = new GlassButton { Text = "Purchase More Tokens Online", Left = 50, Top = 265, Width = 320, Height = 48, CornerRadius = 14, NormalColor = Color.FromArgb(222, 76, 167), HoverColor = Color.FromArgb(45, 92, 230) };
            btnBuyTokens.Click += btnBuyTokens_Click!;

            picTokenDisplayArt.Location = new Point(420, 35);
            picTokenDisplayArt.Size = new Size(460, 480);
            picTokenDisplayArt.SizeMode = PictureBoxSizeMode.Zoom;
            picTokenDisplayArt.BackColor = Color.Transparent;

            pnlTabTokens.Controls.AddRange(new Control[] { lblVaultHeader, btnInfoTokens, lblTokenCountLarge, btnRefreshVault, btnBuyTokens, picTokenDisplayArt });

            // 4. PROFILE & AVATAR SETTINGS TAB
            pnlTabProfile.Location = new Point(0, 70);
            pnlTabProfile.Size = new Size(920, 570);
            
            btnChangeAvatar = new GlassButton { Text = "Change Profile Picture", Left = 50, Top = 50, Width = 280, Height = 45, CornerRadius = 14, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            btnChangeAvatar.Click += btnChangeAvatar_Click!;

            btnExportVault = new GlassButton { Text = "Backup Profile Vault (.obv)", Left = 50, Top = 120, Width = 280, Height = 45, CornerRadius = 14, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167) };
            btnExportVault.Click += btnExportVault_Click!;

            btnSwitchAccount = new GlassButton { Text = "Switch Account / Log Out", Left = 50, Top = 190, Width = 280, Height = 45, CornerRadius = 14, NormalColor = Color.FromArgb(222, 76, 167), HoverColor = Color.FromArgb(239, 68, 68) };
            btnSwitchAccount.Click += btnSwitchAccount_Click!;

            Label lblSteamLegal = new Label { Text = "Steam® and the Steam® logo are trademarks and/or registered trademarks of Valve Corporation in the U.S. and/or other countries. ArcadeBox Archive is an independent application and is not affiliated with, sponsored, endorsed, or authorized by Valve Corporation.", Top = 480, Left = 50, Width = 820, Height = 45, Font = new Font("Segoe UI", 8F), ForeColor = Color.FromArgb(140, 145, 175), BackColor = Color.Transparent };

            pnlTabProfile.Controls.AddRange(new Control[] { btnChangeAvatar, btnExportVault, btnAboutLegal, btnSwitchAccount, lblSteamLegal });

            // 5. SETTINGS & SAFETY TAB
            pnlTabSettings.Location = new Point(0, 70);
            pnlTabSettings.Size = new Size(920, 570);
            
            Label lblSettings = new Label { Text = "ArcadeBox Archive System Settings & Safety Controls", Top = 30, Left = 40, Width = 550, Font = new Font("Segoe UI Semibold", 15F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent };
            
            lblStorageUsage = new Label { Text = "Total Local Storage Used by Library: 0.00 MB", Top = 80, Left = 40, Width = 600, Font = new Font("Segoe UI Semibold", 11F), ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent };
            btnWipeEntireLibrary = new GlassButton { Text = "Clear Entire Library & Restore Spent Tokens", Top = 120, Left = 40, Width = 380, Height = 48, CornerRadius = 14, NormalColor = Color.FromArgb(222, 76, 167), HoverColor = Color.FromArgb(239, 68, 68) };
            btnWipeEntireLibrary.Click += btnWipeEntireLibrary_Click!;

            Label lblLang = new Label { Text = "Language / 语言 / Язык / Idioma:", Top = 195, Left = 40, Width = 380, Height = 25, Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold), ForeColor = Color.FromArgb(222, 76, 167), BackColor = Color.Transparent, Visible = true };
            cmbProfileLanguage.Location = new Point(40, 228);
            cmbProfileLanguage.Size = new Size(280, 28);
            cmbProfileLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbProfileLanguage.BackColor = Color.FromArgb(35, 28, 65);
            cmbProfileLanguage.ForeColor = Color.White;
            cmbProfileLanguage.FlatStyle = FlatStyle.Flat;
            cmbProfileLanguage.Visible = true;
            cmbProfileLanguage.Items.Clear();
            cmbProfileLanguage.Items.AddRange(new object[] { "English", "简体中文 (Simplified Chinese)", "Русский (Russian)", "Español (Spanish)" });
            cmbProfileLanguage.SelectedIndex = 0;
            cmbProfileLanguage.SelectedIndexChanged += cmbProfileLanguage_SelectedIndexChanged!;

            Label lblAuto = new Label { Text = "Automated Hardware Detection Settings", Top = 280, Left = 40, Width = 450, Height = 25, Font = new Font("Segoe UI Semibold", 13F, FontStyle.Bold), ForeColor = Color.FromArgb(222, 76, 167), BackColor = Color.Transparent, Visible = false };

            chkScenarioA = new CheckBox { Text = "Scenario A: Automatically Mount ISO on New Removable Device", Top = 315, Left = 40, Width = 480, Height = 25, Checked = true, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent, Visible = false };
            btnInfoScenarioA = new GlassButton { Text = "i", Left = 530, Top = 315, Width = 28, Height = 22, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167), Visible = false };
            btnInfoScenarioA.Click += btnInfoScenarioA_Click!;

            chkScenarioB = new CheckBox { Text = "Scenario B: Automatically Launch HTA Menu on New Removable Device", Top = 350, Left = 40, Width = 480, Height = 25, Checked = true, ForeColor = Color.FromArgb(195, 199, 229), BackColor = Color.Transparent, Visible = false };
            btnInfoScenarioB = new GlassButton { Text = "i", Left = 530, Top = 350, Width = 28, Height = 22, CornerRadius = 8, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(222, 76, 167), Visible = false };
            btnInfoScenarioB.Click += btnInfoScenarioB_Click!;

            btnDeployTaskScript = new GlassButton { Text = "Apply Automation Settings", Top = 390, Left = 40, Width = 380, Height = 45, CornerRadius = 14, NormalColor = Color.FromArgb(83, 41, 163), HoverColor = Color.FromArgb(45, 92, 230), Visible = false };
            btnDeployTaskScript.Click += btnDeployTaskScript_Click!;

            pnlTabSettings.Controls.AddRange(new Control[] { lblSettings, lblStorageUsage, btnWipeEntireLibrary, lblLang, cmbProfileLanguage, lblAuto, chkScenarioA, btnInfoScenarioA, chkScenarioB, btnInfoScenarioB, btnDeployTaskScript });

            Controls.Add(pnlHeaderBar);
            Controls.Add(pnlTabLibrary);
            Controls.Add(pnlTabSetup);
            Controls.Add(pnlTabTokens);
            Controls.Add(pnlTabProfile);
            Controls.Add(pnlTabSettings);
            
            pnlHeaderBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(picHeaderLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(picUserAvatar)).EndInit();
            pnlTabLibrary.ResumeLayout(false);
            pnlTabLibrary.PerformLayout();
            pnlTabSetup.ResumeLayout(false);
            pnlTabTokens.ResumeLayout(false);
            pnlTabProfile.ResumeLayout(false);
            pnlTabSettings.ResumeLayout(false);
            pnlTabSettings.PerformLayout();
            ResumeLayout(false);
        }
    }
}
