using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Principal;

namespace LanreNia
{
    public partial class MainForm : Form
    {
        // Multi-language Translations Dictionary
        public static class LanguageDictionary
        {
            public static string CurrentLanguage = "en";

            private static readonly Dictionary<string, Dictionary<string, string>> Translations = new(StringComparer.OrdinalIgnoreCase)
            {
                { "btn_library", new() { {"en","Library"}, {"zh","游戏库"}, {"ru","Библиотека"}, {"es","Biblioteca"} } },
                { "btn_setup", new() { {"en","Set Up New Game"}, {"zh","设置新游戏"}, {"ru","Настроить игру"}, {"es","Configurar juego"} } },
                { "btn_tokens", new() { {"en","Tokens"}, {"zh","代币"}, {"ru","Жетоны"}, {"es","Fichas"} } },
                { "btn_generate_iso", new() { {"en","Generate Master ISO File..."}, {"zh","生成主 ISO 文件..."}, {"ru","Создать ISO..."}, {"es","Generar ISO Master..."} } },
                { "btn_burn_disc", new() { {"en","Burn a Disc"}, {"zh","刻录光盘"}, {"ru","Записать диск"}, {"es","Grabar un disco"} } },
                { "btn_scan_drive", new() { {"en","Scan Drive"}, {"zh","扫描驱动器"}, {"ru","Сканировать"}, {"es","Escanear unidad"} } },
                { "btn_refresh", new() { {"en","Refresh"}, {"zh","刷新"}, {"ru","Обновить"}, {"es","Actualizar"} } },
                { "btn_change_avatar", new() { {"en","Change Profile Picture"}, {"zh","更改头像"}, {"ru","Сменить аватар"}, {"es","Cambiar avatar"} } },
                { "btn_backup_vault", new() { {"en","Backup Profile Vault (.obv)"}, {"zh","备份个人资料库 (.obv)"}, {"ru","Резервная копия (.obv)"}, {"es","Copia de seguridad (.obv)"} } },
                { "btn_switch_account", new() { {"en","Switch Account / Log Out"}, {"zh","切换账户 / 注销"}, {"ru","Сменить аккаунт / Выйти"}, {"es","Cerrar sesión"} } },
                { "btn_buy_tokens", new() { {"en","Purchase More Tokens Online"}, {"zh","在线购买更多代币"}, {"ru","Купить жетоны онлайн"}, {"es","Comprar más fichas"} } },
                { "btn_refresh_vault", new() { {"en","Refresh Token Vault"}, {"zh","刷新代币库"}, {"ru","Обновить жетоны"}, {"es","Actualizar bóveda"} } },
                { "btn_apply_automation", new() { {"en","Apply Automation Settings"}, {"zh","应用自动化设置"}, {"ru","Применить настройки"}, {"es","Aplicar configuración"} } },
                { "btn_yes", new() { {"en","Yes"}, {"zh","是"}, {"ru","Да"}, {"es","Sí"} } },
                { "btn_no", new() { {"en","No"}, {"zh","否"}, {"ru","Нет"}, {"es","No"} } },
                { "btn_ok", new() { {"en","OK"}, {"zh","确定"}, {"ru","ОК"}, {"es","Aceptar"} } },
                { "btn_cancel", new() { {"en","Cancel"}, {"zh","取消"}, {"ru","Отмена"}, {"es","Cancelar"} } },
                { "btn_save_changes", new() { {"en","Save Changes (0 Tokens)"}, {"zh","保存更改 (0代币)"}, {"ru","Сохранить (0 жетонов)"}, {"es","Guardar (0 fichas)"} } },
                { "btn_reset_game", new() { {"en","Reset Game"}, {"zh","重置游戏"}, {"ru","Сбросить игру"}, {"es","Restablecer juego"} } },
                { "btn_change_icon", new() { {"en","Change Icon"}, {"zh","更改图标"}, {"ru","Сменить значок"}, {"es","Cambiar icono"} } },
                { "btn_change_art", new() { {"en","Change Art"}, {"zh","更改封面"}, {"ru","Сменить обложку"}, {"es","Cambiar portada"} } },
                { "btn_change_video", new() { {"en","Change Video"}, {"zh","更改视频"}, {"ru","Сменить видео"}, {"es","Cambiar vídeo"} } }
            };

            public static string GetString(string key)
            {
                if (Translations.TryGetValue(key, out var lang))
                {
                    if (lang.TryGetValue(CurrentLanguage, out var text)) return text;
                    if (lang.TryGetValue("en", out var enText)) return enText;
                }
                return key;
            }
        }

        // AES encoding to protect saved vault files
        public static class AesVaultSecurity
        {
            // Fixed AES key and initialization vector for vault encryption
            private static readonly byte[] AesKey = System.Text.Encoding.UTF8.GetBytes("<AES_KEY_PLACEHOLDER>");
            private static readonly byte[] AesIV = System.Text.Encoding.UTF8.GetBytes("<AES_IV_PLACEHOLDER>");

            public static string Encrypt(string plainText)
            {
                try
                {
                    using var aes = System.Security.Cryptography.Aes.Create();
                    aes.Key = AesKey;
                    aes.IV = AesIV;
                    var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                    using var ms = new System.IO.MemoryStream();
                    using (var cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    using (var sw = new System.IO.StreamWriter(cs))
                    {
                        sw.Write(plainText);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
                catch { return plainText; }
            }

            public static string Decrypt(string cipherText)
            {
                try
                {
                    byte[] cipherBytes = Convert.FromBase64String(cipherText.Trim());
                    using var aes = System.Security.Cryptography.Aes.Create();
                    aes.Key = AesKey;
                    aes.IV = AesIV;
                    var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    using var ms = new System.IO.MemoryStream(cipherBytes);
                    using var cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
                    using var sr = new System.IO.StreamReader(cs);
                    return sr.ReadToEnd();
                }
                catch { return cipherText; }
            }
        }

        // Background monitor that mounts the first ISO image found on a newly ready floppy drive
        private async void StartFloppyDriveMonitor()
        {
            while (true)
            {
                try
                {
                    if (chkScenarioA.Checked || chkScenarioB.Checked)
                    {
                        foreach (var drive in DriveInfo.GetDrives())
                        {
                            string d = drive.Name.ToUpper();
                            if (d.StartsWith("A:") || d.StartsWith("B:"))
                            {
                                bool isReady = false;
                                try { isReady = drive.IsReady && drive.TotalSize > 0; } catch { }
                                
                                bool wasReady = floppyDriveReadyStates.ContainsKey(d) && floppyDriveReadyStates[d];
                                
                                if (isReady && !wasReady)
                                {
                                    floppyDriveReadyStates[d] = true;
                                    var images = Directory.GetFiles(d, "*.iso", SearchOption.TopDirectoryOnly);
                                    if (images.Length > 0)
                                    {
                                        RunHiddenPowerShell("Mount-DiskImage -LiteralPath '" + EscapePowerShellSingleQuoted(images[0]) + "' -StorageType ISO -ErrorAction SilentlyContinue");
                                    }
                                }
                                else if (!isReady)
                                {
                                    floppyDriveReadyStates[d] = false;
                                }
                            }
                        }
                    }
                }
                catch { }
                await Task.Delay(2000);
            }
        }

        private static string EscapePowerShellSingleQuoted(string value)
        {
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                sb.Append(c);
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }

    static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
