/*
 * Fills the port list from the names the system reports and makes an unopened SerialPort for the
 * chosen one; CheckAvailablePorts has to run before Port_Get.
 */
using System.IO.Ports;
using System.Windows.Forms;

namespace Client
{
    /// <summary>
    /// 串口选择: 把本机现有的串口填入端口列表, 并按所选的端口名创建串口。波特率列表由界面设计器填写。
    /// </summary>
    public class Uart
    {
        private ComboBox ports;
        public SerialPort Port;

        public Uart(ref ComboBox ports, ref ComboBox baudRates)
        {
            this.ports = ports;
        }

        public void CheckAvailablePorts()
        {
            ports.Items.Clear();
            ports.Items.AddRange(SerialPort.GetPortNames());
            // With no ports the list stays empty, SelectedIndex is -1 and Port_Get gives null.
            if (ports.Items.Count > 0)
            {
                ports.SelectedIndex = 0;
            }
        }

        //未选择端口时 Port 为 null
        public void Port_Get()
        {
            if (ports.SelectedIndex < 0)
            {
                Port = null;
            }
            else
            {
                // The port is not opened and keeps the SerialPort defaults of 9600 baud 8N1.
                Port = new SerialPort(ports.Text);
            }
        }
    }
}
