using System.Net.Http;
using System.Text;

namespace ArcadeBoxArchive.Tests
{
    /// <summary>The account and token jobs against the Supabase stand-in (stubs/), started here on a free local port.</summary>
    public class AccountTests
    {
        private static readonly string CloudUrl = StartCloud();
        private static readonly HttpClient Http = new HttpClient();

        private static string StartCloud()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            SupabaseStandIn.Server.Start(port);
            return "http://127.0.0.1:" + port;
        }

        private static string Send(string method, string path, string json = "")
        {
            using var request = new HttpRequestMessage(new HttpMethod(method), CloudUrl + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("apikey", "test");
            return Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Registers the password through sign-up, then inserts a profile row with a random id, the
        /// given token total and language. The fixed MAC differs from the machine's, so a test can
        /// see the program overwrite it.
        /// </summary>
        private static void CloudAccount(string email, string password, int tokens, string language = "en")
        {
            Send("POST", "/auth/v1/signup", $"{{\"email\":\"{email}\",\"password\":\"{password}\"}}");
            Send("POST", "/rest/v1/profiles", $"{{\"id\":\"{Guid.NewGuid()}\",\"username\":\"u\",\"email\":\"{email}\",\"mac_address\":\"00:00:00:00:00:01\",\"total_tokens\":{tokens},\"preferred_language\":\"{language}\"}}");
        }

        /// <summary>
        /// SUPABASE_URL is set before the Ui is built. The lambda then writes last_account.dat, so
        /// the form starts already signed in as that email, and adds one disc profile per id.
        /// </summary>
        private static Ui SignedIn(string email, string cloudUrl, params string[] discs)
        {
            Environment.SetEnvironmentVariable("SUPABASE_URL", cloudUrl);
            return new Ui(data =>
            {
                File.WriteAllText(data + "last_account.dat", email);
                foreach (string disc in discs) Ui.Disc(email, disc, "Game " + disc);
            });
        }

        [Fact]
        public void SwitchAccountCreatesAnAccountSignsOutAndRefusesAWrongPassword()
        {
            using var ui = SignedIn("Guest", CloudUrl);
            // The arguments after the button are the email, the password, Yes and the username
            // neo. The profile read back at the end holds username neo.
            ui.Click("btnSwitchAccount", "new@arcade.test", "secret-1", DialogResult.Yes, "neo");
            ui.WaitFor(() => ui.Text("lblHeaderUser") == "new@arcade.test");
            // Dialogs[1] is the second dialog shown in this session.
            Assert.StartsWith("Password", ui.Dialogs[1]);
            Assert.Equal("Tokens: 1", ui.Text("lblHeaderTokens"));
            Assert.Equal("new@arcade.test", File.ReadAllText(Ui.DataFolder + "last_account.dat"));
            string profile = Send("GET", "/rest/v1/profiles?email=eq.new%40arcade.test");
            Assert.Contains("\"username\":\"neo\"", profile);
            Assert.Contains("\"mac_address\":\"" + MainForm.HardwareFingerprint.GetMacAddress() + "\"", profile);

            // An empty email signs out to Guest and rewrites last_account.dat as Guest.
            ui.Click("btnSwitchAccount", "");
            Assert.Equal("Guest", ui.Text("lblHeaderUser"));
            Assert.Equal("Guest", File.ReadAllText(Ui.DataFolder + "last_account.dat"));

            ui.Click("btnSwitchAccount", "NEW@arcade.test", "wrong", DialogResult.OK);
            ui.WaitFor(() => ui.Dialogs.Last().Contains("Sign In Failed"));
            Assert.Equal("Guest", ui.Text("lblHeaderUser"));

            ui.Click("btnSwitchAccount", "new@arcade.test", "secret-1");
            ui.WaitFor(() => ui.Text("lblHeaderUser") == "new@arcade.test");

            Send("POST", "/auth/v1/signup", "{\"email\":\"half@arcade.test\",\"password\":\"theirs\"}");
            ui.Click("btnSwitchAccount", "half@arcade.test", "mine", DialogResult.Yes, "neo", DialogResult.OK);
            ui.WaitFor(() => ui.Dialogs.Last().Contains("Registration Failed"));
            Assert.Equal("Guest", ui.Text("lblHeaderUser"));
            Assert.Equal("[]", Send("GET", "/rest/v1/profiles?email=eq.half%40arcade.test"));
        }

        [Fact]
        public void SigningInTakesTheCloudLanguageMacAndTokensLessTheLibrary()
        {
            // The cloud total is 5 tokens and the library holds two discs, so the header should
            // show 5 - 2 = 3.
            CloudAccount("ru@arcade.test", "pass-2", 5, "ru");
            Environment.SetEnvironmentVariable("SUPABASE_URL", CloudUrl);
            using var ui = new Ui(data =>
            {
                Ui.Disc("ru@arcade.test", "0000AAAA", "Portal");
                Ui.Disc("ru@arcade.test", "0000BBBB", "Half-Life");
            });
            ui.Click("btnSwitchAccount", "ru@arcade.test", "pass-2");
            ui.WaitFor(() => ui.Text("lblHeaderUser") == "ru@arcade.test");

            Assert.Equal("Tokens: 3", ui.Text("lblHeaderTokens"));
            Assert.Equal("Библиотека", ui.Text("btnTabLibrary"));
            Assert.Equal(2, ui.Get<FlowLayoutPanel>("flpLibraryGrid").Controls.Count);
            // Sign-in replaces the seeded 00:00:00:00:00:01 with this machine's MAC. WaitFor
            // allows the write to land after the header has already changed.
            ui.WaitFor(() => Send("GET", "/rest/v1/profiles?email=eq.ru%40arcade.test").Contains(MainForm.HardwareFingerprint.GetMacAddress()));
            // CurrentLanguage is static, so it is reset to keep later tests in English.
            MainForm.LanguageDictionary.CurrentLanguage = "en";
        }

        [Fact]
        public void RefreshTokenVaultGivesTheCloudTotalLessTheDiscsInTheLibrary()
        {
            CloudAccount("vault@arcade.test", "pass-3", 2);
            using var ui = SignedIn("vault@arcade.test", CloudUrl, "0000AAAA");
            // The cloud total is raised after start. The refresh must then give 7 - 1 disc = 6,
            // written to both labels and to tokens.dat.
            Send("PATCH", "/rest/v1/profiles?email=eq.vault%40arcade.test", "{\"total_tokens\":7}");

            ui.Click("btnTabTokens");
            ui.Click("btnRefreshVault");
            ui.WaitFor(() => ui.Text("lblHeaderTokens") == "Tokens: 6");
            Assert.Equal("6", ui.Text("lblTokenCountLarge"));
            Assert.Equal("6", File.ReadAllText(Ui.Account("vault@arcade.test") + "tokens.dat"));
        }

        [Fact]
        public void RefreshTellsWhenTheVaultCannotBeReached()
        {
            // Nothing listens on loopback port 1, so every request to this cloud fails. The test
            // expects a single dialog and an unchanged count of 0 tokens.
            using var ui = SignedIn("gone@arcade.test", "http://127.0.0.1:1");
            ui.Click("btnRefreshVault", DialogResult.OK);
            ui.WaitFor(() => ui.Dialogs.Count == 1);
            Assert.Contains("could not be reached", ui.Dialogs[0]);
            Assert.Equal("Tokens: 0", ui.Text("lblHeaderTokens"));
        }

        [Fact]
        public void PurchaseOpensTheStoreInTheBrowserAndTheStoreNeverTakesPayment()
        {
            string opened = Ui.Temp + "browser-opened.txt", browser = Ui.Temp + "browser.sh";
            File.Delete(opened);
            // The fake browser is a shell script that writes its first argument to a file, and
            // BROWSER points the program at it. chmod makes it runnable, so this test needs a
            // Unix-like system.
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x '" + browser + "'").WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", browser);

            using var ui = SignedIn("buyer@arcade.test", CloudUrl);
            ui.Click("btnBuyTokens");
            ui.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Trim() != "");
            string url = File.ReadAllText(opened).Trim();
            // The @ in the email arrives percent-encoded as %40 in the query.
            Assert.Equal(CloudUrl + "/purchase?email=buyer%40arcade.test", url);
            Assert.Contains("Payment not completed", Http.GetStringAsync(url).Result);
        }
    }
}
