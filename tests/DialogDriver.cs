using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ixlato.Tests
{
    /// <summary>
    /// 读取对象的私有字段（控件、管理器）。
    /// </summary>
    static class PrivateField
    {
        /// <summary>
        /// Finds only instance non-public fields declared on the object's own type. A missing name
        /// makes GetField return null, and the call then fails with NullReferenceException.
        /// </summary>
        public static T Get<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>
    /// 在界面线程上以模态方式打开对话框，点按钮，关闭弹出的消息框。
    /// </summary>
    class DialogDriver<T> where T : Form
    {
        public T Dialog { get; }
        public DialogResult? Result { get; private set; }

        public DialogDriver(Func<T> create)
        {
            Dialog = UiThread.Run(create);
            // ShowDialog blocks the posted callback until the dialog closes, so Result is set only
            // after that.
            UiThread.Post(() =>
            {
                var result = Dialog.ShowDialog();
                // Mono 的 ShowDialog 会设置 Owner 且不解除；关闭后解除，免得进程退出时终结器在已释放的字体上重新布局而崩溃
                foreach (var owned in Dialog.OwnedForms) owned.Owner = null;
                Dialog.Owner = null;
                Result = result;
            });
            // Returns once the dialog is visible, or after 5 s at the latest.
            StubEnvironment.WaitFor(() => UiThread.Run(() => Dialog.Visible), 5000);
        }

        /// <summary>私有字段（控件）</summary>
        public TControl Field<TControl>(string name) => PrivateField.Get<TControl>(Dialog, name);

        /// <summary>点击按钮（字段名或按钮文字；不等待它弹出的消息框）</summary>
        public void Click(string buttonFieldOrText)
        {
            var field = typeof(T).GetField(buttonFieldOrText, BindingFlags.NonPublic | BindingFlags.Instance);
            var button = field != null ? (Button)field.GetValue(Dialog) : UiThread.Run(() => FindButton(Dialog, buttonFieldOrText));
            // Posted so that a message box opened by the click does not block the caller.
            UiThread.Post(button.PerformClick);
        }

        /// <summary>
        /// Searches depth-first: direct child buttons come before buttons nested in child controls.
        /// </summary>
        private static Button FindButton(Control parent, string text) =>
            parent.Controls.OfType<Button>().FirstOrDefault(b => b.Text == text)
            ?? parent.Controls.Cast<Control>().Select(c => FindButton(c, text)).FirstOrDefault(b => b != null);

        /// <summary>等到标题为 title 的窗口出现并关闭它；返回它是否出现</summary>
        public static bool CloseWindow(string title) => AnswerWindow(title, DialogResult.Cancel);

        /// <summary>等到标题为 title 的窗口（消息框）出现并以 answer 关闭它；返回它是否出现</summary>
        public static bool AnswerWindow(string title, DialogResult answer)
        {
            // Waits up to 10 s. If several windows share the title, only the first one is
            // answered.
            bool found = StubEnvironment.WaitFor(() => UiThread.Run(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == title)), 10000);
            if (found)
                UiThread.Run(() => Application.OpenForms.Cast<Form>().First(f => f.Text == title).DialogResult = answer);
            return found;
        }

        /// <summary>等待对话框关闭，返回结果</summary>
        public DialogResult? WaitClosed()
        {
            // If the dialog is still open after 5 s, this returns null.
            StubEnvironment.WaitFor(() => Result != null, 5000);
            return Result;
        }

        /// <summary>关闭仍打开的对话框</summary>
        public void Close()
        {
            // The Visible check makes Close a no-op for a dialog that has already closed.
            UiThread.Run(() => { if (Dialog.Visible) Dialog.Close(); });
            WaitClosed();
        }
    }
}
