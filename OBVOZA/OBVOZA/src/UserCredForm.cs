/*
 * A fixed-size dialog that takes a user name and password for one server and gives them to that
 * server object when OK is pressed. Cancel closes it without passing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBVOZA
{
   /// <summary>
   /// Asks for the user and password the service's admin port wants (HTTP 401) and hands them to
   /// the server object.
   /// </summary>
   public class UserCredForm : Form
   {
      FVTermServer server;
      TextBox txtUser;
      TextBox txtPW;

      public UserCredForm(FVTermServer server)
      {
         this.server = server;
         Text = "Privitec Viewer Service Credentials - " + server.IPAddress;
         FormBorderStyle = FormBorderStyle.FixedDialog;
         StartPosition = FormStartPosition.CenterScreen;
         MinimizeBox = MaximizeBox = false;
         ClientSize = new Size(300, 110);
         Controls.Add(new Label { Text = "User:", Location = new Point(10, 14), AutoSize = true });
         Controls.Add(new Label { Text = "Password:", Location = new Point(10, 44), AutoSize = true });
         txtUser = new TextBox { Location = new Point(90, 10), Width = 200 };
         txtPW = new TextBox { Location = new Point(90, 40), Width = 200, UseSystemPasswordChar = true };
         Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 75) };
         Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 75) };
         // The credentials are handed over in the Click handler, before the form closes with
         // DialogResult.OK. Enter reaches this too, because AcceptButton is ok. Cancel or Escape
         // closes the form without calling SetUserCredentials.
         ok.Click += delegate { this.server.SetUserCredentials(txtUser.Text, txtPW.Text); };
         Controls.AddRange(new Control[] { txtUser, txtPW, ok, cancel });
         AcceptButton = ok;
         CancelButton = cancel;
      }
   }
}
