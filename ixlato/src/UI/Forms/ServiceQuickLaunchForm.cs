/*
 * A Windows Forms window that lists system services from the shared WindowsServiceManager, filters
 * them by text, and starts, stops or restarts the selected one. On first show the window hides
 * itself, loads the list on a background task behind the shared loading form, then reappears; the
 * Refresh button uses the same background path. Each row keeps its WindowsServiceInfo in Tag,
 * which the start, stop, restart and double-click handlers and the three-second timer read back to
 * act on or re-query the selected service. _allServices holds the last full load and is the source
 * that filtering narrows. A gray search box marks placeholder text, which TextChanged ignores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 服务快捷启动窗口 - 显示系统服务列表并提供启动/停止/重启功能
    /// </summary>
    public class ServiceQuickLaunchForm : Form
    {
        #region 控件声明

        /// <summary>
        /// Its ForeColor doubles as a flag: GrayText means the placeholder is shown and there is no
        /// real query, and the Enter, TextChanged and clear handlers all test that colour.
        /// </summary>
        private TextBox _searchTextBox;
        private Label _searchLabel;
        private Button _clearSearchButton;
        private Panel _searchPanel;
        private ListView _servicesListView;
        private Button _refreshButton;
        private Button _startButton;
        private Button _stopButton;
        private Button _restartButton;
        private Button _openServicesButton;
        private Label _statusLabel;
        private Panel _buttonPanel;
        private Panel _statusPanel;
        /// <summary>
        /// Created in the constructor rather than InitializeComponent, and disposed in both
        /// OnFormClosing and Dispose.
        /// </summary>
        private Timer _statusUpdateTimer;

        #endregion

        // 使用单例实例
        private readonly WindowsServiceManager _serviceManager;
        /// <summary>
        /// Null until the first load finishes, which OnShown uses to decide whether to load. Each
        /// refresh replaces the whole list, assigning it from a thread-pool thread.
        /// </summary>
        private List<WindowsServiceInfo> _allServices;

        /// <summary>
        /// The timer starts before any service is loaded; early ticks do nothing because no row can
        /// be selected yet.
        /// </summary>
        public ServiceQuickLaunchForm()
        {
            // 获取单例实例
            _serviceManager = WindowsServiceManager.Instance;
            InitializeComponent();
            
            // 初始化状态更新定时器
            _statusUpdateTimer = new Timer();
            // The selected row is therefore re-queried about every three seconds.
            _statusUpdateTimer.Interval = 3000; // 3秒
            _statusUpdateTimer.Tick += StatusUpdateTimer_Tick;
            _statusUpdateTimer.Start();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Loads only when no list exists yet and never in the designer, so showing the form
            // again does not reload it.
            if (!this.DesignMode && _allServices == null)
            {
                LoadServicesAsync();
            }
        }

        /// <summary>
        /// 异步加载服务列表（使用共享 LoadingForm）
        /// </summary>
        private async void LoadServicesAsync()
        {
            // 隐藏主窗口
            this.Visible = false;

            // 使用共享 LoadingForm
            var parentForm = this.Owner ?? Form.ActiveForm;
            // The window is hidden at this point, so the loading form is parented to the owner, or
            // failing that to whatever form is active.
            LoadingForm.Show("正在加载系统服务...", parentForm);

            try
            {
                // 在后台线程中获取服务列表
                await Task.Run(() =>
                {
                    // Runs on a thread-pool thread; the code after the await reads the field back
                    // on the UI thread.
                    _allServices = _serviceManager.GetQuickServices();
                });

                // 显示服务列表
                DisplayServices(_allServices);
                UpdateStatus($"已加载 {_allServices.Count} 个系统服务");
                // The window reappears only after a successful load; on failure the catch block
                // closes it instead.
                this.Visible = true;
                this.Activate();
            }
            catch (Exception ex)
            {
                UpdateStatus($"加载服务列表失败: {ex.Message}");
                MessageBox.Show(parentForm, $"加载服务列表失败:\n\n{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A failed first load closes the window instead of showing it again, because the
                // form has nothing useful to show without a service list.
                this.Close();
            }
            finally
            {
                // Runs on both paths, so the loading form goes away even after the window has been
                // closed.
                LoadingForm.HideLoading();
            }
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// Builds every control at fixed positions sized for the 800 by 540 window. The list view
        /// anchors to all four sides so it takes up any resizing, while the search panel stays at
        /// the top and the button and status panels stay at the bottom. Start, stop and restart
        /// begin disabled until a selection enables them. The placeholder text is set after
        /// TextChanged is wired, which raises that handler once, but the gray colour set first
        /// makes it return early.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ServiceQuickLaunchForm
            // 
            this.Text = "服务快捷启动";
            this.Size = new Size(800, 540);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(600, 450);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.ShowIcon = false;

            // 创建搜索面板
            _searchPanel = new Panel();
            _searchPanel.Location = new Point(10, 10);
            _searchPanel.Size = new Size(760, 35);
            _searchPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // 搜索标签
            _searchLabel = new Label();
            _searchLabel.Text = "搜索:";
            _searchLabel.Location = new Point(5, 9);
            _searchLabel.Size = new Size(45, 20);
            _searchLabel.TextAlign = ContentAlignment.MiddleLeft;

            // 搜索文本框
            _searchTextBox = new TextBox();
            _searchTextBox.Location = new Point(55, 7);
            _searchTextBox.Size = new Size(640, 20);
            _searchTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _searchTextBox.TextChanged += SearchTextBox_TextChanged;
            _searchTextBox.Enter += SearchTextBox_Enter;
            _searchTextBox.Leave += SearchTextBox_Leave;
            _searchTextBox.ForeColor = SystemColors.GrayText;
            _searchTextBox.Text = "输入服务名称或描述进行搜索...";

            // 清除搜索按钮
            _clearSearchButton = new Button();
            _clearSearchButton.Text = "清除";
            _clearSearchButton.Location = new Point(705, 5);
            _clearSearchButton.Size = new Size(55, 25);
            _clearSearchButton.Anchor = AnchorStyles.Right;
            _clearSearchButton.Click += ClearSearchButton_Click;

            _searchPanel.Controls.Add(_searchLabel);
            _searchPanel.Controls.Add(_searchTextBox);
            _searchPanel.Controls.Add(_clearSearchButton);

            // 创建服务列表视图
            _servicesListView = new ListView();
            _servicesListView.Location = new Point(10, 55);
            _servicesListView.Size = new Size(760, 350);
            _servicesListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _servicesListView.View = View.Details;
            _servicesListView.FullRowSelect = true;
            _servicesListView.GridLines = true;
            _servicesListView.MultiSelect = false;
            _servicesListView.HideSelection = false;
            SetDoubleBuffered(_servicesListView, true);

            // 添加列
            _servicesListView.Columns.Add("服务名称", 200);
            _servicesListView.Columns.Add("显示名称", 220);
            _servicesListView.Columns.Add("状态", 100);
            _servicesListView.Columns.Add("启动类型", 100);
            _servicesListView.Columns.Add("描述", 140);

            // 订阅事件
            _servicesListView.SelectedIndexChanged += ServicesListView_SelectedIndexChanged;
            _servicesListView.DoubleClick += ServicesListView_DoubleClick;
            _servicesListView.MouseClick += ServicesListView_MouseClick;

            // 创建按钮面板
            _buttonPanel = new Panel();
            _buttonPanel.Location = new Point(10, 415);
            _buttonPanel.Size = new Size(760, 45);
            _buttonPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // 刷新按钮
            _refreshButton = new Button();
            _refreshButton.Text = "刷新";
            _refreshButton.Location = new Point(0, 5);
            _refreshButton.Size = new Size(80, 35);
            _refreshButton.Click += RefreshButton_Click;

            // 启动按钮
            _startButton = new Button();
            _startButton.Text = "启动";
            _startButton.Location = new Point(90, 5);
            _startButton.Size = new Size(80, 35);
            _startButton.Enabled = false;
            _startButton.Click += StartButton_Click;

            // 停止按钮
            _stopButton = new Button();
            _stopButton.Text = "停止";
            _stopButton.Location = new Point(180, 5);
            _stopButton.Size = new Size(80, 35);
            _stopButton.Enabled = false;
            _stopButton.Click += StopButton_Click;

            // 重启按钮
            _restartButton = new Button();
            _restartButton.Text = "重启";
            _restartButton.Location = new Point(270, 5);
            _restartButton.Size = new Size(80, 35);
            _restartButton.Enabled = false;
            _restartButton.Click += RestartButton_Click;

            // 打开服务管理器按钮
            _openServicesButton = new Button();
            _openServicesButton.Text = "打开服务管理器";
            _openServicesButton.Location = new Point(610, 5);
            _openServicesButton.Size = new Size(150, 35);
            _openServicesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _openServicesButton.Click += OpenServicesButton_Click;

            // 添加按钮到按钮面板
            _buttonPanel.Controls.Add(_refreshButton);
            _buttonPanel.Controls.Add(_startButton);
            _buttonPanel.Controls.Add(_stopButton);
            _buttonPanel.Controls.Add(_restartButton);
            _buttonPanel.Controls.Add(_openServicesButton);

            // 创建状态面板
            _statusPanel = new Panel();
            _statusPanel.Location = new Point(10, 470);
            _statusPanel.Size = new Size(760, 25);
            _statusPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _statusPanel.BorderStyle = BorderStyle.FixedSingle;
            _statusPanel.BackColor = SystemColors.Control;

            // 创建状态标签
            _statusLabel = new Label();
            _statusLabel.Text = "就绪";
            _statusLabel.Location = new Point(5, 4);
            _statusLabel.Size = new Size(750, 16);
            _statusLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _statusLabel.AutoEllipsis = true;

            _statusPanel.Controls.Add(_statusLabel);

            // 添加控件到窗体
            this.Controls.Add(_searchPanel);
            this.Controls.Add(_servicesListView);
            this.Controls.Add(_buttonPanel);
            this.Controls.Add(_statusPanel);

            this.ResumeLayout(false);
        }

        #endregion

        #region 服务列表功能

        /// <summary>
        /// 加载服务列表（刷新时使用）
        /// </summary>
        private void LoadServices()
        {
            // Queries on the calling thread, unlike the Refresh button, so the window cannot
            // respond until GetQuickServices returns. On failure _allServices is not reassigned
            // and the previous rows stay on screen.
            try
            {
                UpdateStatus("正在刷新服务列表...");
                _allServices = _serviceManager.GetQuickServices();
                DisplayServices(_allServices);
                UpdateStatus($"已加载 {_allServices.Count} 个系统服务");
            }
            catch (Exception ex)
            {
                UpdateStatus($"刷新服务列表失败: {ex.Message}");
                MessageBox.Show(this, $"刷新服务列表失败:\n\n{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 显示服务列表
        /// </summary>
        private void DisplayServices(List<WindowsServiceInfo> services)
        {
            // BeginUpdate and EndUpdate bracket the rebuild so the list redraws once instead of
            // once per row. The finally block makes sure updating resumes even if building an item
            // throws.
            _servicesListView.BeginUpdate();
            try
            {
                _servicesListView.Items.Clear();
                foreach (var service in services)
                {
                    // Column order is fixed as name, display name, status, start type,
                    // description. RefreshSelectedService writes indexes 2 and 3, and the mouse
                    // handler treats index 4 as the description.
                    var item = new ListViewItem(service.ServiceName);
                    item.SubItems.Add(service.DisplayName);
                    item.SubItems.Add(service.StatusText);
                    item.SubItems.Add(service.StartTypeText);
                    item.SubItems.Add(service.Description ?? "");
                    // Handlers read the row's service back from here instead of searching
                    // _allServices.
                    item.Tag = service;

                    // 根据状态设置颜色
                    if (service.IsRunning)
                        item.ForeColor = Color.Green;
                    else if (service.IsStopped)
                        item.ForeColor = Color.Gray;

                    // Running rows are green and stopped rows gray; other states such as pending
                    // keep the default colour.
                    _servicesListView.Items.Add(item);
                }
            }
            finally
            {
                _servicesListView.EndUpdate();
            }
        }

        /// <summary>
        /// 根据关键词筛选服务
        /// </summary>
        private void FilterServices(string keyword)
        {
            // Typing before the first load finishes does nothing.
            if (_allServices == null) return;

            // Whitespace-only input shows the full list.
            if (string.IsNullOrWhiteSpace(keyword))
            {
                DisplayServices(_allServices);
                UpdateStatus($"显示全部 {_allServices.Count} 个服务");
            }
            else
            {
                // Lower-casing both sides makes the match case-insensitive: "win" matches a
                // display name such as "Windows Update". Descriptions are checked only when
                // non-empty.
                var lowerKeyword = keyword.ToLower();
                var filteredServices = _allServices.Where(s =>
                    s.ServiceName.ToLower().Contains(lowerKeyword) ||
                    s.DisplayName.ToLower().Contains(lowerKeyword) ||
                    (!string.IsNullOrEmpty(s.Description) && s.Description.ToLower().Contains(lowerKeyword))
                ).ToList();

                // Only the displayed rows change; _allServices stays whole, so clearing the query
                // can restore everything without a reload.
                DisplayServices(filteredServices);
                UpdateStatus($"找到 {filteredServices.Count} 个匹配的服务");
            }
        }

        /// <summary>
        /// 刷新所选服务的状态
        /// </summary>
        private void RefreshSelectedService()
        {
            if (_servicesListView.SelectedItems.Count == 0)
                return;

            // MultiSelect is off, so index 0 is the only selected row.
            var selectedItem = _servicesListView.SelectedItems[0];
            var service = selectedItem.Tag as WindowsServiceInfo;
            if (service == null) return;

            try
            {
                // Re-queries one service by name instead of reloading the whole list.
                var refreshedService = _serviceManager.GetServiceInfo(service.ServiceName);
                if (refreshedService != null)
                {
                    // Only the status and start-type cells are rewritten; the name, display name
                    // and description cells keep their loaded text.
                    selectedItem.SubItems[2].Text = refreshedService.StatusText;
                    selectedItem.SubItems[3].Text = refreshedService.StartTypeText;
                    // Later button actions read the fresh state from Tag. _allServices still holds
                    // the older object, so a later filter or clear shows the state from the last
                    // full load.
                    selectedItem.Tag = refreshedService;

                    // 更新颜色
                    if (refreshedService.IsRunning)
                        selectedItem.ForeColor = Color.Green;
                    else if (refreshedService.IsStopped)
                        selectedItem.ForeColor = Color.Gray;

                    // Re-enables the buttons that the start, stop and restart methods disabled,
                    // according to the new state.
                    UpdateButtonStates(refreshedService);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a query that keeps failing on each timer tick raises
                // no dialog.
                LogManager.LogError("刷新服务状态失败", ex);
            }
        }

        /// <summary>
        /// 更新按钮启用状态
        /// </summary>
        private void UpdateButtonStates(WindowsServiceInfo service)
        {
            // Null arrives when the selection is cleared or a row's Tag is not a
            // WindowsServiceInfo.
            if (service == null)
            {
                _startButton.Enabled = false;
                _stopButton.Enabled = false;
                _restartButton.Enabled = false;
            }
            else
            {
                // Start needs both CanStart and a start type other than Disabled; restart needs
                // only a running service.
                _startButton.Enabled = service.CanStart && service.StartType != System.ServiceProcess.ServiceStartMode.Disabled;
                _stopButton.Enabled = service.CanStop;
                _restartButton.Enabled = service.IsRunning; // 只有运行中的服务可以重启
            }
        }

        /// <summary>
        /// 更新状态栏
        /// </summary>
        private void UpdateStatus(string message)
        {
            _statusLabel.Text = message;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        private async void StartService(WindowsServiceInfo service)
        {
            // Disabling the button first prevents a second click from starting the service again
            // while the call runs. The button comes back only through RefreshSelectedService.
            _startButton.Enabled = false;
            UpdateStatus($"正在启动服务 '{service.DisplayName}'...");

            // The manager call runs off the UI thread and returns an object carrying Success and
            // Message.
            var result = await Task.Run(() => _serviceManager.StartService(service.ServiceName));
            // The form may have been closed and disposed while the service call ran.
            if (IsDisposed) return;

            if (result.Success)
            {
                UpdateStatus(result.Message);
                MessageBox.Show(this, result.Message, "成功", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                UpdateStatus($"启动失败: {result.Message}");
                MessageBox.Show(this, result.Message, "失败", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Refreshes whatever row is selected now, not the service argument, so a selection
            // change during the call refreshes that other row.
            RefreshSelectedService();
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        private async void StopService(WindowsServiceInfo service)
        {
            // Asks for confirmation before anything is disabled or sent to the manager.
            var confirmResult = MessageBox.Show(
                this,
                $"确定要停止服务 '{service.DisplayName}' 吗？\n\n停止服务可能会影响依赖它的其他功能。",
                "确认",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // Any answer other than Yes cancels with no change.
            if (confirmResult != DialogResult.Yes) return;

            _stopButton.Enabled = false;
            UpdateStatus($"正在停止服务 '{service.DisplayName}'...");

            var result = await Task.Run(() => _serviceManager.StopService(service.ServiceName));
            // The form may have been closed and disposed while the service call ran.
            if (IsDisposed) return;

            if (result.Success)
            {
                UpdateStatus(result.Message);
                MessageBox.Show(this, result.Message, "成功", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                UpdateStatus($"停止失败: {result.Message}");
                MessageBox.Show(this, result.Message, "失败", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            RefreshSelectedService();
        }

        /// <summary>
        /// 重启服务
        /// </summary>
        private async void RestartService(WindowsServiceInfo service)
        {
            // Same confirm, disable, run, report and refresh sequence as StopService, with the
            // restart call.
            var confirmResult = MessageBox.Show(
                this,
                $"确定要重启服务 '{service.DisplayName}' 吗？",
                "确认",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (confirmResult != DialogResult.Yes) return;

            _restartButton.Enabled = false;
            UpdateStatus($"正在重启服务 '{service.DisplayName}'...");

            var result = await Task.Run(() => _serviceManager.RestartService(service.ServiceName));
            // The form may have been closed and disposed while the service call ran.
            if (IsDisposed) return;

            if (result.Success)
            {
                UpdateStatus(result.Message);
                MessageBox.Show(this, result.Message, "成功",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                UpdateStatus($"重启失败: {result.Message}");
                MessageBox.Show(this, result.Message, "失败",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            RefreshSelectedService();
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// Runs on the UI thread, so it can touch the list directly.
        /// </summary>
        private void StatusUpdateTimer_Tick(object sender, EventArgs e)
        {
            // 定时更新选中服务的状态
            if (_servicesListView.SelectedItems.Count > 0)
            {
                RefreshSelectedService();
            }
        }

        private void ServicesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_servicesListView.SelectedItems.Count > 0)
            {
                // The buttons follow the newly selected row's stored state until the next timer
                // refresh.
                var service = _servicesListView.SelectedItems[0].Tag as WindowsServiceInfo;
                UpdateButtonStates(service);
                
                if (service != null)
                {
                    UpdateStatus($"已选择: {service.DisplayName} - {service.StatusText}");
                }
            }
            else
            {
                UpdateButtonStates(null);
                UpdateStatus("就绪");
            }
        }

        private void ServicesListView_MouseClick(object sender, MouseEventArgs e)
        {
            // The hit test gives the cell under the cursor; IndexOf turns it into a column index.
            var hitTest = _servicesListView.HitTest(e.Location);
            if (hitTest.Item != null && hitTest.SubItem != null)
            {
                var columnIndex = hitTest.Item.SubItems.IndexOf(hitTest.SubItem);
                // A single click on a non-empty description cell opens the full text, which the
                // 140-pixel column usually truncates.
                if (columnIndex == 4) // 描述列
                {
                    var service = hitTest.Item.Tag as WindowsServiceInfo;
                    if (service != null && !string.IsNullOrWhiteSpace(service.Description))
                    {
                        ShowServiceDescription(service);
                    }
                }
            }
        }

        /// <summary>
        /// Double-click toggles the service: running ones stop, after confirmation, and stopped
        /// ones start. Pending states do nothing. Unlike the buttons, this path does not check
        /// CanStart, CanStop or the start type.
        /// </summary>
        private void ServicesListView_DoubleClick(object sender, EventArgs e)
        {
            if (_servicesListView.SelectedItems.Count > 0)
            {
                var service = _servicesListView.SelectedItems[0].Tag as WindowsServiceInfo;
                if (service != null)
                {
                    if (service.IsRunning)
                    {
                        StopService(service);
                    }
                    else if (service.IsStopped)
                    {
                        StartService(service);
                    }
                }
            }
        }


        private void ShowServiceDescription(WindowsServiceInfo service)
        {
            // The description is shown without truncation, under the service and display names.
            var message = $"服务名称: {service.ServiceName}\n\n" +
                         $"显示名称: {service.DisplayName}\n\n" +
                         $"服务描述:\n{service.Description}";
            MessageBox.Show(this, message, "服务详细信息",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SearchTextBox_Enter(object sender, EventArgs e)
        {
            // Clears the box only while it holds the placeholder, so real query text is kept on
            // re-entry.
            if (_searchTextBox.ForeColor == SystemColors.GrayText)
            {
                _searchTextBox.Text = "";
                _searchTextBox.ForeColor = SystemColors.WindowText;
            }
        }

        private void SearchTextBox_Leave(object sender, EventArgs e)
        {
            // Restores the placeholder only when the box is blank; because the colour turns gray
            // before the text is set, TextChanged does not filter on the placeholder.
            if (string.IsNullOrWhiteSpace(_searchTextBox.Text))
            {
                _searchTextBox.ForeColor = SystemColors.GrayText;
                _searchTextBox.Text = "输入服务名称或描述进行搜索...";
            }
        }

        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            // Ignores the placeholder so it is never used as a search keyword.
            if (_searchTextBox.ForeColor == SystemColors.GrayText)
                return;

            FilterServices(_searchTextBox.Text);
        }

        private void ClearSearchButton_Click(object sender, EventArgs e)
        {
            // Colour is set before text so the TextChanged raised by the assignment returns early;
            // the full list is then shown directly.
            _searchTextBox.ForeColor = SystemColors.GrayText;
            _searchTextBox.Text = "输入服务名称或描述进行搜索...";
            DisplayServices(_allServices);
            UpdateStatus($"显示全部 {_allServices.Count} 个服务");
        }

        private async void RefreshButton_Click(object sender, EventArgs e)
        {
            // Resets the search first, so the refreshed list appears unfiltered and matches the
            // placeholder.
            _searchTextBox.ForeColor = SystemColors.GrayText;
            _searchTextBox.Text = "输入服务名称或描述进行搜索...";
            
            // Disabled while loading so a second click cannot start an overlapping refresh.
            _refreshButton.Enabled = false;
            LoadingForm.Show("正在刷新服务列表...", this);

            try
            {
                await Task.Run(() =>
                {
                    // Replaces the list from a thread-pool thread; a failure leaves the previous
                    // list and rows in place.
                    _allServices = _serviceManager.GetQuickServices();
                });
                DisplayServices(_allServices);
                UpdateStatus($"已刷新 {_allServices.Count} 个系统服务");
            }
            catch (Exception ex)
            {
                UpdateStatus($"刷新服务列表失败: {ex.Message}");
                MessageBox.Show(this, $"刷新服务列表失败:\n\n{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                LoadingForm.HideLoading();
                // Re-enabled on both paths so a failed refresh can be retried.
                _refreshButton.Enabled = true;
            }
        }

        private void StartButton_Click(object sender, EventArgs e)
        {
            if (_servicesListView.SelectedItems.Count > 0)
            {
                var service = _servicesListView.SelectedItems[0].Tag as WindowsServiceInfo;
                if (service != null)
                {
                    StartService(service);
                }
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            if (_servicesListView.SelectedItems.Count > 0)
            {
                var service = _servicesListView.SelectedItems[0].Tag as WindowsServiceInfo;
                if (service != null)
                {
                    StopService(service);
                }
            }
        }

        private void RestartButton_Click(object sender, EventArgs e)
        {
            if (_servicesListView.SelectedItems.Count > 0)
            {
                var service = _servicesListView.SelectedItems[0].Tag as WindowsServiceInfo;
                if (service != null)
                {
                    RestartService(service);
                }
            }
        }

        private void OpenServicesButton_Click(object sender, EventArgs e)
        {
            // Any exception from launching the console is reported in a dialog instead of
            // propagating out of the click.
            try
            {
                // 打开 Windows 服务管理器
                Process.Start("services.msc");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"打开服务管理器失败:\n\n{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stopping the timer here keeps it from ticking against controls that are being torn
            // down.
            _statusUpdateTimer?.Stop();
            _statusUpdateTimer?.Dispose();
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the timer even if the form is disposed without passing through
            // OnFormClosing.
            if (disposing)
            {
                _statusUpdateTimer?.Dispose();
            }
            base.Dispose(disposing);
        }

        private static void SetDoubleBuffered(Control control, bool enable)
        {
            // DoubleBuffered is protected on Control, so reflection is the only way to set it from
            // outside the ListView. This reduces flicker when the list is rebuilt.
            var propInfo = typeof(Control).GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // If the property is not found, the control keeps its default buffering.
            if (propInfo == null) return;
            propInfo.SetValue(control, enable, null);
        }

        #endregion
    }
}
