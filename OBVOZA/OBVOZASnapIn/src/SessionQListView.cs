/*
 * Hosts a QListViewer control in an MMC form view and keeps it filled with the server's quick
 * session list. Initialization binds to the parent node's server, wires hover and click handlers,
 * fills the list once and starts a background thread that refreshes every five seconds. Hiding
 * stops that thread, while showing refreshes at once and restarts it. A mutex keeps UI-thread and
 * ticker-thread refreshes from running together.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Microsoft.ManagementConsole;

namespace OBVOZA
{
 public class SessionQListView : FormView
 {
  private Boolean             initialized = false;
  public FVServerNode         parent;
  public FVServer             server;

  private Thread              tickerThread;
  private ThreadStart         ts;

  private Mutex               mtxView;
  private QListViewer         qlViewer;

  public SessionQListView()
  {
   mtxView = new Mutex(false);
  }

  public Boolean Visible = true;
  
  private void InitParent()
  {
   // Returns early once bound, so repeated calls keep the first parent and server.
   if (parent != null) return;
   parent = (FVServerNode) this.ViewDescriptionTag;
   if (parent != null)
    {
    server  = parent.server;
    parent.activeQListView = this;
    }
  }

  protected override void OnInitialize(AsyncStatus status)
  {
   InitParent();

   // get reference to qlViewer control
   qlViewer = this.Control as QListViewer;
   // Without the control nothing below can work, so initialization stops after reporting it and no
   // refresh or ticker is started.
   if (qlViewer == null)
    {
     MessageBox.Show("Error=No QListViewer available as Control","Error Retrieving Quick Session Info!");
     return;
    }
   qlViewer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
   // Fills the hosting parent at first; the anchors then keep it sized with that parent.
   qlViewer.Size = qlViewer.Parent.Size;
   qlViewer.sessionClicked += new EventHandler(qlViewer_sessionClicked);
   qlViewer.sessionHovered += new EventHandler(qlViewer_sessionHovered);

   qlViewer.Initialize(this);

   base.OnInitialize(status);

   Refresh();
   StartTicker();
  }

  private void qlViewer_sessionHovered(object sender, EventArgs e)
  {
   // Only a session item as sender gets details fetched and a detailed tip shown; any other sender
   // is ignored.
   QVSession qs = sender as QVSession;
   if (qs != null)
    {
    // get more info about the Session
    FVSession S = server.GetSessionInfo(qs.sessionID);
    qs.info = S;
    // display detailed tip if required
    qlViewer.DisplayToolTip(qs,true);
    }
  }

  private void qlViewer_sessionClicked(object sender, EventArgs e)
  {
   QVSession qs = sender as QVSession;
   if (qs == null) return;
   // Sessions with status 0 or 1 open no dialog; only higher values show the session display.
   if (qs.status <= 1) return;
   // invoke MMC display dialog
   server.DisplaySession(SnapIn.Console, qs.sessionID.ToString());
  }
  
  public void Refresh()
  {
   // An abandoned mutex still passes ownership to this thread, so the exception is swallowed and
   // the refresh goes ahead.
   try { mtxView.WaitOne(); }
   catch (AbandonedMutexException) { }
   try
    {
     if (!server.RefreshQList())
      {
       MessageBox.Show("Error="+server.ExceptionInfo,"Error Retrieving Quick Session Info!");
       // Empties the displayed statuses and halts periodic refresh, so a failing server is not
       // polled and reported again every five seconds.
       qlViewer.SessionsStatus = "";
       StopTicker();
       return;
      }
     qlViewer.SessionsStatus = server.QList;
    }
   finally
    {
     mtxView.ReleaseMutex();
    }
  }

  private void StartTicker()
  {
   ts = new ThreadStart(Ticker);
   tickerThread = new Thread(ts);
   tickerThread.Start();
  }

  protected override void OnHide()
  {
   Visible = false;
   StopTicker();
   base.OnHide();
  }

  private void StopTicker()
  {
   if (tickerThread != null)
    { tickerThread.Abort(); 
      tickerThread = null; }
  }

  protected override void OnShow()
  {
   Visible = true;
   Refresh();
   if (tickerThread == null) StartTicker(); 
   base.OnShow();
  }

  private void Ticker()
  {
   while (true)
    {
    Thread.Sleep(5000);
    // StopTicker nulls this field, so a loop waking after the view is hidden exits without
    // refreshing.
    if (tickerThread == null) return;
    Refresh();
    }
  }
 }
}
