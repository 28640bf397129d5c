/*
 * Reuses the session list view for search results: the inherited refresh pulls its rows from the
 * server's search refresh and search-session dictionary, and the view registers as the parent's
 * search view. A search parameters form opens on initialize and show and closes on hide.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace OBVOZA
{
 public class SessionSearchView : SessionListView
 {
  public String     searchArg;
  public String     searchType;

  protected override Dictionary<int,FVSession> sessions
  {
   get { return server.searchSessions; }
  }

  private SearchParms searchParmsForm = null;

  // callback from form when closed
  public void SearchParmsFormClosing()
  {
   // Clearing the reference lets the next DisplaySearchForm build a new form instead of focusing a
   // closed one.
   searchParmsForm = null;
  }

  public Boolean DisplaySearchForm()
  {
   // Keeps one form per view by bringing an open one forward rather than creating another.
   if (searchParmsForm != null)
    {
     searchParmsForm.BringToFront();
     searchParmsForm.Focus();
     return true;
    }

   searchParmsForm = new SearchParms(this,server,searchArg,searchType);

   this.SnapIn.Console.Show(searchParmsForm);

   return true;
  }

  public void DoSearch()
  {
   // Until both arguments are set, nothing is queried or redrawn.
   if (searchArg != null && searchType != null)
    {
     server.SessionSearch(searchArg,searchType);
     Refresh();
    }
  }

  public SessionSearchView() : base()
  {
  }
  protected override void OnInitialize(AsyncStatus status)
  {
   base.OnInitialize(status);

   DisplaySearchForm();
  }

  protected override void SetParentActiveView()
  {
   parent.activeSListView = this;
  }

  protected override Boolean RefreshServerSessions()
  {
   return server.RefreshSearch();
  }

  protected override void OnHide()
  {
   // Closes the form so it does not stay open while the view is hidden; OnShow opens it again.
   if (searchParmsForm != null)
    searchParmsForm.Close();
   base.OnHide();
  }

  /// <summary> OnShow is called when a user selects your node or your view is exposed again. </summary>
  protected override void OnShow()
  {
   DisplaySearchForm();
   base.OnShow();
  }
 }
}
