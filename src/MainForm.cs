/*
 * Drives a serial-port bootloader session for a product picked from a fixed list. The form
 * collects the port, baud rate and firmware file, and a background loop does all the port work.
 * Form handlers put Message objects on QMessage under a lock. WorkerThread_cb drains that queue
 * every 10 ms through MessageCheck and Message_Dispose, then advances the pramSta state machine in
 * PramSta_Ckeck. A firmware file is written by Download only when its path equals the one last
 * approved by 固件校验解析, and failed connection or download steps end in stop, which resets pramSta
 * and closes the port. Results and progress return to WorkerThread_main_cb through
 * WorkerThread.Post2Main, which updates the log, status strip and groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MyClass.ChildThread;
using System.Diagnostics;//使用计时器头文件
using System.IO.Ports;//调用串口通信的时候需要用的头文件
using Client.Class.MyConvert;
using Modbus;
using System.IO;
using System.Management;//需要使用NET自带的API
using System.Security.Cryptography;
using System.Threading;
using Client.Class.FileLog;


namespace Client
{
    /// <summary>
    /// Holds both the interface and the worker-side protocol code. Fields such as softConfig,
    /// pramSta, 帧结束时间, MaxPackageLen, BL_Ver and 校验通过的固件 are read and written by the worker loop,
    /// while the controls are touched by the handlers and by WorkerThread_main_cb.
    /// </summary>
    public class MainForm : Form
    {


        /// <summary>
        /// Index into DevList, set from the selection dialog in MainForm_Load. The private
        /// properties below read DevList[DevIndex], so it must stay within 0..DevList.Length-1 or
        /// every model check throws.
        /// </summary>
        public int DevIndex = 0;
        private LogOut Log;
        private SerialPort uart1;
        private ChildThread WorkerThread;
        private SoftConfig softConfig;
        private PramSta pramSta;
        public Uart uart;

        /// <summary>
        /// Per-product strings. 软件适配产品 and 适配产品的名称 label the selection list and title, 型号校验用的产品型号
        /// is compared with the model the device reports, and 固件所支持产品校验用的产品型号 with the device type
        /// stored in a firmware file. The values written here are only defaults that each DevList
        /// entry overrides.
        /// </summary>
        public class DevInfo
        {
            public string 软件适配产品 = "JM420T";
            public string 型号校验用的产品型号 = "JM420T";
            public string 固件所支持产品校验用的产品型号 = "JM420T";
            public string 适配产品的名称 = "  ";
            public string 软件名称 = "专用固件升级工具 ";
        }

        /// <summary>
        /// Shown by the selection dialog in this order, so an entry's position is the DevIndex the
        /// dialog returns; reordering changes which index picks which product.
        /// </summary>
        public DevInfo[]  DevList = new DevInfo[]{
            new DevInfo { 软件适配产品 = "JM341", 型号校验用的产品型号 = "JM341", 固件所支持产品校验用的产品型号 = "JM341",  适配产品的名称 = " 工业级串口数据记录仪",                  软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JM341P", 型号校验用的产品型号 = "JM341P", 固件所支持产品校验用的产品型号 = "JM341P", 适配产品的名称 = " 工业级串口数据记录仪(增强版)",            软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JM342", 型号校验用的产品型号 = "JM342", 固件所支持产品校验用的产品型号 = "JM342",   适配产品的名称 = " Modbus主机数据记录仪",                  软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JM420T", 型号校验用的产品型号 = "JM420T", 固件所支持产品校验用的产品型号 = "JM420T", 适配产品的名称 = " 多功能频率计&转速表",                      软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JM421T", 型号校验用的产品型号 = "JM421T", 固件所支持产品校验用的产品型号 = "JM421T", 适配产品的名称 = " 多功能光栅表&计数器&计米器",            软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3203K", 型号校验用的产品型号 = "JMP3203K", 固件所支持产品校验用的产品型号 = "JMP3203K",    适配产品的名称 = " 数字电源",                           软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3203KP", 型号校验用的产品型号 = "JMP3203KP", 固件所支持产品校验用的产品型号 = "JMP3203KP",适配产品的名称 = " 数字电源(通信版)",                 软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3205K", 型号校验用的产品型号 = "JMP3205K", 固件所支持产品校验用的产品型号 = "JMP3205K",    适配产品的名称 = " 数字电源",                           软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3205KP", 型号校验用的产品型号 = "JMP3205KP", 固件所支持产品校验用的产品型号 = "JMP3205KP",适配产品的名称 = " 数字电源(通信版)",                 软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3206K", 型号校验用的产品型号 = "JMP3206K", 固件所支持产品校验用的产品型号 = "JMP3206K",    适配产品的名称 = " 数字电源",                           软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3206KP", 型号校验用的产品型号 = "JMP3206KP", 固件所支持产品校验用的产品型号 = "JMP3206KP",适配产品的名称 = " 数字电源(通信版)",                 软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3210K", 型号校验用的产品型号 = "JMP3210K", 固件所支持产品校验用的产品型号 = "JMP3210K",    适配产品的名称 = " 数字电源 ",                          软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3210KP", 型号校验用的产品型号 = "JMP3210KP", 固件所支持产品校验用的产品型号 = "JMP3210KP",适配产品的名称 = " 数字电源(通信版)",                 软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP6412K", 型号校验用的产品型号 = "JMP6412K", 固件所支持产品校验用的产品型号 = "JMP6412K",适配产品的名称 = " 数字电源 ",                          软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP6412KP", 型号校验用的产品型号 = "JMP6412KP", 固件所支持产品校验用的产品型号 = "JMP6412KP",适配产品的名称 = " 数字电源(通信版)",             软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP3205KP_open", 型号校验用的产品型号 = "JMP3205KP_open", 固件所支持产品校验用的产品型号 = "JMP3205KP_open",适配产品的名称 = " 数字电源(开源·通信版)",             软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JMP6405KP_open", 型号校验用的产品型号 = "JMP6405KP_open", 固件所支持产品校验用的产品型号 = "JMP6405KP_open",适配产品的名称 = " 数字电源(开源·通信版)",             软件名称 = "专用固件升级工具 " },

            new DevInfo { 软件适配产品 = "JM536-32", 型号校验用的产品型号 = "JM536-32", 固件所支持产品校验用的产品型号 = "JM536-32",适配产品的名称 = " 32路LED亮灭采集卡",             软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JM536-16", 型号校验用的产品型号 = "JM536-16", 固件所支持产品校验用的产品型号 = "JM536-16",适配产品的名称 = " 16路LED亮灭采集卡",             软件名称 = "专用固件升级工具 " },
          new DevInfo { 软件适配产品 = "JM535B-20", 型号校验用的产品型号 = "JM535B-20", 固件所支持产品校验用的产品型号 = "JM535B-20",适配产品的名称 = " 20路LED颜色亮度采集分析仪",             软件名称 = "专用固件升级工具 " },
            new DevInfo { 软件适配产品 = "JM535B-16", 型号校验用的产品型号 = "JM535B-16", 固件所支持产品校验用的产品型号 = "JM535B-16",适配产品的名称 = " 16路LED颜色亮度采集分析仪",             软件名称 = "专用固件升级工具 " },

        };

        /// <summary>
        /// Each property re-reads DevList[DevIndex] on every access, so the title parts and both
        /// model checks always follow the current DevIndex.
        /// </summary>
        private string 软件适配产品 { get => DevList[DevIndex].软件适配产品; }
        private string 型号校验用的产品型号 { get => DevList[DevIndex].型号校验用的产品型号; }
        private string 固件所支持产品校验用的产品型号 { get => DevList[DevIndex].固件所支持产品校验用的产品型号; }

        
        private string 软件名称 { get => DevList[DevIndex].软件名称; }
        private string 软件版本号 = "V2.2.8";

        //9600~1Mbps
        private int[] StopTimeList = new int[9]{
            50,//9600
            50,//19200
            40,//38400
            30,//57600
            20,//115200
            20,//230400
            20,//256000
            10,//460800
            10//921600
        };


        /// <summary>
        /// Connection settings captured from the form when connect is pressed and handed to the
        /// worker in the ConnectDevice message. The worker keeps them in softConfig and later
        /// overwrites FirmwarePath and EraseAll from each accepted StartDownLoad message.
        /// </summary>
        public class SoftConfig
        {
            public SerialPort sp;
            public int baudrate;
            public string FirmwarePath = "";
            public bool AutoDown;
            public bool AutoRun;
            public bool EraseAll;
            public int BaudRateIndex;
        }

        /// <summary>
        /// Header fields parsed by 固件校验解析 and shown by WorkerThread_main_cb. Each array length
        /// equals the slice copied from the file header (Ver 12, DevType 16, Name 32, Date 16
        /// bytes), and Size is the whole file length in bytes.
        /// </summary>
        public class FirmwareInfo
        {
            public int FormatVer;
            public int Size;//固件大小,单位:字节
            //DevInfo:
            public byte[] Ver = new byte[12];
            public byte[] DevType = new byte[16];
            public byte[] Name = new byte[32];
            public byte[] Date = new byte[16];
        }

        /// <summary>
        /// Envelope used in both directions between form and worker. The type decides which fields
        /// count: sta1 carries an error code, progress percent or flag, str1 a path or message,
        /// str2 extra error text, and Obj1 a SoftConfig, a string[] of device info or a
        /// FirmwareInfo.
        /// </summary>
        public class Message
        {
            public enum MessType
            {
                Init,
                OpenPort,
                ColsePort,
                PortOpenOK,
                PortOpenFalse,
                OpenRelays,
                CloseRelays,
                CtrlRelays,
                ConnectDevice,
                FatalError,
                ReStartOK,
                UserCancel,
                ConnectOK,
                Test,
                StartErase,
                擦除进度更新,
                EraesOK,
                StartDownLoad,
                StartDownLoadData,
                下载进度更新,
                DownLoadOK,
                RunOK,
                固件校验及解析,
                固件校验及解析完成,
                Disconnected
            }

            public MessType MessageType;
            public int sta1;
            public int sta2;
            public string str1;
            public string str2;
            public int[] intArray1;
            public int[] intArray2;
            public object Obj1;
            public object Obj2;

        }

        /// <summary>
        /// Worker connection state read by PramSta_Ckeck on each loop. 准备重启 sends boot bytes, 已经重启
        /// identifies the device and switches the baud rate, GetInfo reads the installed firmware,
        /// Connected keeps a heartbeat, and Downloading runs Download. stop returns it to
        /// Unconnected.
        /// </summary>
        public enum PramSta
        {
            Unconnected,
            准备重启,
            已经重启,
            Connected,
            GetInfo,
            Downloading
        }

        /// <summary>
        /// Form-to-worker queue. Every access is inside lock (QMessage), because handlers enqueue
        /// on the interface thread while MessageCheck dequeues on the worker.
        /// </summary>
        Queue<Message> QMessage = new Queue<Message>();
        /// <summary>
        /// Silence gap in milliseconds that Device_WriteCmd waits between two reads of BytesToRead
        /// to decide a reply has ended. It is reset to StopTimeList[0] on each connect, because the
        /// port opens at 9600, and set to StopTimeList[BaudRateIndex] after the device accepts the
        /// new rate; StopTimeList has one entry per ComboBox_BaudRate item, in the same order.
        /// </summary>
        int 帧结束时间 = 50;//9600波特率下的3.5T时间

        /// <summary>
        /// Heartbeat timer for the Connected state in PramSta_Ckeck. Device_WriteCmd declares its
        /// own local Stopwatch under the same name, so the two never share state.
        /// </summary>
        public Stopwatch time = new Stopwatch();//新建进度查询计时器

        /// <summary>
        /// Only builds the controls; the worker, the log and the product choice come later in
        /// MainForm_Load.
        /// </summary>
        public MainForm()
        {

            InitializeComponent();
        }

        //界面初始化加载时触发的事件
        void MainForm_Load(object sender, EventArgs e)
        {
            // Builds the dialog entries by joining each product code and display name, index for
            // index with DevList.
            string[] tempList = new string[DevList.Length];
            for (int i = 0; i < DevList.Length; i++)
            {
                tempList[i] = DevList[i].软件适配产品 + DevList[i].适配产品的名称;
            }
            DevSelForm df = new DevSelForm(tempList);
            df.ShowDialog();
            // df.index is read after ShowDialog returns, without checking how the dialog closed.
            // From here on the title, both model checks and firmware matching depend on it.
            DevIndex = df.index;

            this.Text = 软件适配产品 + 软件名称 + 软件版本号;
            // Log writes to the on-form log box. It is separate from ctLog, which the worker
            // writes to a file.
            Log = new LogOut(textBox_Log);
            this.StartPosition = FormStartPosition.CenterScreen;
            // Creates the worker with WorkerThread_cb as its body. WorkerThread must exist before
            // any Post2Main or Stop call, and MainForm_FormClosing guards its Stop with a null
            // check.
            WorkerThread = new ChildThread(null, WorkerThread_cb);
            // A file dropped on the path box fills it, which raises Box_FirmwarePath_TextChanged
            // and starts firmware validation.
            DragInit(Box_FirmwarePath);

            // The firmware labels stay hidden until a file passes 固件校验解析; Label_FWName keeps its
            // hint text visible.
            Label_FWVer.Visible = false;
            Label_FWDate.Visible = false;
            Label_FWSize.Visible = false;
            Log.WriteStringLine("");
        }
        /// <summary>
        /// Port enumeration is put off until Shown, so the window is already on screen while
        /// UartConfig_Init scans the ports.
        /// </summary>
        void MainForm_Shown(object sender, EventArgs e)
        {
            UartConfig_Init();
        }
        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (WorkerThread != null)
            {
                // Stopping inside the queue lock keeps a handler from enqueuing at the same moment
                // the worker is being stopped.
                lock (QMessage)
                {
                    WorkerThread.Stop();
                }
            }
        }
        /// <summary>
        /// Console demonstration of a Modbus RTU slave with unit 1 on a fixed port at 9600 baud, 8
        /// data bits, even parity and one stop bit. Its loop has no exit, so a caller never gets
        /// control back.
        /// </summary>
        void Test_ModbusRTUSlave()
        {
            byte unit_id = 1;

            // Datastore holds the register and coil arrays that the listener serves and that this
            // loop reads and writes.
            Datastore slave1 = new Datastore(unit_id);

            ModbusSlaveSerial msTest = new ModbusSlaveSerial(new Datastore[] { slave1 }, ModbusSerialType.RTU, "COM1", 9600, 8, Parity.Even, StopBits.One, System.IO.Ports.Handshake.None);
            msTest.StartListen();

            var rnd = new Random();

            // Every 2 seconds it prints holding registers 1 and 60 and coil 32 (zero-based indexes
            // 0, 59 and 31), then writes to holding register 2 and coil 16.
            while (true)
            {
                Console.Write("---------------------- READING ----------------------" + Environment.NewLine +
                    "Holding register n.1  : " + msTest.ModbusDB.Single(x => x.UnitID == unit_id).HoldingRegisters[0].ToString("D5") + Environment.NewLine +
                    "Holding register n.60 : " + msTest.ModbusDB.Single(x => x.UnitID == unit_id).HoldingRegisters[59].ToString("D5") + Environment.NewLine +
                    "Coil register    n.32 : " + msTest.ModbusDB.Single(x => x.UnitID == unit_id).Coils[31].ToString() + Environment.NewLine +
                    "---------------------- WRITING ----------------------" + Environment.NewLine);

                // rnd.Next(0, 65535) yields 0..65534, which always fits a ushort.
                msTest.ModbusDB.Single(x => x.UnitID == unit_id).HoldingRegisters[1] = (ushort)rnd.Next(0, 65535);
                Console.WriteLine("Holding register n.2  : " + msTest.ModbusDB.Single(x => x.UnitID == unit_id).HoldingRegisters[1].ToString("D5"));

                msTest.ModbusDB.Single(x => x.UnitID == unit_id).Coils[15] = Convert.ToBoolean(rnd.Next(0, 1));
                Console.WriteLine("Coil register    n.16 : " + msTest.ModbusDB.Single(x => x.UnitID == unit_id).Coils[15].ToString());

                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Console demonstration of a Modbus RTU master polling unit 5 on a fixed port with the
        /// same line settings. Like the slave test, it loops forever.
        /// </summary>
        void Test_ModbusRTUMaster()
        {
            byte unit_id = 5;

            ModbusMasterSerial msTest = new ModbusMasterSerial(ModbusSerialType.RTU, "COM20", 9600, 8, Parity.Even, StopBits.One, System.IO.Ports.Handshake.None);

            msTest.Connect();

            var rnd = new Random();

            // Each pass reads holding register 0, input register 40 and coil 22 (printed one-based
            // as 1, 41 and 23), writes register 4 and coil 2, and reads both back to show the
            // result.
            while (true)
            {
                Console.Write("---------------------- READING ----------------------" + Environment.NewLine +
                    "Holding register n.1  : " + msTest.ReadHoldingRegisters(unit_id, 0, 1).First().ToString("D5") + Environment.NewLine +
                    "Input register   n.41 : " + msTest.ReadInputRegisters(unit_id, 40, 1).First().ToString("D5") + Environment.NewLine +
                    "Coil register    n 23 : " + msTest.ReadCoils(unit_id, 22, 1).First().ToString() + Environment.NewLine +
                    "---------------------- WRITING ----------------------" + Environment.NewLine);



                msTest.WriteSingleRegister(unit_id,4, (ushort)rnd.Next(0, 65535));
                Console.WriteLine("Holding register n.5  : " + msTest.ReadHoldingRegisters(unit_id, 4, 1).First().ToString("D5") + Environment.NewLine);



                msTest.WriteSingleCoil(unit_id, 2, Convert.ToBoolean(rnd.Next(0, 1)));
                Console.WriteLine("Coil register    n.3  : " + msTest.ReadCoils(unit_id, 2, 1).First().ToString() + Environment.NewLine);

                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// The only way form code reaches the worker. The message is handled on a later 10 ms pass
        /// of WorkerThread_cb, not during this call.
        /// </summary>
        public void PostMess2WorkerThread(Message obj)
        {
            lock (QMessage)
            {
                QMessage.Enqueue(obj);
            }
        }

        /// <summary>
        /// Handles every queued message in order. The lock is held only for the dequeue, so
        /// Message_Dispose may block on serial I/O without keeping handlers from enqueuing.
        /// </summary>
        public void MessageCheck()
        {
            Message m = null;
            while (true)
            {
                lock (QMessage)
                {
                    if (QMessage.Count > 0)
                    {
                        m = QMessage.Dequeue();
                    }
                }
                // m stays null when the queue was empty, which ends this pass. It is reset after
                // each message, so the same message is never handled twice.
                if (m == null)
                {
                    break;
                }
                else
                {
                    Message_Dispose(m);
                    m = null;
                }
            }
        }

        /// <summary>
        /// Runs on the form side after PortOpenOK. It shows a modal prompt to power-cycle the
        /// device while the worker keeps sending boot bytes, then posts ReStartOK for OK or
        /// UserCancel for any other result, including closing the box.
        /// </summary>
        public void 准备重启()
        {
            string txt = "请给设备重新上电,然后点击\"确认\"按钮以连接设备, 或者点击\"取消\"按钮返回!";
            DialogResult result = MessageBox.Show(this, txt, "请重启设备:", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            if (result == DialogResult.OK)
            {
                PostMess2WorkerThread(new Message() { MessageType = Message.MessType.ReStartOK });
            }
            else
            {
                PostMess2WorkerThread(new Message() { MessageType = Message.MessType.UserCancel });
            }

        }

        /// <summary>
        /// Form-side handler for every message the worker posts through Post2Main. It updates the
        /// controls and the on-form log, and may post new work back, as the AutoDown path and 准备重启
        /// do. Unlisted types are ignored.
        /// </summary>
        private void WorkerThread_main_cb(Object state)
        {
            Message m = (Message)state;
            switch (m.MessageType)
            {
                case Message.MessType.PortOpenOK:
                    准备重启();
                    break;
                // Device info arrives as the string[] built in the GetInfo branch of
                // PramSta_Ckeck: name, date, version and bootloader version at indexes 0 to 3.
                case Message.MessType.ConnectOK:
                    {
                        StaTools_StaText.Text = "已连接";
                        DisplayMode("Connected");
                        string[] info = (string[])m.Obj1;

                        Log.WriteStringLine("BootLoader版本: " + info[3]);
                        Log.WriteStringLine("原有固件信息获取成功!");
                        Log.WriteStringLine("名称: " + info[0]);
                        Log.WriteStringLine("生成日期: " + info[1]);
                        Log.WriteStringLine("版本: " + info[2]);
                        Log.WriteStringLine("设备连接成功!");
                        // With AutoDown checked, the download starts right after connecting, using
                        // the path box and erase option as they are at this moment. The worker
                        // accepts it because GetInfo set pramSta to Connected before posting
                        // ConnectOK.
                        if (CheckBox_AutoDown.Checked)
                        {
                            PostMess2WorkerThread(new Message()
                            {
                                MessageType = Message.MessType.StartDownLoad,
                                sta1 = (this.CheckBox_EraseAll.Checked ? 1 : 0),
                                str1 = Box_FirmwarePath.Text
                            });
                        }
                    }
                    break;
                case Message.MessType.FatalError:
                    {
                        // The non-negative codes that stop is given are 0 on cancel and 1 on a
                        // finished update, so for those only the message is logged. Negative codes
                        // print the code and texts, and str2 picks the layout; the two-argument
                        // stop leaves str2 null.
                        if (m.sta1 >= 0)
                        {
                            Log.WriteStringLine(m.str1);
                        }
                        else
                        {
                            Log.WriteString("已停止! 原因:");
                            if (m.str2 == null)
                            {
                                Log.WriteStringLine("错误," + m.sta1.ToString() + "," + m.str1);
                            }
                            else
                            {
                                Log.WriteStringLine(m.sta1.ToString() + "," + m.str1 + "," + m.str2);
                            }
                        }
                        // Every stop, failed or successful, lands here and re-enables all groups
                        // through EnableAll, which also restores the connect button caption.
                        StaTools_StaText.Text = "已停止";
                        DisplayMode("EnableAll");

                    }
                    break;
                case Message.MessType.StartErase:
                    {
                        Log.WriteStringLine("开始擦除!");
                        StaTools_StaText.Text = "开始擦除";
                        StaTools_DisposeProgress.Value = 0;
                        StaTools_DisposeProgress.Visible = true;
                        StaTools_Percent.Text = "0%";
                        StaTools_Percent.Visible = true;
                    }
                    break;
                // sta1 was already clamped to 0..100 by Download before posting.
                case Message.MessType.擦除进度更新:
                    {
                        StaTools_StaText.Text = "正在擦除";
                        StaTools_DisposeProgress.Value = m.sta1;
                        StaTools_Percent.Text = m.sta1.ToString() + "%";
                    }
                    break;
                case Message.MessType.EraesOK:
                    {
                        StaTools_DisposeProgress.Visible = false;
                        StaTools_Percent.Visible = false;
                        StaTools_StaText.Text = "擦除完毕";
                        Log.WriteStringLine("擦除完成");
                    }
                    break;
                // The worker posts this when it enters Downloading, so the groups lock even when
                // AutoDown started the download rather than the button.
                case Message.MessType.StartDownLoad:
                    {
                        DisplayMode("Download");
                    }
                    break;
                case Message.MessType.StartDownLoadData:
                    {
                        Log.WriteStringLine("下载开始!");
                        StaTools_StaText.Text = "开始下载";
                        StaTools_DisposeProgress.Value = 0;
                        StaTools_DisposeProgress.Visible = true;
                        StaTools_Percent.Text = "0%";
                        StaTools_Percent.Visible = true;
                    }
                    break;
                // sta1 is the truncated percentage computed from the start offset of the packet
                // just confirmed.
                case Message.MessType.下载进度更新:
                    {
                        StaTools_StaText.Text = "下载中";
                        StaTools_DisposeProgress.Value = m.sta1;
                        StaTools_Percent.Text = m.sta1.ToString() + "%";
                    }
                    break;
                case Message.MessType.DownLoadOK:
                    {
                        StaTools_DisposeProgress.Visible = false;
                        StaTools_Percent.Visible = false;
                        StaTools_StaText.Text = "下载成功";
                        Log.WriteStringLine("固件更新成功!");
                    }
                    break;
                case Message.MessType.RunOK:
                    {
                        Log.WriteStringLine("固件已开始运行!");
                    }
                    break;
                // sta1 is 0 on success, with Obj1 a FirmwareInfo, or else a negative code from
                // 固件校验解析 with the reason in str1.
                case Message.MessType.固件校验及解析完成:
                    {
                        if (m.sta1 == 0)
                        {
                            Log.WriteStringLine("固件加载成功");
                            FirmwareInfo info = (FirmwareInfo)m.Obj1;
                            Label_FWName.Text = "固件名称: " + new MyConvert().BytesToString_En(info.Name, 0);
                            // The first three version bytes are shown as numbers, followed by the
                            // text BytesToString_En reads from byte 4; for bytes 2, 2, 8 the label
                            // starts V2.2.8.
                            Label_FWVer.Text = "固件版本: V" + info.Ver[0] + "." + info.Ver[1] + "." + info.Ver[2] + new MyConvert().BytesToString_En(info.Ver, 4);
                            // Date bytes are year minus 2000, month, day, hour, minute and second.
                            // The year is printed with four digits after adding 2000, and the
                            // other fields are zero-padded to two digits.
                            Label_FWDate.Text = String.Format("固件生成日期: {0,4:D4}-{1,2:D2}-{2,2:D2} {3,2:D2}:{4,2:D2}:{5,2:D2}", info.Date[0] + 2000, info.Date[1], info.Date[2], info.Date[3], info.Date[4], info.Date[5]);
                            // Size is shown in kilobytes with two decimals: a 10240-byte file
                            // shows 10.00KB.
                            Label_FWSize.Text = "固件大小: " + (info.Size / 1024d).ToString("F2") + "KB";
                            Label_FWName.Visible = true;
                            Label_FWVer.Visible = true;
                            Label_FWDate.Visible = true;
                            Label_FWSize.Visible = true;
                        }
                        else
                        {
                            // On failure the labels are hidden, so a name or version from an
                            // earlier file does not stay on screen.
                            MessageBox.Show(m.sta1.ToString() + "," + m.str1, "固件加载失败:");
                            Label_FWName.Visible = false;
                            Label_FWVer.Visible = false;
                            Label_FWDate.Visible = false;
                            Label_FWSize.Visible = false;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Worker-side dispatcher called by MessageCheck. Each case either changes pramSta, which
        /// PramSta_Ckeck then acts on, or finishes the work itself. A break inside the nested
        /// blocks leaves the whole switch, skipping the PortOpenOK post.
        /// </summary>
        public void Message_Dispose(Message mess)
        {
            ctLog.WriteLine("收到消息:" + mess.MessageType.ToString());
            switch (mess.MessageType)
            {
                case Message.MessType.ConnectDevice:
                    {
                        {

                            softConfig = (SoftConfig)mess.Obj1;
                            // Talk with the bootloader starts at 9600, so the reply gap uses the
                            // 9600 entry until the baud-rate switch succeeds.
                            帧结束时间 = StopTimeList[0];
                            try
                            {
                                // The rate chosen in the form is applied only after the device
                                // agrees to it in PramSta_Ckeck.
                                softConfig.sp.BaudRate = 9600;
                                softConfig.sp.Open();
                                if (softConfig.sp.IsOpen)
                                {
                                    // Entering 准备重启 makes every following worker pass send boot
                                    // bytes until the user answers the prompt.
                                    pramSta = PramSta.准备重启;
                                    ctLog.WriteLine(String.Format("串口号:" + softConfig.sp.PortName));
                                    ctLog.WriteLine("SerialPort Open OK ! 开始发送引导码 ");
                                    ctLog.WriteLine("系统状态 = 准备重启 !");
                                }
                                else
                                {
                                    stop(-7, "串口打开失败!");
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                stop(-6, "串口打开失败 ", e.Message);
                                break;
                            }
                            // PortOpenOK makes the form show the power-cycle prompt. The handler
                            // does not read sta1.
                            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.PortOpenOK, sta1 = -1 });
                        }
                    }
                    break;
                // Leaving 准备重启 stops new boot bytes. DiscardOutBuffer then drops any still queued,
                // so the identify command in PramSta_Ckeck is not sent behind them.
                case Message.MessType.ReStartOK:
                    {
                        pramSta = PramSta.已经重启;
                        ctLog.WriteLine("用户已点击确认重启按钮,设备已重启");
                        try
                        {
                            softConfig.sp.DiscardOutBuffer();
                        }
                        catch (Exception e)
                        {
                            stop(-2, e.Message);
                        }
                    }
                    break;
                // stop(0) posts a FatalError with a non-negative code, so the form logs only the
                // cancel message.
                case Message.MessType.UserCancel:
                    {
                        pramSta = PramSta.Unconnected;
                        ctLog.WriteLine("用户已点击取消按钮,连接停止");
                        stop(0, "用户已取消");
                        ctLog.WriteLine("系统状态 = Unconnected");
                    }
                    break;
                case Message.MessType.Test:
                    {
                        ctLog.WriteLine("收到测试消息:" + mess.sta1.ToString());
                    }
                    break;
                case Message.MessType.StartDownLoad:
                    {
                        // A download is accepted only in Connected. The message's path and erase
                        // flag replace the ones captured at connect time, and Downloading makes
                        // the next PramSta_Ckeck pass call Download.
                        if (pramSta == PramSta.Connected)
                        {
                            softConfig.FirmwarePath = mess.str1;
                            softConfig.EraseAll = (mess.sta1 == 1 ? true : false);
                            pramSta = PramSta.Downloading;
                        }
                        else
                        {
                            // Outside Connected the request ends the session with -31 rather than
                            // waiting for a connection.
                            stop(-31, "设备未连接,请先连接设备");
                        }
                    }
                    break;
                // Validation runs on the worker, so file reading and hashing never block the form
                // and 校验通过的固件 is only touched on this thread.
                case Message.MessType.固件校验及解析:
                    {
                        固件校验解析(mess.str1);
                    }
                    break;
                // Before closing, it sends the run command 0x06 (200 ms timeout, 3 tries). A
                // missing or negative reply is only logged, and stop(-33) follows either way.
                case Message.MessType.Disconnected:
                    {
                        //断开连接

                        byte[] back = Send_Cmd(0x06, null, 200, 3);
                        if (back != null)
                        {
                            if (back[9] == 1)//运行固件
                            {
                                ctLog.WriteLine("发送运行命令成功!");
                            }
                        }
                        stop(-33, "设备已断开连接", "");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks a firmware file and reports the outcome once, as 固件校验及解析完成, to
        /// WorkerThread_main_cb. The file is split into a body (all but the last 1024 bytes) and a
        /// trailing 1024-byte check block. The body must start with a fixed five-character
        /// signature, the check block must name type 1 and hold a digest matching the body's SHA-1,
        /// and the header's device type must equal 固件所支持产品校验用的产品型号. Only full success records the
        /// path in 校验通过的固件, which Download requires.
        /// </summary>
        public void 固件校验解析(string path)
        {
            FileStream fs;
            BinaryReader br;
            FirmwareInfo infoTmp = new FirmwareInfo();
            byte[] binFileData = null;
            byte[] PackerCheckData = null;
            ctLog.WriteLine("选择了新固件:" + path);
            // Cleared first, so any failure below, including an exception, leaves no file approved
            // for Download.
            校验通过的固件 = null;
            try
            {
                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
                infoTmp.Size = (int)fs.Length;
                // 2048 bytes is the smallest file that holds the 1024-byte check block plus 1024
                // bytes of body; shorter files fail with -6.
                if (fs.Length >= 2048)
                {
                    // The reads follow file order: for a 10240-byte file, the body is bytes
                    // 0..9215 and the check block is bytes 9216..10239.
                    binFileData = br.ReadBytes((int)fs.Length - 1024);
                    PackerCheckData = br.ReadBytes(1024);
                    br.Close();
                    fs.Close();
                }
                else
                {
                    br.Close();
                    fs.Close();
                    WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -6, str1 = "固件长度不足" });
                    return;
                }
            }
            catch (Exception e)
            {
                // Open or read failures report -2 with the exception text.
                WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -2, str1 = e.Message });
                ctLog.WriteLine("固件打开错误:" + e.Message);
                return;
            }

            if (binFileData != null)
            {
                // A wrong signature reports -1. The hash is computed only for files that pass this
                // check.
                if ((binFileData[0] == 'J') && (binFileData[1] == 'M') && (binFileData[2] == 'B') && (binFileData[3] == 'i') && (binFileData[4] == 'n'))
                {
                    SHA1CryptoServiceProvider ShaService = new SHA1CryptoServiceProvider();
                    byte[] ShaValue = ShaService.ComputeHash(binFileData);
                    UInt16 checkType = (UInt16)(PackerCheckData[0] << 8 | PackerCheckData[1]);//校验类型,0=无校验,1=SHA1校验
                    UInt16 CheckDataSize = (UInt16)(PackerCheckData[2] << 8 | PackerCheckData[3]);//校验数据长度,Big2Little;
                    if (checkType != 1)
                    {
                        WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -3, str1 = "校验类型错误" });
                        return;
                    }

                    // The digest length is read big-endian from check-block bytes 2 and 3 and must
                    // be 1..99; zero, or 100 and more, reports -4.
                    if ((CheckDataSize <= 0) || (CheckDataSize >= 100))
                    {
                        WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -4, str1 = "固件已损坏" });
                        return;
                    }
                    byte[] shapacker = new byte[CheckDataSize];
                    // Compares the first CheckDataSize bytes of the computed SHA-1 with the stored
                    // copy starting at check-block byte 4; the first mismatch reports -5.
                    Array.Copy(PackerCheckData, 4, shapacker, 0, CheckDataSize);
                    for (int i = 0; i < CheckDataSize; i++)
                    {
                        if (ShaValue[i] != shapacker[i])
                        {
                            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -5, str1 = "固件已损坏" });
                            return;
                        }
                    }

                    // Header layout inside the body: format version at 8, device type at 10,
                    // version at 26, name at 38 and date at 70. Each slice is as long as its
                    // FirmwareInfo array.
                    Array.Copy(binFileData, 10, infoTmp.DevType, 0, 16); //复制设备类型
                    Array.Copy(binFileData, 26, infoTmp.Ver, 0, 12); //复制版本号
                    Array.Copy(binFileData, 38, infoTmp.Name, 0, 32); //复制固件名称
                    Array.Copy(binFileData, 70, infoTmp.Date, 0, 16); //复制制作日期
                    infoTmp.FormatVer = new MyConvert().BytesToUint16(binFileData, 8);
                    ctLog.WriteLine("固件名称:" + new MyConvert().BytesToString_En(infoTmp.Name, 0));
                    ctLog.WriteLine("固件版本: V" + infoTmp.Ver[0] + "." + infoTmp.Ver[1] + "." + infoTmp.Ver[2] + new MyConvert().BytesToString_En(infoTmp.Ver, 4));
                    ctLog.WriteLine(String.Format("固件生成日期: {0,4:D4}-{1,2:D2}-{2,2:D2} {3,2:D2}:{4,2:D2}:{5,2:D2}", infoTmp.Date[0] + 2000, infoTmp.Date[1], infoTmp.Date[2], infoTmp.Date[3], infoTmp.Date[4], infoTmp.Date[5]));
                    string ret = new MyConvert().BytesToString_En(infoTmp.DevType, 0);
                    // A different device type reports -8, so firmware built for another product
                    // never becomes approved.
                    if (固件所支持产品校验用的产品型号 == ret)
                    {
                        ctLog.WriteLine("固件支持的型号匹配成功:" + ret);
                    }
                    else
                    {
                        ctLog.WriteLine("固件支持的型号不匹配! " + 固件所支持产品校验用的产品型号 + " " + ret);
                        WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -8, str1 = "选择的固件不适用该设备或软件" });
                        return;
                    }

                    // The result is posted before the path is stored. Both happen in this same
                    // worker pass, and Download runs on the same thread, so a download cannot
                    // follow the success message without the path already set.
                    WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = 0, str1 = "固件校验成功", Obj1 = infoTmp });
                    ctLog.WriteLine("固件校验成功");
                    校验通过的固件 = path;
                }
                else
                {
                    WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.固件校验及解析完成, sta1 = -1, str1 = "选择的文件不是有效的固件文件" });
                    return;
                }
            }
        }

        /// <summary>
        /// Common end of worker operations. It resets pramSta to Unconnected, logs the code, posts
        /// FatalError for WorkerThread_main_cb and closes the port. Any exception from the close,
        /// including one from an unset softConfig, is caught, so stop always finishes.
        /// </summary>
        public void stop(int error, string ErrorMess)
        {
            pramSta = PramSta.Unconnected;
            ctLog.WriteLine("已停止! 错误码:" + error.ToString() + " ; 信息:" + ErrorMess);
            ctLog.WriteLine("系统状态 = Unconnected");
            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.FatalError, sta1 = error, str1 = ErrorMess });
            try
            {
                if (softConfig.sp.IsOpen)
                {
                    softConfig.sp.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same as the two-argument stop, but it also passes ExceptionMess as str2, which makes the
        /// form print the three-part error layout.
        /// </summary>
        public void stop(int error, string ErrorMess, string ExceptionMess)
        {
            pramSta = PramSta.Unconnected;
            ctLog.WriteLine("已停止! 错误码:" + error.ToString() + " ; 信息:" + ErrorMess + "," + ExceptionMess);
            ctLog.WriteLine("系统状态 = Unconnected");
            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.FatalError, sta1 = error, str1 = ErrorMess, str2 = ExceptionMess });
            try
            {
                if (softConfig.sp.IsOpen)
                {
                    softConfig.sp.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Called on each worker pass while pramSta is 准备重启. It returns quietly unless a port
        /// exists and is open and the state still asks for boot bytes.
        /// </summary>
        public void 发送引导码检查()
        {
            // Byte sequence for the bootloader, sent exactly as given.
            byte[] boot = new byte[15]{0XA2, 0X6A, 0X4A, 0X6D, 0X49, 0x2D, 0X4D, 0X4A, 0X6D, 0X49, 0XF7, 0X80, 0X4A, 0X6D, 0X49};
            if (softConfig == null)
            {
                return;
            }
            if (softConfig.sp == null)
            {
                return;
            }
            if (!softConfig.sp.IsOpen)
            {
                return;
            }
            if (pramSta != PramSta.准备重启)
            {
                return;
            }

            try
            {
                // Adds 20 copies (300 bytes) only while fewer than 200 bytes are still waiting, so
                // the output buffer stops growing however long the prompt stays open. A write
                // failure ends the session with -1.
                if (softConfig.sp.BytesToWrite < 200)
                {
                    ctLog.WriteLine("写引导码");
                    for (int i = 0; i < 20; i++)
                    {
                        softConfig.sp.Write(boot, 0, boot.Length);
                    }
                }
            }
            catch (Exception e)
            {
                stop(-1, e.Message);
            }
        }

        //设备读取会话
        public byte[] Device_WriteCmd(int addr, byte[] cmd, int timeout)
        {
            // Runs one request/reply exchange. It returns the reply bytes as read, or null on a
            // 3000 ms send timeout, on no reply within timeout, or on any port exception; Send_Cmd
            // checks the framing.
            byte[] ret = null;
            Stopwatch time = new Stopwatch();
            try
            {
                // Old input is discarded first, so leftovers from an earlier exchange or from the
                // boot phase are not taken as this reply.
                softConfig.sp.DiscardInBuffer();
                softConfig.sp.Write(cmd, 0, cmd.Length);
                time.Start();
                ctLog.Write("Tx:");
                ctLog.WriteHexBuf(cmd);
                ctLog.WriteLine("");
                // Waits in 3 ms steps for the output buffer to drain before starting the reply
                // timer, so timeout counts from the end of sending rather than from the write
                // call.
                while (true)
                {
                    if (softConfig.sp.BytesToWrite == 0)
                        break;
                    System.Threading.Thread.Sleep(3);
                    if (time.ElapsedMilliseconds > 3000)
                    {
                        ctLog.WriteLine("发送超时!");
                        return null;
                    }
                }
                time.Restart();
                System.Threading.Thread.Sleep(10);
                int cnt = 0;
                while (true)
                {
                    cnt = softConfig.sp.BytesToRead;
                    // A reply counts as complete once two reads of BytesToRead taken 帧结束时间 apart
                    // are equal and non-zero. While bytes are still arriving, the counts differ
                    // and the loop continues.
                    System.Threading.Thread.Sleep(帧结束时间);
                    int cnt2 = softConfig.sp.BytesToRead;
                    if ((cnt != 0) && (cnt == cnt2))
                    {
                        // The buffer is sized from BytesToRead again, so it also takes in any
                        // bytes that arrived after the second count.
                        ret = new byte[softConfig.sp.BytesToRead];
                        softConfig.sp.Read(ret, 0, ret.Length);
                        break;
                    }
                    // The timeout is checked only after each gap. With timeout 200 and a 50 ms
                    // gap, checks fall near 60, 110, 160 and 210 ms, so the wait ends at about
                    // 210.
                    if (time.ElapsedMilliseconds >= timeout)
                        break;
                }
                time.Stop();
                if (ret == null)
                {
                    ctLog.Write("Rx: null");
                    ctLog.WriteLine("");
                }
                else
                {
                    ctLog.Write("Rx:");
                    ctLog.WriteHexBuf(ret);
                    ctLog.WriteLine("");
                }
            }
            catch (System.Exception e)
            {
                ctLog.WriteLine("串口操作异常:" + e.Message);
                return null;
            }
            return ret;
        }

        //逻辑会话
        public byte[] Send_Cmd(byte function, byte[] data, int timeout, int MaxTryCnt)
        {
            // Frames a command and retries until a reply passes its CRC or MaxTryCnt attempts are
            // used. It returns null when no attempt succeeds; with MaxTryCnt 0 nothing is sent.
            UInt16 crc;
            byte[] back = null;
            int length;
            if (data == null)
                length = 0;
            else
                length = data.Length;

            // The frame is 6 header bytes, the data and a 2-byte CRC: 5A A5, 01, function, length
            // high, length low, data, CRC low, CRC high. A call with function 0x06 and no data
            // makes 8 bytes.
            byte[] cmd = new byte[6 + length + 2];
            cmd[0] = 0x5A;
            cmd[1] = 0xA5;
            cmd[2] = 0x01;
            cmd[3] = function;
            // The length goes big-endian in two bytes, so the 1025-byte start-download payload is
            // sent as 04 01.
            cmd[4] = (byte)(length >> 8);
            cmd[5] = (byte)length;
            if (data != null)
                Array.Copy(data, 0, cmd, 6, length);
            // The CRC covers everything before the last two bytes and is stored low byte first,
            // which is also how replies are checked below.
            crc = CRC16.CalcCRC16(cmd, 0, cmd.Length - 2);
            cmd[cmd.Length - 2] = (byte)crc;
            cmd[cmd.Length - 1] = (byte)(crc >> 8);
            for (int i = 0; i < MaxTryCnt; i++)
            {
                back = Device_WriteCmd(1, cmd, timeout);
                // Replies of 8 bytes or fewer are treated like no reply, and so are replies whose
                // CRC does not match; in both cases the next attempt starts.
                if (back != null && back.Length > 8)
                {
                    crc = (UInt16)(back[back.Length - 1] << 8 | back[back.Length - 2]);
                    if (CRC16.CalcCRC16(back, 0, back.Length - 2) == crc)//校验成功
                    {
                        break;
                    }
                    else
                    {
                        back = null;
                        continue;//校验失败重来
                    }
                }
            }
            if (back == null)
            {
                return null;
            }
            return back;
        }

        /// <summary>
        /// Largest data length per write packet, taken from the device's start-download reply;
        /// Download refuses values under 64.
        /// </summary>
        int MaxPackageLen;
        /// <summary>
        /// Bootloader version text read while identifying the device, passed to the form as the
        /// fourth ConnectOK string.
        /// </summary>
        public string BL_Ver;
        string 校验通过的固件;//最近一次校验通过的固件路径,只在子线程中读写
        /// <summary>
        /// Created at the start of WorkerThread_cb, so every method that logs to it must run only
        /// on the worker.
        /// </summary>
        Client.Class.FileLog.FileLog ctLog;//在子线程中创建日志

        /*******************************设备下载会话*************************/
        public bool Download()
        {
            // Runs the whole update on the worker: the start command with the erase flag and file
            // bytes 1024..2047, erase polling, data packets, then the run command. Each failure
            // calls stop with its own negative code and returns false, and success ends with
            // stop(1). So pramSta is Unconnected on every exit, and the Downloading branch runs
            // this only once.
            long FW_Length = 0;
            byte[] FirmwareData;
            // The file is read again in full here. The path check below ties this read to the file
            // last approved by 固件校验解析.
            if (File.Exists(softConfig.FirmwarePath))
            {
                //创建一个文件流
                try
                {
                    FileStream fs = new FileStream(softConfig.FirmwarePath, FileMode.Open, FileAccess.Read);
                    fs.Seek(0, SeekOrigin.Begin);
                    FW_Length = fs.Length;
                    BinaryReader br = new BinaryReader(fs);
                    FirmwareData = br.ReadBytes((int)FW_Length);
                    br.Close();
                    fs.Close();
                }
                catch (Exception e)
                {
                    stop(-12, "固件加载失败", e.Message);
                    return false;
                }
            }
            else
            {
                stop(-13, "选择的固件不存在");
                return false;
            }
            // Only the file that last passed 固件校验解析 is written, so a file refused there
            // (another model, a bad hash, under 2048 bytes) stops here.
            if (softConfig.FirmwarePath != 校验通过的固件)
            {
                stop(-11, "固件未通过校验");
                return false;
            }

            ctLog.WriteLine("固件加载成功,Size=" + FW_Length.ToString());



            byte[] rawCmd = new byte[1025];
            // Byte 0 is the erase-all flag; bytes 1..1024 are copied from file offset 1024.
            rawCmd[0] = (byte)(softConfig.EraseAll ? 1 : 0);
            /***********1.发送开始下载指令**********/
            // 0:起始地址 - 1024
            // 1024:PackerCheckData[1024]固件校验及解析数据
            //Determine Star Adress and Size;
            Array.Copy(FirmwareData, 1024, rawCmd, 1, 1024);
            // The start command gets a 2000 ms timeout and up to 3 tries.
            byte[] back = Send_Cmd(0x04, rawCmd, 2000, 3);
            if (back != null)
            {
                // Reply byte 7 is a status, where 0 means accepted. Bytes 8 and 9 give the packet
                // limit big-endian, so 04 00 gives 1024.
                if (back[7] == 0)
                {
                    MaxPackageLen = back[8] << 8 | back[9];
                    if (MaxPackageLen < 64)
                    {
                        stop(-15, "最大数据包长度度错误", MaxPackageLen.ToString());
                        return false;
                    }
                }
                else
                {
                    string[] errorList = new string[9]{
                        "无错误",
                        "起始地址错误",
                        "起始地址不是2048的倍数",
                        "固件大小错误",
                        "固件地址错误",
                        " ",
                        " ",
                        " ",
                        " "
                        };
                    // Status values 1..4 pick their own message; anything above 4 falls back to
                    // entry 0.
                    int num = back[7];
                    if (num > 4)
                        num = 0;
                    stop(-16, "进入下载失败", errorList[num]);
                    return false;
                }
            }
            else
            {
                stop(-14, "开始下载指令超时");
                return false;
            }
            ctLog.WriteLine("发送开始下载命令成功,开始准备进度查询");
            /************************************/
            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.StartErase });

            // Short pause before the first status query.
            System.Threading.Thread.Sleep(50);
            /***********2.查询CPU准备进度,该进度仅代表CPU的准备进度**********/
            int last_progress = 0;

            while (true)
            {
                // Polls status function 0x07 until byte 7 reports 1. Byte 6 other than 0 ends with
                // erase error -17, and a lost reply ends with -20.
                back = Send_Cmd(0x07, null, 2000, 3);
                if (back != null)
                {
                    if (back[6] == 0)//0x07,发送状态查询-返回状态
                    {
                        //back[7]:烧录状态,0:擦除中;1:准备完成，请开始发送数据 ; 2:失败,可能是设备Flash已损坏
                        //back[8]:擦除进度高字节
                        //back[9]:擦除进度低字节
                        if (back[7] == 1)
                        {
                            ctLog.WriteLine("");
                            break;//进入下一个状态
                        }
                        else
                        {
                            // Progress comes from bytes 8 and 9, is clamped to 100, and is posted
                            // only when it changes, so repeated equal readings do not flood the
                            // form.
                            int eraseProgress = new MyConvert().BytesToUint16(back, 8);
                            if (eraseProgress > 100)
                            {
                                eraseProgress = 100;
                            }
                            if (eraseProgress != last_progress)
                            {
                                last_progress = eraseProgress;
                                ctLog.WriteLine("进度查询成功: " + eraseProgress.ToString() + "% ");
                                WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.擦除进度更新, sta1 = eraseProgress });
                            }
                            // 200 ms between polls while erasing.
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    else//0x08,发送错误
                    {
                        stop(-17, "擦除错误");
                        return false;
                    }
                }
                else
                {
                    ctLog.WriteLine("");
                    stop(-20, "准备进度查询失败", "通信中断");
                    return false;
                }
            }
            /************************************/
            ctLog.WriteLine("");
            ctLog.WriteLine("准备完成,即将开始下载!");
            // EraesOK and StartDownLoadData are posted back to back, so the form's bar switches
            // from erase to download.
            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.EraesOK });
            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.StartDownLoadData, sta1 = 0 });
            int PackageLen;
            // binFileSize is the file length minus 2048, and packet data is copied from file
            // position 1024 + Offset, so sending covers file bytes 2048 up to the trailing check
            // block. For a 10240-byte file with MaxPackageLen 4096, binFileSize is 8192: one
            // 4096-byte packet at Offset 1024 (file byte 2048), one 3072-byte packet at Offset
            // 5120, and then Offset 8192 ends the loop.
            int binFileSize = (int)FW_Length - 1024 - 1024;
            int Offset = 0;
            int TryCnt = 0;
            float progress = 0;
            // Offset is also the value the device receives in each packet, starting from 1024.
            Offset += 1024;
            while (Offset < binFileSize)
            {
                if (binFileSize - Offset >= MaxPackageLen)
                {
                    //剩余可读长度真实前半格式最大传输长度,所以实际读取长度ReadLen为最大长度MaxPackageLen
                    PackageLen = MaxPackageLen;
                }
                else
                {
                    //剩余可读长度小于格式最大长度,所以实际读取长度ReadLen为剩余长度readable
                    PackageLen = binFileSize - Offset;
                }
                // Packet layout: a 4-byte offset from UInt32ToBytes, a 2-byte big-endian length,
                // then PackageLen data bytes.
                byte[] sendData = new byte[PackageLen + 6];
                Array.Copy(new MyConvert().UInt32ToBytes((uint)Offset), 0, sendData, 0, 4);
                sendData[4] = (byte)(PackageLen >> 8);
                sendData[5] = (byte)(PackageLen);
                Array.Copy(FirmwareData, 1024 + Offset, sendData, 6, PackageLen);
                back = Send_Cmd(0x05, sendData, 2000, 3);
                if (back != null)
                {
                    // Reply byte 9 equal to 1 confirms the write; Offset then advances and the
                    // retry count resets.
                    if (back[9] == 1)
                    {
                        // The percentage is taken from the offset before this packet: Offset 1024
                        // of 8192 gives 12.5, posted as 12.
                        progress = (float)Offset / binFileSize * 100;
                        if (progress > 100)
                        {
                            progress = 100;
                        }
                        ctLog.WriteLine("写入OK,偏移量:" + Offset.ToString() + " size:" + (PackageLen).ToString() + "进度:" + progress.ToString() + "%");
                        Offset += PackageLen;

                        TryCnt = 0;
                        WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.下载进度更新, sta1 = (int)progress });

                    }
                    else
                    {
                        string[] errorList = new string[9]{
                            "数据写入或校验错误",
                            "",
                            "写入的数据超出固件大小",
                            "Flash 未擦除",
                            "编程地址错误",
                            "解码表错误",
                            "Flash 编程错误",
                            "Flash 校验错误",
                            "偏移量错误"
                        };
                        // A refused write keeps Offset, so the same packet is sent again. Three
                        // refusals in a row end with -18; the status byte picks the message, and
                        // values above 8 fall back to entry 0.
                        int num = back[9];
                        if (num > 8)
                            num = 0;
                        TryCnt++;//尝试次数++
                        if (TryCnt >= 3)
                        {
                            stop(-18, "固件写入错误", errorList[num]);
                            return false;
                        }
                    }
                }
                else
                {
                    // A null reply means Send_Cmd already used its own 3 tries, so there is no
                    // further retry here.
                    stop(-18, "数据写入错误", "通信错误");
                    return false;
                }
            }
            //固件下载完成,开始设置下载标记
            ctLog.WriteLine("固件下载完成");
            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.DownLoadOK, sta1 = (int)progress });
            // Run command 0x06 with a 200 ms timeout; byte 9 equal to 1 confirms it.
            back = Send_Cmd(0x06, null, 200, 3);
            if (back != null)
            {
                if (back[9] == 1)//运行固件
                {
                    ctLog.WriteLine("发送运行命令成功!");
                }
                else
                {
                    stop(-21, "运行命令执行失败");
                    return false;
                }
            }
            else
            {
                stop(-22, "运行命令发送失败", "通信中断");
                return false;
            }

            WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.RunOK, sta1 = (int)progress });
            // A finished update also goes through stop, with the non-negative code 1, so the port
            // is closed and the form re-enabled.
            stop(1, "固件更新完成");
            return true;
        }


        /// <summary>
        /// Advances the connection one step per worker pass according to pramSta. Each branch
        /// either moves to a new state, calls stop, or does nothing this pass; only the 已经重启 branch
        /// chains two commands in one pass.
        /// </summary>
        public void PramSta_Ckeck()
        {
            if (pramSta == PramSta.准备重启)
            {
                发送引导码检查();
            }
            else if (pramSta == PramSta.已经重启)
            {
                // Short wait after the restart before the identify command 1 (1000 ms timeout, 3
                // tries).
                System.Threading.Thread.Sleep(100);
                byte[] back = Send_Cmd(1, null, 1000, 3);
                if (back != null)
                {
                    if (back.Length < 8)
                    {
                        stop(-66, "连接失败", "设备返回数据长度不足");
                        return;
                    }
                    int i = 0;
                    // Counts the bytes of the model string from index 6 up to its zero terminator.
                    // For reply data 41 42 43 00 31 00 this gives i = 3, with the model at 6 and
                    // the bootloader version at 10.
                    for (int index = 6; index < back.Length; index++)
                    {
                        if (back[index] == 0x00)
                        {
                            break;
                        }
                        i++;
                    }
                    string dev = new MyConvert().BytesToString_En(back, 6);
                    // The version needs at least one byte after the terminator: with i = 3 the
                    // reply must be 11 bytes or more, or else it ends with -67.
                    if (back.Length < (6 + i + 1 + 1))
                    {
                        stop(-67, "BL版本获取失败", "设备返回数据长度不足");
                        return;
                    }
                    BL_Ver = new MyConvert().BytesToString_En(back, 6 + i + 1);
                    ctLog.WriteLine("设备型号读取成功:" + dev);
                    ctLog.WriteLine("BootLoader版本读取成功:" + BL_Ver);
                    // A mismatch with 型号校验用的产品型号 ends with -35, and the message names both models.
                    if (dev != 型号校验用的产品型号)
                    {
                        stop(-35, "连接失败", "您所选择的设备型号(" + 型号校验用的产品型号 + ")与实际设备(" + dev + ")不匹配,请重新选择");
                        return;
                    }
                }
                else
                {
                    ctLog.WriteLine("设备型号读取失败!");
                    stop(-3, "设备无响应", "连接失败");
                    return;
                }



                // Asks the device to switch to the chosen rate with function 3. The reply must
                // echo function 3 at byte 3 and report 1 at byte 9 before the host follows.
                byte[] baundData = new MyConvert().UInt32ToBytes((UInt32)(softConfig.baudrate));
                back = Send_Cmd(3, baundData, 200, 3);
                if (back != null)
                {
                    if ((back[3] == 3) && (back[9] == 1))//3:设置波特率
                    {
                        ctLog.WriteLine("波特率修改成功:" + softConfig.baudrate.ToString());
                        // The StopTimeList index follows ComboBox_BaudRate's SelectedIndex; 115200
                        // (index 4) gives a 20 ms gap.
                        帧结束时间 = StopTimeList[softConfig.BaudRateIndex];
                        try
                        {
                            // The port is closed and reopened at the new rate only after the
                            // device has agreed, so both ends switch together; a failure here ends
                            // with -9.
                            softConfig.sp.Close();
                            softConfig.sp.BaudRate = softConfig.baudrate;
                            softConfig.sp.Open();
                        }
                        catch (System.Exception e)
                        {
                            stop(-9, "波特率设置失败:" + e.Message);
                            return;
                        }
                        pramSta = PramSta.GetInfo;
                        ctLog.WriteLine("波特率设置成功!");
                        ctLog.WriteLine("系统状态 = GetInfo");
                    }
                    else
                    {
                        stop(-8, "波特率设置失败!");
                        return;
                    }
                }
                else
                {
                    stop(-38, "通信超时", "波特率设置失败");
                    return;
                }

            }
            else if (pramSta == PramSta.GetInfo)
            {
                //获取设备上已有固件的信息,如果没有固件则返回空信息
                byte[] back = Send_Cmd(2, null, 200, 3);
                if (back != null)
                {
                    // Any non-null reply to function 2 makes the device Connected; the fields
                    // below are read at fixed positions.
                    pramSta = PramSta.Connected;
                    string Name = new MyConvert().BytesToString_En(back, 8);
                    // The name is read from byte 8, the date from bytes 40..45 with 2000 added to
                    // the year, and the version from bytes 56..58 with text from byte 59.
                    string Date = String.Format("{0,4:D4}-{1,2:D2}-{2,2:D2} {3,2:D2}:{4,2:D2}:{5,2:D2}", back[40] + 2000, back[41], back[42], back[43], back[44], back[45]);
                    string ver = String.Format("V{0}.{1}.{2}{3}", back[56], back[57], back[58], new MyConvert().BytesToString_En(back, 59));
                    // This order must match the indexes the ConnectOK handler logs.
                    string[] info = new string[4] { Name, Date, ver, BL_Ver };
                    ctLog.WriteLine("原有固件信息获取成功!");
                    ctLog.WriteLine("名称:" + Name);
                    ctLog.WriteLine("生成日期:" + Date);
                    ctLog.WriteLine("版本:" + ver);
                    ctLog.WriteLine("系统状态 = Connected");
                    WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.ConnectOK, Obj1 = info });
                }
                else
                {
                    stop(-10, "原有固件信息获取失败!");
                    return;
                }
            }
            else if (pramSta == PramSta.Connected)
            {
                // Heartbeat: every 2000 ms it repeats identify command 1 with a 200 ms timeout,
                // and no reply ends the session with -30. The Stopwatch is restarted only after a
                // good reply.
                if (!time.IsRunning)
                    time.Start();
                if (time.ElapsedMilliseconds > 2000)
                {
                    time.Stop();
                    byte[] back = Send_Cmd(1, null, 200, 3);
                    if (back == null)
                    {
                        stop(-30, "连接已断开", "通信中断");
                        return;
                    }
                    else
                    {
                        time.Restart();
                    }
                }
            }
            else if (pramSta == PramSta.Downloading)
            {
                // StartDownLoad goes back to the form to lock the groups. Download then runs to
                // completion in this pass, so no queued messages are handled until it returns.
                WorkerThread.Post2Main(WorkerThread_main_cb, new Message() { MessageType = Message.MessType.StartDownLoad });
                Download();
            }
        }

        /// <summary>
        /// Worker body. It opens the file log, then loops with a 10 ms pause, handling queued
        /// messages before each state step, so a message posted during one pass is acted on before
        /// the next step. The loop has no exit of its own.
        /// </summary>
        void WorkerThread_cb(Object obj)
        {
            ctLog = new Client.Class.FileLog.FileLog("C:\\DebugLog\\BootLoader\\ChildThread.log", true);
            ctLog.WriteLine(Environment.NewLine);
            ctLog.WriteLine("子线程已启动!");
            while (true)
            {
                System.Threading.Thread.Sleep(10);
                MessageCheck();
                PramSta_Ckeck();
            }
        }


        /********************进行一些界面配置************************/

        public void UartConfig_Init()
        {
            // Uart gets both combo boxes by reference so it can fill and read them.
            // ComboBox_BaudRate is then set to index 4, the 115200 item.
            uart = new Uart(ref comboBox_UartNum, ref ComboBox_BaudRate);
            ComboBox_BaudRate.SelectedIndex = 4;

            comboBox_UartNum.Visible = false;
            LabelTop_Wait.Visible = true;
            PortSet_Refresh();
        }

        /// <summary>
        /// Hides the port list and shows the waiting label while CheckAvailablePorts runs;
        /// Btn_ComRefresh_Click repeats the same steps.
        /// </summary>
        public void PortSet_Refresh()
        {
            comboBox_UartNum.Visible = false;
            LabelTop_Wait.Visible = true;
            uart.CheckAvailablePorts();
            comboBox_UartNum.Visible = true;
            LabelTop_Wait.Visible = false;
        }


        /*******************主窗口菜单栏*********************/
        private void Btn_ComRefresh_Click(object sender, EventArgs e)
        {
            comboBox_UartNum.Visible = false;
            LabelTop_Wait.Visible = true;
            uart.CheckAvailablePorts();
            comboBox_UartNum.Visible = true;
            LabelTop_Wait.Visible = false;
        }

        //About - Tool
        public void DragInit(TextBox box)
        {
            // Registers the drag handlers on the given box; the designer also sets AllowDrop on
            // Box_FirmwarePath.
            box.AllowDrop = true;
            box.DragDrop += new System.Windows.Forms.DragEventHandler(this.Event_DragDrop);
            box.DragEnter += new System.Windows.Forms.DragEventHandler(this.Event_DragEnter);
        }

        private void Event_DragDrop(object sender, DragEventArgs e)
        {
            Array getarry;
            string path;
            //文件类型处理
            getarry = (Array)(e.Data.GetData(DataFormats.FileDrop));
            // Only the first of several dropped files is used, and setting Text starts validation
            // through Box_FirmwarePath_TextChanged.
            path = getarry.GetValue(0).ToString();
            Box_FirmwarePath.Text = path;
        }

        private void Event_DragEnter(object sender, DragEventArgs e)
        {
            //文件类型处理同上
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.All;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Enables or disables the three groups for a named mode, and unknown names change nothing.
        /// EnableAll and Connected also set the connect button caption, which
        /// Btn_ConnectDevice_Click reads to choose between connect and disconnect.
        /// </summary>
        public void DisplayMode(string mode)
        {
            if (mode == "DisableAll")
            {
                Group_PortSet.Enabled = false;
                Group_FWSet.Enabled = false;
                Group_Up.Enabled = false;
            }
            else if (mode == "EnableAll")
            {
                Group_PortSet.Enabled = true;
                Group_FWSet.Enabled = true;
                Group_Up.Enabled = true;
                Btn_ConnectDevice.Text = "连接设备";
                StaTools_DisposeProgress.Visible = false;
                StaTools_Percent.Visible = false;
            }
            else if (mode == "Connected")
            {
                Group_PortSet.Enabled = false;
                Group_FWSet.Enabled = true;
                Group_Up.Enabled = true;
                Btn_ConnectDevice.Text = "断开连接";
            }
            else if (mode == "Download")
            {
                Group_PortSet.Enabled = false;
                Group_FWSet.Enabled = false;
                Group_Up.Enabled = false;
            }

        }

        private void Btn_ConnectDevice_Click(object sender, EventArgs e)
        {
            // The caption is the toggle state: DisplayMode sets the disconnect text on Connected
            // and restores this text on EnableAll.
            if (Btn_ConnectDevice.Text == "连接设备")
            {
                Log.clr();
                uart.Port_Get();
                if (uart.Port == null)
                {
                    MessageBox.Show("请选择正确的串口!", "错误:");
                }
                else
                {
                    Log.WriteStringLine("串口号:" + uart.Port.PortName);
                }
                uart1 = uart.Port;
                DisplayMode("DisableAll");
                // All settings are captured now. Later changes in the form reach the worker only
                // as the path and erase flag that StartDownLoad messages carry.
                PostMess2WorkerThread(new Message()
                {
                    MessageType = Message.MessType.ConnectDevice,
                    Obj1 = new SoftConfig()
                    {
                        sp = uart1,
                        baudrate = int.Parse(ComboBox_BaudRate.Text),
                        BaudRateIndex = ComboBox_BaudRate.SelectedIndex,
                        FirmwarePath = Box_FirmwarePath.Text,
                        AutoDown = this.CheckBox_AutoDown.Checked,
                        AutoRun = true,
                        EraseAll = this.CheckBox_EraseAll.Checked,
                    }
                });
            }
            else
            {
                // The form re-enables at once. The worker then sends the run command and calls
                // stop(-33), whose FatalError logs the disconnection.
                DisplayMode("EnableAll");
                PostMess2WorkerThread(new Message() { MessageType = Message.MessType.Disconnected });
                StaTools_StaText.Text = "已断开连接";
            }
        }

        private void Btn_Test_Click(object sender, EventArgs e)
        {
            PostMess2WorkerThread(new Message() { MessageType = Message.MessType.Test, sta1 = 1 });
        }

        private void Btn_SeleFW_Click(object sender, EventArgs e)
        {
            OpenFileDialog Of = new OpenFileDialog();
            Of.Multiselect = false;
            Of.Title = "请选择文件";
            // The dialog lists only files with the firmware extension. The chosen path then goes
            // through the same validation as a typed or dropped path.
            Of.Filter = "程序文件(*.JMBin)|*.JMBin";
            if (Of.ShowDialog() == DialogResult.OK)
            {
                Box_FirmwarePath.Text = Of.FileName;
            }

        }

        private void toolStripStatusLabel4_Click(object sender, EventArgs e)
        {
            // 指定URL
            System.Diagnostics.Process.Start("http://www.vendor-site.example/");
        }

        /// <summary>
        /// Each text change that names an existing file queues a validation run on the worker. The
        /// last run to finish decides 校验通过的固件.
        /// </summary>
        private void Box_FirmwarePath_TextChanged(object sender, EventArgs e)
        {
            if (File.Exists(Box_FirmwarePath.Text))
            {
                PostMess2WorkerThread(new Message() { MessageType = Message.MessType.固件校验及解析, str1 = Box_FirmwarePath.Text });
            }
            else
            {
                Label_FWName.Visible = false;
                Label_FWVer.Visible = false;
                Label_FWDate.Visible = false;
                Label_FWSize.Visible = false;
                // No box while the path is being typed into the box itself.
                if (!Box_FirmwarePath.Focused)
                    MessageBox.Show("路径错误或文件不存在!", "错误:");
            }
        }

        /// <summary>
        /// Checks only that the file exists. The Connected check and the match against 校验通过的固件
        /// happen on the worker.
        /// </summary>
        private void Btn_StartDownload_Click(object sender, EventArgs e)
        {
            if (File.Exists(Box_FirmwarePath.Text))
            {
                PostMess2WorkerThread(new Message()
                {
                    MessageType = Message.MessType.StartDownLoad,
                    sta1 = (this.CheckBox_EraseAll.Checked ? 1 : 0),
                    str1 = Box_FirmwarePath.Text
                });
            }
            else
            {
                MessageBox.Show("您还未选择固件,请先加载固件!", "错误");
            }

        }


        /// <summary>
        /// The timer stops itself on its first tick, and the designer sets a 2000 ms interval.
        /// </summary>
        private void Timer_TimeOut_Tick(object sender, EventArgs e)
        {
            Timer_TimeOut.Stop();
        }

        /********************界面设计器代码************************/

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox_Log;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel StaTools_StaText;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton1;
        private System.Windows.Forms.GroupBox Group_PortSet;
        private System.Windows.Forms.Label LabelTop_Wait;
        private System.Windows.Forms.Button Btn_ComRefresh;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox_UartNum;
        /// <summary>
        /// Its item order fixes the indexes used for StopTimeList and the SelectedIndex of 4 set in
        /// UartConfig_Init.
        /// </summary>
        private System.Windows.Forms.ComboBox ComboBox_BaudRate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox Group_FWSet;
        private System.Windows.Forms.Button Btn_SeleFW;
        private System.Windows.Forms.GroupBox Group_Up;
        private System.Windows.Forms.CheckBox CheckBox_AutoDown;
        private System.Windows.Forms.Button Btn_StartDownload;
        private System.Windows.Forms.Button Btn_ConnectDevice;
        private System.Windows.Forms.CheckBox CheckBox_EraseAll;
        private System.Windows.Forms.Button Btn_Test;
        private System.Windows.Forms.TextBox Box_FirmwarePath;
        private System.Windows.Forms.ToolStripProgressBar StaTools_DisposeProgress;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.ToolStripStatusLabel StaTools_Percent;
        private System.Windows.Forms.Label Label_FWDate;
        private System.Windows.Forms.Label Label_FWSize;
        private System.Windows.Forms.Label Label_FWVer;
        private System.Windows.Forms.Label Label_FWName;
        private System.Windows.Forms.Timer Timer_TimeOut;

        /// <summary>
        /// Disposes the designer components before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates and places the controls and wires Load, Shown, FormClosing and
        /// the button, timer and text-change events used above. The erase checkbox starts disabled
        /// and the test button hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.textBox_Log = new System.Windows.Forms.TextBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.Btn_ComRefresh = new System.Windows.Forms.Button();
            this.comboBox_UartNum = new System.Windows.Forms.ComboBox();
            this.ComboBox_BaudRate = new System.Windows.Forms.ComboBox();
            this.Box_FirmwarePath = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
            this.StaTools_StaText = new System.Windows.Forms.ToolStripStatusLabel();
            this.StaTools_DisposeProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.StaTools_Percent = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.Group_PortSet = new System.Windows.Forms.GroupBox();
            this.LabelTop_Wait = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Group_FWSet = new System.Windows.Forms.GroupBox();
            this.Label_FWDate = new System.Windows.Forms.Label();
            this.Label_FWSize = new System.Windows.Forms.Label();
            this.Label_FWVer = new System.Windows.Forms.Label();
            this.Label_FWName = new System.Windows.Forms.Label();
            this.Btn_SeleFW = new System.Windows.Forms.Button();
            this.Group_Up = new System.Windows.Forms.GroupBox();
            this.Btn_Test = new System.Windows.Forms.Button();
            this.Btn_StartDownload = new System.Windows.Forms.Button();
            this.CheckBox_EraseAll = new System.Windows.Forms.CheckBox();
            this.CheckBox_AutoDown = new System.Windows.Forms.CheckBox();
            this.Btn_ConnectDevice = new System.Windows.Forms.Button();
            this.Timer_TimeOut = new System.Windows.Forms.Timer(this.components);
            this.groupBox4.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.Group_PortSet.SuspendLayout();
            this.Group_FWSet.SuspendLayout();
            this.Group_Up.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox_Log
            // 
            this.textBox_Log.Font = new System.Drawing.Font("宋体", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBox_Log.Location = new System.Drawing.Point(6, 22);
            this.textBox_Log.Multiline = true;
            this.textBox_Log.Name = "textBox_Log";
            this.textBox_Log.ReadOnly = true;
            this.textBox_Log.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_Log.Size = new System.Drawing.Size(545, 178);
            this.textBox_Log.TabIndex = 5;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.textBox_Log);
            this.groupBox4.Location = new System.Drawing.Point(23, 357);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(557, 206);
            this.groupBox4.TabIndex = 7;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "日志输出";
            // 
            // Btn_ComRefresh
            // 
            this.Btn_ComRefresh.BackgroundImage = global::Client.Properties.Resources.refresh_ioc;
            this.Btn_ComRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Btn_ComRefresh.FlatAppearance.BorderSize = 0;
            this.Btn_ComRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Red;
            this.Btn_ComRefresh.Location = new System.Drawing.Point(505, 25);
            this.Btn_ComRefresh.Margin = new System.Windows.Forms.Padding(4);
            this.Btn_ComRefresh.Name = "Btn_ComRefresh";
            this.Btn_ComRefresh.Size = new System.Drawing.Size(30, 30);
            this.Btn_ComRefresh.TabIndex = 4;
            this.toolTip1.SetToolTip(this.Btn_ComRefresh, "点击刷新串口列表");
            this.Btn_ComRefresh.UseVisualStyleBackColor = true;
            this.Btn_ComRefresh.Click += new System.EventHandler(this.Btn_ComRefresh_Click);
            // 
            // comboBox_UartNum
            // 
            this.comboBox_UartNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_UartNum.Font = new System.Drawing.Font("宋体", 12F);
            this.comboBox_UartNum.FormattingEnabled = true;
            this.comboBox_UartNum.ItemHeight = 16;
            this.comboBox_UartNum.Location = new System.Drawing.Point(114, 29);
            this.comboBox_UartNum.Margin = new System.Windows.Forms.Padding(5);
            this.comboBox_UartNum.Name = "comboBox_UartNum";
            this.comboBox_UartNum.Size = new System.Drawing.Size(382, 24);
            this.comboBox_UartNum.TabIndex = 0;
            this.toolTip1.SetToolTip(this.comboBox_UartNum, "选择设备对应的串口号");
            // 
            // ComboBox_BaudRate
            // 
            this.ComboBox_BaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBox_BaudRate.FormattingEnabled = true;
            this.ComboBox_BaudRate.Items.AddRange(new object[] {
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "256000",
            "460800",
            "921600"});
            this.ComboBox_BaudRate.Location = new System.Drawing.Point(114, 71);
            this.ComboBox_BaudRate.Margin = new System.Windows.Forms.Padding(5);
            this.ComboBox_BaudRate.Name = "ComboBox_BaudRate";
            this.ComboBox_BaudRate.Size = new System.Drawing.Size(188, 24);
            this.ComboBox_BaudRate.TabIndex = 2;
            this.toolTip1.SetToolTip(this.ComboBox_BaudRate, "更新固件时使用的最大波特率,数值越大更新越快,波特率过高可能会造成更新失败。");
            // 
            // Box_FirmwarePath
            // 
            this.Box_FirmwarePath.AllowDrop = true;
            this.Box_FirmwarePath.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Box_FirmwarePath.Location = new System.Drawing.Point(22, 25);
            this.Box_FirmwarePath.Name = "Box_FirmwarePath";
            this.Box_FirmwarePath.Size = new System.Drawing.Size(409, 26);
            this.Box_FirmwarePath.TabIndex = 199;
            this.toolTip1.SetToolTip(this.Box_FirmwarePath, "选择或拖入要下载固件");
            this.Box_FirmwarePath.TextChanged += new System.EventHandler(this.Box_FirmwarePath_TextChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Font = new System.Drawing.Font("Microsoft YaHei UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButton1,
            this.StaTools_StaText,
            this.StaTools_DisposeProgress,
            this.StaTools_Percent,
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel4});
            this.statusStrip1.Location = new System.Drawing.Point(0, 573);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(594, 28);
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButton1.DropDownButtonWidth = 0;
            this.toolStripSplitButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButton1.Image")));
            this.toolStripSplitButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            this.toolStripSplitButton1.Size = new System.Drawing.Size(21, 26);
            this.toolStripSplitButton1.Text = "toolStripSplitButton1";
            this.toolStripSplitButton1.Visible = false;
            // 
            // StaTools_StaText
            // 
            this.StaTools_StaText.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.StaTools_StaText.Name = "StaTools_StaText";
            this.StaTools_StaText.Size = new System.Drawing.Size(52, 23);
            this.StaTools_StaText.Text = "未连接";
            this.StaTools_StaText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // StaTools_DisposeProgress
            // 
            this.StaTools_DisposeProgress.AutoSize = false;
            this.StaTools_DisposeProgress.Name = "StaTools_DisposeProgress";
            this.StaTools_DisposeProgress.Size = new System.Drawing.Size(290, 22);
            this.StaTools_DisposeProgress.Value = 20;
            this.StaTools_DisposeProgress.Visible = false;
            // 
            // StaTools_Percent
            // 
            this.StaTools_Percent.Name = "StaTools_Percent";
            this.StaTools_Percent.Size = new System.Drawing.Size(29, 23);
            this.StaTools_Percent.Text = "0%";
            this.StaTools_Percent.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(375, 23);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.Text = " ";
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.Font = new System.Drawing.Font("Microsoft YaHei UI", 9.75F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.toolStripStatusLabel4.LinkVisited = true;
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(152, 23);
            this.toolStripStatusLabel4.Text = "Example Instruments Ltd.";
            this.toolStripStatusLabel4.Click += new System.EventHandler(this.toolStripStatusLabel4_Click);
            // 
            // Group_PortSet
            // 
            this.Group_PortSet.Controls.Add(this.LabelTop_Wait);
            this.Group_PortSet.Controls.Add(this.Btn_ComRefresh);
            this.Group_PortSet.Controls.Add(this.label1);
            this.Group_PortSet.Controls.Add(this.comboBox_UartNum);
            this.Group_PortSet.Controls.Add(this.ComboBox_BaudRate);
            this.Group_PortSet.Controls.Add(this.label2);
            this.Group_PortSet.Location = new System.Drawing.Point(23, 13);
            this.Group_PortSet.Margin = new System.Windows.Forms.Padding(4);
            this.Group_PortSet.Name = "Group_PortSet";
            this.Group_PortSet.Padding = new System.Windows.Forms.Padding(4);
            this.Group_PortSet.Size = new System.Drawing.Size(557, 107);
            this.Group_PortSet.TabIndex = 10;
            this.Group_PortSet.TabStop = false;
            this.Group_PortSet.Text = "端口设置";
            // 
            // LabelTop_Wait
            // 
            this.LabelTop_Wait.AutoSize = true;
            this.LabelTop_Wait.Location = new System.Drawing.Point(114, 33);
            this.LabelTop_Wait.Name = "LabelTop_Wait";
            this.LabelTop_Wait.Size = new System.Drawing.Size(184, 16);
            this.LabelTop_Wait.TabIndex = 6;
            this.LabelTop_Wait.Text = "正在获取端口,请稍后...";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(19, 32);
            this.label1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "串口选择:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(19, 74);
            this.label2.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "最大波特率:";
            // 
            // Group_FWSet
            // 
            this.Group_FWSet.Controls.Add(this.Label_FWDate);
            this.Group_FWSet.Controls.Add(this.Label_FWSize);
            this.Group_FWSet.Controls.Add(this.Label_FWVer);
            this.Group_FWSet.Controls.Add(this.Label_FWName);
            this.Group_FWSet.Controls.Add(this.Box_FirmwarePath);
            this.Group_FWSet.Controls.Add(this.Btn_SeleFW);
            this.Group_FWSet.Location = new System.Drawing.Point(23, 127);
            this.Group_FWSet.Name = "Group_FWSet";
            this.Group_FWSet.Size = new System.Drawing.Size(557, 116);
            this.Group_FWSet.TabIndex = 11;
            this.Group_FWSet.TabStop = false;
            this.Group_FWSet.Text = "固件设置";
            // 
            // Label_FWDate
            // 
            this.Label_FWDate.AutoSize = true;
            this.Label_FWDate.Location = new System.Drawing.Point(22, 84);
            this.Label_FWDate.Name = "Label_FWDate";
            this.Label_FWDate.Size = new System.Drawing.Size(112, 16);
            this.Label_FWDate.TabIndex = 200;
            this.Label_FWDate.Text = "固件生成日期:";
            // 
            // Label_FWSize
            // 
            this.Label_FWSize.AutoSize = true;
            this.Label_FWSize.Location = new System.Drawing.Point(335, 84);
            this.Label_FWSize.Name = "Label_FWSize";
            this.Label_FWSize.Size = new System.Drawing.Size(80, 16);
            this.Label_FWSize.TabIndex = 200;
            this.Label_FWSize.Text = "固件大小:";
            // 
            // Label_FWVer
            // 
            this.Label_FWVer.AutoSize = true;
            this.Label_FWVer.Location = new System.Drawing.Point(335, 58);
            this.Label_FWVer.Name = "Label_FWVer";
            this.Label_FWVer.Size = new System.Drawing.Size(80, 16);
            this.Label_FWVer.TabIndex = 200;
            this.Label_FWVer.Text = "固件版本:";
            // 
            // Label_FWName
            // 
            this.Label_FWName.AutoSize = true;
            this.Label_FWName.Location = new System.Drawing.Point(22, 58);
            this.Label_FWName.Name = "Label_FWName";
            this.Label_FWName.Size = new System.Drawing.Size(384, 16);
            this.Label_FWName.TabIndex = 200;
            this.Label_FWName.Text = "点击\"加载固件\"按钮或将固件拖入固件路径输入框中!";
            // 
            // Btn_SeleFW
            // 
            this.Btn_SeleFW.Location = new System.Drawing.Point(437, 25);
            this.Btn_SeleFW.Name = "Btn_SeleFW";
            this.Btn_SeleFW.Size = new System.Drawing.Size(98, 29);
            this.Btn_SeleFW.TabIndex = 1;
            this.Btn_SeleFW.Text = "加载固件";
            this.Btn_SeleFW.UseVisualStyleBackColor = true;
            this.Btn_SeleFW.Click += new System.EventHandler(this.Btn_SeleFW_Click);
            // 
            // Group_Up
            // 
            this.Group_Up.Controls.Add(this.Btn_Test);
            this.Group_Up.Controls.Add(this.Btn_StartDownload);
            this.Group_Up.Controls.Add(this.CheckBox_EraseAll);
            this.Group_Up.Controls.Add(this.CheckBox_AutoDown);
            this.Group_Up.Controls.Add(this.Btn_ConnectDevice);
            this.Group_Up.Location = new System.Drawing.Point(23, 249);
            this.Group_Up.Name = "Group_Up";
            this.Group_Up.Size = new System.Drawing.Size(557, 102);
            this.Group_Up.TabIndex = 11;
            this.Group_Up.TabStop = false;
            this.Group_Up.Text = "升级操作";
            // 
            // Btn_Test
            // 
            this.Btn_Test.Location = new System.Drawing.Point(460, 57);
            this.Btn_Test.Name = "Btn_Test";
            this.Btn_Test.Size = new System.Drawing.Size(75, 26);
            this.Btn_Test.TabIndex = 2;
            this.Btn_Test.Text = "Test";
            this.Btn_Test.UseVisualStyleBackColor = true;
            this.Btn_Test.Visible = false;
            this.Btn_Test.Click += new System.EventHandler(this.Btn_Test_Click);
            // 
            // Btn_StartDownload
            // 
            this.Btn_StartDownload.Location = new System.Drawing.Point(162, 25);
            this.Btn_StartDownload.Name = "Btn_StartDownload";
            this.Btn_StartDownload.Size = new System.Drawing.Size(114, 55);
            this.Btn_StartDownload.TabIndex = 0;
            this.Btn_StartDownload.Text = "开始升级";
            this.Btn_StartDownload.UseVisualStyleBackColor = true;
            this.Btn_StartDownload.Click += new System.EventHandler(this.Btn_StartDownload_Click);
            // 
            // CheckBox_EraseAll
            // 
            this.CheckBox_EraseAll.AutoSize = true;
            this.CheckBox_EraseAll.Enabled = false;
            this.CheckBox_EraseAll.Location = new System.Drawing.Point(302, 61);
            this.CheckBox_EraseAll.Name = "CheckBox_EraseAll";
            this.CheckBox_EraseAll.Size = new System.Drawing.Size(123, 20);
            this.CheckBox_EraseAll.TabIndex = 1;
            this.CheckBox_EraseAll.Text = "擦除所有数据";
            this.CheckBox_EraseAll.UseVisualStyleBackColor = true;
            // 
            // CheckBox_AutoDown
            // 
            this.CheckBox_AutoDown.AutoSize = true;
            this.CheckBox_AutoDown.Location = new System.Drawing.Point(302, 26);
            this.CheckBox_AutoDown.Name = "CheckBox_AutoDown";
            this.CheckBox_AutoDown.Size = new System.Drawing.Size(235, 20);
            this.CheckBox_AutoDown.TabIndex = 1;
            this.CheckBox_AutoDown.Text = "连接成功后自动开始固件升级";
            this.CheckBox_AutoDown.UseVisualStyleBackColor = true;
            // 
            // Btn_ConnectDevice
            // 
            this.Btn_ConnectDevice.Location = new System.Drawing.Point(22, 26);
            this.Btn_ConnectDevice.Name = "Btn_ConnectDevice";
            this.Btn_ConnectDevice.Size = new System.Drawing.Size(112, 54);
            this.Btn_ConnectDevice.TabIndex = 0;
            this.Btn_ConnectDevice.Text = "连接设备";
            this.Btn_ConnectDevice.UseVisualStyleBackColor = true;
            this.Btn_ConnectDevice.Click += new System.EventHandler(this.Btn_ConnectDevice_Click);
            // 
            // Timer_TimeOut
            // 
            this.Timer_TimeOut.Interval = 2000;
            this.Timer_TimeOut.Tick += new System.EventHandler(this.Timer_TimeOut_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 601);
            this.Controls.Add(this.Group_Up);
            this.Controls.Add(this.Group_FWSet);
            this.Controls.Add(this.Group_PortSet);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBox4);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximumSize = new System.Drawing.Size(610, 640);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "2.0";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.Group_PortSet.ResumeLayout(false);
            this.Group_PortSet.PerformLayout();
            this.Group_FWSet.ResumeLayout(false);
            this.Group_FWSet.PerformLayout();
            this.Group_Up.ResumeLayout(false);
            this.Group_Up.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
