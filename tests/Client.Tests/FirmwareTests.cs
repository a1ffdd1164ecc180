/*
 * Checks firmware loading in the main form for the JM420T model. A good file handed over through a
 * simulated drop fills the name, version, date and size labels. Files altered at chosen bytes, too
 * short, built for another model, or missing are refused, each with a dialog carrying its own code
 * and message.
 */
using System.Windows.Forms;
using Xunit;

namespace Client.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void ADroppedGoodFileShowsItsNameVersionDateAndSize()
        {
            string path = Fw.Make("JM420T", 10240);
            using (App app = new App("JM420T"))
            {
                DataObject drop = new DataObject(DataFormats.FileDrop, new[] { path });
                // The drop handler is called directly with a FileDrop data object, so no real
                // mouse drag is needed. The labels are read only after waiting for the success
                // line in the log.
                app.Call("Event_DragDrop", null, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                app.WaitLog("固件加载成功");
                Assert.Equal("固件名称: TestFirmware", app.Text("Label_FWName"));
                Assert.Equal("固件版本: V1.2.3beta", app.Text("Label_FWVer"));
                Assert.Equal("固件生成日期: 2026-12-13 08:30:05", app.Text("Label_FWDate"));
                // The 10240-byte file is shown as 10.00KB, which is 10240 / 1024.
                Assert.Equal("固件大小: 10.00KB", app.Text("Label_FWSize"));
            }
        }

        [Fact]
        public void EachBadFileIsRefusedWithItsCode()
        {
            // block is 9216, so the edits below touch bytes 9217, 9219 and 9220, all inside the
            // last 1024 bytes of the 10240-byte file.
            int block = 10240 - 1024;
            // Each case changes one thing from a good file (its first byte, one tail byte, the
            // length or the model) and expects its own negative code.
            var cases = new[]
            {
                new { Code = "-1,选择的文件不是有效的固件文件", Path = Fw.Make("JM420T", 10240, f => f[0] = (byte)'X') },
                new { Code = "-3,校验类型错误", Path = Fw.Make("JM420T", 10240, f => f[block + 1] = 2) },
                new { Code = "-4,固件已损坏", Path = Fw.Make("JM420T", 10240, f => f[block + 3] = 100) },
                new { Code = "-5,固件已损坏", Path = Fw.Make("JM420T", 10240, f => f[block + 4] ^= 1) },
                new { Code = "-6,固件长度不足", Path = Fw.Make("JM420T", 2047) },
                new { Code = "-8,选择的固件不适用该设备或软件", Path = Fw.Make("JM341", 10240) },
            };
            using (App app = new App("JM420T"))
            {
                // One app serves every case, so each refusal is answered with OK before the next
                // path is set. Answer gives back the dialog text that is compared here.
                foreach (var c in cases)
                {
                    app.SetPath(c.Path);
                    Assert.Equal("固件加载失败: " + c.Code, app.Answer("OK"));
                }
                // A path that does not exist yields a separate message with no numeric code.
                app.SetPath("/no/such/firmware.JMBin");
                Assert.Equal("错误: 路径错误或文件不存在!", app.Answer("OK"));
            }
        }
    }
}
