// Stand-in for MMC 3.0's result-pane views (Microsoft.ManagementConsole): view descriptions, the view
// base, list views (columns, result nodes, selection data, sorting) and form views. The console
// (ConsoleHost) creates a view from its description's ViewType when its node is first shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    [Flags]
    public enum MmcListViewOptions
    {
        None = 0,
        ExcludeScopeNodes = 1
    }

    public enum MmcListViewMode
    {
        LargeIcon = 0,
        SmallIcon = 1,
        List = 2,
        Report = 3
    }

    public abstract class ViewDescription
    {
        public string DisplayName { get; set; }
        public Type ViewType { get; set; }
        /// <summary>Handed to the view as ViewDescriptionTag.</summary>
        public object Tag { get; set; }
    }

    public class MmcListViewDescription : ViewDescription
    {
        public MmcListViewOptions Options { get; set; }
    }

    public class FormViewDescription : ViewDescription
    {
        /// <summary>The control the console creates and places in the result pane.</summary>
        public Type ControlType { get; set; }
    }

    public sealed class ViewDescriptionCollection : IEnumerable
    {
        private readonly List<ViewDescription> items = new List<ViewDescription>();
        private int defaultIndex;

        public int DefaultIndex
        {
            get { return defaultIndex; }
            set { defaultIndex = value; ConsoleModel.Changed(); }
        }

        public void Add(ViewDescription description)
        {
            lock (items) items.Add(description);
            ConsoleModel.Changed();
        }

        internal ViewDescription[] ToArray()
        {
            lock (items) return items.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }
    }

    /// <summary>Base of the result-pane views.</summary>
    public abstract class View
    {
        public object ViewDescriptionTag { get; internal set; }
        public SnapIn SnapIn { get; internal set; }

        internal ScopeNode ScopeNode;
        internal ViewDescription Description;
        internal bool Shown;

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnShow()
        {
        }

        protected virtual void OnHide()
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        internal void DoInitialize()
        {
            OnInitialize(new AsyncStatus());
        }

        internal void DoShow()
        {
            OnShow();
        }

        internal void DoHide()
        {
            OnHide();
        }

        internal void DoRefresh()
        {
            OnRefresh(new AsyncStatus());
        }
    }

    public class MmcListViewColumn
    {
        private string title;
        private int width;

        public MmcListViewColumn(string title, int width)
        {
            this.title = title;
            this.width = width;
        }

        public string Title
        {
            get { return title; }
            set { title = value; ConsoleModel.Changed(); }
        }

        internal int Width
        {
            get { return width; }
        }

        public void SetWidth(int width)
        {
            this.width = width;
            ConsoleModel.Changed();
        }
    }

    public sealed class MmcListViewColumnCollection
    {
        private readonly List<MmcListViewColumn> items = new List<MmcListViewColumn>();

        internal MmcListViewColumnCollection()
        {
            // A list view always has its name column.
            items.Add(new MmcListViewColumn("Name", 150));
        }

        public MmcListViewColumn this[int index]
        {
            get { lock (items) return items[index]; }
        }

        public void Add(MmcListViewColumn column)
        {
            lock (items) items.Add(column);
            ConsoleModel.Changed();
        }

        internal MmcListViewColumn[] ToArray()
        {
            lock (items) return items.ToArray();
        }
    }

    /// <summary>What the selected rows offer: verbs and actions shown in the actions pane's selection part.</summary>
    public sealed class SelectionData
    {
        private readonly ActionsPaneItemCollection actionsPaneItems = new ActionsPaneItemCollection();
        private StandardVerbs enabledStandardVerbs;
        private int updates;

        internal object SelectionObject;
        internal bool MultipleSelection;

        public StandardVerbs EnabledStandardVerbs
        {
            get { return enabledStandardVerbs; }
            set { enabledStandardVerbs = value; ConsoleModel.Changed(); }
        }

        public ActionsPaneItemCollection ActionsPaneItems
        {
            get { return actionsPaneItems; }
        }

        internal bool Updating
        {
            get { return System.Threading.Thread.VolatileRead(ref updates) > 0; }
        }

        public void Update(object selectionObject, bool multipleSelection, Guid[] nodeTypes, WritableSharedData sharedData)
        {
            SelectionObject = selectionObject;
            MultipleSelection = multipleSelection;
            ConsoleModel.Changed();
        }

        public void Clear()
        {
            SelectionObject = null;
            MultipleSelection = false;
            actionsPaneItems.Clear();
        }

        /// <summary>The console does not redraw the view between BeginUpdates and EndUpdates.</summary>
        public void BeginUpdates()
        {
            System.Threading.Interlocked.Increment(ref updates);
        }

        public void EndUpdates()
        {
            System.Threading.Interlocked.Decrement(ref updates);
            ConsoleModel.Changed();
        }
    }

    /// <summary>Sorts a list view's rows when a column heading is clicked.</summary>
    public interface IResultNodeComparer : IComparer
    {
        void SetColumnIndex(int index);
    }

    /// <summary>A list of result nodes in the result pane.</summary>
    public class MmcListView : View
    {
        private readonly MmcListViewColumnCollection columns = new MmcListViewColumnCollection();
        private readonly ResultNodeCollection resultNodes = new ResultNodeCollection();
        private readonly ResultNodeCollection selectedNodes = new ResultNodeCollection();
        private readonly SelectionData selectionData = new SelectionData();
        private MmcListViewMode mode = MmcListViewMode.Report;

        public MmcListViewColumnCollection Columns
        {
            get { return columns; }
        }

        public MmcListViewMode Mode
        {
            get { return mode; }
            set { mode = value; ConsoleModel.Changed(); }
        }

        public ResultNodeCollection ResultNodes
        {
            get { return resultNodes; }
        }

        public ResultNodeCollection SelectedNodes
        {
            get { return selectedNodes; }
        }

        public SelectionData SelectionData
        {
            get { return selectionData; }
        }

        public IResultNodeComparer Sorter { get; set; }

        /// <summary>The column the rows are sorted by (-1: unsorted); set when a heading is clicked.</summary>
        internal int SortColumn = -1;

        protected virtual void OnSelectionChanged(SyncStatus status)
        {
        }

        protected virtual void OnSelectionAction(Action action, AsyncStatus status)
        {
        }

        /// <summary>Sets the selected rows and tells the view, as MMC does when the user selects.</summary>
        internal void Select(IEnumerable<ResultNode> nodes)
        {
            selectedNodes.Set(nodes);
            OnSelectionChanged(new SyncStatus());
            ConsoleModel.Changed();
        }

        internal void DoSelectionAction(Action action)
        {
            OnSelectionAction(action, new AsyncStatus());
        }

        /// <summary>The rows in display order: sorted by Sorter once a heading was clicked.</summary>
        internal ResultNode[] DisplayedNodes()
        {
            ResultNode[] nodes = resultNodes.ToArray();
            IResultNodeComparer sorter = Sorter;
            if (sorter != null && SortColumn >= 0)
            {
                sorter.SetColumnIndex(SortColumn);
                ResultNode[] sorted = new ResultNode[nodes.Length];
                // A stable sort, so equal rows keep the order the view added them in.
                List<KeyValuePair<int, ResultNode>> keyed = new List<KeyValuePair<int, ResultNode>>();
                for (int i = 0; i < nodes.Length; i++)
                    keyed.Add(new KeyValuePair<int, ResultNode>(i, nodes[i]));
                keyed.Sort(delegate (KeyValuePair<int, ResultNode> a, KeyValuePair<int, ResultNode> b)
                {
                    int c = sorter.Compare(a.Value, b.Value);
                    return c != 0 ? c : a.Key.CompareTo(b.Key);
                });
                for (int i = 0; i < keyed.Count; i++)
                    sorted[i] = keyed[i].Value;
                return sorted;
            }
            return nodes;
        }
    }

    /// <summary>A Windows Forms control in the result pane.</summary>
    public class FormView : View
    {
        /// <summary>The instance of the description's ControlType, already placed in the result pane.</summary>
        public Control Control { get; internal set; }
    }
}
