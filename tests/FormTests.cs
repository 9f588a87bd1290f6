/*
 * Xunit tests that drive the forms on the test thread: OnNextForm arms a one-shot timer before a
 * blocking call such as Application.Run or ShowDialog, so its callback acts on the newest window
 * inside that call's message loop. Parallel runs are off because the tests share
 * Application.OpenForms and the device port.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HHD264;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HHD264.Tests
{
    public class FormTests
    {
        // Runs Act on the newest open window once the message loop of the next modal call runs.
        static void OnNextForm(Action<Form> Act)
        {
            // This WinForms Timer ticks only while a message loop pumps, which means inside the
            // caller's next modal call; it stops first so Act runs once, on the last entry of
            // OpenForms.
            Timer Tick = new Timer { Interval = 300 };
            Tick.Tick += (s, e) =>
            {
                Tick.Stop();
                Act(Application.OpenForms[Application.OpenForms.Count - 1]);
            };
            Tick.Start();
        }

        static void Click(Form Window, string Name)
        {
            ((Button)Window.Controls.Find(Name, true)[0]).PerformClick();
        }

        static void SelectFirmwareFile(FormUpgrade Upgrade, string FileName)
        {
            OnNextForm(Dialog =>
            {
                // Flattens two levels only: each top-level control and its direct children.
                Control[] All = Dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Concat(new[] { c })).ToArray();
                // The exact-type ComboBox with empty text takes the path before Open is pressed.
                All.First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = FileName;
                ((Button)All.First(c => c is Button && c.Text == "Open")).PerformClick();
            });
            // Armed first because this click blocks until the dialog closes.
            Click(Upgrade, "buttonUpgradeFormSelectFile");
        }

        [Fact]
        public void ProgramOpensMainWindow()
        {
            Form Seen = null;
            bool Visible = false;
            OnNextForm(Window =>
            {
                Seen = Window;
                Visible = Window.Visible;
                Window.Close();
            });
            // Runs Program.Main; Application.Run returns once the callback closes the window, and
            // Visible was read before Close.
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            Assert.IsType<Form1>(Seen);
            Assert.True(Visible);
        }

        [Fact]
        public void UpgradeButtonOpensModalDialogAndCancelClosesIt()
        {
            using (Form1 Main = new Form1())
            {
                Main.Show();
                Form Dialog = null;
                bool Modal = false;
                OnNextForm(Window =>
                {
                    Dialog = Window;
                    Modal = Window.Modal;
                    Click(Window, "buttonUpgradeFormCancel");
                });
                Click(Main, "buttonForm1Upgrade");
                Assert.IsType<FormUpgrade>(Dialog);
                Assert.True(Modal);
                Assert.True(Dialog.IsDisposed);
            }
        }

        [Fact]
        public void SelectFirmwareFileSendsWholeImageToDevice()
        {
            string Image = Path.Combine(Path.GetTempPath(), "upgrade-test.pkg");
            string Received = Path.GetTempFileName();
            // 17384 bytes from a fixed seed, the count the stub must report below.
            byte[] Data = new byte[2 * 8192 + 1000];
            new Random(1).NextBytes(Data);
            File.WriteAllBytes(Image, Data);
            string Stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStub.exe");
            ProcessStartInfo Start = new ProcessStartInfo("mono", "\"" + Stub + "\" " + ConfigurationManager.AppSettings["DevicePort"] + " \"" + Received + "\"");
            Start.UseShellExecute = false;
            Start.RedirectStandardOutput = true;
            using (Process Device = Process.Start(Start))
            using (FormUpgrade Upgrade = new FormUpgrade(new DebugForm()))
            {
                // Blocks until the stub prints its listening line, so the upload cannot try to
                // connect before the listener starts.
                Device.StandardOutput.ReadLine();
                Upgrade.Show();
                SelectFirmwareFile(Upgrade, Image);
                Assert.Equal(Image, Upgrade.Controls.Find("textBoxUpgradeFormFilename", false)[0].Text);
                // The stub exits only after the whole image arrives; it is killed on timeout so it
                // does not stay running.
                bool Exited = Device.WaitForExit(10000);
                if (!Exited)
                {
                    Device.Kill();
                }
                Assert.True(Exited);
                Assert.Equal("Got 17384 bytes", Device.StandardOutput.ReadLine());
            }
            Assert.Equal(Data, File.ReadAllBytes(Received));
        }

        [Fact]
        public void ErrorsShowInDebugWindow()
        {
            DebugForm Debug = new DebugForm();
            Debug.Show();
            // Relies on Close arriving as a user close, which DebugForm only hides, so the same
            // instance can be shown again.
            Debug.Close();
            FormUpgrade Upgrade = new FormUpgrade(Debug);
            Assert.False(Upgrade.ReadBinImage(Path.Combine(Path.GetTempPath(), "missing.pkg")));
            Assert.True(Debug.Visible);
            Assert.Contains("ERROR ReadBinImage() File doesn't exist", Debug.Controls[0].Text);

            string Image = Path.Combine(Path.GetTempPath(), "unreachable-test.pkg");
            // With no stub running, the send to the device port fails and the click must log an
            // error.
            File.WriteAllBytes(Image, new byte[100]);
            Debug.Close();
            Upgrade.Show();
            SelectFirmwareFile(Upgrade, Image);
            Assert.True(Debug.Visible);
            // \r?\n accepts Environment.NewLine on both Windows and Unix, and a non-empty line
            // must follow it.
            Assert.Matches(@"ERROR buttonUpgradeFormSelectFile_Click\(\) - \(\d+\)\r?\n.+", Debug.Controls[0].Text);
        }
    }
}
