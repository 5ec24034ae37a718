/*
 * Edits the DIY-mode category list and each category's software list, and persists both through
 * DiyModeManager as JSON files. Selecting a category sets _selectedCategory, loads that category's
 * programs into _currentSoftwareList and fills the category edit boxes; selecting a program fills
 * the software edit boxes in the same way. Each save builds a new model object from the trimmed
 * text boxes, replaces the entry with the same Id or appends it, writes the whole list back and
 * redraws the view from memory. Deleting a category also removes program files under the DIY
 * directory, on a BackgroundWorker when the category holds more than five programs and inline
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// DIY模式编辑器窗体
    /// </summary>
    public partial class DiyEditorForm : Form
    {
        /// <summary>
        /// In-memory category list that feeds the category view and is written by every category
        /// save; LoadCategories replaces it wholesale.
        /// </summary>
        private List<ThirdPartyCategory> _categories;
        /// <summary>
        /// Null means no category is active, and software add and save refuse to run then;
        /// SaveCategory repoints it at the replacement object when the edited Id matches.
        /// </summary>
        private ThirdPartyCategory _selectedCategory;
        /// <summary>
        /// Programs of the selected category; LoadSoftwareList replaces the list object, while
        /// other paths only clear or modify it in place.
        /// </summary>
        private List<ThirdPartySoftware> _currentSoftwareList;
        /// <summary>
        /// Runs large category deletions; its IsBusy flag keeps the category delete button disabled
        /// while a deletion is in progress.
        /// </summary>
        private BackgroundWorker _deleteWorker;

        /// <summary>
        /// The lists are created before anything reads them, and the worker is created before
        /// LoadCategories, because OnCategorySelectionChanged reads _deleteWorker.IsBusy as soon as
        /// a category is selected.
        /// </summary>
        public DiyEditorForm()
        {
            _categories = new List<ThirdPartyCategory>();
            _currentSoftwareList = new List<ThirdPartySoftware>();
            
            InitializeComponent();
            InitializeListViewColumns();
            InitializeBackgroundWorker();
            LoadCategories();
        }

        /// <summary>
        /// 初始化后台工作线程
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            // WorkerReportsProgress must be true, or the ReportProgress calls in
            // DeleteWorker_DoWork throw InvalidOperationException; ProgressChanged and
            // RunWorkerCompleted come back on the UI thread, so those handlers may touch controls.
            _deleteWorker = new BackgroundWorker();
            _deleteWorker.WorkerReportsProgress = true;
            _deleteWorker.DoWork += DeleteWorker_DoWork;
            _deleteWorker.ProgressChanged += DeleteWorker_ProgressChanged;
            _deleteWorker.RunWorkerCompleted += DeleteWorker_RunWorkerCompleted;
        }

        #region 初始化

        /// <summary>
        /// The column counts match what the refresh methods add per item: two for categories (name,
        /// file) and three for programs (name, description, executable).
        /// </summary>
        private void InitializeListViewColumns()
        {
            // 如果列不存在则添加（如果设计器已经添加了列，则不会重复添加）
            if (_categoryListView.Columns.Count == 0)
            {
                _categoryListView.Columns.Add("分类名称", 200);
                _categoryListView.Columns.Add("文件", 95);
            }

            if (_softwareListView.Columns.Count == 0)
            {
                _softwareListView.Columns.Add("软件名称", 200);
                _softwareListView.Columns.Add("说明", 300);
                _softwareListView.Columns.Add("可执行文件", 140);
            }
        }

        #endregion

        #region 分类管理

        /// <summary>
        /// If the manager throws, the assignment never happens and _categories keeps its previous
        /// contents, which on the first load is the empty list from the constructor.
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                _categories = DiyModeManager.LoadCategoriesFromDiy();
                RefreshCategoryList();
                _statusLabel.Text = $"已加载 {_categories.Count} 个分类";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"加载分类失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "加载失败";
            }
        }

        /// <summary>
        /// Rebuilds the view from _categories, storing each model in Tag so the selection handler
        /// can get it back. The file column falls back to Id + ".json" when SoftwareListUrl is
        /// null; for example, Id "tools" with no file shows "tools.json".
        /// </summary>
        private void RefreshCategoryList()
        {
            _categoryListView.Items.Clear();
            foreach (var category in _categories)
            {
                var item = new ListViewItem(category.Name ?? "");
                item.SubItems.Add(category.SoftwareListUrl ?? category.Id + ".json");
                item.Tag = category;
                _categoryListView.Items.Add(item);
            }
        }

        private void _addCategoryButton_Click(object sender, EventArgs e)
        {
            AddCategory();
        }

        private void _editCategoryButton_Click(object sender, EventArgs e)
        {
            EditCategory();
        }

        private void _deleteCategoryButton_Click(object sender, EventArgs e)
        {
            DeleteCategory();
        }

        private void categorySaveButton_Click(object sender, EventArgs e)
        {
            SaveCategory();
        }

        private void categoryCancelButton_Click(object sender, EventArgs e)
        {
            ClearCategoryEdit();
        }

        /// <summary>
        /// The empty branch resets all dependent state. It also runs when code clears the
        /// selection, as AddCategory does.
        /// </summary>
        private void OnCategorySelectionChanged(object sender, EventArgs e)
        {
            if (_categoryListView.SelectedItems.Count == 0)
            {
                _selectedCategory = null;
                _editCategoryButton.Enabled = false;
                _deleteCategoryButton.Enabled = false;
                _addSoftwareButton.Enabled = false;
                _currentSoftwareList.Clear();
                RefreshSoftwareList();
                ClearCategoryEdit();
            }
            else
            {
                // MultiSelect is false, so index 0 is the only selected item.
                var item = _categoryListView.SelectedItems[0];
                _selectedCategory = item.Tag as ThirdPartyCategory;
                if (_selectedCategory != null)
                {
                    _editCategoryButton.Enabled = true;
                    // 后台删除进行中时保持禁用，完成后才重新启用
                    _deleteCategoryButton.Enabled = !_deleteWorker.IsBusy;
                    _addSoftwareButton.Enabled = true;
                    // The software list is reloaded from file on every selection, so unsaved
                    // in-memory changes to another category's programs do not carry over.
                    LoadSoftwareList();
                    LoadCategoryToEdit(_selectedCategory);
                }
            }
        }

        /// <summary>
        /// 双击分类列表项进行编辑
        /// </summary>
        private void _categoryListView_DoubleClick(object sender, EventArgs e)
        {
            EditCategory();
        }

        /// <summary>
        /// Clearing the selection raises OnCategorySelectionChanged, which empties the software
        /// list and disables the software buttons. The new category only enters _categories when
        /// SaveCategory finds no matching Id.
        /// </summary>
        private void AddCategory()
        {
            _selectedCategory = null;
            _categoryListView.SelectedItems.Clear();
            ClearCategoryEdit();
            _categoryIdTextBox.Focus();
            _statusLabel.Text = "请填写分类信息";
        }

        /// <summary>
        /// Reloads the selected category into the boxes and discards anything typed there but not
        /// saved.
        /// </summary>
        private void EditCategory()
        {
            if (_selectedCategory == null) return;
            LoadCategoryToEdit(_selectedCategory);
        }

        /// <summary>
        /// The choice rests on the program count. Six or more programs go to the worker, and five
        /// or fewer are deleted inline. The worker gets copies of both lists, so it never iterates
        /// a list that the UI thread changes meanwhile.
        /// </summary>
        private void DeleteCategory()
        {
            if (_selectedCategory == null) return;

            var result = MessageBox.Show($"确定要删除分类 \"{_selectedCategory.Name}\" 吗？\n这将同时删除该分类下的所有软件和对应的文件。",
                "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                // 如果有大量文件需要删除，使用后台线程
                if (_currentSoftwareList != null && _currentSoftwareList.Count > 5)
                {
                    var deleteData = new DeleteCategoryData
                    {
                        Category = _selectedCategory,
                        SoftwareList = new List<ThirdPartySoftware>(_currentSoftwareList),
                        OriginalCategories = new List<ThirdPartyCategory>(_categories)
                    };

                    // Disabling first matters because RunWorkerAsync throws
                    // InvalidOperationException if the worker is already busy.
                    _deleteCategoryButton.Enabled = false;
                    _statusLabel.Text = "正在删除，请稍候...";
                    _deleteWorker.RunWorkerAsync(deleteData);
                    return;
                }
                
                // 少量文件直接同步删除
                DeleteCategorySync();
            }
        }

        /// <summary>
        /// Deletes the program files, then the category's list file, then removes the category from
        /// memory and saves. DeleteSoftwareFile and the list-file deletion only log their own
        /// failures, so the outer catch mainly covers saving and refreshing.
        /// </summary>
        private void DeleteCategorySync()
        {
            try
            {
                // 删除该分类下的所有软件文件
                if (_currentSoftwareList != null && _currentSoftwareList.Count > 0)
                {
                    foreach (var software in _currentSoftwareList)
                    {
                        DeleteSoftwareFile(software);
                    }
                }

                // 删除软件列表文件
                string softwareListFilePath = DiyModeManager.GetSoftwareListFilePath(_selectedCategory);
                if (!string.IsNullOrEmpty(softwareListFilePath) && File.Exists(softwareListFilePath))
                {
                    try
                    {
                        File.Delete(softwareListFilePath);
                        LogManager.LogInfo($"已删除软件列表文件: {softwareListFilePath}", null);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogWarning($"删除软件列表文件失败: {softwareListFilePath}", ex);
                    }
                }

                // Unlike the background path, which removes by Id, this removes the
                // _selectedCategory object itself through List.Remove.
                _categories.Remove(_selectedCategory);
                DiyModeManager.SaveCategoriesToDiy(_categories);
                RefreshCategoryList();
                _selectedCategory = null;
                _currentSoftwareList.Clear();
                RefreshSoftwareList();
                ClearCategoryEdit();
                _statusLabel.Text = "分类已删除";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"删除分类失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogManager.LogError("删除分类失败", ex);
            }
        }

        /// <summary>
        /// 后台工作线程 - 删除分类
        /// </summary>
        private void DeleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread, so it reports status through ReportProgress instead of
            // writing to controls. A missing argument ends the work with a null Result.
            var data = e.Argument as DeleteCategoryData;
            if (data == null) return;

            int totalFiles = data.SoftwareList.Count;
            int deletedCount = 0;

            // 删除软件文件
            foreach (var software in data.SoftwareList)
            {
                DeleteSoftwareFile(software);
                deletedCount++;
                
                // Program files take up the first 80 percent. For example, after 3 of 6 files the
                // value is 3 / 6 * 80 = 40. Only lists longer than five reach this code, so
                // totalFiles is never zero.
                int progress = (int)((double)deletedCount / totalFiles * 80); // 80% 用于删除软件文件
                _deleteWorker.ReportProgress(progress, $"正在删除软件文件: {software.Name} ({deletedCount}/{totalFiles})");
            }

            // The steps after the file loop use fixed values: 85, 90, 95 and 100.
            _deleteWorker.ReportProgress(85, "正在删除软件列表文件...");

            // 删除软件列表文件
            string softwareListFilePath = DiyModeManager.GetSoftwareListFilePath(data.Category);
            if (!string.IsNullOrEmpty(softwareListFilePath) && File.Exists(softwareListFilePath))
            {
                try
                {
                    File.Delete(softwareListFilePath);
                    LogManager.LogInfo($"已删除软件列表文件: {softwareListFilePath}", null);
                }
                catch (Exception ex)
                {
                    LogManager.LogWarning($"删除软件列表文件失败: {softwareListFilePath}", ex);
                }
            }

            // The list saved here is built from the snapshot taken when the deletion started.
            _deleteWorker.ReportProgress(90, "正在准备更新分类列表...");

            // 更新分类列表
            var updatedCategories = new List<ThirdPartyCategory>(data.OriginalCategories);
            updatedCategories.Remove(data.Category);

            _deleteWorker.ReportProgress(95, "正在保存分类列表...");

            // 保存分类列表
            DiyModeManager.SaveCategoriesToDiy(updatedCategories);

            // The deleted category is returned through e.Result; RunWorkerCompleted removes it from
            // _categories on the UI thread, keeping categories added or edited meanwhile.
            e.Result = data.Category; // 返回已删除的分类
            // Reported before DoWork returns, so the status label briefly shows this text and is
            // then overwritten by the completion handler.
            _deleteWorker.ReportProgress(100, "删除完成");
        }

        /// <summary>
        /// 删除进度更新
        /// </summary>
        private void DeleteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only string states are shown; ProgressPercentage is not used, so the numeric steps
            // above only order the messages.
            string status = e.UserState as string;
            if (status != null)
            {
                _statusLabel.Text = status;
            }
        }

        /// <summary>
        /// 删除完成
        /// </summary>
        private void DeleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set when DoWork throws, for example from SaveCategoriesToDiy. _categories
            // is then left unchanged in memory.
            if (e.Error != null)
            {
                MessageBox.Show($"删除分类失败：{e.Error.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogManager.LogError("删除分类失败", e.Error);
                _statusLabel.Text = "删除失败";
            }
            else
            {
                // 更新分类列表：从当前列表中去掉已删除的分类再保存，删除期间的修改不丢失
                var deletedCategory = e.Result as ThirdPartyCategory;
                if (deletedCategory != null)
                {
                    // Matching by Id removes every entry with that Id, including a replacement
                    // object that SaveCategory created for the same Id during the deletion.
                    _categories.RemoveAll(c => c.Id == deletedCategory.Id);
                    DiyModeManager.SaveCategoriesToDiy(_categories);
                }
                RefreshCategoryList();
                _selectedCategory = null;
                _currentSoftwareList.Clear();
                RefreshSoftwareList();
                ClearCategoryEdit();
                _statusLabel.Text = "分类已删除";
            }

            // Re-enabled on both outcomes once the worker has finished.
            _deleteCategoryButton.Enabled = true;
        }

        /// <summary>
        /// 删除分类操作数据
        /// </summary>
        private class DeleteCategoryData
        {
            /// <summary>
            /// Snapshot handed to the worker as its argument. The two lists are copies, but their
            /// elements are the same model objects the UI uses.
            /// </summary>
            public ThirdPartyCategory Category { get; set; }
            public List<ThirdPartySoftware> SoftwareList { get; set; }
            public List<ThirdPartyCategory> OriginalCategories { get; set; }
        }

        /// <summary>
        /// Nulls become empty strings. The file box shows the raw SoftwareListUrl, not the Id +
        /// ".json" fallback that the list view displays.
        /// </summary>
        private void LoadCategoryToEdit(ThirdPartyCategory category)
        {
            _categoryIdTextBox.Text = category.Id ?? "";
            _categoryNameTextBox.Text = category.Name ?? "";
            _categoryDescriptionTextBox.Text = category.Description ?? "";
            _categoryFileTextBox.Text = category.SoftwareListUrl ?? "";
        }

        private void ClearCategoryEdit()
        {
            _categoryIdTextBox.Text = "";
            _categoryNameTextBox.Text = "";
            _categoryDescriptionTextBox.Text = "";
            _categoryFileTextBox.Text = "";
        }

        /// <summary>
        /// Needs a non-empty trimmed Id and name. The description and file name may be empty.
        /// </summary>
        private void SaveCategory()
        {
            string categoryId = _categoryIdTextBox.Text.Trim();
            string categoryName = _categoryNameTextBox.Text.Trim();
            string description = _categoryDescriptionTextBox.Text.Trim();
            string fileName = _categoryFileTextBox.Text.Trim();

            if (string.IsNullOrEmpty(categoryId) || string.IsNullOrEmpty(categoryName))
            {
                MessageBox.Show("请填写分类ID和名称！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 如果未指定文件名，使用分类ID作为文件名
            if (string.IsNullOrEmpty(fileName))
            {
                // For example, Id "dev" with an empty file box gives "dev.json", "tools" becomes
                // "tools.json", and "a.JSON" is kept as is because the suffix check ignores case.
                fileName = categoryId + ".json";
            }
            else if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".json";
            }

            var category = new ThirdPartyCategory
            {
                Id = categoryId,
                Name = categoryName,
                Description = description,
                SoftwareListUrl = fileName
            };

            // 查找是否已存在
            int existingIndex = _categories.FindIndex(c => c.Id == categoryId);
            if (existingIndex >= 0)
            {
                // The replacement keeps the list position. Repointing _selectedCategory makes
                // later software saves use the new SoftwareListUrl and Id.
                _categories[existingIndex] = category;
                if (_selectedCategory != null && _selectedCategory.Id == categoryId)
                {
                    _selectedCategory = category;
                }
            }
            else
            {
                _categories.Add(category);
            }

            try
            {
                // The in-memory list has already changed when this save fails. The change stays
                // and is written by the next successful save.
                if (!DiyModeManager.SaveCategoriesToDiy(_categories))
                {
                    MessageBox.Show("保存分类列表到文件失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                RefreshCategoryList();
                ClearCategoryEdit();
                _statusLabel.Text = "分类已保存到文件";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region 软件管理

        /// <summary>
        /// With no category selected, the view is emptied rather than left showing the previous
        /// category's programs.
        /// </summary>
        private void LoadSoftwareList()
        {
            if (_selectedCategory == null)
            {
                _currentSoftwareList.Clear();
                RefreshSoftwareList();
                return;
            }

            try
            {
                // 从分类配置指定的JSON文件加载软件列表
                _currentSoftwareList = DiyModeManager.LoadSoftwareListFromDiy(_selectedCategory);
                RefreshSoftwareList();
                _statusLabel.Text = $"已加载 {_currentSoftwareList.Count} 个软件";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"加载软件列表失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _currentSoftwareList.Clear();
                RefreshSoftwareList();
            }
        }

        /// <summary>
        /// A null executable path shows the placeholder text "自动查找". An empty path, which
        /// SaveSoftware stores when the box is blank, shows an empty cell instead.
        /// </summary>
        private void RefreshSoftwareList()
        {
            _softwareListView.Items.Clear();
            foreach (var software in _currentSoftwareList)
            {
                var item = new ListViewItem(software.Name ?? "");
                item.SubItems.Add(software.Description ?? "");
                item.SubItems.Add(software.ExecutablePath ?? "自动查找");
                item.Tag = software;
                _softwareListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Fills the edit boxes from the selected program. Clearing the selection, as AddSoftware
        /// does, empties them and disables edit and delete.
        /// </summary>
        private void OnSoftwareSelectionChanged(object sender, EventArgs e)
        {
            if (_softwareListView.SelectedItems.Count == 0)
            {
                _editSoftwareButton.Enabled = false;
                _deleteSoftwareButton.Enabled = false;
                ClearSoftwareEdit();
            }
            else
            {
                var item = _softwareListView.SelectedItems[0];
                var software = item.Tag as ThirdPartySoftware;
                if (software != null)
                {
                    _editSoftwareButton.Enabled = true;
                    _deleteSoftwareButton.Enabled = true;
                    LoadSoftwareToEdit(software);
                }
            }
        }

        private void _addSoftwareButton_Click(object sender, EventArgs e)
        {
            AddSoftware();
        }

        private void _editSoftwareButton_Click(object sender, EventArgs e)
        {
            EditSoftware();
        }

        private void _deleteSoftwareButton_Click(object sender, EventArgs e)
        {
            DeleteSoftware();
        }

        private void softwareSaveButton_Click(object sender, EventArgs e)
        {
            SaveSoftware();
        }

        private void softwareCancelButton_Click(object sender, EventArgs e)
        {
            ClearSoftwareEdit();
        }

        /// <summary>
        /// Uses a dialog created per click and disposed by using. RestoreDirectory puts the
        /// process's current directory back afterwards. The chosen path goes through
        /// SetExecutablePath, like a dropped file.
        /// </summary>
        private void softwareBrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "可执行文件 (*.exe)|*.exe|所有文件 (*.*)|*.*";
                openFileDialog.Title = "选择可执行文件";
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    SetExecutablePath(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Any other data gets the None effect, which refuses the drop, so DragDrop is not raised
        /// for it.
        /// </summary>
        private void _softwareExecutablePathTextBox_DragEnter(object sender, DragEventArgs e)
        {
            // 检查拖拽的数据是否为文件
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// When several files are dropped, only the first one is used. A non-.exe file shows a
        /// warning and leaves the text box unchanged.
        /// </summary>
        private void _softwareExecutablePathTextBox_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    string filePath = files[0];
                    
                    // 只处理EXE文件
                    if (Path.GetExtension(filePath).Equals(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        SetExecutablePath(filePath);
                    }
                    else
                    {
                        MessageBox.Show("请拖拽EXE文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Stores paths relative to the DIY directory with forward slashes. For example, with the
        /// DIY directory C:\app\diy, C:\app\diy\tool\t.exe becomes "tool/t.exe", while D:\x\t.exe
        /// outside it becomes just "t.exe". The prefix comparison ignores case.
        /// </summary>
        private void SetExecutablePath(string filePath)
        {
            // 将绝对路径转换为相对于DIY目录的相对路径
            string diyDir = AppPaths.DiyDirectory;
            
            // 确保文件在DIY目录下
            string fullPath = Path.GetFullPath(filePath);
            string diyFullPath = Path.GetFullPath(diyDir);
            
            if (fullPath.StartsWith(diyFullPath, StringComparison.OrdinalIgnoreCase))
            {
                // 计算相对路径
                string relativePath = fullPath.Substring(diyFullPath.Length).TrimStart('\\', '/');
                _softwareExecutablePathTextBox.Text = relativePath.Replace('\\', '/');
            }
            else
            {
                // 如果不在DIY目录下，只保存文件名
                _softwareExecutablePathTextBox.Text = Path.GetFileName(filePath);
            }
        }

        private void _softwareListView_DoubleClick(object sender, EventArgs e)
        {
            // 双击软件列表项进行编辑
            EditSoftware();
        }

        /// <summary>
        /// Clearing the software selection raises OnSoftwareSelectionChanged, which also clears the
        /// boxes. The program is created only when SaveSoftware finds no entry with the typed Id.
        /// </summary>
        private void AddSoftware()
        {
            if (_selectedCategory == null)
            {
                MessageBox.Show("请先选择一个分类！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ClearSoftwareEdit();
            _softwareListView.SelectedItems.Clear();
        }

        /// <summary>
        /// Like EditCategory, this reloads the selected item's values and discards unsaved typing.
        /// </summary>
        private void EditSoftware()
        {
            if (_softwareListView.SelectedItems.Count == 0) return;
            var item = _softwareListView.SelectedItems[0];
            var software = item.Tag as ThirdPartySoftware;
            if (software != null)
            {
                LoadSoftwareToEdit(software);
            }
        }

        /// <summary>
        /// Deletes the program's files first, then removes it from the list and saves.
        /// DeleteSoftwareFile skips the program itself when it checks for other programs sharing a
        /// directory, so calling it before Remove changes nothing there. No category means nothing
        /// is written to file.
        /// </summary>
        private void DeleteSoftware()
        {
            if (_softwareListView.SelectedItems.Count == 0) return;

            var item = _softwareListView.SelectedItems[0];
            var software = item.Tag as ThirdPartySoftware;
            if (software != null)
            {
                var result = MessageBox.Show($"确定要删除软件 \"{software.Name}\" 吗？\n这将同时删除该软件的可执行文件（如果在DIY目录下）。",
                    "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        // 删除可执行文件
                        DeleteSoftwareFile(software);

                        // 从列表中移除并保存
                        _currentSoftwareList.Remove(software);
                        
                        if (_selectedCategory != null)
                        {
                            DiyModeManager.SaveSoftwareListToDiy(_selectedCategory, _currentSoftwareList);
                        }
                        
                        RefreshSoftwareList();
                        ClearSoftwareEdit();
                        _statusLabel.Text = "软件已删除";
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"删除软件失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogManager.LogError("删除软件失败", ex);
                    }
                }
            }
        }

        /// <summary>
        /// 删除软件相关的文件和目录（仅存储在DIY目录下的文件）
        /// </summary>
        /// <param name="software">软件对象</param>
        private void DeleteSoftwareFile(ThirdPartySoftware software)
        {
            // 如果没有配置可执行文件路径，则跳过
            if (string.IsNullOrWhiteSpace(software.ExecutablePath))
            {
                return;
            }

                try
                {
                    // 获取DIY目录完整路径
                    string diyBaseDir = AppPaths.DiyDirectory;
                    
                    // 构建完整路径
                    string fullFilePath = null;
                    // Trimming leading separators keeps Path.Combine from treating "/x.exe" as
                    // rooted and ignoring the DIY base directory.
                    string executablePath = software.ExecutablePath.TrimStart('\\', '/');
                    
                    // 处理相对路径
                    if (Path.IsPathRooted(executablePath))
                    {
                        fullFilePath = executablePath;
                    }
                    else
                    {
                        fullFilePath = Path.Combine(diyBaseDir, executablePath);
                    }
                    
                    // 标准化路径
                    fullFilePath = Path.GetFullPath(fullFilePath);
                    // The inside-directory check appends a separator to this path, so a sibling
                    // such as "diy2" does not match "diy". The DIY directory itself is never a
                    // deletion target.
                    string diyFullPath = Path.GetFullPath(diyBaseDir);
                    
                    // 确保文件在DIY目录下（比较时带上分隔符，同名前缀的兄弟目录不算）
                    if (fullFilePath.StartsWith(diyFullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        // 检查文件是否存在
                        if (File.Exists(fullFilePath))
                        {
                            // 获取文件所在目录
                            string fileDir = Path.GetDirectoryName(fullFilePath);
                            
                            // 如果文件在软件专属的子目录中（没有别的软件的可执行文件在这里），删除整个目录
                            if (!string.IsNullOrEmpty(fileDir) && 
                                fileDir.StartsWith(diyFullPath, StringComparison.OrdinalIgnoreCase) &&
                                !fileDir.Equals(diyFullPath, StringComparison.OrdinalIgnoreCase) &&
                                !_currentSoftwareList.Any(other => other != software &&
                                    !string.IsNullOrWhiteSpace(other.ExecutablePath) &&
                                    string.Equals(Path.GetDirectoryName(Path.GetFullPath(Path.Combine(diyBaseDir,
                                        other.ExecutablePath.TrimStart('\\', '/')))), fileDir, StringComparison.OrdinalIgnoreCase)))
                            {
                                // 检查目录是否存在
                                if (Directory.Exists(fileDir))
                                {
                                    // If the recursive delete fails, for example because a file is
                                    // locked, the code still tries to delete just the executable.
                                    // Both failures are logged rather than thrown.
                                    try
                                    {
                                        // 删除整个目录（包括文件及其附属文件）
                                        Directory.Delete(fileDir, true);
                                        LogManager.LogInfo($"已删除软件目录: {fileDir}", null);
                                    }
                                    catch (Exception dirEx)
                                    {
                                        LogManager.LogWarning($"删除软件目录失败: {fileDir}", dirEx);
                                        // 如果删除目录失败，尝试至少删除文件
                                        try
                                        {
                                            File.Delete(fullFilePath);
                                            LogManager.LogInfo($"已删除软件文件: {fullFilePath}", null);
                                        }
                                        catch (Exception fileEx)
                                        {
                                            LogManager.LogWarning($"删除软件文件失败: {fullFilePath}", fileEx);
                                        }
                                    }
                                }
                                else
                                {
                                    // 目录不存在，只删除文件
                                    File.Delete(fullFilePath);
                                    LogManager.LogInfo($"已删除软件文件: {fullFilePath}", null);
                                }
                            }
                            else
                            {
                                // 文件直接在DIY根目录，只删除文件
                                File.Delete(fullFilePath);
                                // This branch also covers a file in a subdirectory that another
                                // listed program uses, so that program's files survive.
                                LogManager.LogInfo($"已删除软件文件: {fullFilePath}", null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including path errors from GetFullPath, ends here as a
                    // warning, so callers continue with list removal and saving.
                    LogManager.LogWarning($"删除软件文件失败: {software.ExecutablePath}", ex);
                }
        }

        /// <summary>
        /// 获取软件列表文件路径
        /// </summary>
        [Obsolete("请使用 DiyModeManager.GetSoftwareListFilePath")]
        private string GetSoftwareListFilePath(ThirdPartyCategory category)
        {
            return DiyModeManager.GetSoftwareListFilePath(category);
        }

        /// <summary>
        /// CategoryId is not edited here; SaveSoftware always takes it from the selected category.
        /// </summary>
        private void LoadSoftwareToEdit(ThirdPartySoftware software)
        {
            _softwareIdTextBox.Text = software.Id ?? "";
            _softwareNameTextBox.Text = software.Name ?? "";
            _softwareDescriptionTextBox.Text = software.Description ?? "";
            _softwareExecutablePathTextBox.Text = software.ExecutablePath ?? "";
            // CategoryId 是自动设置的，不需要加载到编辑框
        }

        private void ClearSoftwareEdit()
        {
            _softwareIdTextBox.Text = "";
            _softwareNameTextBox.Text = "";
            _softwareDescriptionTextBox.Text = "";
            _softwareExecutablePathTextBox.Text = "";
            // CategoryId 是自动设置的，不需要清空
        }

        /// <summary>
        /// Needs a selected category plus a non-empty trimmed Id and name. The executable path may
        /// be empty and is stored as an empty string.
        /// </summary>
        private void SaveSoftware()
        {
            if (_selectedCategory == null)
            {
                MessageBox.Show("请先选择一个分类！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string softwareId = _softwareIdTextBox.Text.Trim();
            string softwareName = _softwareNameTextBox.Text.Trim();
            string description = _softwareDescriptionTextBox.Text.Trim();
            string executablePath = _softwareExecutablePathTextBox.Text.Trim();

            if (string.IsNullOrEmpty(softwareId) || string.IsNullOrEmpty(softwareName))
            {
                MessageBox.Show("请填写软件ID和名称！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var software = new ThirdPartySoftware
            {
                Id = softwareId,
                Name = softwareName,
                Description = description,
                ExecutablePath = executablePath,
                CategoryId = _selectedCategory.Id
            };

            // 查找是否已存在
            int existingIndex = _currentSoftwareList.FindIndex(s => s.Id == softwareId);
            if (existingIndex >= 0)
            {
                // Replacing in place keeps the program's position, so the list view order stays
                // stable.
                _currentSoftwareList[existingIndex] = software;
            }
            else
            {
                _currentSoftwareList.Add(software);
            }

            try
            {
                // 保存到DIY目录的JSON文件
                if (!DiyModeManager.SaveSoftwareListToDiy(_selectedCategory, _currentSoftwareList))
                {
                    MessageBox.Show("保存软件列表到文件失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                RefreshSoftwareList();
                ClearSoftwareEdit();
                _statusLabel.Text = "软件已保存到文件";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region 保存和关闭

        private void _saveButton_Click(object sender, EventArgs e)
        {
            SaveAll();
        }

        private void _closeButton_Click(object sender, EventArgs e)
        {
            // Closing writes nothing, so values typed but not saved in the edit boxes are lost.
            Close();
        }

        /// <summary>
        /// Writes the category list first, then each category's software list in list order, and
        /// stops at the first failure, leaving the lists already written on disk. An exception from
        /// loading a list also stops the loop and is shown by the catch.
        /// </summary>
        private void SaveAll()
        {
            try
            {
                // 保存分类列表
                if (!DiyModeManager.SaveCategoriesToDiy(_categories))
                {
                    MessageBox.Show("保存分类列表失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // 保存所有分类的软件列表
                foreach (var category in _categories)
                {
                    // 如果当前加载的是这个分类，保存当前列表
                    List<ThirdPartySoftware> softwareList;
                    // The active category is matched by Id and saved from memory. Every other
                    // category is loaded from file and written back unchanged.
                    if (_selectedCategory != null && _selectedCategory.Id == category.Id)
                    {
                        softwareList = _currentSoftwareList;
                    }
                    else
                    {
                        // 否则从文件加载
                        softwareList = DiyModeManager.LoadSoftwareListFromDiy(category);
                    }

                    if (!DiyModeManager.SaveSoftwareListToDiy(category, softwareList))
                    {
                        MessageBox.Show($"保存分类 \"{category.Name}\" 的软件列表失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                _statusLabel.Text = "所有更改已保存";
                MessageBox.Show("保存成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}
