using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.UI.Forms;
using Xunit;

namespace ixlato.Tests
{
    /// <summary>
    /// Each test drives a real utility form through DialogDriver and reaches private controls by
    /// field name. Every control read or write goes through UiThread.Run, because WinForms controls
    /// may only be touched on their owning thread.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void PasswordGeneratorHonoursLengthCountClassesAndRefusesAnEmptySet()
        {
            var form = new DialogDriver<PasswordGeneratorForm>(() => new PasswordGeneratorForm());
            try
            {
                UiThread.Run(() =>
                {
                    form.Field<NumericUpDown>("_lengthNumericUpDown").Value = 16;
                    form.Field<NumericUpDown>("_countNumericUpDown").Value = 5;
                    form.Field<CheckBox>("_lowercaseCheckBox").Checked = false;
                    form.Field<CheckBox>("_specialCharsCheckBox").Checked = false;
                    form.Field<CheckBox>("_ensureEachTypeCheckBox").Checked = true;
                });
                form.Click("_generateButton");
                var list = form.Field<ListBox>("_passwordListBox");
                // Generation may finish after the click returns, so the count is polled for up to
                // 5 s rather than read once.
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => list.Items.Count) == 5, 5000));
                // The items are copied to an array on the UI thread so the assertions can run on
                // the test thread.
                foreach (string password in UiThread.Run(() => list.Items.Cast<string>().ToArray()))
                {
                    Assert.Equal(16, password.Length);
                    Assert.All(password, c => Assert.True(char.IsUpper(c) || char.IsDigit(c)));
                    Assert.Contains(password, char.IsDigit);
                    Assert.Contains(password, char.IsUpper);
                }

                UiThread.Run(() =>
                {
                    // Lowercase and special characters were already cleared above, so this leaves
                    // no character class selected.
                    form.Field<CheckBox>("_uppercaseCheckBox").Checked = false;
                    form.Field<CheckBox>("_numbersCheckBox").Checked = false;
                });
                form.Click("_generateButton");
                Assert.True(DialogDriver<Form>.CloseWindow("错误"));
                // The refused request must leave the previous 5 passwords in place, not clear the
                // list.
                Assert.Equal(5, UiThread.Run(() => list.Items.Count));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void PasswordDefaultsAreSavedAndAppliedAtTheNextOpen()
        {
            var form = new DialogDriver<PasswordGeneratorForm>(() => new PasswordGeneratorForm());
            UiThread.Run(() =>
            {
                // Tab 2 holds the default-setting controls.
                form.Field<TabControl>("_mainTabControl").SelectedIndex = 2;
                form.Field<NumericUpDown>("_defaultLengthNumericUpDown").Value = 20;
                form.Field<CheckBox>("_defaultSpecialCharsCheckBox").Checked = false;
            });
            form.Click("_saveSettingsButton");
            Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<Label>("_operationStatusLabel").Text) == "设置已保存！", 5000));
            // The form is closed before reopening, so the new instance can only get 20 and false
            // from stored settings.
            form.Close();

            var reopened = new DialogDriver<PasswordGeneratorForm>(() => new PasswordGeneratorForm());
            try
            {
                Assert.Equal(20, UiThread.Run(() => reopened.Field<NumericUpDown>("_lengthNumericUpDown").Value));
                Assert.False(UiThread.Run(() => reopened.Field<CheckBox>("_specialCharsCheckBox").Checked));
            }
            finally
            {
                reopened.Close();
                // Puts the shared AppConfig entries back to 12 and true so later tests do not
                // start from this test's defaults.
                AppConfig.Instance.SetInt("PasswordGenerator", "DefaultLength", 12);
                AppConfig.Instance.SetBool("PasswordGenerator", "IncludeSpecialChars", true);
            }
        }

        [Fact]
        public void PasswordAnalysisShowsOneResultOrRealBatchAverages()
        {
            var form = new DialogDriver<PasswordGeneratorForm>(() => new PasswordGeneratorForm());
            try
            {
                UiThread.Run(() =>
                {
                    form.Field<TabControl>("_mainTabControl").SelectedIndex = 1;
                    // "Password1" has exactly one uppercase letter and one digit, giving the
                    // single-result labels checked below.
                    form.Field<TextBox>("_analyzePasswordTextBox").Text = "Password1";
                });
                form.Click("_analyzeButton");
                var strength = form.Field<Label>("_strengthLabel");
                var uppercase = form.Field<Label>("_uppercaseCountLabel");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => uppercase.Text) == "大写字母: 1", 5000));
                Assert.StartsWith("强度:", UiThread.Run(() => strength.Text));
                Assert.Equal("数字: 1", UiThread.Run(() => form.Field<Label>("_numberCountLabel").Text));
                Assert.NotEmpty(UiThread.Run(() => form.Field<ListBox>("_suggestionsListBox").Items.Cast<string>().ToArray()));

                // Two lines switch to batch analysis. Uppercase counts are 1 and 0, so the average
                // is (1 + 0) / 2 = 0.5.
                UiThread.Run(() => form.Field<TextBox>("_analyzePasswordTextBox").Text = "Password1\r\nsecret");
                form.Click("_analyzeButton");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => strength.Text).StartsWith("平均强度:"), 5000));
                Assert.Equal("平均大写字母: 0.5", UiThread.Run(() => uppercase.Text));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void TimestampConvertsBothWays()
        {
            var form = new DialogDriver<TimestampConverterForm>(() => new TimestampConverterForm());
            try
            {
                // The expected text is built in the machine's local time zone, so the round trip
                // holds in any zone.
                string local = DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                UiThread.Run(() => form.Field<TextBox>("_timestampInputTextBox").Text = "1700000000");
                form.Click("_convertToDateTimeButton");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<TextBox>("_dateTimeInputTextBox").Text) == local, 5000));

                UiThread.Run(() =>
                {
                    // The timestamp box is cleared first; otherwise the old "1700000000" would
                    // satisfy the wait without any conversion.
                    form.Field<TextBox>("_timestampInputTextBox").Text = "";
                    form.Field<TextBox>("_dateTimeInputTextBox").Text = local;
                });
                form.Click("_convertToTimestampButton");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<TextBox>("_timestampInputTextBox").Text) == "1700000000", 5000));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void TimeSyncAppliesTheLocalServerTimeNowAndOnScheduleWhileOpen()
        {
            var form = new DialogDriver<TimeSyncToolForm>(() => new TimeSyncToolForm());
            try
            {
                UiThread.Run(() =>
                {
                    form.Field<CheckBox>("_customServerCheckBox").Checked = true;
                    form.Field<TextBox>("_customServerTextBox").Text = "127.0.0.1";
                });
                var commands = StubEnvironment.CommandsDuring(() =>
                {
                    form.Click("_syncNowButton");
                    Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<TextBox>("_logTextBox").Text).Contains("往返延迟")));
                });
                string log = UiThread.Run(() => form.Field<TextBox>("_logTextBox").Text);
                Assert.Contains("服务器：127.0.0.1", log);
                // Takes the line starting with 时间偏差, keeps the part after the full-width colon,
                // and drops " ms". For example, "时间偏差：12.5 ms" gives 12.5.
                double offset = double.Parse(log.Split('\n').First(l => l.StartsWith("时间偏差")).Split('：')[1].Replace(" ms", ""));
                // The log is passed as the failure message so a large offset shows the whole sync
                // output.
                Assert.True(Math.Abs(offset) < 3000, log);
                // Only the UTC date prefix is compared, because the exact time written cannot be
                // predicted.
                Assert.Contains(commands, c => c.StartsWith("SetSystemTime " + DateTime.UtcNow.ToString("yyyy-MM-dd")));

                // 定时同步（不后台运行）：窗口打开期间按间隔同步
                UiThread.Run(() =>
                {
                    form.Field<CheckBox>("_enableScheduleCheckBox").Checked = true;
                    form.Field<CheckBox>("_enableBackgroundCheckBox").Checked = false;
                    // With a 5 s interval, the 7 s wait below leaves room for at least one
                    // scheduled sync while the window is open.
                    form.Field<NumericUpDown>("_intervalNumeric").Value = 5;
                });
                commands = StubEnvironment.CommandsDuring(() =>
                {
                    form.Click("_saveButton");
                    Assert.True(DialogDriver<Form>.CloseWindow("提示"));
                    // The predicate never holds, so this just waits the full 7 s; its false result
                    // is ignored on purpose.
                    StubEnvironment.WaitFor(() => false, 7000);
                });
                Assert.Contains(commands, c => c.StartsWith("SetSystemTime"));
            }
            finally
            {
                form.Close();
                // Saves settings with a 3600 s interval so the 5 s schedule does not carry into
                // later tests.
                TimeSyncManager.Instance.SaveSettings(new _ixlato.Core.Models.TimeSyncSettings { SyncIntervalSeconds = 3600 });
            }
        }

        [Fact]
        public void PortPingSucceedsOnAnOpenPortFailsOnAClosedOneAndFlagsABadHost()
        {
            var form = new DialogDriver<PortPingForm>(() => new PortPingForm());
            var rows = form.Field<ListView>("_resultListView");
            try
            {
                // Three cases in order: the open port from STUB_PORT, port 1 expected closed, and
                // a host name containing a space and "!".
                foreach (var (host, port) in new[] { ("127.0.0.1", Environment.GetEnvironmentVariable("STUB_PORT")), ("127.0.0.1", "1"), ("bad host!", "80") })
                {
                    int before = UiThread.Run(() => rows.Items.Count);
                    UiThread.Run(() =>
                    {
                        form.Field<ComboBox>("_pingTypeComboBox").SelectedIndex = 1;
                        form.Field<TextBox>("_ipTextBox").Text = host;
                        form.Field<TextBox>("_portTextBox").Text = port;
                    });
                    form.Click("_pingButton");
                    // Each ping adds one row. Waiting for the count to grow past its earlier value
                    // ties each row to its case.
                    Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => rows.Items.Count) > before, 10000));
                }
                // Column 4 is the status and column 6 the detail. After Reverse, results[0] must
                // be the first case for these asserts to pass.
                var results = UiThread.Run(() => rows.Items.Cast<ListViewItem>().Select(i => (i.SubItems[4].Text, i.SubItems[6].Text)).Reverse().ToArray());
                Assert.Equal("成功", results[0].Item1);
                Assert.Equal("失败", results[1].Item1);
                Assert.Equal(("失败", "无效的主机地址"), results[2]);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void HardwareInfoShowsThisMachinesProcessorAndMemory()
        {
            var form = new DialogDriver<HardwareInfoForm>(() => new HardwareInfoForm());
            try
            {
                var list = form.Field<ListView>("_infoListView");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<Label>("_uptimeLabel").Text).StartsWith("开机时间：") 
                    && UiThread.Run(() => list.Items.Count) > 0, 20000));
                // Keys join group header and item text, e.g. "处理器/名称". ToDictionary throws if one
                // group repeats a name.
                var items = UiThread.Run(() => list.Items.Cast<ListViewItem>().ToDictionary(i => i.Group.Header + "/" + i.Text, i => i.SubItems[1].Text, StringComparer.Ordinal));

                // Expected values come from Linux /proc. With no "model name" line, the processor
                // check is skipped.
                string model = File.ReadAllLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':')[1].Trim();
                if (model != null)
                    Assert.Equal(model, items["处理器/名称"]);
                // The first meminfo line is taken as the total in kB. For example, 8000000 kB /
                // 1024 / 1024 = 7.629…, shown as "7.63 GB".
                long memTotalKb = long.Parse(File.ReadAllLines("/proc/meminfo")[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                Assert.Equal($"{memTotalKb / 1024.0 / 1024.0:F2} GB", items["内存/总物理内存"]);
                Assert.DoesNotContain(items.Keys, k => k.EndsWith("/错误"));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void QrCodeGeneratedInTheToolIsReadBackByScanningTheScreen()
        {
            var form = new DialogDriver<QRCodeToolForm>(() => new QRCodeToolForm());
            Form shown = null;
            try
            {
                UiThread.Run(() => form.Field<TextBox>("_contentTextBox").Text = "二维码 ixlato 123");
                form.Click("生成");
                var picture = form.Field<PictureBox>("_qrPictureBox");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => picture.Image != null), 5000));

                // 把生成的二维码放在屏幕上，再用工具的扫描屏幕读出来
                var image = UiThread.Run(() => (Image)picture.Image.Clone());
                // The clone gives the shown form its own image. Placing it at (0, 0) puts the code
                // on screen for the scan.
                shown = UiThread.Run(() =>
                {
                    var f = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = image.Size, BackgroundImage = image };
                    f.Show();
                    return f;
                });
                UiThread.Run(() => form.Dialog.Controls.OfType<TabControl>().First().SelectedIndex = 1);
                form.Click("扫描屏幕");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<TextBox>("_decodeResultTextBox").Text) == "二维码 ixlato 123", 10000));

                // 从图片解析时选中一个不是图片的文件：窗口留着并说明读不了
                var notImage = Path.Combine(StubEnvironment.StateDirectory, "不是图片.png");
                // The file has a .png name but text content, so only reading the image can fail.
                File.WriteAllText(notImage, "text");
                form.Click("从图片解析");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "DialogForm")), 5000));
                // The file dialog is driven through private fields of the WinForms FileDialog and
                // its DialogForm host. This only works where those field names exist.
                UiThread.Run(() =>
                {
                    var fields = BindingFlags.NonPublic | BindingFlags.Instance;
                    var dialogForm = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == "DialogForm");
                    var fileDialog = dialogForm.GetType().GetField("owner", fields).GetValue(dialogForm);
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", fields).GetValue(fileDialog)).Text = notImage;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", fields).GetValue(fileDialog)).PerformClick();
                });
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => form.Field<Label>("_statusLabel").Text) == "无法读取图片：不是图片.png", 5000));
                // A failed read must leave the tool window open.
                Assert.True(UiThread.Run(() => form.Dialog.Visible));
            }
            finally
            {
                // shown is null if the test failed before the image form was created.
                UiThread.Run(() => shown?.Close());
                form.Close();
            }
        }

        [Fact]
        public void AiChatSendsTheWholeConversationEachTurn()
        {
            // Points the AI base URL at the stub server. Single() fails unless exactly one chat
            // model is configured.
            AppConfig.Instance.SetString("AppSettings", "AiApiBaseUrl", StubEnvironment.ServerUrl + "/ai");
            var model = AiAssistantManager.GetModelsByType(_ixlato.Core.Models.AiModelType.Chat).Single();
            var form = new DialogDriver<AiChatForm>(() => new AiChatForm(model));
            try
            {
                var conversation = form.Field<RichTextBox>("_conversationTextBox");
                foreach (var question in new[] { "第一个问题", "第二个问题" })
                {
                    UiThread.Run(() => form.Field<TextBox>("_inputTextBox").Text = question);
                    form.Click("_sendButton");
                    Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => conversation.Text).Contains("问题是：" + question), 10000));
                }
                // The second reply names the model and quotes the first question, which shows the
                // whole conversation was sent again.
                Assert.Contains($"（{model.ModelName}）第 2 个问题是：第二个问题；之前问过：第一个问题", UiThread.Run(() => conversation.Text));
            }
            finally
            {
                form.Close();
            }
        }
    }
}
