using System;
using System.Threading;
using System.Windows.Forms;

namespace ixlato.Tests
{
    /// <summary>
    /// 一个带消息循环的界面线程，像程序的主线程一样创建窗体和安装钩子。
    /// </summary>
    static class UiThread
    {
        /// <summary>
        /// One UI thread serves the whole run and is created on first use.
        /// </summary>
        private static Form _form;
        private static SynchronizationContext _context;

        private static Form Form
        {
            get
            {
                // There is no lock because the assembly attribute turns off parallel tests.
                if (_form == null)
                {
                    var ready = new ManualResetEventSlim();
                    var thread = new Thread(() =>
                    {
                        // The hidden host form, invisible and not in the taskbar, exists only to
                        // be the target of Invoke.
                        _form = new Form { ShowInTaskbar = false, Opacity = 0 };
                        _form.Load += (s, e) =>
                        {
                            // The context is captured in Load because Application.Run has
                            // installed the UI thread's context by then.
                            _context = SynchronizationContext.Current;
                            ready.Set();
                        };
                        Application.Run(_form);
                    }) { IsBackground = true };
                    // WinForms, hooks and the clipboard need an STA thread.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Waiting here ensures _context is set before any Run or Post uses it.
                    ready.Wait();
                }
                return _form;
            }
        }

        /// <summary>
        /// Mono 的 Invoke 带着调用线程（测试）的同步上下文执行；换回界面线程自己的，
        /// 这样在这里安装的钩子像程序中一样把按键交回界面线程
        /// </summary>
        private static Action OnUiContext(Action action) => () =>
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            action();
        };

        /// <summary>在界面线程上执行</summary>
        public static void Run(Action action) => Form.Invoke(OnUiContext(action));

        /// <summary>排到界面线程上执行，不等待（用于模态对话框）</summary>
        public static void Post(Action action) => Form.BeginInvoke(OnUiContext(action));

        /// <summary>在界面线程上求值</summary>
        public static T Run<T>(Func<T> func)
        {
            // Run blocks until func has finished, so result is assigned before it is returned.
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }
    }
}
