/*
 * A small dialog that edits the stored active script. The text box is loaded from the registry
 * value when the form is built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FVTaskBar
{
    /// <summary>
    /// Settings of the simulated host: the active script it compiles. Save stores the script in
    /// Registry.SimHostActiveScript; Compile stores it and asks SimControl to send the compile
    /// command through compileRequested.
    /// </summary>
    public class SimHostSettings : Form
    {
        public event EventHandler compileRequested;

        private TextBox txtScript;

        public SimHostSettings()
        {
            Text = "Privitec Simulated Host Settings";
            ClientSize = new Size(480, 70);
            Label lbl = new Label();
            lbl.Text = "Active Script:";
            lbl.SetBounds(8, 10, 90, 20);
            txtScript = new TextBox();
            txtScript.SetBounds(100, 8, 372, 20);
            // The stored value is read once, here, so reopening the form shows the last saved
            // script.
            txtScript.Text = Registry.SimHostActiveScript;
            Button btnSave = new Button();
            btnSave.Text = "Save";
            btnSave.SetBounds(236, 38, 75, 24);
            btnSave.Click += new EventHandler(btnSave_Click);
            Button btnCompile = new Button();
            btnCompile.Text = "Compile";
            btnCompile.SetBounds(316, 38, 75, 24);
            btnCompile.Click += new EventHandler(btnCompile_Click);
            Button btnClose = new Button();
            btnClose.Text = "Close";
            btnClose.SetBounds(396, 38, 75, 24);
            // Close only sets the dialog result; with CancelButton set, Escape closes the form the
            // same way and nothing is saved.
            btnClose.DialogResult = DialogResult.Cancel;
            CancelButton = btnClose;
            Controls.AddRange(new Control[] { lbl, txtScript, btnSave, btnCompile, btnClose });
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Registry.SimHostActiveScript = txtScript.Text;
        }

        private void btnCompile_Click(object sender, EventArgs e)
        {
            // Saving first means the registry holds the text currently shown before any subscriber
            // is asked to compile.
            btnSave_Click(sender, e);
            // With no subscriber attached, Compile only saves.
            if (compileRequested != null)
                compileRequested(this, e);
        }
    }
}
