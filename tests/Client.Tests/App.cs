using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>
    /// Runs the program's MainForm on a UI thread of its own, as Program.Main does, picks the model in
    /// the picker there, and lets a test read and drive the form on that thread.
    /// </summary>
    public sealed class App : IDisposable
    {
        //The worker's log path C:\DebugLog\BootLoader\ChildThread.log, as MONO_IOMAP=all maps it.
        const string LogPath = "C:/DebugLog/BootLoader/ChildThread.log";
        public MainForm Form;
        public string[] PickerItems;
        Thread thread;
        long logStart;

        public App(string model)
        {
            logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
            ManualResetEvent shown = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                Form = new MainForm();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    DevSelForm picker = Application.OpenForms.OfType<DevSelForm>().FirstOrDefault();
                    if (picker == null)
                    {
                        return;
                    }
                    timer.Stop();
                    ComboBox list = picker.Controls.OfType<ComboBox>().Single();
                    PickerItems = list.Items.Cast<string>().ToArray();
                    list.SelectedIndex = Array.FindIndex(PickerItems, x => x.StartsWith(model + " "));
                    picker.AcceptButton.PerformClick();
                };
                timer.Start();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.WaitOne(30000), "MainForm was not shown");
        }

        public static void WaitFor(Func<bool> done, int ms = 20000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
            {
                Thread.Sleep(50);
            }
        }

        public T Read<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        //Posted, not waited for: what it does may open a modal message box that the test answers after.
        public void Do(Action a)
        {
            Form.BeginInvoke(a);
        }

        public T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
        }

        public void Call(string method, params object[] args)
        {
            Do(() => typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args));
        }

        public string Text(string name)
        {
            return Read(() => Get<object>(name) is ToolStripItem item ? item.Text : Get<Control>(name).Text);
        }

        public void Click(string button)
        {
            Do(() => Get<Button>(button).PerformClick());
        }

        public void SetPath(string path)
        {
            Do(() => Get<TextBox>("Box_FirmwarePath").Text = path);
        }

        public string Log
        {
            get { return Text("textBox_Log"); }
        }

        public void WaitLog(string text)
        {
            WaitFor(() => Log.Contains(text));
            Assert.Contains(text, Log);
        }

        //What the worker has written to its log file since this form started.
        public string FileLog()
        {
            using (FileStream fs = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Position = logStart;
                return new StreamReader(fs).ReadToEnd();
            }
        }

        //Waits for a message box, clicks its button ("OK" or "Cancel") and returns "caption text".
        public string Answer(string button)
        {
            Form box = null;
            WaitFor(() => (box = Read(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null);
            Assert.NotNull(box);
            string text = Read(() => box.Text + " " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            Do(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick());
            WaitFor(() => Read(() => !Application.OpenForms.Cast<Form>().Contains(box)));
            return text;
        }

        //Chooses the line's port, clicks 连接设备 and, once the device has seen the boot code, answers
        //the power-cycle prompt.
        public void Connect(Line line, string answer)
        {
            Do(() => Get<ComboBox>("comboBox_UartNum").SelectedItem = line.Port);
            Click("Btn_ConnectDevice");
            line.WaitOutput("收到引导码");
            Assert.StartsWith("请重启设备: 请给设备重新上电", Answer(answer));
        }

        public void Dispose()
        {
            Do(() => Form.Close());
            thread.Join(10000);
        }
    }

    /// <summary>
    /// The device stand-in on a socat pty pair whose program end is Port.
    /// </summary>
    public sealed class Line : IDisposable
    {
        public readonly string Port = "/dev/ttyUSB9";
        public readonly string Image = Path.GetTempFileName();
        readonly string deviceEnd = Path.Combine(Path.GetTempPath(), "jm-device-tty");
        readonly StringBuilder output = new StringBuilder();
        Process socat;
        Process device;

        public Line(string model, int packet, string installed = "")
        {
            File.Delete(Port);
            File.Delete(deviceEnd);
            socat = Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + deviceEnd);
            App.WaitFor(() => File.Exists(Port) && File.Exists(deviceEnd));
            device = Start("mono", string.Join(" ", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device.exe"), deviceEnd, model, "V1.0", packet, Image, installed));
            device.OutputDataReceived += (s, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            device.BeginOutputReadLine();
            WaitOutput("等待引导码");
        }

        static Process Start(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 });
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void WaitOutput(string text)
        {
            App.WaitFor(() => Output.Contains(text));
            Assert.Contains(text, Output);
        }

        public void Dispose()
        {
            device.Kill();
            socat.Kill();
            device.WaitForExit();
            socat.WaitForExit();
            File.Delete(Port);
            File.Delete(deviceEnd);
        }
    }

    /// <summary>
    /// Makes .JMBin files as 固件校验解析 reads them: "JMBin" at 0, the device type at 10, the version at
    /// 26, the name at 38 and the date at 70, and a last 1024-byte check block with check type 1, hash
    /// length 20 and the SHA1 of everything before the block. spoil changes the bytes after that.
    /// </summary>
    public static class Fw
    {
        public static string Make(string devType, int length, Action<byte[]> spoil = null)
        {
            byte[] f = new byte[length];
            new Random(length).NextBytes(f);
            Put(f, 0, "JMBin", 10);
            Put(f, 10, devType, 16);
            Put(f, 26, "\x01\x02\x03\0beta", 12);
            Put(f, 38, "TestFirmware", 32);
            Put(f, 70, "\x1A\x0C\x0D\x08\x1E\x05", 16);
            int block = length - 1024;
            Put(f, block, "\0\x01\0\x14", 4);
            Array.Copy(SHA1.Create().ComputeHash(f, 0, block), 0, f, block + 4, 20);
            spoil?.Invoke(f);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".JMBin");
            File.WriteAllBytes(path, f);
            return path;
        }

        static void Put(byte[] f, int at, string text, int size)
        {
            Array.Clear(f, at, size);
            Encoding.ASCII.GetBytes(text).CopyTo(f, at);
        }
    }
}
