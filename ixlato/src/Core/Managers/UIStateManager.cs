using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 界面状态管理器：保存和恢复分类树的展开与选中状态（AppConfig的StateSettings节）
    /// </summary>
    public static class UIStateManager
    {
        private const string Section = "StateSettings";

        // 恢复期间展开节点会触发保存，此时不必写入
        private static bool _restoring;

        /// <summary>
        /// Defaults to true when the key is absent.
        /// </summary>
        private static bool RememberUIState => AppConfig.Instance.GetBool(Section, "RememberUIState", true);

        /// <summary>
        /// 保存展开的分类。在BeforeExpand/BeforeCollapse中调用，此时节点自身的状态还未改变，
        /// 分类的IsExpanded已是新状态，所以只记录两者不同的节点；其他分类（包括树重建时新建、
        /// 还未恢复的节点）保留原来的记录。
        /// </summary>
        public static void SaveExpandedState(TreeView treeView)
        {
            // Expand and EnsureVisible during a restore raise BeforeExpand. Skipping here keeps a
            // half-finished restore from overwriting the saved list.
            if (_restoring || !RememberUIState)
                return;

            var config = AppConfig.Instance;
            var expanded = config.GetString(Section, "ExpandedCategories", "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var node in AllNodes(treeView.Nodes))
            {
                if (!(node.Tag is ICategory category) || category.IsExpanded == node.IsExpanded)
                    continue;
                // Remove drops only the first matching Id; the Distinct below removes any
                // duplicates left in the stored text. Example: stored "a,b" and collapsing b
                // (category false, node still expanded) gives "a".
                expanded.Remove(category.Id);
                if (category.IsExpanded)
                    expanded.Add(category.Id);
            }
            config.SetString(Section, "ExpandedCategories", string.Join(",", expanded.Distinct()));
            config.SaveConfiguration();
        }

        /// <summary>
        /// 恢复展开的分类
        /// </summary>
        public static void RestoreExpandedState(TreeView treeView)
        {
            if (!RememberUIState)
                return;

            var expanded = new HashSet<string>(AppConfig.Instance.GetString(Section, "ExpandedCategories", "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            _restoring = true;
            try
            {
                // Snapshot first, so only nodes that exist before any Expand are visited.
                foreach (var node in AllNodes(treeView.Nodes).ToList())
                {
                    if (node.Tag is ICategory category && expanded.Contains(category.Id))
                        node.Expand();
                }
            }
            finally
            {
                _restoring = false;
            }
        }

        /// <summary>
        /// 保存选中的分类或工具
        /// </summary>
        public static void SaveSelectedState(TreeView treeView)
        {
            if (!RememberUIState)
                return;

            var node = treeView.SelectedNode;
            var config = AppConfig.Instance;
            if (node?.Tag is ISystemTool tool)
            {
                // A tool is stored together with its parent category's Id. A tool at the root
                // stores "".
                config.SetString(Section, "SelectedCategoryId", (node.Parent?.Tag as ICategory)?.Id ?? "");
                config.SetString(Section, "SelectedToolName", tool.Name);
            }
            else
            {
                config.SetString(Section, "SelectedCategoryId", (node?.Tag as ICategory)?.Id ?? "");
                config.SetString(Section, "SelectedToolName", "");
            }
            config.SaveConfiguration();
        }

        /// <summary>
        /// 恢复选中的分类或工具
        /// </summary>
        public static void RestoreSelectedState(TreeView treeView)
        {
            if (!RememberUIState)
                return;

            var config = AppConfig.Instance;
            string categoryId = config.GetString(Section, "SelectedCategoryId", "");
            string toolName = config.GetString(Section, "SelectedToolName", "");
            var nodes = AllNodes(treeView.Nodes).ToList();
            // Prefer the tool under the saved category, then fall back to the first tool with that
            // name anywhere in the tree.
            TreeNode selected = string.IsNullOrEmpty(toolName)
                ? nodes.FirstOrDefault(n => n.Tag is ICategory c && c.Id == categoryId)
                : nodes.FirstOrDefault(n => n.Tag is ISystemTool t && t.Name == toolName && (n.Parent?.Tag as ICategory)?.Id == categoryId)
                  ?? nodes.FirstOrDefault(n => n.Tag is ISystemTool t && t.Name == toolName);
            if (selected == null)
                return;

            // EnsureVisible can expand ancestors, which would otherwise call SaveExpandedState
            // mid-restore.
            _restoring = true;
            try
            {
                treeView.SelectedNode = selected;
                selected.EnsureVisible();
            }
            finally
            {
                _restoring = false;
            }
        }

        /// <summary>
        /// Lazy depth-first pre-order walk: each parent comes before its children.
        /// </summary>
        private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (var child in AllNodes(node.Nodes))
                    yield return child;
            }
        }
    }
}
