// Stand-in for the Microsoft Management Console (MMC 3.0) window: the console tree (scope nodes) on the
// left, the result pane (a list view or a form view, one tab per view description of the selected node)
// in the middle and the actions pane on the right (the node's actions and verbs, then those of the
// selected rows), with the same entries on right-click, and a property sheet for the Properties verb.
// Snap-ins change their nodes from worker threads too: the window redraws from them on a timer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Draws the console for ConsoleHost: a tree kept in step with the snap-in's scope nodes, and a
    /// result area that holds either one pane per created view (with a ListView for each
    /// MmcListView) or a list of the selected node's children. An actions panel shows the entries
    /// that the node and the list selection offer. Every 250 ms the timer calls Redraw. Redraw does
    /// nothing while ConsoleModel.Version is unchanged or a list view's selection is updating, so
    /// changes made from worker threads appear once the version moves. Snap-in handlers run through
    /// Guard, which shows what they throw in a message box. The Properties verb opens one
    /// PropertySheetForm per node, which initializes, applies, cancels and destroys its pages.
    /// </summary>
    internal class ConsoleWindow : Form
    {
        private readonly ConsoleHost host;
        private readonly TreeView tree = new TreeView();
        private readonly ToolStrip viewTabs = new ToolStrip();
        private readonly Panel resultArea = new Panel();
        private readonly ListView childList = new ListView();
        private readonly FlowLayoutPanel actionsPanel = new FlowLayoutPanel();
        private readonly Timer redraw = new Timer();
        private readonly Dictionary<View, Panel> panes = new Dictionary<View, Panel>();
        private readonly Dictionary<View, ListView> lists = new Dictionary<View, ListView>();
        private readonly Dictionary<ScopeNode, ViewDescription> chosenViews = new Dictionary<ScopeNode, ViewDescription>();
        private readonly Dictionary<ScopeNode, Form> sheets = new Dictionary<ScopeNode, Form>();
        private ScopeNode currentNode;
        private int drawnVersion = -1;
        private string actionsDrawn;
        private bool selecting;

        internal ConsoleWindow(ConsoleHost host)
        {
            this.host = host;
            host.SnapIn.Console.Owner = this;
            SnapInSettingsAttribute settings = (SnapInSettingsAttribute)Attribute.GetCustomAttribute(
                host.SnapIn.GetType(), typeof(SnapInSettingsAttribute));
            Text = (settings != null && settings.DisplayName != null ? settings.DisplayName : "Console Root") + " - Management Console";
            Size = new Size(1150, 700);
            StartPosition = FormStartPosition.CenterScreen;

            ImageList images = host.SnapIn.SmallImages.ImageList;
            tree.Dock = DockStyle.Fill;
            tree.HideSelection = false;
            tree.ImageList = images;
            tree.AfterSelect += delegate (object s, TreeViewEventArgs e) { Guard(delegate { ShowNode(e.Node.Tag as ScopeNode); }); };
            tree.NodeMouseClick += tree_NodeMouseClick;

            viewTabs.Dock = DockStyle.Top;
            viewTabs.GripStyle = ToolStripGripStyle.Hidden;
            resultArea.Dock = DockStyle.Fill;
            childList.Dock = DockStyle.Fill;
            childList.View = System.Windows.Forms.View.Details;
            childList.SmallImageList = images;
            childList.Columns.Add("Name", 300);
            childList.DoubleClick += delegate
            {
                if (childList.SelectedItems.Count > 0)
                    SelectTreeNode(childList.SelectedItems[0].Tag as ScopeNode);
            };
            resultArea.Controls.Add(childList);

            actionsPanel.Dock = DockStyle.Fill;
            actionsPanel.FlowDirection = FlowDirection.TopDown;
            actionsPanel.WrapContents = false;
            actionsPanel.AutoScroll = true;
            actionsPanel.BackColor = SystemColors.Window;

            Panel middle = new Panel();
            middle.Dock = DockStyle.Fill;
            middle.Controls.Add(resultArea);
            middle.Controls.Add(viewTabs);

            SplitContainer right = new SplitContainer();
            right.Dock = DockStyle.Fill;
            right.Panel1.Controls.Add(middle);
            right.Panel2.Controls.Add(actionsPanel);
            SplitContainer main = new SplitContainer();
            main.Dock = DockStyle.Fill;
            main.Panel1.Controls.Add(tree);
            main.Panel2.Controls.Add(right);
            Controls.Add(main);
            Load += delegate
            {
                main.SplitterDistance = 260;
                right.SplitterDistance = right.Width - 220;
                Guard(delegate
                {
                    Redraw();
                    if (tree.Nodes.Count > 0)
                        tree.SelectedNode = tree.Nodes[0];
                });
                redraw.Start();
            };

            redraw.Interval = 250;
            redraw.Tick += delegate { Guard(Redraw); };
        }

        /// <summary>Runs a snap-in handler; what it throws is shown as MMC shows snap-in errors.</summary>
        private void Guard(MethodInvoker handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.ToString(), "Snap-in Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            redraw.Stop();
            host.HideCurrent();
            base.OnFormClosing(e);
        }

        #region Console tree

        private void Redraw()
        {
            int version = ConsoleModel.Version;
            if (version == drawnVersion)
                return;
            View view = host.Current;
            MmcListView listView = view as MmcListView;
            if (listView != null && listView.SelectionData.Updating)
                return;
            drawnVersion = version;
            SyncTree();
            if (currentNode != null && !InTree(currentNode))
            {
                // The node shown was removed: its view goes, its parent (or the root) is shown.
                host.HideCurrent();
                currentNode = null;
                if (tree.Nodes.Count > 0)
                    tree.SelectedNode = tree.Nodes[0];
            }
            if (listView != null && lists.ContainsKey(listView))
                DrawList(listView, lists[listView]);
            if (childList.Visible && currentNode != null)
                DrawChildren();
            DrawActions();
        }

        private void SyncTree()
        {
            ScopeNode root = host.SnapIn.RootNode;
            if (root == null)
                return;
            if (tree.Nodes.Count == 0 || tree.Nodes[0].Tag != root)
            {
                tree.Nodes.Clear();
                tree.Nodes.Add(new TreeNode { Tag = root });
                SyncTreeNode(tree.Nodes[0], root);
                tree.Nodes[0].Expand();
            }
            else
                SyncTreeNode(tree.Nodes[0], root);
        }

        private void SyncTreeNode(TreeNode treeNode, ScopeNode node)
        {
            string text = node.DisplayName ?? "";
            if (treeNode.Text != text)
                treeNode.Text = text;
            if (treeNode.ImageIndex != node.ImageIndex)
                treeNode.ImageIndex = node.ImageIndex;
            if (treeNode.SelectedImageIndex != node.SelectedImageIndex)
                treeNode.SelectedImageIndex = node.SelectedImageIndex;
            ScopeNode[] children = node.Children.ToArray();
            for (int i = treeNode.Nodes.Count - 1; i >= 0; i--)
                if (Array.IndexOf(children, treeNode.Nodes[i].Tag) < 0)
                    treeNode.Nodes.RemoveAt(i);
            for (int i = 0; i < children.Length; i++)
            {
                if (i >= treeNode.Nodes.Count || treeNode.Nodes[i].Tag != children[i])
                    treeNode.Nodes.Insert(i, new TreeNode { Tag = children[i] });
                SyncTreeNode(treeNode.Nodes[i], children[i]);
            }
        }

        private bool InTree(ScopeNode node)
        {
            while (node != null && node != host.SnapIn.RootNode)
                node = node.Parent;
            return node != null;
        }

        private void SelectTreeNode(ScopeNode node)
        {
            foreach (TreeNode treeNode in AllTreeNodes(tree.Nodes))
                if (treeNode.Tag == node)
                {
                    tree.SelectedNode = treeNode;
                    return;
                }
        }

        private IEnumerable<TreeNode> AllTreeNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode treeNode in nodes)
            {
                yield return treeNode;
                foreach (TreeNode child in AllTreeNodes(treeNode.Nodes))
                    yield return child;
            }
        }

        private void tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            tree.SelectedNode = e.Node;
            ShowMenu(NodeEntries(e.Node.Tag as ScopeNode), tree, e.Location);
        }

        #endregion

        #region Result pane

        /// <summary>Shows a node: its chosen (at first its default) view, or its children when it has none.</summary>
        private void ShowNode(ScopeNode node)
        {
            if (node == null)
                return;
            currentNode = node;
            ViewDescription[] descriptions = node.ViewDescriptions.ToArray();
            viewTabs.Items.Clear();
            if (descriptions.Length == 0)
            {
                host.HideCurrent();
                ShowPane(null);
                DrawChildren();
                DrawActions();
                return;
            }
            ViewDescription chosen;
            if (!chosenViews.TryGetValue(node, out chosen))
            {
                int index = node.ViewDescriptions.DefaultIndex;
                chosen = descriptions[index >= 0 && index < descriptions.Length ? index : 0];
            }
            foreach (ViewDescription description in descriptions)
            {
                ViewDescription d = description;
                ToolStripButton tab = new ToolStripButton(description.DisplayName);
                tab.Checked = description == chosen;
                tab.Click += delegate { Guard(delegate { chosenViews[node] = d; ShowNode(node); }); };
                viewTabs.Items.Add(tab);
            }
            ShowView(node, chosen);
        }

        private void ShowView(ScopeNode node, ViewDescription description)
        {
            View view;
            lock (node.Views)
                node.Views.TryGetValue(description, out view);
            Panel pane = view != null && panes.ContainsKey(view) ? panes[view] : new Panel();
            if (view == null)
            {
                pane.Dock = DockStyle.Fill;
                resultArea.Controls.Add(pane);
                ShowPane(pane);
                try
                {
                    view = host.ShowView(node, description, pane);
                }
                catch (Exception ex)
                {
                    lock (node.Views)
                        node.Views.TryGetValue(description, out view);
                    pane.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "The snap-in failed to show this view:\r\n\r\n" + ex });
                    if (view == null)
                        return;
                }
                panes[view] = pane;
                MmcListView listView = view as MmcListView;
                if (listView != null)
                    lists[listView] = NewList(listView, pane);
            }
            else
            {
                ShowPane(pane);
                host.ShowView(node, description, pane);
            }
            drawnVersion = -1;
            Redraw();
        }

        private void ShowPane(Panel pane)
        {
            childList.Visible = pane == null;
            foreach (Panel other in panes.Values)
                other.Visible = other == pane;
            if (pane != null)
                pane.Visible = true;
        }

        private void DrawChildren()
        {
            ScopeNode[] children = currentNode.Children.ToArray();
            childList.BeginUpdate();
            childList.Items.Clear();
            foreach (ScopeNode child in children)
                childList.Items.Add(new ListViewItem(child.DisplayName ?? "", child.ImageIndex) { Tag = child });
            childList.EndUpdate();
        }

        private ListView NewList(MmcListView view, Panel pane)
        {
            ListView list = new ListView();
            list.Dock = DockStyle.Fill;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.SmallImageList = host.SnapIn.SmallImages.ImageList;
            list.SelectedIndexChanged += delegate
            {
                // Selecting by mouse or keyboard changes the selection one item at a time: handled once.
                if (selecting)
                    return;
                selecting = true;
                BeginInvoke((MethodInvoker)delegate
                {
                    selecting = false;
                    Guard(delegate { SelectionChanged(view, list); });
                });
            };
            list.ColumnClick += delegate (object s, ColumnClickEventArgs e)
            {
                if (view.Sorter == null)
                    return;
                view.SortColumn = e.Column;
                ConsoleModel.Changed();
            };
            list.MouseUp += delegate (object s, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Right && list.SelectedItems.Count > 0)
                    Guard(delegate
                    {
                        SelectionChanged(view, list);
                        ShowMenu(SelectionEntries(view), list, e.Location);
                    });
            };
            pane.Controls.Add(list);
            return list;
        }

        private void SelectionChanged(MmcListView view, ListView list)
        {
            List<ResultNode> selected = new List<ResultNode>();
            foreach (ListViewItem item in list.SelectedItems)
                selected.Add((ResultNode)item.Tag);
            view.Select(selected);
            DrawActions();
        }

        private void DrawList(MmcListView view, ListView list)
        {
            MmcListViewColumn[] columns = view.Columns.ToArray();
            if (list.Columns.Count != columns.Length)
            {
                list.Columns.Clear();
                foreach (MmcListViewColumn column in columns)
                    list.Columns.Add(column.Title, column.Width);
            }
            else
                for (int i = 0; i < columns.Length; i++)
                    if (list.Columns[i].Text != columns[i].Title)
                        list.Columns[i].Text = columns[i].Title;
            System.Windows.Forms.View mode = view.Mode == MmcListViewMode.Report ? System.Windows.Forms.View.Details :
                view.Mode == MmcListViewMode.List ? System.Windows.Forms.View.List :
                view.Mode == MmcListViewMode.LargeIcon ? System.Windows.Forms.View.LargeIcon : System.Windows.Forms.View.SmallIcon;
            if (list.View != mode)
                list.View = mode;

            ResultNode[] nodes = view.DisplayedNodes();
            bool same = nodes.Length == list.Items.Count;
            for (int i = 0; same && i < nodes.Length; i++)
                same = list.Items[i].Tag == nodes[i];
            if (same)
            {
                for (int i = 0; i < nodes.Length; i++)
                    DrawItem(list.Items[i], nodes[i], columns.Length);
                return;
            }
            ResultNode[] selected = view.SelectedNodes.ToArray();
            selecting = true;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (ResultNode node in nodes)
            {
                ListViewItem item = new ListViewItem { Tag = node };
                DrawItem(item, node, columns.Length);
                list.Items.Add(item);
                if (Array.IndexOf(selected, node) >= 0)
                    item.Selected = true;
            }
            list.EndUpdate();
            selecting = false;
            // Rows that went away leave the selection, as in MMC.
            ResultNode[] kept = selected.Where(n => Array.IndexOf(nodes, n) >= 0).ToArray();
            if (kept.Length != selected.Length)
                view.Select(kept);
        }

        private static void DrawItem(ListViewItem item, ResultNode node, int columnCount)
        {
            string text = node.DisplayName ?? "";
            if (item.Text != text)
                item.Text = text;
            if (item.ImageIndex != node.ImageIndex)
                item.ImageIndex = node.ImageIndex;
            string[] subItems = node.SubItemDisplayNames.ToArray();
            for (int i = 0; i < subItems.Length && i + 1 < columnCount; i++)
            {
                if (item.SubItems.Count <= i + 1)
                    item.SubItems.Add(subItems[i] ?? "");
                else if (item.SubItems[i + 1].Text != (subItems[i] ?? ""))
                    item.SubItems[i + 1].Text = subItems[i] ?? "";
            }
        }

        #endregion

        #region Actions pane, context menus and property sheets

        private class Entry
        {
            internal string Text;
            internal string Description;
            internal MethodInvoker Run;
        }

        private List<Entry> NodeEntries(ScopeNode node)
        {
            List<Entry> entries = new List<Entry>();
            if (node == null)
                return entries;
            foreach (ActionsPaneItem item in node.ActionsPaneItems)
                entries.Add(ActionEntry(node, item as Action));
            // Only the Refresh and Properties verbs become entries here; the other standard verbs
            // a node can enable in MMC, such as Delete or Rename, are not offered in this stub.
            if ((node.EnabledStandardVerbs & StandardVerbs.Refresh) != 0)
                entries.Add(new Entry { Text = "Refresh", Run = delegate { host.Refresh(node); } });
            if ((node.EnabledStandardVerbs & StandardVerbs.Properties) != 0)
                entries.Add(new Entry { Text = "Properties", Run = delegate { ShowProperties(node); } });
            return entries;
        }

        private List<Entry> SelectionEntries(MmcListView view)
        {
            List<Entry> entries = new List<Entry>();
            if (view == null || view.SelectionData.SelectionObject == null || view.SelectedNodes.Count == 0)
                return entries;
            foreach (ActionsPaneItem item in view.SelectionData.ActionsPaneItems)
                entries.Add(ActionEntry(view, item as Action));
            // A selection gets only the Refresh verb here, while MMC also acts on the other
            // standard verbs a SelectionData enables, such as Properties and Delete.
            if ((view.SelectionData.EnabledStandardVerbs & StandardVerbs.Refresh) != 0)
                entries.Add(new Entry { Text = "Refresh", Run = delegate { host.Refresh(view); } });
            return entries;
        }

        private Entry ActionEntry(object owner, Action action)
        {
            return new Entry { Text = action.DisplayName, Description = action.Description, Run = delegate { host.RunAction(owner, action); } };
        }

        private void DrawActions()
        {
            MmcListView view = host.Current as MmcListView;
            if (view != null && view.ScopeNode != currentNode)
                view = null;
            List<Entry> nodeEntries = NodeEntries(currentNode);
            List<Entry> selectionEntries = SelectionEntries(view);
            string selectionTitle = "";
            if (selectionEntries.Count > 0)
            {
                ResultNode[] selected = view.SelectedNodes.ToArray();
                selectionTitle = selected.Length == 1 ? selected[0].DisplayName : selected.Length + " items selected";
            }
            StringBuilder drawn = new StringBuilder(currentNode == null ? "" : currentNode.DisplayName);
            foreach (Entry entry in nodeEntries.Concat(selectionEntries))
                drawn.Append('|').Append(entry.Text);
            drawn.Append('|').Append(selectionTitle);
            if (drawn.ToString() == actionsDrawn)
                return;
            actionsDrawn = drawn.ToString();

            actionsPanel.SuspendLayout();
            actionsPanel.Controls.Clear();
            actionsPanel.Controls.Add(Heading("Actions"));
            if (currentNode != null)
            {
                actionsPanel.Controls.Add(Heading(currentNode.DisplayName));
                foreach (Entry entry in nodeEntries)
                    actionsPanel.Controls.Add(Link(entry));
            }
            if (selectionEntries.Count > 0)
            {
                actionsPanel.Controls.Add(Heading(selectionTitle));
                foreach (Entry entry in selectionEntries)
                    actionsPanel.Controls.Add(Link(entry));
            }
            actionsPanel.ResumeLayout();
        }

        private Label Heading(string text)
        {
            return new Label
            {
                Text = text,
                AutoSize = false,
                Width = 200,
                Height = 20,
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = SystemColors.ControlLight,
                Font = new Font(Font, FontStyle.Bold),
                Margin = new Padding(2, 6, 2, 2)
            };
        }

        private LinkLabel Link(Entry entry)
        {
            LinkLabel link = new LinkLabel { Text = entry.Text, AutoSize = false, Width = 190, Height = 18, Margin = new Padding(12, 1, 2, 1) };
            link.LinkBehavior = LinkBehavior.HoverUnderline;
            if (entry.Description != null)
                new ToolTip().SetToolTip(link, entry.Description);
            link.LinkClicked += delegate { Guard(entry.Run); };
            return link;
        }

        private void ShowMenu(List<Entry> entries, Control control, Point location)
        {
            if (entries.Count == 0)
                return;
            // The menu holds only the snap-in's entries, unlike MMC, whose context menus also
            // carry its own items such as View and Help.
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (Entry entry in entries)
            {
                Entry e = entry;
                menu.Items.Add(entry.Text, null, delegate { Guard(e.Run); });
            }
            menu.Show(control, location);
        }

        private void ShowProperties(ScopeNode node)
        {
            Form open;
            if (sheets.TryGetValue(node, out open) && !open.IsDisposed)
            {
                open.Activate();
                return;
            }
            PropertyPageCollection pages = host.GetPropertyPages(node);
            if (pages.Pages.Count == 0)
                return;
            PropertySheetForm sheet = new PropertySheetForm(node.DisplayName + " Properties", pages.Pages, Guard);
            sheets[node] = sheet;
            sheet.FormClosed += delegate { sheets.Remove(node); };
            sheet.Show(this);
        }

        #endregion
    }

    /// <summary>The property sheet: one tab per page, with OK, Cancel and Apply.</summary>
    internal class PropertySheetForm : Form
    {
        private readonly List<PropertyPage> pages;
        private readonly Action<MethodInvoker> guard;
        private bool done;

        internal PropertySheetForm(string title, List<PropertyPage> pages, Action<MethodInvoker> guard)
        {
            this.pages = pages;
            this.guard = guard;
            Text = title;
            Size = new Size(520, 560);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (PropertyPage page in pages)
            {
                TabPage tab = new TabPage(page.Title ?? "");
                if (page.Control != null)
                {
                    page.Control.Dock = DockStyle.Fill;
                    tab.Controls.Add(page.Control);
                }
                tabs.TabPages.Add(tab);
            }
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
            Button apply = new Button { Text = "&Apply" };
            Button cancel = new Button { Text = "Cancel" };
            Button ok = new Button { Text = "OK" };
            buttons.Controls.AddRange(new Control[] { apply, cancel, ok });
            Controls.Add(tabs);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            ok.Click += delegate
            {
                guard(delegate
                {
                    foreach (PropertyPage page in pages)
                        if (!page.DoApply())
                            return;
                    done = true;
                    Close();
                });
            };
            apply.Click += delegate { guard(delegate { foreach (PropertyPage page in pages) page.DoApply(); }); };
            cancel.Click += delegate { Close(); };
            Load += delegate { guard(delegate { foreach (PropertyPage page in pages) page.DoInitialize(); }); };
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            guard(delegate
            {
                if (!done)
                    foreach (PropertyPage page in pages)
                        page.DoCancel();
                foreach (PropertyPage page in pages)
                    page.DoDestroy();
            });
            base.OnFormClosed(e);
        }
    }
}
