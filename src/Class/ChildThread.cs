/*
 * Starts a background worker as soon as it is built and lets the worker hand callbacks back to the
 * thread that built it: the hidden control's handle belongs to that thread, so BeginInvoke queues
 * work onto that thread's message loop.
 */
using System.Threading;
using System.Windows.Forms;

namespace MyClass.ChildThread
{
    /// <summary>
    /// 子线程: 创建后立即在新线程上以 state 运行回调。创建它的界面线程由一个在该线程上创建的隐藏控件记下,
    /// Post2Main 把回调投递到该线程执行而不等待其完成, Stop 结束子线程。
    /// </summary>
    public class ChildThread
    {
        private Thread thread;
        private Control mainControl = new Control();

        public ChildThread(object state, ParameterizedThreadStart cb)
        {
            mainControl.CreateControl();
            thread = new Thread(cb);
            thread.IsBackground = true;
            thread.Start(state);
        }

        public void Post2Main(SendOrPostCallback cb, object state)
        {
            mainControl.BeginInvoke(cb, state);
        }

        public void Stop()
        {
            thread.Abort();
        }
    }
}
