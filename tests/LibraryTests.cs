/*
 * Drives MainForm through the Ui harness to check the state at start, tab switching, the library
 * grid and its search, and the game editor's save, cancel and reset. Each test seeds the data
 * folder in the lambda passed to Ui before the form starts. It writes last_account.dat, the
 * account's tokens.dat and language.dat, and disc profiles through Ui.Disc. Then it reads controls
 * by name and checks files on disk. A saved disc profile sits under the account's
 * Profiles/Disc_<id> folder and again under ActiveProfiles in the data folder.
 */
namespace ArcadeBoxArchive.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void StartOpensLibraryWithSavedAccountAndAnswersASecondCopy()
        {
            using var ui = new Ui(data =>
            {
                // The saved account has 4 tokens and language es, so the form should open on the
                // library with that user, Tokens: 4 and Spanish labels.
                File.WriteAllText(data + "last_account.dat", "ana@example.com");
                Directory.CreateDirectory(Ui.Account("ana@example.com"));
                File.WriteAllText(Ui.Account("ana@example.com") + "tokens.dat", "4");
                File.WriteAllText(Ui.Account("ana@example.com") + "language.dat", "es");
            });

            Assert.True(ui.Shown("pnlTabLibrary"));
            Assert.False(ui.Shown("pnlTabSetup"));
            Assert.Equal("ana@example.com", ui.Text("lblHeaderUser"));
            Assert.Equal("Tokens: 4", ui.Text("lblHeaderTokens"));
            Assert.Equal("Biblioteca", ui.Text("btnTabLibrary"));
            Assert.NotNull(ui.Get<NotifyIcon>("notifyIcon").Icon);

            // Sending the form's WM_SHOW_SETUP_TAB message to its window brings the setup panel
            // forward.
            ui.SendMessage(ui.Get<int>("WM_SHOW_SETUP_TAB"));
            Assert.True(ui.Shown("pnlTabSetup"));
        }

        [Fact]
        public void StartWithNoSavedStateIsGuestWithNoTokens()
        {
            // With no seed data, the form starts as Guest with 0 tokens and writes Guest into
            // last_account.dat.
            using var ui = new Ui();
            Assert.Equal("Guest", ui.Text("lblHeaderUser"));
            Assert.Equal("Tokens: 0", ui.Text("lblHeaderTokens"));
            Assert.Equal("Guest", File.ReadAllText(Ui.DataFolder + "last_account.dat"));
        }

        [Fact]
        public void TabButtonsShowTheirPanelAndHighlightTheActiveTab()
        {
            using var ui = new Ui();
            // Clicking the avatar picture opens the profile panel. After each click, the loop
            // checks that exactly the matching panel is shown and every other panel is hidden.
            var tabs = new[] { ("btnTabSetup", "pnlTabSetup"), ("btnTabTokens", "pnlTabTokens"), ("btnTabSettings", "pnlTabSettings"), ("picUserAvatar", "pnlTabProfile"), ("btnTabLibrary", "pnlTabLibrary") };
            foreach (var (button, panel) in tabs)
            {
                ui.Click(button);
                foreach (var (_, other) in tabs) Assert.Equal(other == panel, ui.Shown(other));
            }

            ui.Click("btnTabTokens");
            // The active tab keeps the blue (45, 92, 230). Once another tab is chosen, it falls
            // back to the purple (83, 41, 163).
            Assert.Equal(Color.FromArgb(45, 92, 230), ui.Get<GlassButton>("btnTabTokens").NormalColor);
            ui.Click("btnTabSettings");
            Assert.Equal(Color.FromArgb(83, 41, 163), ui.Get<GlassButton>("btnTabTokens").NormalColor);
        }

        [Fact]
        public void LibraryShowsACardPerDiscSearchesByTitleAndOpensTheEditor()
        {
            using var ui = new Ui(data =>
            {
                string dir = Ui.Disc("Guest", "0000AAAA", "Half-Life");
                // A PNG is copied under the name custom_bg.jpg, so the preview must load the image
                // by its content and not by its extension.
                File.Copy(Ui.Picture("art.png", Color.Red), dir + "custom_bg.jpg");
                Ui.Disc("Guest", "0000BBBB", "Portal");
            });
            var grid = ui.Get<FlowLayoutPanel>("flpLibraryGrid");
            Assert.Equal(2, grid.Controls.Count);

            // The search ignores case, since HALF still finds Half-Life. Only that card remains in
            // the grid.
            ui.Get<TextBox>("txtSearchLibrary").Text = "HALF";
            GlassPanel card = Assert.Single(grid.Controls.OfType<GlassPanel>());
            Assert.Contains(card.Controls.OfType<Label>(), l => l.Text == "Half-Life");

            ui.Click(card);
            Assert.True(ui.Shown("pnlEditModal"));
            Assert.Equal("Half-Life", ui.Text("txtEditTitle"));
            // The value 620 comes from Ui.Disc's seed data, which also writes 620 into
            // steam_id.txt, as the other test reads back.
            Assert.Equal("620", ui.Text("txtEditSteamID"));
            Assert.NotNull(ui.Get<PictureBox>("picEditArtPreview").Image);
        }

        [Fact]
        public void EditorSavesMediaToBothProfilesCancelsAndResetsWithTokenBack()
        {
            using var ui = new Ui(data => Ui.Disc("Guest", "0000AAAA", "Old Title"));
            // Call invokes the form's OpenGameEditorInLibrary method by name with the disc id.
            ui.Call("OpenGameEditorInLibrary", "0000AAAA");
            ui.Get<TextBox>("txtEditTitle").Text = "New Title";
            ui.Get<TextBox>("txtEditIconPath").Text = Ui.Picture("icon.png", Color.Blue);
            ui.Get<TextBox>("txtEditImagePath").Text = Ui.Picture("art.png", Color.Green);
            File.WriteAllText(Ui.Temp + "boot.mp4", "video");
            ui.Get<TextBox>("txtEditVideoPath").Text = Ui.Temp + "boot.mp4";
            ui.Click("btnSaveEdit");

            Assert.False(ui.Shown("pnlEditModal"));
            foreach (string dir in new[] { Ui.Account("Guest") + "Profiles/Disc_0000AAAA/", Ui.DataFolder + "ActiveProfiles/Disc_0000AAAA/" })
            {
                Assert.Equal("New Title", File.ReadAllText(dir + "game_title.txt"));
                byte[] icon = File.ReadAllBytes(dir + "icon.ico");
                // The first six bytes of an ICO are reserved 0, type 1 and one image. 6 header
                // bytes plus one 16-byte directory entry put the image data at byte 22. 0x89 is
                // where a PNG signature starts, so the icon holds a PNG.
                Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0 }, icon.Take(6));
                Assert.Equal(0x89, icon[22]);
                // FF D8 is the JPEG start marker, so the art from the PNG was re-encoded as JPEG
                // and not just copied.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(dir + "custom_bg.jpg").Take(2));
                Assert.Equal("video", File.ReadAllText(dir + "custom_video.mp4"));
            }
            Assert.Contains(ui.Get<FlowLayoutPanel>("flpLibraryGrid").Controls.OfType<GlassPanel>().SelectMany(c => c.Controls.OfType<Label>()), l => l.Text == "New Title");

            ui.Call("OpenGameEditorInLibrary", "0000AAAA");
            Assert.Equal("Custom Video Assigned", ui.Text("lblEditVideoStatus"));
            ui.Click("btnCloseEdit");
            Assert.False(ui.Shown("pnlEditModal"));

            ui.Call("OpenGameEditorInLibrary", "0000AAAA");
            // Confirming the reset deletes both profile folders, returns one token (0 to 1) and
            // empties the grid.
            ui.Click("btnResetEditGame", DialogResult.Yes);
            Assert.False(Directory.Exists(Ui.Account("Guest") + "Profiles/Disc_0000AAAA"));
            Assert.False(Directory.Exists(Ui.DataFolder + "ActiveProfiles/Disc_0000AAAA"));
            Assert.Equal("1", File.ReadAllText(Ui.Account("Guest") + "tokens.dat"));
            Assert.Empty(ui.Get<FlowLayoutPanel>("flpLibraryGrid").Controls);
        }

        [Fact]
        public void EditorRefusesAnEmptySteamIdAndResetCanBeDeclined()
        {
            using var ui = new Ui(data => Ui.Disc("Guest", "0000AAAA", "Title"));
            ui.Call("OpenGameEditorInLibrary", "0000AAAA");
            // A Steam ID of only whitespace counts as empty. A validation dialog appears, the
            // editor stays open and steam_id.txt keeps 620.
            ui.Get<TextBox>("txtEditSteamID").Text = " ";
            ui.Click("btnSaveEdit", DialogResult.OK);
            Assert.Contains("Validation Error", ui.Dialogs.Single());
            Assert.True(ui.Shown("pnlEditModal"));
            Assert.Equal("620", File.ReadAllText(Ui.Account("Guest") + "Profiles/Disc_0000AAAA/steam_id.txt"));

            // Answering No leaves the profile and the token count as they were.
            ui.Click("btnResetEditGame", DialogResult.No);
            Assert.True(Directory.Exists(Ui.Account("Guest") + "Profiles/Disc_0000AAAA"));
            Assert.Equal("Tokens: 0", ui.Text("lblHeaderTokens"));
        }
    }
}
