/*
 * Covers startup and shutdown of the main form. The model picker must list the form's DevList in
 * order, and the JM420T choice must set the window title and a nine-entry baud list showing
 * 115200. The port refresh must pick up a port opened after start, and the test button's message
 * must reach the worker's log file. Disposing the app must let the worker thread end within five
 * seconds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Client.Tests
{
    public class StartTests
    {
        [Fact]
        public void PickerOffersEveryModelAndTheChoiceSetsTitleAndBaudList()
        {
            using (App app = new App("JM420T"))
            {
                MainForm.DevInfo[] list = app.Form.DevList;
                Assert.Equal(list.Length, app.PickerItems.Length);
                for (int i = 0; i < list.Length; i++)
                {
                    // Each picker entry is the two DevList fields joined together, in the same
                    // order as the list.
                    Assert.Equal(list[i].软件适配产品 + list[i].适配产品的名称, app.PickerItems[i]);
                }
                Assert.Equal("JM420T专用固件升级工具 V2.2.8", app.Read(() => app.Form.Text));
                Assert.Equal("115200", app.Text("ComboBox_BaudRate"));
                Assert.Equal(9, app.Read(() => app.Get<ComboBox>("ComboBox_BaudRate").Items.Count));
            }
        }

        [Fact]
        public void RefreshListsAPortThatAppearedAfterStart()
        {
            // The line is opened after the app, so its port is absent from the list the form built
            // at start.
            using (App app = new App("JM420T"))
            using (Line line = new Line("JM420T", 256))
            {
                Assert.DoesNotContain(line.Port, app.Read(() => app.Get<ComboBox>("comboBox_UartNum").Items.Cast<string>().ToArray()));
                app.Click("Btn_ComRefresh");
                // Waiting first keeps the assertion from running before the refreshed list holds
                // the new port.
                App.WaitFor(() => app.Read(() => app.Get<ComboBox>("comboBox_UartNum").Items.Contains(line.Port)));
                Assert.Contains(line.Port, app.Read(() => app.Get<ComboBox>("comboBox_UartNum").Items.Cast<string>().ToArray()));
            }
        }

        [Fact]
        public void TheWorkerLogsToItsFileIncludingTheTestMessage()
        {
            using (App app = new App("JM420T"))
            {
                app.Call("Btn_Test_Click", null, EventArgs.Empty);
                // The file log is polled, not the on-screen log. The startup line is checked only
                // once the test message has arrived.
                App.WaitFor(() => app.FileLog().Contains("收到测试消息:1"));
                Assert.Contains("子线程已启动!", app.FileLog());
                Assert.Contains("收到测试消息:1", app.FileLog());
            }
        }

        [Fact]
        public void ClosingTheWindowEndsTheWorkerThread()
        {
            // There is no using block, because the app must stay alive until the worker is
            // captured, and disposing it is the step under test.
            App app = new App("JM420T");
            object child = app.Get<object>("WorkerThread");
            // Reflection reads the non-public instance field thread from the WorkerThread object.
            Thread worker = (Thread)child.GetType().GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(child);
            Assert.True(worker.IsAlive);
            app.Dispose();
            // Join returns false if the thread is still running after 5000 ms, which fails the
            // test.
            Assert.True(worker.Join(5000));
        }
    }
}
