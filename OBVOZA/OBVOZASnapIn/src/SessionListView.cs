using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace OBVOZA
{
 /// <summary>
 /// Result view listing a server's sessions, one row per session keyed by its numeric ID, kept
 /// current by a background ticker that calls Sync every RefreshSeconds.
 /// </summary>
 public class SessionListView : MmcListView
 {
  public FVServerNode parent;
  public FVServer    server;
  public bool        Visible = true;
  private String     activeTargets;
  private Thread     tickerThread;
  private ThreadStart ts;

  /// <summary>
  /// Guards ResultNodes between the full rebuild in Refresh and the in-place update in Sync, which
  /// runs on the ticker thread.
  /// </summary>
  private Mutex      mtxView;
  private Mutex      running;
  private int        lastServerTicks = 0;
  
  /// <summary>
  /// Subclasses override this to show a different session collection while reusing the same columns
  /// and refresh logic.
  /// </summary>
  protected virtual Dictionary<int,FVSession> sessions
  {
   get { return server.sessions; }
  }

  public SessionListView()
  {
   mtxView = new Mutex(false);
  }

  protected virtual void SetParentActiveView()
  {
   parent.activeListView = this;
  }

  /// <summary> Initialize is called when a view is bound to a console tree node
  ///    or when your node requests that a new child result view be shown. </summary>
  protected override void OnInitialize(AsyncStatus status)
  {
   base.OnInitialize(status);

   // Get the parent node for this view and cache the server
   parent = (FVServerNode) this.ViewDescriptionTag;
   if (parent != null)
    server  = parent.server;

   SetParentActiveView();
     
   // Column order here must match the SubItemDisplayNames order in Refresh and the indexes 0 to 12
   // used by Sync.
   Columns[0].Title = "ID";
   Columns[0].SetWidth(30);
   Columns.Add(new MmcListViewColumn("Pool"     ,35));
   Columns.Add(new MmcListViewColumn("HostAddr" ,80));
   Columns.Add(new MmcListViewColumn("Type"     ,60));
   Columns.Add(new MmcListViewColumn("LU"       ,70));
   Columns.Add(new MmcListViewColumn("LUStatus" ,70));
   Columns.Add(new MmcListViewColumn("LUOwner"  ,80));
   Columns.Add(new MmcListViewColumn("ConnCount",70));
   Columns.Add(new MmcListViewColumn("ScnCount" ,70));
   Columns.Add(new MmcListViewColumn("RecvCount",70));
   Columns.Add(new MmcListViewColumn("ApiIdle"  ,70));
   Columns.Add(new MmcListViewColumn("HostIdle" ,70));
   Columns.Add(new MmcListViewColumn("Errors"   ,70));
   Columns.Add(new MmcListViewColumn("Warnings" ,70));
   Mode = MmcListViewMode.Report;
   SelectionData.EnabledStandardVerbs = StandardVerbs.Refresh;

   Refresh();
   StartTicker();
  }

  private void StartTicker()
  {
   ts = new ThreadStart(Ticker);
   tickerThread = new Thread(ts);
   tickerThread.Start();
  }

  /// <summary> OnSelectionChanged is called when the user selects items in your
  ///    result view.  The SelectionData object should be populated with verbs
  ///    that you would like to support on the selected items.  Details view
  ///    build on top of this mechanism and can be used to provide details
  ///    of the selected items as well as property editing. </summary>
  protected override void OnSelectionChanged(SyncStatus status)
  {
   if (SelectedNodes.Count == 0)
    {
     SelectionData.Clear();
     return;
    }

   // Cached as a comma-separated ID list because OnSelectionAction passes it straight to the
   // server commands.
   activeTargets = GetSelectedSessions();

   SelectionData.Update(activeTargets, (SelectedNodes.Count > 1), null, null);
   SelectionData.ActionsPaneItems.Clear();
   SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Start Selected", "Starts List of Selected Sessions."));
   SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("View Selected" , "Views details for the selected sessions."));
   SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Open Selected" , "Starts and Views Selected Session(s)."));
   SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Stop Selected" , "Stops List of Selected Sessions."));
   SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Restart Selected" , "Restarts List of Selected Sessions."));
  }

  /// <summary>
  /// Joins the display names (session IDs) of the selected rows, for example rows 3 and 7 give
  /// "3,7"; an empty selection gives an empty string.
  /// </summary>
  private String GetSelectedSessions()
  {
   StringBuilder sb = new StringBuilder();
   Boolean       delim = false;
   // enumerate through selection list               
   foreach (ResultNode node in SelectedNodes)
    {
    if (delim) sb.Append(","); else delim = true;
    sb.Append(node.DisplayName);
    }

   return sb.ToString();
  }
    
  /// <summary> OnSelectionAction is where you should handle the execution of
  ///    an action on your selected items.  The Action object or its properties
  ///    can help you infer which action was selected and how it should be handled. </summary>
  protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
  {
   try
    {
     switch (action.DisplayName)
      {
      case "Start Selected":
       server.SessionCommand("start",activeTargets);
       break;
      case "View Selected" : 
       server.DisplaySession(this.SnapIn.Console, activeTargets);
       break;
      case "Open Selected" :
       // Open is start followed by display, so the session is running before its viewer is
       // requested.
       server.SessionCommand("start",activeTargets);
       server.DisplaySession(this.SnapIn.Console, activeTargets);
       break;
      case "Stop Selected" :
       server.SessionCommand("stop",activeTargets);
       break;
      case "Restart Selected" :
       server.SessionCommand("restart",activeTargets);
       break;
      }
     // Rebuilds the list so status changes from the command show up without waiting for the
     // ticker.
     Refresh();
    }
   catch (SystemException e)
    {
     MessageBox.Show("Exception during execution of " + action.DisplayName + ": " + e.ToString());
    }
  }
    
  /// <summary> OnListViewAction is where you can listen for commands that target
  ///    the view itself instead of the selected items in the view. </summary>
  protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
  {
   base.OnAction(action, status);
  }
    
  /// <summary> OnListRefresh is called in response to a user pressing F5/Action->Refresh
  ///    in your view and can be used to refresh the data displayed in the rows and columns.  MMC
  ///    automatically refreshes the selection afterward. </summary>
  protected override void OnRefresh(AsyncStatus status)
  {
   base.OnRefresh(status);
   Refresh();
  }

  /// <summary>
  /// Overridden by the search view to refresh search results instead of the full session list.
  /// </summary>
  protected virtual Boolean RefreshServerSessions()
  {
   return server.Refresh();
  }

  // Refresh
  public void Refresh()
  {
   try { mtxView.WaitOne(); }
   catch (AbandonedMutexException) { }
   try
    {
     SelectionData.BeginUpdates();
     // Rows are cleared before the server refresh, so a failed refresh leaves the list empty
     // rather than stale.
     ResultNodes.Clear();

     // Returning here still runs the finally block, so EndUpdates and ReleaseMutex are never
     // skipped.
     if (!RefreshServerSessions()) return;

     foreach (FVSession S in sessions.Values)
      {
       ResultNode node = new ResultNode();
       SetNodeIcon(node,S.LUStatus);
       // DisplayName holds the session ID; Sync parses it back with Int32.Parse, so it must stay
       // numeric.
       node.DisplayName = S.IdentifierRoot;
       node.SubItemDisplayNames.Add(S.PoolName);
       node.SubItemDisplayNames.Add(S.HostAddr);
       node.SubItemDisplayNames.Add(S.Protocol);
       node.SubItemDisplayNames.Add(S.LUName);   
       node.SubItemDisplayNames.Add(S.LUStatus);
       node.SubItemDisplayNames.Add(S.LUOwnerShip);
       node.SubItemDisplayNames.Add(S.LUConnectCount.ToString());
       node.SubItemDisplayNames.Add(S.LUTransitionCount.ToString());
       node.SubItemDisplayNames.Add(S.UpdateCount.ToString());
       node.SubItemDisplayNames.Add(S.ConnectIdleSeconds.ToString());
       node.SubItemDisplayNames.Add(S.HostIdleSeconds.ToString());
       node.SubItemDisplayNames.Add(S.HostHardErrorCount.ToString());
       node.SubItemDisplayNames.Add(S.HostSoftErrorCount.ToString());
       ResultNodes.Add(node);
      }
    }
   finally
    {
     SelectionData.EndUpdates();
     mtxView.ReleaseMutex();
    }
  }

  /// <summary>
  /// Picks image 2 for Stopped, 4 for Error and 3 for any other status; the index is only assigned
  /// when it changes.
  /// </summary>
  private void SetNodeIcon(ResultNode node, String LUStatus)
  {
   int exp;

   switch (LUStatus)
    {
    case "Stopped" : exp = 2; break;
    case "Error"   : exp = 4; break;
    default        : exp = 3; break;
    }
   if (node.ImageIndex != exp) node.ImageIndex = exp;
  }

  /// <summary>
  /// Incremental update used by the ticker: rows the server reports as changed are rewritten, and
  /// the rest only have their idle counters advanced.
  /// </summary>
  public void Sync()
  {
   // No server status means there is nothing to sync against, so the ticker is stopped instead of
   // polling.
   if (server.status == null)
    { StopTicker(); return; }

   int elapsedms;
   // On the first pass there is no previous tick count, so one refresh interval is assumed; for
   // example RefreshSeconds 5 gives 5000 ms.
   if (lastServerTicks == 0)
    elapsedms = server.RefreshSeconds*1000;
   else
    elapsedms = server.status.ServerTicks - lastServerTicks;
   // Recorded before server.Sync so the next pass measures from this tick even if the sync fails.
   lastServerTicks = server.status.ServerTicks;
   if (!server.Sync())
    { StopTicker(); return; }

   try { mtxView.WaitOne(); }
   catch (AbandonedMutexException) { }
   try
    {
     SelectionData.BeginUpdates();

     foreach (ResultNode node in ResultNodes)
      {
      // Throws for a non-numeric display name; the catch below swallows it, which ends the pass
      // for the remaining rows.
      int SID = Int32.Parse(node.DisplayName);
      if (server.synchedSessions.ContainsKey(SID))
       {
       FVSession S = server.synchedSessions[SID];
       SetNodeIcon(node,S.LUStatus);
       UpdateCell(node,0,S.PoolName);
       UpdateCell(node,1,S.HostAddr);
       UpdateCell(node,2,S.Protocol);
       UpdateCell(node,3,S.LUName);
       UpdateCell(node,4,S.LUStatus);
       UpdateCell(node,5,S.LUOwnerShip);
       UpdateCell(node,6,S.LUConnectCount.ToString());
       UpdateCell(node,7,S.LUTransitionCount.ToString());
       UpdateCell(node,8,S.UpdateCount.ToString());
       UpdateCell(node,9,S.ConnectIdleSeconds.ToString());
       UpdateCell(node,10,S.HostIdleSeconds.ToString());
       UpdateCell(node,11,S.HostHardErrorCount.ToString());
       UpdateCell(node,12,S.HostSoftErrorCount.ToString());
       }
      else
       {
       // Unchanged sessions have not been idle-reset, so the elapsed time is added to the shown
       // seconds; for example 12 s plus 5000 ms shows 17.
       int idle = Int32.Parse(node.SubItemDisplayNames[9]);
       idle *= 1000;
       idle += elapsedms;
       node.SubItemDisplayNames[9] = (idle/1000).ToString();
       idle = Int32.Parse(node.SubItemDisplayNames[10]);
       idle *= 1000;
       idle += elapsedms;
       node.SubItemDisplayNames[10] = (idle/1000).ToString();
       }
      }
    }
   catch (SystemException) { }
   finally
    {
     SelectionData.EndUpdates();
     mtxView.ReleaseMutex();
    }
  }

  /// <summary>
  /// Writes a cell only when its text differs, avoiding needless redraws of unchanged cells.
  /// </summary>
  private void UpdateCell(ResultNode node, int index, String value)
  {
   if (node.SubItemDisplayNames[index] != value)
    node.SubItemDisplayNames[index] = value;
  }

  /// <summary> OnHide is called when a user selects another node and your view is
  ///    about to be obscured.  This is another place to check any outstanding
  ///    UI activity. </summary>
  protected override void OnHide()
  {
   // Stops polling while the view is obscured; OnShow restarts it.
   Visible = false;
   StopTicker();
   base.OnHide();
  }

  /// <summary>
  /// Nulling the field also tells the Ticker loop to return after its current sleep.
  /// </summary>
  private void StopTicker()
  {
   if (tickerThread != null)
    { tickerThread.Abort(); 
      tickerThread = null; }
  }

  /// <summary> OnShow is called when a user selects your node or your view is exposed again. </summary>
  protected override void OnShow()
  {
   Visible = true;
   if (tickerThread == null) StartTicker(); 
   base.OnShow();
  }

  /// <summary>
  /// Sleeps first, so the first Sync comes one interval after the initial Refresh, and exits once
  /// StopTicker has cleared tickerThread.
  /// </summary>
  private void Ticker()
  {
   while (true)
    {
    Thread.Sleep(server.RefreshSeconds*1000);
    if (tickerThread == null) return;
    Sync();
    }
  }
 }
}
