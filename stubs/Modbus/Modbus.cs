// Stand-in for the Modbus library that MainForm uses and that no package registry serves: only the
// members MainForm calls, written from those callers. It does real Modbus RTU work on a serial port:
// the Modbus CRC-16 (also used by the bootloader frames), a slave that answers function 1, 3, 5 and 6
// requests from its datastores, and a master that sends function 1, 3, 4, 5 and 6 requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Modbus
{
    public enum ModbusSerialType
    {
        RTU
    }

    public static class CRC16
    {
        //Modbus CRC-16: 初值 0xFFFF, 多项式 0xA001, 发送时低字节在前
        public static UInt16 CalcCRC16(byte[] buf, int offset, int count)
        {
            UInt16 crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (UInt16)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
                }
            }
            return crc;
        }

        //加上 CRC 后把一帧写到串口
        internal static void Send(SerialPort sp, List<byte> frame)
        {
            UInt16 crc = CalcCRC16(frame.ToArray(), 0, frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            sp.Write(frame.ToArray(), 0, frame.Count);
        }
    }

    public class Datastore
    {
        public byte UnitID;
        public ushort[] HoldingRegisters = new ushort[65536];
        public bool[] Coils = new bool[65536];

        public Datastore(byte unitId)
        {
            UnitID = unitId;
        }
    }

    public class ModbusSlaveSerial
    {
        public List<Datastore> ModbusDB;
        private SerialPort sp;

        public ModbusSlaveSerial(Datastore[] db, ModbusSerialType type, string port, int baudrate, int dataBits, Parity parity, StopBits stopBits, Handshake handshake)
        {
            ModbusDB = new List<Datastore>(db);
            sp = new SerialPort(port, baudrate, parity, dataBits, stopBits);
            sp.Handshake = handshake;
        }

        //打开串口, 在后台线程中应答主站的请求
        public void StartListen()
        {
            sp.Open();
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        private void Listen()
        {
            List<byte> rx = new List<byte>();
            byte[] buf = new byte[256];
            while (true)
            {
                int n = sp.Read(buf, 0, buf.Length);
                for (int i = 0; i < n; i++)
                {
                    rx.Add(buf[i]);
                }
                //功能码 1、3、5、6 的请求都是 8 字节: 站号, 功能码, 地址, 数量或数值, CRC
                while (rx.Count >= 8)
                {
                    byte[] req = rx.GetRange(0, 8).ToArray();
                    if (CRC16.CalcCRC16(req, 0, 6) != (req[6] | req[7] << 8))
                    {
                        rx.RemoveAt(0);
                        continue;
                    }
                    rx.RemoveRange(0, 8);
                    Answer(req);
                }
            }
        }

        private void Answer(byte[] req)
        {
            // Unit 0, the Modbus broadcast address, is treated like any other unit in this stub.
            // It is ignored unless a Datastore has UnitID 0, in which case it is answered. The
            // Modbus spec instead has every slave carry out broadcast writes without replying.
            Datastore ds = ModbusDB.Find(x => x.UnitID == req[0]);
            if (ds == null)
            {
                return;//不是本站的请求
            }
            // Quantity and address are not checked in this stub: the Modbus spec answers
            // out-of-range values with exception code 3 or 2, while here a range past entry 65535
            // throws on the listener thread.
            int addr = req[2] << 8 | req[3];
            int value = req[4] << 8 | req[5];
            List<byte> resp = new List<byte> { req[0], req[1] };
            switch (req[1])
            {
                case 1://读线圈
                    resp.Add((byte)((value + 7) / 8));
                    for (int i = 0; i < value; i += 8)
                    {
                        byte b = 0;
                        for (int j = 0; (j < 8) && (i + j < value); j++)
                        {
                            if (ds.Coils[addr + i + j])
                            {
                                b |= (byte)(1 << j);
                            }
                        }
                        resp.Add(b);
                    }
                    break;
                case 3://读保持寄存器
                    resp.Add((byte)(value * 2));
                    for (int i = 0; i < value; i++)
                    {
                        resp.Add((byte)(ds.HoldingRegisters[addr + i] >> 8));
                        resp.Add((byte)ds.HoldingRegisters[addr + i]);
                    }
                    break;
                case 5://写单个线圈
                    // Any value but FF00 clears the coil in this stub, whereas the Modbus spec
                    // rejects values other than FF00 and 0000 with exception code 3.
                    ds.Coils[addr] = (value == 0xFF00);
                    resp.AddRange(new byte[] { req[2], req[3], req[4], req[5] });
                    break;
                case 6://写单个寄存器
                    ds.HoldingRegisters[addr] = (ushort)value;
                    resp.AddRange(new byte[] { req[2], req[3], req[4], req[5] });
                    break;
                default://非法功能码
                    resp[1] |= 0x80;
                    resp.Add(1);
                    break;
            }
            CRC16.Send(sp, resp);
        }
    }

    public class ModbusMasterSerial
    {
        private SerialPort sp;

        public ModbusMasterSerial(ModbusSerialType type, string port, int baudrate, int dataBits, Parity parity, StopBits stopBits, Handshake handshake)
        {
            sp = new SerialPort(port, baudrate, parity, dataBits, stopBits);
            sp.Handshake = handshake;
            sp.ReadTimeout = 1000;
        }

        public void Connect()
        {
            sp.Open();
        }

        public ushort[] ReadHoldingRegisters(byte unit, ushort start, ushort count)
        {
            return ReadRegisters(unit, 3, start, count);
        }

        public ushort[] ReadInputRegisters(byte unit, ushort start, ushort count)
        {
            return ReadRegisters(unit, 4, start, count);
        }

        public bool[] ReadCoils(byte unit, ushort start, ushort count)
        {
            byte[] resp = Query(unit, 1, start, count, 3 + (count + 7) / 8);
            bool[] ret = new bool[count];
            for (int i = 0; i < count; i++)
            {
                ret[i] = ((resp[3 + i / 8] >> (i % 8)) & 1) != 0;
            }
            return ret;
        }

        public void WriteSingleRegister(byte unit, ushort addr, ushort value)
        {
            Query(unit, 6, addr, value, 6);
        }

        public void WriteSingleCoil(byte unit, ushort addr, bool value)
        {
            Query(unit, 5, addr, value ? 0xFF00 : 0, 6);
        }

        private ushort[] ReadRegisters(byte unit, byte function, ushort start, ushort count)
        {
            byte[] resp = Query(unit, function, start, count, 3 + count * 2);
            ushort[] ret = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                ret[i] = (ushort)(resp[3 + i * 2] << 8 | resp[4 + i * 2]);
            }
            return ret;
        }

        //发送一个 8 字节的请求, 读回 length 字节 (不含 CRC) 的应答; 超时抛出 TimeoutException
        private byte[] Query(byte unit, byte function, ushort addr, int value, int length)
        {
            sp.DiscardInBuffer();
            CRC16.Send(sp, new List<byte> { unit, function, (byte)(addr >> 8), (byte)addr, (byte)(value >> 8), (byte)value });
            byte[] resp = new byte[length + 2];
            int n = 0;
            while (n < resp.Length)
            {
                n += sp.Read(resp, n, resp.Length - n);
                if ((n >= 5) && ((resp[1] & 0x80) != 0))
                {
                    throw new IOException("Modbus 异常应答, 异常码: " + resp[2]);
                }
            }
            if (CRC16.CalcCRC16(resp, 0, length) != (resp[length] | resp[length + 1] << 8))
            {
                throw new IOException("Modbus 应答 CRC 错误");
            }
            return resp;
        }
    }
}
