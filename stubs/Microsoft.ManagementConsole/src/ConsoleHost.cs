// Stand-in for the Microsoft Management Console (MMC 3.0) host, which is not on this machine: runs one
// snap-in as MMC does - creates each node's views from their descriptions (ViewType, ControlType) with
// the description's Tag as ViewDescriptionTag, initializes them once, hides and shows them again as the
// selection moves, and hands actions, verbs and property pages to the snap-in's nodes and views.
// ConsoleWindow draws it; Run is the console's start (Host\Program.cs).
using System;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    internal class ConsoleHost
    {
        internal readonly SnapIn SnapIn;
        private View current;

        internal ConsoleHost(SnapIn snapIn)
        {
            SnapIn = snapIn;
        }

        internal View Current
        {
            get { return current; }
        }

        /// <summary>Shows the view of a node's description: created and initialized the first time, shown
        /// again (OnShow) later; the view shown before is hidden (OnHide). A form view's control is placed
        /// in container before OnInitialize.</summary>
        internal View ShowView(ScopeNode node, ViewDescription description, Control container)
        {
            View view;
            lock (node.Views)
                node.Views.TryGetValue(description, out view);
            if (view == current && view != null)
                return view;
            HideCurrent();
            if (view == null)
            {
                view = (View)Activator.CreateInstance(description.ViewType);
                view.ViewDescriptionTag = description.Tag;
                view.SnapIn = SnapIn;
                view.ScopeNode = node;
                view.Description = description;
                FormView formView = view as FormView;
                FormViewDescription formDescription = description as FormViewDescription;
                if (formView != null && formDescription != null && formDescription.ControlType != null)
                {
                    Control control = (Control)Activator.CreateInstance(formDescription.ControlType);
                    container.Controls.Add(control);
                    formView.Control = control;
                }
                lock (node.Views)
                    node.Views[description] = view;
                current = view;
                view.Shown = true;
                view.DoInitialize();
            }
            else
            {
                current = view;
                view.Shown = true;
                view.DoShow();
            }
            ConsoleModel.Changed();
            return view;
        }

        internal void HideCurrent()
        {
            View view = current;
            current = null;
            if (view != null && view.Shown)
            {
                view.Shown = false;
                view.DoHide();
            }
        }

        /// <summary>An action of the actions pane: a node's own or one of a list view's selection.</summary>
        internal void RunAction(object owner, Action action)
        {
            ScopeNode node = owner as ScopeNode;
            if (node != null)
                node.DoAction(action);
            else
                ((MmcListView)owner).DoSelectionAction(action);
        }

        /// <summary>The Refresh verb, on a node or on a list view's selection.</summary>
        internal void Refresh(object owner)
        {
            ScopeNode node = owner as ScopeNode;
            if (node != null)
                node.DoRefresh();
            else
                ((View)owner).DoRefresh();
        }

        /// <summary>The Properties verb: the pages the node adds (none means no sheet).</summary>
        internal PropertyPageCollection GetPropertyPages(ScopeNode node)
        {
            PropertyPageCollection pages = new PropertyPageCollection();
            node.DoAddPropertyPages(pages);
            return pages;
        }

        /// <summary>Runs the console window for a snap-in until it is closed.</summary>
        internal static void Run(SnapIn snapIn)
        {
            ConsoleWindow window = new ConsoleWindow(new ConsoleHost(snapIn));
            Application.Run(window);
        }
    }
}
