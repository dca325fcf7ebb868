/*
 * Shows the stored licence key, if there is one, in a fixed dialog. On OK it writes the trimmed
 * entry to the key file and calls MapValidation.Initialize to check it. Only a successful check
 * sets DialogResult to OK and closes the dialog; a blank entry or a failed check shows a message
 * and leaves it open. With StartUp set, every other way of closing turns into Abort.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Quest.Toad.Map;
using Quest.Toad.Util;
using Quest.Toad.Settings;

namespace Quest.Toad.Gui.Dialogs
{
    /// <summary>
    /// Asks for the licence key, stores it and has it validated.
    /// </summary>
    public sealed class LicenseForm : Form
    {
        private readonly TextBox key = new TextBox();

        public LicenseForm()
        {
            // The OK button has no DialogResult, so clicking it doesn't close the form; OkClick
            // decides.
            Button ok = new Button { Text = Global.GetString(typeof(LicenseForm), "OK") };
            // Cancel closes the form by its DialogResult, which OnFormClosing may turn into Abort.
            Button cancel = new Button { Text = Global.GetString(typeof(LicenseForm), "Cancel"), DialogResult = DialogResult.Cancel };
            Text = Global.GetString(typeof(LicenseForm), "License Key");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(360, 80);
            key.SetBounds(12, 12, 336, 20);
            ok.SetBounds(192, 44, 75, 24);
            cancel.SetBounds(273, 44, 75, 24);
            ok.Click += OkClick;
            Controls.AddRange(new Control[] { key, ok, cancel });
            // Enter clicks OK and Escape clicks Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            // Prefills the box with the key already stored, so an accepted key can be seen and
            // edited.
            if (File.Exists(ToadSettings.LicenseKeyFile))
            {
                key.Text = File.ReadAllText(ToadSettings.LicenseKeyFile);
            }
        }

        /// <summary>
        /// At start-up, closing without a valid key ends the program (Abort).
        /// </summary>
        public bool StartUp { get; set; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // This covers Cancel, Escape and the title-bar close alike, since none of them sets
            // OK.
            if (StartUp && DialogResult != DialogResult.OK)
            {
                DialogResult = DialogResult.Abort;
            }

            base.OnFormClosing(e);
        }

        private void OkClick(object sender, EventArgs e)
        {
            // A key made only of whitespace counts as empty.
            if (key.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, Global.GetString(typeof(LicenseForm), "Please enter a license key."), Global.ApplicationTitle);
                return;
            }

            // WriteAllText doesn't create folders, so the data folder is made first.
            Directory.CreateDirectory(Global.ApplicationDataDirectory);
            // The key is written before the check, so the file holds the entered key whether or
            // not it passes.
            File.WriteAllText(ToadSettings.LicenseKeyFile, key.Text.Trim());
            if (MapValidation.Initialize())
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(this, Global.GetString(typeof(LicenseForm), "The license key is not valid."), Global.ApplicationTitle);
            }
        }
    }
}
