/*
 * Two text sinks: FileLog reopens its file on every call, so nothing stays buffered or held open
 * between calls, while LogOut appends to a TextBox.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Client.Class.FileLog
{
    /// <summary>
    /// 日志文件: 每次写入都追加到 path 所指的文件, 其目录不存在时先创建。append 为 false 时先清空该文件。
    /// </summary>
    public class FileLog
    {
        private string path;

        public FileLog(string path, bool append)
        {
            this.path = path;
            string dir = Path.GetDirectoryName(path);
            // A bare file name gives an empty directory, which CreateDirectory would reject, so
            // that step is skipped.
            if (dir != "")
            {
                Directory.CreateDirectory(dir);
            }
            if (!append)
            {
                File.WriteAllText(path, "");
            }
        }

        public void Write(string str)
        {
            File.AppendAllText(path, str);
        }

        public void WriteLine(string str)
        {
            Write(str + Environment.NewLine);
        }

        //以十六进制写出, 字节之间以空格分隔, 如 "5A A5 01 06"
        public void WriteHexBuf(byte[] buf)
        {
            Write(BitConverter.ToString(buf).Replace('-', ' '));
        }
    }

    /// <summary>
    /// 界面上的日志输出框, 只在界面线程中使用。
    /// </summary>
    public class LogOut
    {
        private TextBox box;

        public LogOut(TextBox box)
        {
            this.box = box;
        }

        public void WriteString(string str)
        {
            box.AppendText(str);
        }

        public void WriteStringLine(string str)
        {
            // A TextBox breaks lines only on CR LF, so that is written here whatever
            // Environment.NewLine is.
            box.AppendText(str + "\r\n");
        }

        public void clr()
        {
            box.Clear();
        }
    }
}
