/*
 * Supplies the form's small modal helpers: a one-field text prompt, file pickers that write the
 * chosen path into a text box, edit-panel variants that then refresh a preview or status label, a
 * reset for the game being edited, a character XOR-and-Base64 encoder, and disposal of designer
 * components. The edit-panel browse handlers rely on BrowseFile leaving the text box untouched on
 * cancel, so their File.Exists check then sees the earlier path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace LanreNia {
    public partial class MainForm : Form {
        /// <summary>
        /// Returns the trimmed text on OK and an empty string on any other close, so a caller
        /// cannot tell a cancelled prompt from an empty entry. Input is masked only when the
        /// caption contains "Password", matched case-sensitively.
        /// </summary>
        private string PromptDialogInput(string caption, string promptText) {
            using Form prompt = new Form() {
                Width = 380, Height = 170,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = caption,
                StartPosition = FormStartPosition.CenterScreen,
                BackColor = Color.FromArgb(20, 16, 40),
                ForeColor = Color.White
            };
            Label lb = new Label() { Left = 20, Top = 15, Text = promptText, Width = 340, ForeColor = Color.FromArgb(195, 199, 229) };
            TextBox tb = new TextBox() { Left = 20, Top = 45, Width = 320, BackColor = Color.FromArgb(35, 28, 65), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            if (caption.Contains("Password")) tb.PasswordChar = '•';
            GlassButton btn = new GlassButton() { Text = "OK", Left = 240, Top = 85, Width = 100, Height = 32, CornerRadius = 10, DialogResult = DialogResult.OK, NormalColor = Color.FromArgb(45, 92, 230), HoverColor = Color.FromArgb(222, 76, 167) };
            prompt.Controls.AddRange(new Control[] { lb, tb, btn });
            // AcceptButton makes Enter act as OK; the text is read in the return expression before
            // the using block disposes the form.
            prompt.AcceptButton = btn;
            return prompt.ShowDialog() == DialogResult.OK ? tb.Text.Trim() : "";
        }

        /// <summary>
        /// On cancel the target keeps its previous text.
        /// </summary>
        private void BrowseFile(TextBox target, string filter) {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = filter }) {
                if (ofd.ShowDialog() == DialogResult.OK) target.Text = ofd.FileName;
            }
        }

        private void btnBrowseIcon_Click(object sender, EventArgs e) => BrowseFile(txtIconPath, "Image Files|*.jpg;*.png;*.ico");
        private void btnBrowseImage_Click(object sender, EventArgs e) => BrowseFile(txtImagePath, "Image Files|*.jpg;*.png");
        private void btnBrowseVideo_Click(object sender, EventArgs e) => BrowseFile(txtVideoPath, "Video Files|*.mp4");

        private void btnEditBrowseIcon_Click(object sender, EventArgs e) {
            BrowseFile(txtEditIconPath, "Image Files|*.jpg;*.png;*.ico");
            if (File.Exists(txtEditIconPath.Text)) {
                // The old preview image is disposed only after the new one has loaded, so a load
                // that throws leaves the previous preview in place, and the empty catch hides the
                // failure.
                try { Image icon = LoadImageUnlocked(txtEditIconPath.Text); picEditIconPreview.Image?.Dispose(); picEditIconPreview.Image = icon; } catch {}
            }
        }

        private void btnEditBrowseImage_Click(object sender, EventArgs e) {
            BrowseFile(txtEditImagePath, "Image Files|*.jpg;*.png");
            if (File.Exists(txtEditImagePath.Text)) {
                // Setting ImageLocation makes the PictureBox load the file from the path itself.
                try { picEditArtPreview.ImageLocation = txtEditImagePath.Text; } catch {}
            }
        }

        private void btnEditBrowseVideo_Click(object sender, EventArgs e) {
            BrowseFile(txtEditVideoPath, "Video Files|*.mp4");
            if (File.Exists(txtEditVideoPath.Text)) {
                lblEditVideoStatus.Text = "New Video Selected";
                lblEditVideoStatus.ForeColor = Color.FromArgb(34, 197, 94);
            }
        }

        private void btnResetEditGame_Click(object sender, EventArgs e) {
            // Does nothing when no disc id is being edited; otherwise the modal is hidden only
            // after ResetSingleGameProfile returns.
            if (!string.IsNullOrEmpty(editingDiscID)) {
                ResetSingleGameProfile(editingDiscID, txtEditTitle.Text.Trim());
                pnlEditModal.Visible = false;
            }
        }

        // ==========================================
        // SHARED HELPERS
        // ==========================================
        private string SimpleXorCipher(string input) {
            // Each UTF-16 char is XORed with 'K' (0x4B), then the result is UTF-8 encoded and
            // Base64'd. Example: 'A' (0x41) gives 0x0A, one UTF-8 byte, which Base64 writes as
            // "Cg==". Reversing takes Base64 decode, UTF-8 decode, then the same XOR.
            char key = 'K';
            StringBuilder sb = new StringBuilder();
            foreach (char c in input) sb.Append((char)(c ^ key));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
        }
        
        protected override void Dispose(bool disposing) {
            // components holds designer-created components and is disposed only on the explicit
            // disposing path.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
