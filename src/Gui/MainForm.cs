/*
 * Opens each file as a read-only text tab, both from the command line when the form loads and from
 * other instances over two named-pipe channels whose names carry the app code. The constructor
 * registers the form in Global.MainForm, forces its window handle and starts listening, so
 * BeginInvoke works even while the window is kept hidden in pre-start mode. Channel data arrives
 * on background threads and is marshalled to the UI thread; the pre-start channel also ends
 * pre-start mode and shows the window. As a notification subscriber it reports exceptions only
 * while visible.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Quest.Toad.Util;
using Quest.Toad.Notification;
using Quest.Toad.Util.InterprocessDataCopy;

namespace Quest.Toad.Gui
{
    /// <summary>
    /// The main window: a tab for each file opened, from the command line or from another instance.
    /// </summary>
    public sealed class MainForm : Form, INotificationSubscriber
    {
        /// <summary>
        /// Appending the app code gives this program its own pipe names.
        /// </summary>
        private static readonly string commandLineChannel = "ToadStudioCommandLine" + Global.MutexAppCode;
        private static readonly string preStartChannel = "ToadStudioPreStart" + Global.MutexAppCode;

        private readonly TabControl documents = new TabControl();
        private readonly InterprocessDataCopy channels = new InterprocessDataCopy();

        public MainForm()
        {
            // Set first, so Global.BeginInvoke and ExceptionSink find this form.
            Global.MainForm = this;
            Text = Global.ApplicationTitle;
            Size = new System.Drawing.Size(800, 600);
            StartPosition = FormStartPosition.CenterScreen;
            documents.Dock = DockStyle.Fill;
            Controls.Add(documents);

            // The handle exists before the window shows, so files can arrive in pre-start mode.
            CreateHandle();
            // Adding a name twice throws, because the channel collection is a dictionary.
            channels.Channels.Add(commandLineChannel);
            channels.Channels.Add(preStartChannel);
            channels.DataReceived += ChannelDataReceived;
            channels.Listen();
        }

        public void Exception(object sender, Exception exception)
        {
            // While hidden, nothing is shown here; ExceptionSink shows the message box instead.
            if (Visible)
            {
                // Notifications can come from any thread, so the message box is posted to the UI
                // thread.
                BeginInvoke(new Action(() => MessageBox.Show(this, exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }
        }

        /// <summary>
        /// Stays hidden in pre-start mode.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // While PreStart is set, Show does nothing and the window stays hidden.
            base.SetVisibleCore(value && !Global.PreStart);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            OpenFiles(Global.CommandLineArguments.Files);
        }

        private void ChannelDataReceived(string channel, string[] data)
        {
            // DataReceived is raised on a listener thread, and controls may only be touched on the
            // UI thread.
            BeginInvoke(new Action(() =>
            {
                if (channel == preStartChannel)
                {
                    // PreStart must be cleared before Show, or SetVisibleCore would keep the
                    // window hidden.
                    Global.PreStart = false;
                    Show();
                }

                OpenFiles(data);
                // Brings the window forward once the new tabs are open.
                Activate();
            }));
        }

        private void OpenFiles(IEnumerable<string> files)
        {
            foreach (string file in files)
            {
                try
                {
                    // The tab shows only the file name, so two files with the same name in
                    // different folders get the same title.
                    TabPage page = new TabPage(Path.GetFileName(file));
                    page.Controls.Add(new TextBox
                    {
                        Text = File.ReadAllText(file),
                        Multiline = true,
                        ReadOnly = true,
                        ScrollBars = ScrollBars.Both,
                        Dock = DockStyle.Fill
                    });
                    documents.TabPages.Add(page);
                    documents.SelectedTab = page;
                }
                catch (IOException ex)
                {
                    NotificationManager.Exception(this, ex);
                }
            }
        }
    }
}
