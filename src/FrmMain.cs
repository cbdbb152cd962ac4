/*
 * Drives a command run from a window that shows progress and a filtered log, and lets the user
 * abort, change log detail or copy the log. The constructor loads Commands.txt into a Commands
 * object that is given this form as its controller. OnLoad starts device polling and the command
 * thread. Controller calls can arrive from other threads, so each one re-enters itself on the UI
 * thread through a cached delegate before touching controls. SignalDone ends the run, and after it
 * the Abort button closes the form. Log lines are fetched in steps into a cache, and the list
 * shows them newest first.
 */
namespace OSLoader
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public class FrmMain : Form, IController
    {
        /// <summary>
        /// Log items already fetched at the current VerbosityLevel; its Count is the start position
        /// for the next fetch, so it is cleared whenever the level changes.
        /// </summary>
        private readonly List<Log.Item> m_aclsLogCache;
        private readonly Commands m_clsCommands;
        private readonly ActiveSyncTarget m_clsActiveSyncTarget;
        /// <summary>
        /// Delegates bound to this form's methods, so Invoke can run the same method again on the
        /// UI thread and OnClosing can detach the handlers that OnLoad attached.
        /// </summary>
        private readonly GenericPopupHandler m_fncGenericPopupHandler;
        private readonly PopupMessageHandler m_fncPopupMessageHandler;
        private readonly ProgressHandler m_fncSetOverallProgressHandler;
        private readonly ProgressHandler m_fncSetCommandProgressHandler;
        private readonly SetTitleHandler m_fncSetTitleHandler;
        private readonly ActiveSyncTarget.ActiveSyncHandler m_fncActiveSyncConnectHandler;
        private readonly ActiveSyncTarget.ActiveSyncHandler m_fncActiveSyncDisconnectHandler;
        private readonly Action<object> m_fncActiveSyncStateChangedHandler;
        private readonly Action m_fncSignalDoneHandler;
        private readonly Action m_fncUpdateLogHandler;
        /// <summary>
        /// Set by RequestAbort and read by IsAbortRequested; SignalDone also reads it to decide
        /// whether to show the recovery panel.
        /// </summary>
        private bool m_bIsAbortRequested;
        /// <summary>
        /// Set by SignalDone; once true, the Abort button closes the form instead of stopping the
        /// run.
        /// </summary>
        private bool m_bIsProcessingDone;
        #region Design Events
        private IContainer components;
        private Panel panel1;
        private Button m_btnAbort;
        private ProgressBar m_ctlOverallProgress;
        private ListBox m_ctlLogViewer;
        private ProgressBar m_ctlCommandProgress;
        private Panel panel2;
        private CheckBox m_btnVerbosity;
        private Button m_btnCopyLogText;
        private Panel m_ctlFailureRecoveryInfoPanel;
        private Label label1;
        private LinkLabel m_lblBackupPath;
        private Label label2;
        private Panel panel3;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_btnAbort = new System.Windows.Forms.Button();
            this.m_ctlCommandProgress = new System.Windows.Forms.ProgressBar();
            this.m_ctlOverallProgress = new System.Windows.Forms.ProgressBar();
            this.m_ctlLogViewer = new System.Windows.Forms.ListBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_btnVerbosity = new System.Windows.Forms.CheckBox();
            this.m_btnCopyLogText = new System.Windows.Forms.Button();
            this.m_ctlFailureRecoveryInfoPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_lblBackupPath = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.m_ctlFailureRecoveryInfoPanel.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_btnAbort);
            this.panel1.Controls.Add(this.m_ctlCommandProgress);
            this.panel1.Controls.Add(this.m_ctlOverallProgress);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 221);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(3);
            this.panel1.Size = new System.Drawing.Size(584, 41);
            this.panel1.TabIndex = 3;
            // 
            // m_btnAbort
            // 
            this.m_btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnAbort.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnAbort.Location = new System.Drawing.Point(503, 9);
            this.m_btnAbort.Name = "m_btnAbort";
            this.m_btnAbort.Size = new System.Drawing.Size(75, 23);
            this.m_btnAbort.TabIndex = 2;
            this.m_btnAbort.Text = "Abort";
            this.m_btnAbort.UseVisualStyleBackColor = true;
            // 
            // m_ctlCommandProgress
            // 
            this.m_ctlCommandProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ctlCommandProgress.Location = new System.Drawing.Point(7, 14);
            this.m_ctlCommandProgress.Name = "m_ctlCommandProgress";
            this.m_ctlCommandProgress.Size = new System.Drawing.Size(484, 12);
            this.m_ctlCommandProgress.TabIndex = 1;
            this.m_ctlCommandProgress.Visible = false;
            // 
            // m_ctlOverallProgress
            // 
            this.m_ctlOverallProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ctlOverallProgress.Location = new System.Drawing.Point(6, 9);
            this.m_ctlOverallProgress.Name = "m_ctlOverallProgress";
            this.m_ctlOverallProgress.Size = new System.Drawing.Size(486, 23);
            this.m_ctlOverallProgress.TabIndex = 0;
            // 
            // m_ctlLogViewer
            // 
            this.m_ctlLogViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ctlLogViewer.FormattingEnabled = true;
            this.m_ctlLogViewer.Location = new System.Drawing.Point(3, 6);
            this.m_ctlLogViewer.Name = "m_ctlLogViewer";
            this.m_ctlLogViewer.ScrollAlwaysVisible = true;
            this.m_ctlLogViewer.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.m_ctlLogViewer.Size = new System.Drawing.Size(491, 173);
            this.m_ctlLogViewer.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.m_btnVerbosity);
            this.panel2.Controls.Add(this.m_btnCopyLogText);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(497, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(87, 182);
            this.panel2.TabIndex = 1;
            // 
            // m_btnVerbosity
            // 
            this.m_btnVerbosity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnVerbosity.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_btnVerbosity.Location = new System.Drawing.Point(6, 6);
            this.m_btnVerbosity.Name = "m_btnVerbosity";
            this.m_btnVerbosity.Size = new System.Drawing.Size(75, 46);
            this.m_btnVerbosity.TabIndex = 0;
            this.m_btnVerbosity.Text = "More Verbose";
            this.m_btnVerbosity.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_btnVerbosity.UseVisualStyleBackColor = true;
            // 
            // m_btnCopyLogText
            // 
            this.m_btnCopyLogText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCopyLogText.Location = new System.Drawing.Point(6, 58);
            this.m_btnCopyLogText.Name = "m_btnCopyLogText";
            this.m_btnCopyLogText.Size = new System.Drawing.Size(75, 46);
            this.m_btnCopyLogText.TabIndex = 1;
            this.m_btnCopyLogText.Text = "Copy to Clipboard";
            this.m_btnCopyLogText.UseVisualStyleBackColor = true;
            // 
            // m_ctlFailureRecoveryInfoPanel
            // 
            this.m_ctlFailureRecoveryInfoPanel.AutoSize = true;
            this.m_ctlFailureRecoveryInfoPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_ctlFailureRecoveryInfoPanel.Controls.Add(this.label1);
            this.m_ctlFailureRecoveryInfoPanel.Controls.Add(this.m_lblBackupPath);
            this.m_ctlFailureRecoveryInfoPanel.Controls.Add(this.label2);
            this.m_ctlFailureRecoveryInfoPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_ctlFailureRecoveryInfoPanel.Location = new System.Drawing.Point(0, 182);
            this.m_ctlFailureRecoveryInfoPanel.Name = "m_ctlFailureRecoveryInfoPanel";
            this.m_ctlFailureRecoveryInfoPanel.Size = new System.Drawing.Size(584, 39);
            this.m_ctlFailureRecoveryInfoPanel.TabIndex = 2;
            this.m_ctlFailureRecoveryInfoPanel.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(218, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Backup and Temporary files will be saved to:";
            // 
            // m_lblBackupPath
            // 
            this.m_lblBackupPath.AutoSize = true;
            this.m_lblBackupPath.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_lblBackupPath.Location = new System.Drawing.Point(0, 13);
            this.m_lblBackupPath.Name = "m_lblBackupPath";
            this.m_lblBackupPath.Size = new System.Drawing.Size(75, 13);
            this.m_lblBackupPath.TabIndex = 1;
            this.m_lblBackupPath.TabStop = true;
            this.m_lblBackupPath.Text = "[BACKUPDIR]";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label2.Location = new System.Drawing.Point(0, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(193, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "(Click link to open in Windows Explorer)";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.m_ctlLogViewer);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.panel3.Size = new System.Drawing.Size(497, 182);
            this.panel3.TabIndex = 0;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnAbort;
            this.ClientSize = new System.Drawing.Size(584, 262);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.m_ctlFailureRecoveryInfoPanel);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.m_ctlFailureRecoveryInfoPanel.ResumeLayout(false);
            this.m_ctlFailureRecoveryInfoPanel.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public FrmMain()
        {
            this.m_aclsLogCache = new List<Log.Item>();
            this.InitializeComponent();
            try
            {
                // GetDirectoryName returns null for a root path, hence the empty-string fallbacks
                // here and below.
                string strExePath = Path.GetDirectoryName(Program.ExecutablePath);
                Environment.CurrentDirectory = strExePath ?? string.Empty;
                this.VerbosityLevel = Log.Level.eERROR;

                this.m_clsActiveSyncTarget = ActiveSyncTarget.Instance();
                this.m_lblBackupPath.Text = this.m_clsActiveSyncTarget.GetSourceRoot();
                // The "/select," switch makes Explorer open the parent folder with the backup path
                // highlighted.
                this.m_lblBackupPath.LinkClicked += (s, a) => Process.Start("explorer.exe", string.Format("/select, \"{0}\"", this.m_lblBackupPath.Text));

                // Commands receives this form as its IController, so its progress, popups and
                // abort checks all come back through the methods below.
                this.m_clsCommands = new Commands(this, this.m_clsActiveSyncTarget);
                string strPath = Path.Combine(strExePath ?? string.Empty, "Commands.txt");
                bool bLoaded = this.m_clsCommands.LoadFromFile(strPath);
                if (bLoaded)
                {
                    Log.Msg("Loaded {0}", strPath);
                }
                else
                {
                    Log.Err("Load {0} failed", strPath);
                }

                // Assigned after the commands are loaded, so a FileLoadException above leaves
                // these and m_clsCommands unset; OnClosing and OnBtnAbortClick test m_clsCommands
                // for null.
                this.m_fncSetOverallProgressHandler = this.SetOverallProgress;
                this.m_fncSetCommandProgressHandler = this.SetCommandProgress;
                this.m_fncSetTitleHandler = this.SetTitle;
                this.m_fncGenericPopupHandler = this.GenericPopup;
                this.m_fncPopupMessageHandler = this.PopupMessage;
                this.m_fncUpdateLogHandler = this.UpdateLog;
                this.m_fncSignalDoneHandler = this.SignalDone;
                this.m_fncActiveSyncConnectHandler = this.OnActiveSyncConnect;
                this.m_fncActiveSyncDisconnectHandler = this.OnActiveSyncDisconnect;
                this.m_fncActiveSyncStateChangedHandler = this.OnActiveSyncStateChanged;
            }
            catch (FileLoadException)
            {
            }
        }

        #region IController Implementation
        /// <summary>
        /// Did the user cancel the current command?
        /// </summary>
        public bool IsAbortRequested()
        {
            return this.m_bIsAbortRequested;
        }

        /// <summary>
        /// Request that the current command is aborted.
        /// </summary>
        public void RequestAbort()
        {
            this.m_bIsAbortRequested = true;
        }

        public void ResetAbortRequest()
        {
            this.m_bIsAbortRequested = false;
        }

        /// <summary>
        /// Set current command percentage.
        /// </summary>
        public void SetCommandProgress(int nPercent, object clsUserState)
        {
            if (this.InvokeRequired)
            {
                // The boxed arguments must match ProgressHandler's parameter order, or Invoke
                // fails at run time.
                this.Invoke(this.m_fncSetCommandProgressHandler, new[] { nPercent, clsUserState });
                return;
            }

            // Wraps the value, so 100 becomes 0 and hides the bar, and 250 becomes 50.
            nPercent %= 100;
            this.m_ctlCommandProgress.Visible = (nPercent != 0);
            this.m_ctlCommandProgress.Value = nPercent;
            // Each progress report also pulls in any new log items.
            this.UpdateLog();
        }

        /// <summary>
        /// Set overall progress percentage.
        /// </summary>
        public void SetOverallProgress(int nPercent, object clsUserState)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fncSetOverallProgressHandler, new[] { nPercent, clsUserState });
                return;
            }

            // As with command progress, 100 wraps to 0, which is why SignalDone hides this bar
            // after passing 100.
            this.m_ctlOverallProgress.Value = nPercent % 100;
            this.UpdateLog();
        }

        public void SignalDone()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fncSignalDoneHandler);
                return;
            }

            // After a failed run, the log detail is raised so that informational lines appear in
            // later refreshes; as on the toggle, the cache and list are rebuilt under the new level.
            if (this.m_clsCommands.HasErrors)
            {
                this.VerbosityLevel = Log.Level.eINFO;
                this.m_aclsLogCache.Clear();
                this.m_ctlLogViewer.Items.Clear();
            }

            this.m_bIsProcessingDone = true;
            this.SetOverallProgress(100, "DONE");
            // A clean run leaves the panel hidden; an error or an abort request shows the backup
            // path so that files can be recovered.
            this.m_ctlFailureRecoveryInfoPanel.Visible = this.m_clsCommands.HasErrors || this.m_bIsAbortRequested;
            this.m_ctlCommandProgress.Visible = false;
            this.m_ctlOverallProgress.Visible = false;
            // With m_bIsProcessingDone set, the next click on this button goes to Close in
            // OnBtnAbortClick.
            this.m_btnAbort.Text = "Exit";
        }

        public void SetTitle(string strTitle)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fncSetTitleHandler, new object[] { strTitle });
                return;
            }

            this.Text = strTitle;
        }

        public void UpdateUI()
        {
            // Unlike the other members, this always calls Invoke; on the UI thread, Control.Invoke
            // runs the delegate directly.
            this.Invoke(this.m_fncUpdateLogHandler);
        }

        /// <summary>
        /// Create a modal dialog with an HTML-capable user interface
        /// </summary>
        public DialogResult PopupMessage(string strMessage, string strUrl, MessageBoxButtons eButtons)
        {
            if (this.InvokeRequired)
            {
                // Invoke returns object, so the result from the UI-thread call is cast back to
                // DialogResult.
                return (DialogResult) this.Invoke(this.m_fncPopupMessageHandler, strMessage, strUrl, eButtons);
            }

            // Without a URL, a standard message box is used and its icon follows the buttons:
            // YesNo gives Question, OK gives Asterisk, and a set such as AbortRetryIgnore falls to
            // None.
            if (String.IsNullOrEmpty(strUrl))
            {
                MessageBoxIcon eIcon;
                switch (eButtons)
                {
                    case MessageBoxButtons.YesNo:
                    case MessageBoxButtons.YesNoCancel:
                        eIcon = MessageBoxIcon.Question;
                        break;

                    case MessageBoxButtons.OK:
                    case MessageBoxButtons.OKCancel:
                    case MessageBoxButtons.RetryCancel:
                        eIcon = MessageBoxIcon.Asterisk;
                        break;

                    default:
                        eIcon = MessageBoxIcon.None;
                        break;
                }

                return MessageBox.Show(this, strMessage, this.Text, eButtons, eIcon);
            }

            // With a URL, the HTML-capable popup is used and takes the same buttons and the form
            // title.
            return FrmHtmlPopup.Show(this, strMessage, this.Text, strUrl, eButtons);
        }

        /// <summary>
        /// Create a modal dialog with a generic user interface
        /// </summary>
        public string GenericPopup(string strTitle, string[] astrButtons)
        {
            // A null button list becomes a single "OK" button; the marshalled result comes back as
            // object and is turned into a string.
            return this.InvokeRequired
                ? this.Invoke(this.m_fncGenericPopupHandler, strTitle, astrButtons).ToString()
                : FrmAskUser.Show(this, strTitle, astrButtons ?? new[] {"OK"});
        }

        /// <summary>
        /// This module serves as the GUI frontend to the Commands.
        /// This event is used to kick off the Command module.
        /// </summary>
        /// <param name="clsArgs">Event Arguments</param>
        protected override void OnLoad(EventArgs clsArgs)
        {
            base.OnLoad(clsArgs);

            this.m_btnAbort.Click += this.OnBtnAbortClick;
            this.m_btnVerbosity.Click += this.OnBtnVerbosityClick;
            this.m_btnCopyLogText.Click += this.OnBtnCopyClick;

            // Handlers are attached before polling begins.
            this.m_clsActiveSyncTarget.Connected += this.m_fncActiveSyncConnectHandler;
            this.m_clsActiveSyncTarget.Disconnected += this.m_fncActiveSyncDisconnectHandler;
            this.m_clsActiveSyncTarget.StateChanged += this.m_fncActiveSyncStateChangedHandler;
            this.m_clsActiveSyncTarget.BeginPolling();
            // In this form, UpdateParams is otherwise called only from OnActiveSyncConnect, so a
            // device that is already connected gets its parameters here, before the command thread
            // starts.
            if (this.m_clsActiveSyncTarget.IsConnected())
            {
                this.m_clsCommands.UpdateParams();
            }
            this.m_clsCommands.StartExecThread();
        }

        protected override void OnClosing(CancelEventArgs clsArgs)
        {
            // Detaches in the reverse order of OnLoad, then disposes the commands before the
            // ActiveSync target they were built on.
            this.m_btnCopyLogText.Click -= this.OnBtnCopyClick;
            this.m_btnVerbosity.Click -= this.OnBtnVerbosityClick;
            this.m_btnAbort.Click -= this.OnBtnAbortClick;

            this.m_clsActiveSyncTarget.StateChanged -= this.m_fncActiveSyncStateChangedHandler;
            this.m_clsActiveSyncTarget.Disconnected -= this.m_fncActiveSyncDisconnectHandler;
            this.m_clsActiveSyncTarget.Connected -= this.m_fncActiveSyncConnectHandler;

            if (this.m_clsCommands != null)
            {
                this.m_clsCommands.Dispose();
            }

            if (this.m_clsActiveSyncTarget != null)
            {
                this.m_clsActiveSyncTarget.Dispose();
            }

            base.OnClosing(clsArgs);
        }

        private void OnBtnCopyClick(object clsSender, EventArgs clsArgs)
        {
            var clsClipboardOutput = new StringBuilder();
            // Copies every item at INFO level, whatever detail the list is showing.
            Log.GetLogItems(Log.Level.eINFO).ForEach(item => clsClipboardOutput.AppendLine(item.ToString()));
            Clipboard.SetText(clsClipboardOutput.ToString(), TextDataFormat.UnicodeText);
        }

        private void OnBtnVerbosityClick(object clsSender, EventArgs clsArgs)
        {
            if (this.m_btnVerbosity.Checked)
            {
                this.VerbosityLevel = Log.Level.eINFO;
                this.m_btnVerbosity.Text = "Less Verbose";
            }
            else
            {
                this.VerbosityLevel = Log.Level.eERROR;
                this.m_btnVerbosity.Text = "More Verbose";
            }

            // The recovery panel tracks the toggle, which can show it during a run that has no
            // errors.
            this.m_ctlFailureRecoveryInfoPanel.Visible = this.m_btnVerbosity.Checked;

            // Both must be cleared together: UpdateLog relies on the list never holding more rows
            // than the cache, and the cache must be refetched from position zero under the new
            // level.
            this.m_aclsLogCache.Clear();
            this.m_ctlLogViewer.Items.Clear();
            this.UpdateLog();
        }

        protected void OnBtnAbortClick(object clsSender, EventArgs clsArgs)
        {
            // After SignalDone, or when construction stopped before the commands were created, the
            // button only closes the form.
            if (this.m_bIsProcessingDone || this.m_clsCommands == null)
            {
                this.Close();
                return;
            }

            // StopExecThread does not set m_bIsAbortRequested, so SignalDone may leave the panel
            // hidden; it is forced visible on the next line.
            this.m_clsCommands.StopExecThread();
            this.SignalDone();
            this.m_ctlFailureRecoveryInfoPanel.Visible = true;
        }

        private static string FormatLogLine(Log.Item clsLogItem)
        {
            string strPrefix;
            switch (clsLogItem.Level)
            {
                case Log.Level.eERROR:
                    strPrefix = "ERR";
                    break;
                case Log.Level.eWARNING:
                    strPrefix = "WRN";
                    break;
                default:
                    strPrefix = "   ";
                    break;
            }

            // Format: long time, a hyphen, the three-letter prefix, the message and the exception
            // with no separator. In a culture whose long time pattern is HH:mm:ss, an error "Copy
            // failed" at 14:03:07 with no exception gives "14:03:07-ERRCopy failed".
            return string.Format("{0:T}-{1}{2}{3}", clsLogItem.TimeStamp, strPrefix, clsLogItem.Message, clsLogItem.Exception);
        }

        /// <summary>
        /// The minimum level passed to Log.GetLogItems; it starts at eERROR, and the toggle and
        /// SignalDone raise it to eINFO.
        /// </summary>
        private Log.Level VerbosityLevel
        {
            get; set;
        }

        private void UpdateLog()
        {
            // The cache count is passed as the start position, so only items not yet cached are
            // fetched.
            this.m_aclsLogCache.AddRange(Log.GetLogItems(this.m_aclsLogCache.Count, this.VerbosityLevel));
            // The row count is the cache index of the next item to show, and each one is inserted
            // at the top. With 5 cached and 3 shown, items 3 and 4 go in, so item 4 ends up first.
            while (this.m_ctlLogViewer.Items.Count != this.m_aclsLogCache.Count)
            {
                this.m_ctlLogViewer.Items.Insert(0, FormatLogLine(this.m_aclsLogCache[this.m_ctlLogViewer.Items.Count]));
            }
        }

        private void OnActiveSyncConnect()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fncActiveSyncConnectHandler);
                return;
            }

            // The flash driver is replaced before UpdateParams, so the parameters are read after
            // the driver change.
            this.m_clsActiveSyncTarget.ReplaceFlashDriver();
            this.m_clsCommands.UpdateParams();
        }

        /// <summary>
        /// Only moves to the UI thread; nothing is done with the state yet.
        /// </summary>
        private void OnActiveSyncStateChanged(object clsState)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fncActiveSyncStateChangedHandler, clsState);
                return;
            }
        }

        /// <summary>
        /// Only moves to the UI thread; a disconnect changes nothing on the form.
        /// </summary>
        private void OnActiveSyncDisconnect()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fncActiveSyncDisconnectHandler);
                return;
            }
        }

        #endregion

        #region Delegates
        /// <summary>
        /// Control.Invoke takes a Delegate, so these typed signatures let the cached fields point
        /// at the matching controller methods.
        /// </summary>
        private delegate string GenericPopupHandler(string strTitle, string[] astrButtons);
        private delegate DialogResult PopupMessageHandler(string strMessage, string strUrl, MessageBoxButtons eButtons);
        private delegate void ProgressHandler(int nPercent, object clsUserState);
        private delegate void SetTitleHandler(string strTitle);
        #endregion
    }
}
