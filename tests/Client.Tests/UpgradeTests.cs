/*
 * Runs upgrades against a Line opened for the JM420T with 256-byte packets. Each run checks that
 * the image the line received equals the data section of the firmware file. Other tests check the
 * order of log steps, an upgrade started by connecting alone, and the stops for no file, no
 * connection, or a file the load check refused.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Client.Tests
{
    public class UpgradeTests
    {
        static void AssertImageIsTheFilesData(string path, Line line)
        {
            byte[] file = File.ReadAllBytes(path);
            // The data section is the file minus its first 2048 and last 1024 bytes. A 4452-byte
            // file (3072 + 5*256 + 100) gives bytes 2048 to 3427, which is 1380 bytes.
            Assert.Equal(file.Skip(2048).Take(file.Length - 3072).ToArray(), File.ReadAllBytes(line.Image));
        }

        [Fact]
        public void UpgradeWritesTheFilesDataIntoTheDevice()
        {
            // 5 whole packets of 256 bytes and one of 100.
            string path = Fw.Make("JM420T", 3072 + 5 * 256 + 100);
            // The line is opened before the app, so its port already exists when the app lists
            // ports at start.
            using (Line line = new Line("JM420T", 256))
            using (App app = new App("JM420T"))
            {
                app.SetPath(path);
                app.WaitLog("固件加载成功");
                app.Connect(line, "OK");
                app.WaitLog("设备连接成功!");
                app.Click("Btn_StartDownload");
                app.WaitLog("固件更新完成");
                string log = app.Log;
                // Each step must appear in the log after the one before it. The whole log is
                // passed as the failure message.
                string[] steps = { "开始擦除!", "擦除完成", "下载开始!", "固件更新成功!", "固件已开始运行!", "固件更新完成" };
                for (int i = 1; i < steps.Length; i++)
                {
                    Assert.True(log.IndexOf(steps[i - 1]) < log.IndexOf(steps[i]), log);
                }
                // The progress report is looked for in the file log.
                Assert.Contains("进度查询成功: 100%", app.FileLog());
                // The connect button is expected to show 连接设备 again once the upgrade completes.
                Assert.Equal("连接设备", app.Text("Btn_ConnectDevice"));
                // The image is compared only after the line has seen 运行固件.
                line.WaitOutput("运行固件");
                AssertImageIsTheFilesData(path, line);
            }
        }

        [Fact]
        public void TickedAutoBoxUpgradesRightAfterConnecting()
        {
            // There are 1000 data bytes here: three full 256-byte packets and one of 232.
            string path = Fw.Make("JM420T", 3072 + 1000);
            using (Line line = new Line("JM420T", 256))
            using (App app = new App("JM420T"))
            {
                app.SetPath(path);
                app.WaitLog("固件加载成功");
                // The box is ticked before connecting, and no start click follows, so the upgrade
                // has to begin from the connection alone.
                app.Do(() => app.Get<CheckBox>("CheckBox_AutoDown").Checked = true);
                app.Connect(line, "OK");
                app.WaitLog("固件更新完成");
                line.WaitOutput("运行固件");
                AssertImageIsTheFilesData(path, line);
            }
        }

        [Fact]
        public void StartWithoutFileOrConnectionIsRefused()
        {
            using (App app = new App("JM420T"))
            {
                // With no file loaded the refusal is a dialog. With a file but no device, the stop
                // is a log line carrying -31 instead.
                app.Click("Btn_StartDownload");
                Assert.Equal("错误 您还未选择固件,请先加载固件!", app.Answer("OK"));
                app.SetPath(Fw.Make("JM420T", 4096));
                app.WaitLog("固件加载成功");
                app.Click("Btn_StartDownload");
                app.WaitLog("已停止! 原因:错误,-31,设备未连接,请先连接设备");
            }
        }

        [Fact]
        public void StartWithAFileTheCheckRefusedStopsWithMinus11()
        {
            // Both files fail the load check, yet the device still connects and start can be
            // pressed. That run must then stop with -11.
            var cases = new[]
            {
                new { Code = "-8,选择的固件不适用该设备或软件", Path = Fw.Make("JM341", 4096) },
                new { Code = "-6,固件长度不足", Path = Fw.Make("JM420T", 2047) },
            };
            foreach (var c in cases)
            {
                // A fresh line and app are made for each case so that state does not carry from
                // one case into the next.
                using (Line line = new Line("JM420T", 256))
                using (App app = new App("JM420T"))
                {
                    app.SetPath(c.Path);
                    Assert.Equal("固件加载失败: " + c.Code, app.Answer("OK"));
                    app.Connect(line, "OK");
                    app.WaitLog("设备连接成功!");
                    app.Click("Btn_StartDownload");
                    app.WaitLog("已停止! 原因:错误,-11,固件未通过校验");
                    // The line's output must not contain 开始下载.
                    Assert.DoesNotContain("开始下载", line.Output);
                }
            }
        }
    }
}
