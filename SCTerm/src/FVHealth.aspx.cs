/*
 * Reports host session availability as one status label: it reads the available session count from
 * a new host connection, then picks the text, and the hold flag overrides whatever count was read.
 */
using System;
using System.Web.UI.WebControls;
using System.Security.Principal;
using System.Web.SessionState;

public partial class FVHealth : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.WebControls.Label lblStatus;

    protected void Page_Load(object sender, EventArgs e)
    {
        // -1 marks an unreadable count; if the read throws, it stays -1 and the label shows
        // OFFLINE.
        int availableSessions = -1;

        ValvoRa.HostConnection fvServer = new ValvoRa.HostConnection();

        try
        {
            availableSessions = fvServer.availableSessions;
        }
        catch (Exception)
        {
            // eat it for now
        }

        if (ValvoRa.HostConnection.serverOnHold)
        {
            lblStatus.Text = "ON HOLD";
        }
        else
        {
            if (availableSessions > 0)
            {
                lblStatus.Text = String.Format("ACTIVE - {0} Sessions Available", availableSessions);
            }
            else if (availableSessions == -1)
            {
                lblStatus.Text = "OFFLINE";
            }
            else
            {
                // Reached for zero and for any negative count other than -1.
                lblStatus.Text = "ALL SESSIONS IN USE";
            }
        }
    }
}
