// Stand-in for MMC 3.0's nodes (Microsoft.ManagementConsole): scope nodes of the console tree, result
// nodes of list views, actions and standard verbs. Snap-in code changes them from its worker threads too,
// so every change is locked and only counted here (ConsoleModel); the console window redraws from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.ManagementConsole
{
    /// <summary>Counts changes of nodes and views; the console window redraws when the count moves.</summary>
    internal static class ConsoleModel
    {
        private static int version;

        internal static int Version
        {
            get { return Thread.VolatileRead(ref version); }
        }

        internal static void Changed()
        {
            Interlocked.Increment(ref version);
        }
    }

    [Flags]
    public enum StandardVerbs
    {
        None = 0,
        Copy = 1,
        Paste = 2,
        Delete = 4,
        Properties = 8,
        Rename = 16,
        Refresh = 32,
        Print = 64,
        Cut = 128
    }

    /// <summary>Passed to the snap-in's asynchronous handlers; the handlers here run to the end.</summary>
    public class AsyncStatus
    {
        internal AsyncStatus()
        {
        }
    }

    /// <summary>Passed to the snap-in's synchronous handlers.</summary>
    public class SyncStatus
    {
        internal SyncStatus()
        {
        }
    }

    /// <summary>Opaque data shared with extension snap-ins; none are loaded here.</summary>
    public class WritableSharedData
    {
    }

    public abstract class ActionsPaneItem
    {
    }

    public abstract class ActionsPaneExtendedItem : ActionsPaneItem
    {
        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; ConsoleModel.Changed(); }
        }

        public string Description { get; set; }
        public int ImageIndex { get; set; }
    }

    /// <summary>An entry of the actions pane (and of the context menu); the console passes it back to
    /// the node's or view's OnAction when clicked.</summary>
    public class Action : ActionsPaneExtendedItem
    {
        public Action(string displayName, string description) : this(displayName, description, -1, null)
        {
        }

        public Action(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Tag = tag;
        }

        public object Tag { get; set; }
    }

    public sealed class ActionsPaneItemCollection : IEnumerable
    {
        private readonly List<ActionsPaneItem> items = new List<ActionsPaneItem>();

        public void Add(ActionsPaneItem item)
        {
            lock (items) items.Add(item);
            ConsoleModel.Changed();
        }

        public void Clear()
        {
            lock (items) items.Clear();
            ConsoleModel.Changed();
        }

        internal ActionsPaneItem[] ToArray()
        {
            lock (items) return items.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }
    }

    public abstract class Node
    {
        private string displayName;
        private int imageIndex = -1;
        private int selectedImageIndex = -1;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; ConsoleModel.Changed(); }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; ConsoleModel.Changed(); }
        }

        public int SelectedImageIndex
        {
            get { return selectedImageIndex; }
            set { selectedImageIndex = value; ConsoleModel.Changed(); }
        }
    }

    /// <summary>A node of the console tree: children, actions, verbs and the views of the result pane.</summary>
    public class ScopeNode : Node
    {
        private readonly ScopeNodeCollection children;
        private readonly ActionsPaneItemCollection actionsPaneItems = new ActionsPaneItemCollection();
        private readonly ViewDescriptionCollection viewDescriptions = new ViewDescriptionCollection();
        private StandardVerbs enabledStandardVerbs;

        public ScopeNode()
        {
            children = new ScopeNodeCollection(this);
        }

        internal ScopeNode Parent;

        public ScopeNodeCollection Children
        {
            get { return children; }
        }

        public ActionsPaneItemCollection ActionsPaneItems
        {
            get { return actionsPaneItems; }
        }

        public ViewDescriptionCollection ViewDescriptions
        {
            get { return viewDescriptions; }
        }

        public StandardVerbs EnabledStandardVerbs
        {
            get { return enabledStandardVerbs; }
            set { enabledStandardVerbs = value; ConsoleModel.Changed(); }
        }

        /// <summary>The views shown so far for this node, by description (MMC keeps them while the
        /// node lives and shows them again with OnShow).</summary>
        internal readonly Dictionary<ViewDescription, View> Views = new Dictionary<ViewDescription, View>();

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        protected virtual void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
        }

        internal void DoAction(Action action)
        {
            OnAction(action, new AsyncStatus());
        }

        internal void DoRefresh()
        {
            OnRefresh(new AsyncStatus());
        }

        internal void DoAddPropertyPages(PropertyPageCollection pages)
        {
            OnAddPropertyPages(pages);
        }
    }

    public sealed class ScopeNodeCollection : IEnumerable
    {
        private readonly ScopeNode owner;
        private readonly List<ScopeNode> items = new List<ScopeNode>();

        internal ScopeNodeCollection(ScopeNode owner)
        {
            this.owner = owner;
        }

        public void Add(ScopeNode node)
        {
            lock (items) items.Add(node);
            node.Parent = owner;
            ConsoleModel.Changed();
        }

        public void Remove(ScopeNode node)
        {
            lock (items) items.Remove(node);
            node.Parent = null;
            ConsoleModel.Changed();
        }

        internal ScopeNode[] ToArray()
        {
            lock (items) return items.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }
    }

    /// <summary>A row of a list view: DisplayName is the first column, SubItemDisplayNames the others.</summary>
    public class ResultNode : Node
    {
        private readonly SubItemDisplayNameCollection subItemDisplayNames = new SubItemDisplayNameCollection();

        public SubItemDisplayNameCollection SubItemDisplayNames
        {
            get { return subItemDisplayNames; }
        }
    }

    public sealed class SubItemDisplayNameCollection : IEnumerable
    {
        private readonly List<string> items = new List<string>();

        public string this[int index]
        {
            get { lock (items) return items[index]; }
            set
            {
                lock (items) items[index] = value;
                ConsoleModel.Changed();
            }
        }

        public void Add(string displayName)
        {
            lock (items) items.Add(displayName);
            ConsoleModel.Changed();
        }

        internal string[] ToArray()
        {
            lock (items) return items.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }
    }

    public sealed class ResultNodeCollection : IEnumerable
    {
        private readonly List<ResultNode> items = new List<ResultNode>();

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public ResultNode this[int index]
        {
            get { lock (items) return items[index]; }
        }

        public void Add(ResultNode node)
        {
            lock (items) items.Add(node);
            ConsoleModel.Changed();
        }

        public void Clear()
        {
            lock (items) items.Clear();
            ConsoleModel.Changed();
        }

        internal void Set(IEnumerable<ResultNode> nodes)
        {
            lock (items)
            {
                items.Clear();
                items.AddRange(nodes);
            }
        }

        internal ResultNode[] ToArray()
        {
            lock (items) return items.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }
    }
}
