// Stand-in for the device: plays a bootloader on its end of the serial line, as MainForm.cs reads the
// protocol. Every answer comes from its command line or from what it has received:
//   mono Device.exe PORT MODEL BOOTLOADER_VERSION MAX_PACKET IMAGE_OUT [INSTALLED.JMBin]
// It ignores everything until it sees the 15-byte boot code (a device just powered on), then answers
// each frame 5A A5 01 FUNC LEN_H LEN_L DATA CRC_L CRC_H whose CRC is right. On the run command it
// writes the image it received to IMAGE_OUT and waits for the boot code again.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using Modbus;

namespace Device
{
    class Program
    {
        static readonly byte[] BootCode = { 0xA2, 0x6A, 0x4A, 0x6D, 0x49, 0x2D, 0x4D, 0x4A, 0x6D, 0x49, 0xF7, 0x80, 0x4A, 0x6D, 0x49 };
        static SerialPort sp;
        static string[] arg;
        static MemoryStream image = new MemoryStream();
        static int nextOffset = -1;
        static int erase;

        static void Main(string[] args)
        {
            arg = args;
            sp = new SerialPort(args[0], 9600);
            sp.Open();
            Console.WriteLine("设备 " + args[1] + " 已上电, 等待引导码");
            List<byte> rx = new List<byte>();
            byte[] buf = new byte[4096];
            bool boot = false;
            while (true)
            {
                int n = sp.Read(buf, 0, buf.Length);
                for (int i = 0; i < n; i++)
                {
                    rx.Add(buf[i]);
                }
                if (!boot)
                {
                    int at = IndexOf(rx, BootCode);
                    if (at < 0)
                    {
                        rx.RemoveRange(0, Math.Max(0, rx.Count - BootCode.Length));
                        continue;
                    }
                    rx.RemoveRange(0, at + BootCode.Length);
                    boot = true;
                    Console.WriteLine("收到引导码, 进入 BootLoader");
                }
                while (boot)
                {
                    //丢弃帧头 5A A5 之前的字节 (如仍在到达的引导码)
                    while ((rx.Count >= 2) && !((rx[0] == 0x5A) && (rx[1] == 0xA5)))
                    {
                        rx.RemoveAt(0);
                    }
                    if ((rx.Count < 8) || (rx.Count < 8 + (rx[4] << 8 | rx[5])))
                    {
                        break;
                    }
                    byte[] frame = rx.GetRange(0, 8 + (rx[4] << 8 | rx[5])).ToArray();
                    if (CRC16.CalcCRC16(frame, 0, frame.Length - 2) != (frame[frame.Length - 2] | frame[frame.Length - 1] << 8))
                    {
                        rx.RemoveAt(0);
                        continue;
                    }
                    rx.RemoveRange(0, frame.Length);
                    boot = Answer(frame);
                }
            }
        }

        static int IndexOf(List<byte> buf, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= buf.Count; i++)
            {
                int j = 0;
                while ((j < pattern.Length) && (buf[i + j] == pattern[j]))
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        //应答一帧; 收到运行命令后返回 false, 回到等待引导码
        static bool Answer(byte[] frame)
        {
            byte[] data = new byte[frame.Length - 8];
            Array.Copy(frame, 6, data, 0, data.Length);
            switch (frame[3])
            {
                case 1://型号, 0, BootLoader 版本, 0
                    MemoryStream model = new MemoryStream();
                    foreach (string text in new string[] { arg[1], arg[2] })
                    {
                        byte[] b = Encoding.ASCII.GetBytes(text);
                        model.Write(b, 0, b.Length);
                        model.WriteByte(0);
                    }
                    Reply(1, model.ToArray());
                    break;
                case 2:
                    Reply(2, InstalledInfo());
                    break;
                case 3:
                    Console.WriteLine("设置波特率: " + (data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]));
                    Reply(3, 0, 0, 0, 1);
                    break;
                case 4://开始下载: 状态 0, 最大数据包长度
                    int packet = int.Parse(arg[3]);
                    Console.WriteLine("开始下载, 擦除所有数据 = " + data[0]);
                    image = new MemoryStream();
                    nextOffset = 1024;
                    erase = 0;
                    Reply(4, 0, 0, (byte)(packet >> 8), (byte)packet);
                    break;
                case 7://擦除进度: 每次查询增加 25%, 到 100% 后的下一次查询回答准备完成
                    if (erase < 100)
                    {
                        erase += 25;
                        Reply(7, 0, 0, (byte)(erase >> 8), (byte)erase);
                    }
                    else
                    {
                        Reply(7, 0, 1, 0, (byte)erase);
                    }
                    break;
                case 5://数据包: 偏移量必须紧接上一包, 否则回答 8 (偏移量错误)
                    int offset = data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
                    if (offset != nextOffset)
                    {
                        Console.WriteLine("偏移量错误: " + offset + ", 应为 " + nextOffset);
                        Reply(5, 0, 0, 0, 8);
                        break;
                    }
                    int length = data[4] << 8 | data[5];
                    image.Write(data, 6, length);
                    nextOffset += length;
                    Reply(5, 0, 0, 0, 1);
                    break;
                case 6://运行固件
                    Reply(6, 0, 0, 0, 1);
                    File.WriteAllBytes(arg[4], image.ToArray());
                    Console.WriteLine("运行固件, 已写出 " + image.Length + " 字节到 " + arg[4] + "; 等待引导码");
                    return false;
            }
            return true;
        }

        //已安装固件的信息, 取自固件文件头: 格式版本, 名称, 日期, 版本号三个数字, 版本后缀; 未给出文件时全为 0
        static byte[] InstalledInfo()
        {
            byte[] info = new byte[64];
            if (arg.Length > 5)
            {
                byte[] head = new byte[86];
                using (FileStream fs = File.OpenRead(arg[5]))
                {
                    fs.Read(head, 0, head.Length);
                }
                Array.Copy(head, 8, info, 0, 2);
                Array.Copy(head, 38, info, 2, 32);
                Array.Copy(head, 70, info, 34, 16);
                Array.Copy(head, 26, info, 50, 3);
                Array.Copy(head, 30, info, 53, 8);
            }
            return info;
        }

        static void Reply(byte function, params byte[] data)
        {
            byte[] frame = new byte[8 + data.Length];
            frame[0] = 0x5A;
            frame[1] = 0xA5;
            frame[2] = 0x01;
            frame[3] = function;
            frame[4] = (byte)(data.Length >> 8);
            frame[5] = (byte)data.Length;
            Array.Copy(data, 0, frame, 6, data.Length);
            UInt16 crc = CRC16.CalcCRC16(frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            sp.Write(frame, 0, frame.Length);
        }
    }
}
