/*
 * Tests the connect flow end to end: each test starts the device program on a pty pair (Line) and
 * MainForm on its own UI thread (App). It then clicks through the form and checks the log box,
 * status texts, the device's console output and the worker's log file. Nested using blocks dispose
 * App first, so the form closes before the device and the pty pair go away.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Xunit;

namespace Client.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectReadsTheDeviceSwitchesBaudAndKeepsAHeartbeat()
        {
            // This file's header supplies the name, date and V1.2.3beta (version bytes 1, 2, 3 and
            // suffix beta) that the device returns for function 2 and the form logs.
            string installed = Fw.Make("JM420T", 4096);
            using (Line line = new Line("JM420T", 256, installed))
            using (App app = new App("JM420T"))
            {
                app.Connect(line, "OK");
                app.WaitLog("设备连接成功!");
                Assert.Contains("BootLoader版本: V1.0", app.Log);
                Assert.Contains("名称: TestFirmware", app.Log);
                Assert.Contains("生成日期: 2026-12-13 08:30:05", app.Log);
                Assert.Contains("版本: V1.2.3beta", app.Log);
                Assert.Equal("已连接", app.Text("StaTools_StaText"));
                Assert.Equal("断开连接", app.Text("Btn_ConnectDevice"));
                // The device prints the rate from the function 3 request; the form's own port must
                // then also be at 115200.
                Assert.Contains("设置波特率: 115200", line.Output);
                Assert.True(app.Read(() => app.Get<SerialPort>("uart1").IsOpen && app.Get<SerialPort>("uart1").BaudRate == 115200));
                // The heartbeat is function 1 every 2 s once connected, each frame logged in hex.
                Func<string> connected = () => app.FileLog().Split(new[] { "系统状态 = Connected" }, 0)[1];
                App.WaitFor(() => connected().Contains("Rx:5A A5 01 01"), 5000);
                Assert.Contains("Tx:5A A5 01 01 00 00 10 C4", connected());
                // Data length 0x0C = 12: six bytes of JM420T, a 0, four bytes of V1.0 and a 0, as
                // the device's function 1 answer builds them.
                Assert.Contains("Rx:5A A5 01 01 00 0C 4A 4D 34 32 30 54 00 56 31 2E 30 00", connected());
            }
        }

        [Fact]
        public void CancelAtThePromptStopsAndEnablesEverything()
        {
            using (Line line = new Line("JM420T", 256))
            using (App app = new App("JM420T"))
            {
                app.Connect(line, "Cancel");
                app.WaitLog("用户已取消");
                Assert.Equal("已停止", app.Text("StaTools_StaText"));
                Assert.Equal("连接设备", app.Text("Btn_ConnectDevice"));
                Assert.True(app.Read(() => app.Get<GroupBox>("Group_PortSet").Enabled && app.Get<GroupBox>("Group_FWSet").Enabled && app.Get<GroupBox>("Group_Up").Enabled));
            }
        }

        [Fact]
        public void AnotherModelStopsWithMinus35()
        {
            using (Line line = new Line("JM341", 256))
            using (App app = new App("JM420T"))
            {
                app.Connect(line, "OK");
                app.WaitLog("已停止! 原因:-35,连接失败,您所选择的设备型号(JM420T)与实际设备(JM341)不匹配,请重新选择");
            }
        }

        [Fact]
        public void NoPortChosenStopsWithMinus6()
        {
            using (App app = new App("JM420T"))
            {
                app.Do(() => app.Get<ComboBox>("comboBox_UartNum").SelectedIndex = -1);
                app.Click("Btn_ConnectDevice");
                // Answer returns the caption and the text joined by a space.
                Assert.Equal("错误: 请选择正确的串口!", app.Answer("OK"));
                app.WaitLog("已停止! 原因:-6,串口打开失败 ,");
            }
        }

        [Fact]
        public void DisconnectSendsRunAndStopsWithMinus33()
        {
            using (Line line = new Line("JM420T", 256))
            using (App app = new App("JM420T"))
            {
                app.Connect(line, "OK");
                app.WaitLog("设备连接成功!");
                // The button toggles: clicking it while connected disconnects, and the device then
                // logs 运行固件, its answer to function 6.
                app.Click("Btn_ConnectDevice");
                app.WaitLog("已停止! 原因:-33,设备已断开连接,");
                line.WaitOutput("运行固件");
                Assert.Equal("连接设备", app.Text("Btn_ConnectDevice"));
            }
        }
    }
}
