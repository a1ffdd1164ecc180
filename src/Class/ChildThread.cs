using System.Threading;

namespace MyClass.ChildThread
{
    /// <summary>
    /// 子线程: 创建后立即在新线程上以 state 运行回调。创建它的界面线程被记下, Post2Main 把回调投递到
    /// 该线程执行而不等待其完成, Stop 结束子线程。
    /// </summary>
    public class ChildThread
    {
        private Thread thread;
        private SynchronizationContext mainContext;

        public ChildThread(object state, ParameterizedThreadStart cb)
        {
            mainContext = SynchronizationContext.Current;
            thread = new Thread(cb);
            thread.IsBackground = true;
            thread.Start(state);
        }

        public void Post2Main(SendOrPostCallback cb, object state)
        {
            mainContext.Post(cb, state);
        }

        public void Stop()
        {
            thread.Abort();
        }
    }
}
