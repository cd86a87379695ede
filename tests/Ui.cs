/*
 * Drives MainForm through reflection and a WinForms timer so tests can run the real UI without a
 * user. Click queues answers, raises the control's protected OnClick, then WaitFor pumps messages
 * until the queue is empty. The timer ticks only when messages are pumped, by WaitFor or by a
 * modal dialog's own loop, and each tick answers the topmost modal dialog from the shared queue
 * and records its text in Dialogs. The data folder is a fixed machine-wide path deleted on every
 * construction, which is why the assembly turns off test parallelization.
 */
using System.Reflection;
using LanreNia;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcadeBoxArchive.Tests
{
    /// <summary>
    /// Starts MainForm as Program does, on a fresh data folder, clicks its controls and answers the
    /// dialogs it opens: each answer is a DialogResult, or a string typed into the dialog's text box
    /// or file name box. A dialog with no answer queued gets its default (accept) button.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        /// <summary>
        /// Lets the reflection helpers reach MainForm's private and static members as well as
        /// public ones.
        /// </summary>
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        public static readonly string DataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/ArcadeBox Archive/";
        /// <summary>
        /// Scratch folder for files the tests create, kept with a trailing slash so file names can
        /// be appended directly.
        /// </summary>
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "arcadebox-tests") + "/";

        public readonly MainForm Form;
        public readonly List<string> Dialogs = new List<string>();
        /// <summary>
        /// Filled by Click and drained by AnswerOpenDialog, one answer per dialog, in the order the
        /// dialogs appear.
        /// </summary>
        private readonly Queue<object> answers = new Queue<object>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it can touch the dialogs; every 50 ms it
        /// checks for an open dialog.
        /// </summary>
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 50 };

        public Ui(Action<string>? seedDataFolder = null, bool keepData = false)
        {
            // keepData lets a test start a second form on data an earlier one left behind;
            // otherwise every run starts empty.
            if (Directory.Exists(DataFolder) && !keepData) Directory.Delete(DataFolder, true);
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(Temp);
            seedDataFolder?.Invoke(DataFolder);
            // Installs a WinForms synchronization context so awaits in the form's handlers resume
            // on this thread, where WaitFor pumps them.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            answerer.Tick += (s, e) => AnswerOpenDialog();
            answerer.Start();
            Form = new MainForm();
            Form.Show();
            // Processes pending messages so the form finishes loading before the first click.
            Application.DoEvents();
        }

        public static string Account(string account) => DataFolder + "Accounts/" + account + "/";

        /// <summary>
        /// Creates a ready-made profile folder with a title and Steam ID 620 for tests that need an
        /// existing library entry.
        /// </summary>
        public static string Disc(string account, string discId, string title)
        {
            string dir = Account(account) + "Profiles/Disc_" + discId + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "game_title.txt", title);
            File.WriteAllText(dir + "steam_id.txt", "620");
            return dir;
        }

        /// <summary>
        /// Writes a 64x48 PNG filled with one colour into Temp and returns its path.
        /// </summary>
        public static string Picture(string name, Color color)
        {
            using (Bitmap bitmap = new Bitmap(64, 48))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
                using (FileStream file = File.Create(Temp + name)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return Temp + name;
        }

        /// <summary>
        /// Looks up a field first and falls back to a property of the same name; an unknown name
        /// throws when the null property is used.
        /// </summary>
        public T Get<T>(string member) => (T)(typeof(MainForm).GetField(member, Members)?.GetValue(Form) ?? typeof(MainForm).GetProperty(member, Members)!.GetValue(Form)!);

        public void Set(string field, object value) => typeof(MainForm).GetField(field, Members)!.SetValue(Form, value);

        public object? Call(string method, params object[] args) => typeof(MainForm).GetMethod(method, Members)!.Invoke(Form, args);

        public string Text(string control) => Get<Control>(control).Text;

        public bool Shown(string control) => Get<Control>(control).Visible;

        /// <summary>Clicks a control as a user would and answers the dialogs that the click opens.</summary>
        public void Click(string control, params object[] dialogAnswers) => Click(Get<Control>(control), dialogAnswers);

        public void Click(Control control, params object[] dialogAnswers)
        {
            foreach (object answer in dialogAnswers) answers.Enqueue(answer);
            // OnClick is protected, so it is invoked by reflection; handlers run inside this call,
            // and any modal dialog they open is answered by the timer meanwhile.
            typeof(Control).GetMethod("OnClick", Members)!.Invoke(control, new object[] { EventArgs.Empty });
            // Returns once every queued answer is used, or fails after the timeout if an expected
            // dialog never opened.
            WaitFor(() => answers.Count == 0);
        }

        public void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            // Sleeping between DoEvents calls lets timers and continuations run without a busy
            // spin.
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // One more pump handles messages queued by the last step before the condition is
            // asserted.
            Application.DoEvents();
            Assert.True(condition(), "timed out waiting");
        }

        public void SendMessage(int msg)
        {
            // Builds a message for the form's handle and passes it straight to the protected
            // WndProc, bypassing the message queue.
            Message m = Message.Create(Form.Handle, msg, IntPtr.Zero, IntPtr.Zero);
            object[] args = { m };
            typeof(MainForm).GetMethod("WndProc", Members)!.Invoke(Form, args);
        }

        /// <summary>
        /// Walks the tree depth-first, yielding each control before its descendants.
        /// </summary>
        public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private void AnswerOpenDialog()
        {
            // The last visible modal form other than MainForm is taken as the dialog on top.
            Form? dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != Form && f.Visible && f.Modal);
            if (dialog == null) return;
            // With nothing queued, the answer is an empty string and is handled like any typed
            // answer.
            object answer = answers.Count > 0 ? answers.Dequeue() : "";
            Dialogs.Add(dialog.Text + ": " + string.Join(" ", All(dialog).OfType<Label>().Select(l => l.Text)));

            // A string answer fills the first text box and then still falls through to press the
            // accept button below; without a text box it goes into an editable combo, as in file
            // dialogs, whose Open or Save button is pressed instead.
            if (answer is string text && All(dialog).OfType<TextBox>().FirstOrDefault() is TextBox box)
            {
                box.Text = text;
            }
            else if (answer is string path && All(dialog).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown) is ComboBox fileName)
            {
                fileName.Text = path;
                All(dialog).OfType<Button>().First(b => b.Text.Contains("Open") || b.Text.Contains("Save")).PerformClick();
                return;
            }
            // A DialogResult answer presses the first button carrying that result; any other
            // answer presses the dialog's AcceptButton.
            Button button = answer is DialogResult result ? All(dialog).OfType<Button>().First(b => b.DialogResult == result) : (Button)dialog.AcceptButton;
            button.PerformClick();
        }

        public void Dispose()
        {
            // Stops the timer first so it no longer answers dialogs once the form is disposed.
            answerer.Stop();
            Form.Dispose();
        }
    }
}
