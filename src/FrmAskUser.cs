/*
 * A modal dialog that shows a message with up to three labelled buttons and returns the label of
 * the button clicked. Show builds the form, fills the labels into the buttons in order and hides
 * blank ones. Clicking a button stores its text in Result and closes the form, and OnFormClosing
 * refuses a user close while Result is empty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OSLoader
{
    public class FrmAskUser : Form
    {
        #region Form Designer

        private IContainer components;
        private Label m_ctlMessage;
        private Button m_ctlBtn1;
        private Button m_ctlBtn2;
        private Button m_ctlBtn3;
        private Panel panel1;
        private PictureBox m_ctlMessageBoxIcon;
        private Panel m_ctlMessagePanel;
        private Panel m_ctlFormSizerPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_ctlMessage = new Label();
            m_ctlBtn1 = new Button();
            m_ctlBtn2 = new Button();
            m_ctlBtn3 = new Button();
            panel1 = new Panel();
            m_ctlMessageBoxIcon = new PictureBox();
            m_ctlMessagePanel = new Panel();
            m_ctlFormSizerPanel = new Panel();
            panel1.SuspendLayout();
            ((ISupportInitialize) (m_ctlMessageBoxIcon)).BeginInit();
            m_ctlMessagePanel.SuspendLayout();
            m_ctlFormSizerPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_ctlMessage
            // 
            m_ctlMessage.AutoSize = true;
            m_ctlMessage.Location = new Point(8, 12);
            m_ctlMessage.MaximumSize = new Size(255, 0);
            m_ctlMessage.Name = "m_ctlMessage";
            m_ctlMessage.Size = new Size(75, 13);
            m_ctlMessage.TabIndex = 0;
            m_ctlMessage.Text = "m_ctlMessage";
            // 
            // m_ctlBtn1
            // 
            m_ctlBtn1.DialogResult = DialogResult.OK;
            m_ctlBtn1.Location = new Point(22, 7);
            m_ctlBtn1.Name = "m_ctlBtn1";
            m_ctlBtn1.Size = new Size(75, 23);
            m_ctlBtn1.TabIndex = 1;
            m_ctlBtn1.Text = "m_ctlBtn1";
            m_ctlBtn1.UseVisualStyleBackColor = true;
            m_ctlBtn1.Visible = false;
            // 
            // m_ctlBtn2
            // 
            m_ctlBtn2.DialogResult = DialogResult.OK;
            m_ctlBtn2.Location = new Point(103, 7);
            m_ctlBtn2.Name = "m_ctlBtn2";
            m_ctlBtn2.Size = new Size(75, 23);
            m_ctlBtn2.TabIndex = 2;
            m_ctlBtn2.Text = "m_ctlBtn2";
            m_ctlBtn2.UseVisualStyleBackColor = true;
            m_ctlBtn2.Visible = false;
            // 
            // m_ctlBtn3
            // 
            m_ctlBtn3.DialogResult = DialogResult.OK;
            m_ctlBtn3.Location = new Point(184, 7);
            m_ctlBtn3.Name = "m_ctlBtn3";
            m_ctlBtn3.Size = new Size(75, 23);
            m_ctlBtn3.TabIndex = 3;
            m_ctlBtn3.Text = "m_ctlBtn3";
            m_ctlBtn3.UseVisualStyleBackColor = true;
            m_ctlBtn3.Visible = false;
            // 
            // panel1
            // 
            panel1.Controls.Add(m_ctlBtn1);
            panel1.Controls.Add(m_ctlBtn3);
            panel1.Controls.Add(m_ctlBtn2);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 78);
            panel1.Name = "panel1";
            panel1.Size = new Size(318, 37);
            panel1.TabIndex = 4;
            // 
            // m_ctlMessageBoxIcon
            // 
            m_ctlMessageBoxIcon.Location = new Point(21, 26);
            m_ctlMessageBoxIcon.Name = "m_ctlMessageBoxIcon";
            m_ctlMessageBoxIcon.Size = new Size(32, 32);
            m_ctlMessageBoxIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            m_ctlMessageBoxIcon.TabIndex = 5;
            m_ctlMessageBoxIcon.TabStop = false;
            // 
            // m_ctlMessagePanel
            // 
            m_ctlMessagePanel.AutoSize = true;
            m_ctlMessagePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_ctlMessagePanel.Controls.Add(m_ctlMessage);
            m_ctlMessagePanel.Location = new Point(55, 14);
            m_ctlMessagePanel.Name = "m_ctlMessagePanel";
            m_ctlMessagePanel.Padding = new Padding(3);
            m_ctlMessagePanel.Size = new Size(89, 28);
            m_ctlMessagePanel.TabIndex = 6;
            // 
            // m_ctlFormSizerPanel
            // 
            m_ctlFormSizerPanel.AutoSize = true;
            m_ctlFormSizerPanel.Controls.Add(m_ctlMessageBoxIcon);
            m_ctlFormSizerPanel.Controls.Add(m_ctlMessagePanel);
            m_ctlFormSizerPanel.Dock = DockStyle.Fill;
            m_ctlFormSizerPanel.Location = new Point(0, 0);
            m_ctlFormSizerPanel.Name = "m_ctlFormSizerPanel";
            m_ctlFormSizerPanel.Padding = new Padding(8);
            m_ctlFormSizerPanel.Size = new Size(318, 78);
            m_ctlFormSizerPanel.TabIndex = 7;
            // 
            // FrmAskUser
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(318, 115);
            ControlBox = false;
            Controls.Add(m_ctlFormSizerPanel);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmAskUser";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "FrmAskUser";
            panel1.ResumeLayout(false);
            ((ISupportInitialize) (m_ctlMessageBoxIcon)).EndInit();
            m_ctlMessagePanel.ResumeLayout(false);
            m_ctlMessagePanel.PerformLayout();
            m_ctlFormSizerPanel.ResumeLayout(false);
            m_ctlFormSizerPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region Declarations
        
        private string Message
        {
            get { return m_ctlMessage.Text; }
            set { m_ctlMessage.Text = value; }
        }

        private string Result { get; set; }

        private List<Button> Buttons { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Private, so the form is only created inside Show. Button texts start as null so that
        /// unused buttons count as blank.
        /// </summary>
        private FrmAskUser()
        {
            InitializeComponent();

            Result = string.Empty;

            Buttons = new List<Button> {m_ctlBtn1, m_ctlBtn2, m_ctlBtn3};

            foreach (var btn in Buttons)
            {
                btn.Text = null;
                btn.Click += OnResponseButtonClick;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Image MessageIcon
        {
            get { return m_ctlMessageBoxIcon.Image; }
            set { m_ctlMessageBoxIcon.Image = value; }
        }

        /// <summary>
        /// Returns the trimmed label of the clicked button, or an empty string without showing the
        /// dialog when every label is blank. Throws ArgumentException when zero or
        /// more than three labels are given. A null owner, title or label throws
        /// NullReferenceException.
        /// </summary>
        public static string Show(Form clsOwner, string strTitle, string[] astrBtnLabels)
        {
            using (var frm = new FrmAskUser())
            {
                // Buttons.Count is 3, so the accepted range is 1 to 3 labels.
                if (astrBtnLabels.Length <= 0 || astrBtnLabels.Length > frm.Buttons.Count)
                    throw new System.ArgumentException("Button Label Count Must be between 1 and 3 (inclusive)", "astrBtnLabels");

                // The dialog caption is copied from the owner's caption; strTitle becomes the
                // message text.
                frm.Text = clsOwner.Text;

                // Turns the two-character sequence backslash-n into a real line break, so a script
                // can pass "Retry?\nCheck cable".
                frm.Message = strTitle.Replace("\\n", "\n");
                
                for (var i = 0; i < astrBtnLabels.Length && i < frm.Buttons.Count; i++)
                {
                    frm.Buttons[i].Text = astrBtnLabels[i].Trim();
                    frm.Buttons[i].Visible = !string.IsNullOrEmpty(frm.Buttons[i].Text);
                }

                // With no label, no button could close the dialog, so it is not shown and the
                // answer is empty.
                if (frm.Buttons.TrueForAll(btn => string.IsNullOrEmpty(btn.Text)))
                {
                    return frm.Result;
                }

                // A single label gets the information icon and more labels get the question icon;
                // the bitmap is disposed after the dialog closes.
                frm.MessageIcon = (astrBtnLabels.Length == 1
                                ? SystemIcons.Information
                                : SystemIcons.Question).ToBitmap();

                frm.ShowDialog(clsOwner);
                frm.MessageIcon.Dispose();
                return frm.Result;
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnFormClosing(FormClosingEventArgs clsEventArgs)
        {
            // Blocks a user close, such as from the keyboard, while no answer is set and the
            // dialog result is still Cancel, so the dialog can end only through a button.
            if ((clsEventArgs.CloseReason == CloseReason.UserClosing) &&
                (string.IsNullOrEmpty(Result)) && (DialogResult == DialogResult.Cancel))
            {
                clsEventArgs.Cancel = true;
            }

            base.OnFormClosing(clsEventArgs);
        }

        /// <summary>
        /// Result takes the button's already-trimmed label, and Close then ends ShowDialog.
        /// </summary>
        private void OnResponseButtonClick(object clsSender, System.EventArgs clsArgs)
        {
            var clsBtnSender = clsSender as Button;
            if (clsBtnSender != null) Result = clsBtnSender.Text;
            
            Close();
        }
        #endregion
    }
}
