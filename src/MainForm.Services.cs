/*
 * Wraps platform services the form calls: burning an ISO to an optical drive through IMAPI2 COM
 * objects, a themed borderless message box, a network-adapter MAC lookup, and HTTP calls to a
 * Supabase REST and auth backend for profiles, password checks, registration and token counts. The
 * burner releases the COM objects it created before it throws a failure it detects and after a
 * write. The Supabase methods share one static HttpClient and catch every exception, reporting
 * failure as null, false or -1 instead of throwing, so callers must check those values.
 * GetTotalTokensFromCloudAsync is built on GetProfileByEmailAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Media;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        public static partial class NativeDiscBurner
        {
            /// <summary>
            /// Steps run in a fixed order: check the file, resolve both ProgIDs, bind a recorder to
            /// the device id, attach a data writer to it, check the inserted media, open the ISO as
            /// a COM stream, then write. Each check happens before the next object is created, so
            /// fewer objects need releasing on early failure.
            /// </summary>
            public static void BurnIsoToDisc(string isoPath, string uniqueDeviceID)
            {
                if (!File.Exists(isoPath))
                {
                    throw new FileNotFoundException("Selected ISO file was not found.", isoPath);
                }
                // GetTypeFromProgID returns null rather than throwing when a ProgID is not
                // registered, which the next check turns into PlatformNotSupportedException.
                Type recorderType = Type.GetTypeFromProgID("IMAPI2.MsftDiscRecorder2");
                Type formatType = Type.GetTypeFromProgID("IMAPI2.MsftDiscFormat2Data");
                if (recorderType == null || formatType == null)
                {
                    throw new PlatformNotSupportedException("IMAPI2 optical burning engine is not available on this system.");
                }
                // The COM objects are late-bound through dynamic, so InitializeDiscRecorder,
                // Recorder, ClientName, IsCurrentMediaSupported and Write are resolved only at run
                // time.
                dynamic recorder = Activator.CreateInstance(recorderType);
                recorder.InitializeDiscRecorder(uniqueDeviceID);
                dynamic dataWriter = Activator.CreateInstance(formatType);
                dataWriter.Recorder = recorder;
                dataWriter.ClientName = "ArcadeBoxArchive";
                // Media is checked before the ISO file is opened; on failure both COM objects are
                // released first, then the exception is thrown.
                if (!dataWriter.IsCurrentMediaSupported(recorder))
                {
                    Marshal.FinalReleaseComObject(dataWriter);
                    Marshal.FinalReleaseComObject(recorder);
                    throw new InvalidOperationException("Please insert a supported blank or writeable DVD/CD disc into the selected drive.");
                }
                // A grfMode of 0 opens the file for reading only; the stream is what the data
                // writer reads the image from.
                int hr = SHCreateStreamOnFile(isoPath, 0u, out var isoStream);
                if (hr != 0 || isoStream == null)
                {
                    Marshal.FinalReleaseComObject(dataWriter);
                    Marshal.FinalReleaseComObject(recorder);
                    throw new InvalidOperationException($"Failed to open ISO file stream. HRESULT: 0x{hr:X}");
                }
                try
                {
                    // Write returns when the burn ends or throws; either way the finally block
                    // releases the stream, then the writer, then the recorder.
                    dataWriter.Write(isoStream);
                }
                finally
                {
                    Marshal.FinalReleaseComObject(isoStream);
                    Marshal.FinalReleaseComObject(dataWriter);
                    Marshal.FinalReleaseComObject(recorder);
                }
            }

            /// <summary>
            /// ToString supplies the text shown when an instance is listed, e.g. DriveLetter "E:"
            /// and ProductID "DVD-RW" give "E: [DVD-RW]".
            /// </summary>
            public class BurnerDriveInfo
            {
                public string UniqueID { get; set; } = "";
                public string DriveLetter { get; set; } = "";
                public string ProductID { get; set; } = "";
                public override string ToString() => DriveLetter + " [" + ProductID + "]";
            }
        }

        public static class ArcadeBoxDialog
        {
            /// <summary>
            /// Plays the chime, builds a borderless topmost form sized to the message, and returns
            /// ShowDialog's result. Any buttons value other than YesNo shows a single OK button.
            /// </summary>
            public static DialogResult Show(string message, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
            {
                PlayPopupSound();
                using (var dlg = new Form())
                {
                    dlg.Width = 460;
                    dlg.FormBorderStyle = FormBorderStyle.None;
                    dlg.StartPosition = FormStartPosition.CenterScreen;
                    dlg.BackColor = Color.FromArgb(14, 16, 38); 
                    dlg.ShowInTaskbar = false;
                    dlg.TopMost = true;

                    GlassPanel mainPanel = new GlassPanel
                    {
                        Dock = DockStyle.Fill,
                        CornerRadius = 18,
                        FillColor = Color.FromArgb(235, 24, 20, 52),
                        BorderColor = Color.FromArgb(140, 222, 76, 167),
                        BorderWidth = 1.5f
                    };

                    Label lblTitle = new Label
                    {
                        Text = caption,
                        Left = 25,
                        Top = 18,
                        Width = 410,
                        Height = 28,
                        Font = new Font("Segoe UI Semibold", 12, FontStyle.Bold),
                        ForeColor = Color.FromArgb(222, 76, 167),
                        BackColor = Color.Transparent
                    };

                    // AutoSize with a MaximumSize of 410 wide and 0 high wraps the text at 410
                    // pixels and lets the label grow downward without limit.
                    Label lblMessage = new Label
                    {
                        Text = message,
                        Left = 25,
                        Top = 52,
                        MaximumSize = new Size(410, 0),
                        AutoSize = true,
                        Font = new Font("Segoe UI", 9.5f),
                        ForeColor = Color.White,
                        BackColor = Color.Transparent
                    };

                    dlg.Controls.Add(mainPanel);
                    mainPanel.Controls.Add(lblTitle);
                    mainPanel.Controls.Add(lblMessage);

                    // The height is read from the message label after it is added: at least 220,
                    // else 65 pixels below the label. Example: Bottom 152 gives 217, so 220 is
                    // used; Bottom 252 gives 317.
                    dlg.Height = Math.Max(220, lblMessage.Bottom + 65);

                    // The rounded Region clips the window to the final size, so it must follow the
                    // height calculation; the using disposes the path once the Region is built.
                    using (System.Drawing.Drawing2D.GraphicsPath path = CustomPaintHelper.GetRoundedPath(new Rectangle(0, 0, dlg.Width, dlg.Height), 18))
                    {
                        dlg.Region = new Region(path);
                    }

                    // Buttons sit 48 pixels above the bottom edge and are 36 high, leaving a
                    // 12-pixel margin below them.
                    int buttonPanelY = dlg.Height - 48;

                    if (buttons == MessageBoxButtons.YesNo)
                    {
                        GlassButton btnYes = new GlassButton
                        {
                            Text = LanguageDictionary.GetString("btn_yes"),
                            Left = 210,
                            Top = buttonPanelY,
                            Width = 105,
                            Height = 36,
                            CornerRadius = 10,
                            NormalColor = Color.FromArgb(45, 92, 230),
                            HoverColor = Color.FromArgb(222, 76, 167),
                            DialogResult = DialogResult.Yes
                        };
                        // Each click handler sets the dialog's result and closes it explicitly,
                        // matching the value set on the button.
                        btnYes.Click += (s, e) => { dlg.DialogResult = DialogResult.Yes; dlg.Close(); };

                        GlassButton btnNo = new GlassButton
                        {
                            Text = LanguageDictionary.GetString("btn_no"),
                            Left = 325,
                            Top = buttonPanelY,
                            Width = 105,
                            Height = 36,
                            CornerRadius = 10,
                            NormalColor = Color.FromArgb(35, 28, 65),
                            HoverColor = Color.FromArgb(83, 41, 163),
                            DialogResult = DialogResult.No
                        };
                        btnNo.Click += (s, e) => { dlg.DialogResult = DialogResult.No; dlg.Close(); };

                        mainPanel.Controls.Add(btnYes);
                        mainPanel.Controls.Add(btnNo);
                        // Enter maps to Yes and Escape to No; the OK-only branch sets no
                        // CancelButton.
                        dlg.AcceptButton = btnYes;
                        dlg.CancelButton = btnNo;
                    }
                    else
                    {
                        GlassButton btnOk = new GlassButton
                        {
                            Text = LanguageDictionary.GetString("btn_ok"),
                            Left = 325,
                            Top = buttonPanelY,
                            Width = 105,
                            Height = 36,
                            CornerRadius = 10,
                            NormalColor = Color.FromArgb(45, 92, 230),
                            HoverColor = Color.FromArgb(222, 76, 167),
                            DialogResult = DialogResult.OK
                        };
                        btnOk.Click += (s, e) => { dlg.DialogResult = DialogResult.OK; dlg.Close(); };
                        mainPanel.Controls.Add(btnOk);
                        dlg.AcceptButton = btnOk;
                    }

                    return dlg.ShowDialog();
                }
            }

            /// <summary>
            /// The chime plays only if the file exists at the fixed ProgramData path, and any error
            /// is swallowed so a missing or bad sound never stops the dialog from showing.
            /// </summary>
            private static void PlayPopupSound()
            {
                try
                {
                    string soundPath = @"C:\ProgramData\ArcadeBox Archive\DefaultProfile\popup_chime.wav";
                    if (System.IO.File.Exists(soundPath))
                    {
                        using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(soundPath))
                        {
                            player.Play();
                        }
                    }
                }
                catch { }
            }
        }

        public static class HardwareFingerprint
        {
            /// <summary>
            /// Returns the first adapter, in the order GetAllNetworkInterfaces lists them, that is
            /// up, not loopback or tunnel, and has a 12-hex-digit address, with colons inserted:
            /// "001A2B3C4D5E" becomes "00:1A:2B:3C:4D:5E". With no match or on any error it returns
            /// all zeros, so callers cannot tell those two cases apart.
            /// </summary>
            public static string GetMacAddress()
            {
                try
                {
                    foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                            nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                            nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                        {
                            string mac = nic.GetPhysicalAddress().ToString();
                            if (!string.IsNullOrEmpty(mac) && mac.Length == 12)
                            {
                                return string.Format("{0}:{1}:{2}:{3}:{4}:{5}",
                                    mac.Substring(0, 2), mac.Substring(2, 2), mac.Substring(4, 2),
                                    mac.Substring(6, 2), mac.Substring(8, 2), mac.Substring(10, 2));
                            }
                        }
                    }
                }
                catch { }
                return "00:00:00:00:00:00";
            }
        }

        /// <summary>
        /// Property names are lower case with underscores so they match the JSON field names;
        /// deserialization is also case-insensitive. The initializers apply when a field is absent,
        /// so a missing total_tokens reads as 3.
        /// </summary>
        public class SupabaseUserProfile
        {
            public string id { get; set; } = "";
            public string username { get; set; } = "";
            public string email { get; set; } = "";
            public string mac_address { get; set; } = "";
            public int total_tokens { get; set; } = 3;
            public string preferred_language { get; set; } = "en";
        }

        public static class SupabaseService
        {
            public static string SupabaseUrl = "https://example-project.supabase.example";
            public static string SupabaseKey = "YOUR_SUPABASE_ANON_KEY";
            /// <summary>
            /// One HttpClient serves every call; each request carries its own headers instead of
            /// using default headers.
            /// </summary>
            private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();

            // GET PROFILE BY EMAIL
            public static async Task<SupabaseUserProfile?> GetProfileByEmailAsync(string email)
            {
                try
                {
                    // The ilike filter matches the email case-insensitively; the email is trimmed
                    // and URL-escaped, and only the first returned row is used.
                    string url = $"{SupabaseUrl}/rest/v1/profiles?email=ilike.{Uri.EscapeDataString(email.Trim())}&select=*";
                    using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                    request.Headers.Add("apikey", SupabaseKey);
                    request.Headers.Add("Authorization", $"Bearer {SupabaseKey}");

                    // A non-success status, an empty list, or any exception all end in the same
                    // null return.
                    var response = await http.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        var profiles = JsonSerializer.Deserialize<List<SupabaseUserProfile>>(json, options);
                        if (profiles != null && profiles.Count > 0)
                        {
                            return profiles[0];
                        }
                    }
                }
                catch { }
                return null;
            }

            // UPDATE MAC ADDRESS ON SUPABASE
            public static async Task<bool> UpdateMacAddressAsync(string email, string newMac)
            {
                try
                {
                    // The eq filter matches the email exactly, and here it is escaped but not
                    // trimmed.
                    string url = $"{SupabaseUrl}/rest/v1/profiles?email=eq.{Uri.EscapeDataString(email)}";
                    using var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"), url);
                    request.Headers.Add("apikey", SupabaseKey);
                    request.Headers.Add("Authorization", $"Bearer {SupabaseKey}");
                    
                    // The body names only mac_address, so the PATCH changes that column and leaves
                    // the rest of the matched row as it is.
                    string json = $"{{\"mac_address\":\"{newMac}\"}}";
                    request.Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");
                    
                    // The result reflects only the HTTP status; the response body is not read.
                    var response = await http.SendAsync(request);
                    return response.IsSuccessStatusCode;
                }
                catch { }
                return false;
            }

            // VERIFY PASSWORD WITH SUPABASE AUTH
            public static async Task<bool> VerifyPasswordWithSupabaseAuthAsync(string email, string password)
            {
                try
                {
                    // The password grant succeeds only when the credentials are accepted; any
                    // token in the response body is discarded, so this serves purely as a yes/no
                    // check.
                    string url = $"{SupabaseUrl}/auth/v1/token?grant_type=password";
                    using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);
                    request.Headers.Add("apikey", SupabaseKey);

                    // Both email and password are trimmed before they are sent.
                    string json = JsonSerializer.Serialize(new { email = email.Trim(), password = password.Trim() });
                    request.Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    var response = await http.SendAsync(request);
                    return response.IsSuccessStatusCode;
                }
                catch { }
                return false;
            }

            // REGISTER A NEW PROFILE & SETUP SUPABASE AUTH
            public static async Task<bool> RegisterProfileAsync(string id, string username, string email, string mac, string password, int totalTokens = 1, string lang = "en")
            {
                // Two requests run in order: auth sign-up, then insertion of the profile row. A
                // failed sign-up returns false before any profile is written; a failed insert also
                // returns false, after the sign-up has already gone through.
                try
                {
                    string authUrl = $"{SupabaseUrl}/auth/v1/signup";
                    using (var authRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, authUrl))
                    {
                        authRequest.Headers.Add("apikey", SupabaseKey);
                        // The sign-up body carries the email as given and the trimmed password.
                        string authJson = JsonSerializer.Serialize(new { email, password = password.Trim() });
                        authRequest.Content = new System.Net.Http.StringContent(authJson, System.Text.Encoding.UTF8, "application/json");
                        if (!(await http.SendAsync(authRequest)).IsSuccessStatusCode) return false;
                    }

                    string profileUrl = $"{SupabaseUrl}/rest/v1/profiles";
                    using (var profileRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, profileUrl))
                    {
                        profileRequest.Headers.Add("apikey", SupabaseKey);
                        profileRequest.Headers.Add("Authorization", $"Bearer {SupabaseKey}");
                        // return=minimal asks the server to reply without echoing the inserted
                        // row, since only the status is checked.
                        profileRequest.Headers.Add("Prefer", "return=minimal");
                        // The anonymous object's property names become the JSON field names,
                        // matching the fields of SupabaseUserProfile.
                        string json = JsonSerializer.Serialize(new { id, username, email, mac_address = mac, total_tokens = totalTokens, preferred_language = lang });
                        profileRequest.Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");
                        var response = await http.SendAsync(profileRequest);
                        return response.IsSuccessStatusCode;
                    }
                }
                catch { }
                return false;
            }

            // GET LIVE TOKENS FROM CLOUD
            public static async Task<int> GetTotalTokensFromCloudAsync(string email)
            {
                // -1 stands for an unknown count, when the lookup failed or found no profile; 0 is
                // a real count of zero tokens.
                try
                {
                    var profile = await GetProfileByEmailAsync(email);
                    if (profile != null) return profile.total_tokens;
                }
                catch { }
                return -1;
            }
        }
    }
}
