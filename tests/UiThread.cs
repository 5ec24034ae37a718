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
        private static Form _form;

        private static Form Form
        {
            get
            {
                if (_form == null)
                {
                    var ready = new ManualResetEventSlim();
                    var thread = new Thread(() =>
                    {
                        _form = new Form { ShowInTaskbar = false, Opacity = 0 };
                        _form.Load += (s, e) => ready.Set();
                        Application.Run(_form);
                    }) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.Wait();
                }
                return _form;
            }
        }

        /// <summary>在界面线程上执行</summary>
        public static void Run(Action action) => Form.Invoke(action);

        /// <summary>排到界面线程上执行，不等待（用于模态对话框）</summary>
        public static void Post(Action action) => Form.BeginInvoke(action);

        /// <summary>在界面线程上求值</summary>
        public static T Run<T>(Func<T> func) => (T)Form.Invoke(func);
    }
}
