/*
 * A modal dialog that shows an optional text message above an embedded web page, with up to three
 * buttons chosen like a message box's. The static Show builds the form, shows it modally and
 * disposes it, then returns the DialogResult of the button that closed it. The constructor only
 * stores its arguments. OnLoad later writes them into the controls, so the caption, message,
 * buttons and page are applied when the form first loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OSLoader
{
    public class FrmHtmlPopup : Form
    {
        #region Protected Methods
        /// <summary>
        /// Overrides default OnLoad to display custom items
        /// </summary>
        /// <param name="clsArgs">EventArgs</param>
        protected override void OnLoad(EventArgs clsArgs)
        {
            // The base call comes first, so Load handlers run before the controls are filled in.
            base.OnLoad(clsArgs);
            // A failure here, such as a null or malformed URL, is only logged; the dialog still
            // opens with whatever was set before the failure.
            try
            {
                Text = m_strCaption;
                // The message is optional; a null message shows as none.
                m_ctlLblMessage.Text = (m_strMessage ?? string.Empty).Trim();
                // When the trimmed message is empty the message panel is hidden, and the web panel
                // docked to fill takes over its space.
                m_ctlPnlMessage.Visible = (!string.IsNullOrEmpty(m_ctlLblMessage.Text));
                // All three buttons are blanked first, and each case labels only the ones it uses,
                // filling in from the right-hand button.
                m_ctlBtn1.Text = string.Empty;
                m_ctlBtn2.Text = string.Empty;
                m_ctlBtn3.Text = string.Empty;
                switch (m_eButtons)
                {
                    case MessageBoxButtons.AbortRetryIgnore:
                        m_ctlBtn1.Text = "Abort";
                        m_ctlBtn1.DialogResult = DialogResult.Abort;
                        m_ctlBtn2.Text = "Retry";
                        m_ctlBtn2.DialogResult = DialogResult.Retry;
                        m_ctlBtn3.Text = "Ignore";
                        m_ctlBtn3.DialogResult = DialogResult.Ignore;
                        break;
                    case MessageBoxButtons.OK:
                        m_ctlBtn3.Text = "OK";
                        m_ctlBtn3.DialogResult = DialogResult.OK;
                        break;
                    case MessageBoxButtons.OKCancel:
                        m_ctlBtn2.Text = "OK";
                        m_ctlBtn2.DialogResult = DialogResult.OK;
                        m_ctlBtn3.Text = "Cancel";
                        m_ctlBtn3.DialogResult = DialogResult.Cancel;
                        break;
                    case MessageBoxButtons.RetryCancel:
                        m_ctlBtn2.Text = "Retry";
                        m_ctlBtn2.DialogResult = DialogResult.Retry;
                        m_ctlBtn3.Text = "Cancel";
                        m_ctlBtn3.DialogResult = DialogResult.Cancel;
                        break;
                    case MessageBoxButtons.YesNo:
                        m_ctlBtn2.Text = "Yes";
                        m_ctlBtn2.DialogResult = DialogResult.Yes;
                        m_ctlBtn3.Text = "No";
                        m_ctlBtn3.DialogResult = DialogResult.No;
                        break;
                    case MessageBoxButtons.YesNoCancel:
                        m_ctlBtn1.Text = "Yes";
                        m_ctlBtn1.DialogResult = DialogResult.Yes;
                        m_ctlBtn2.Text = "No";
                        m_ctlBtn2.DialogResult = DialogResult.No;
                        m_ctlBtn3.Text = "Cancel";
                        m_ctlBtn3.DialogResult = DialogResult.Cancel;
                        break;
                    // An unsupported value only logs an error, so every button stays blank and is
                    // hidden below.
                    default:
                        Log.Err("Invalid buttons: {0}", m_eButtons);
                        break;
                }
                // Visibility follows the label, so unused buttons disappear and the used ones keep
                // their right-anchored places.
                m_ctlBtn1.Visible = (!string.IsNullOrEmpty(m_ctlBtn1.Text));
                m_ctlBtn2.Visible = (!string.IsNullOrEmpty(m_ctlBtn2.Text));
                m_ctlBtn3.Visible = (!string.IsNullOrEmpty(m_ctlBtn3.Text));
                // Navigation is asynchronous, so the page keeps loading while the dialog is
                // already showing.
                m_ctlWeb.Navigate(new Uri(m_strUrl));
            }
            catch (Exception e)
            {
                Log.Excpt(e, "Exception loading Url:{0}", m_strUrl);
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Overrides default dispose method to dispose of the container
        /// </summary>
        /// <param name="bDisposing"></param>
        protected override void Dispose(bool bDisposing)
        {
            // The designer container is released only on explicit disposal; base.Dispose then
            // takes care of the form and its child controls.
            if (bDisposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(bDisposing);
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmHtmlPopup));
            this.m_ctlPnlMessage = new System.Windows.Forms.Panel();
            this.m_ctlLblMessage = new System.Windows.Forms.RichTextBox();
            this.m_ctlPnlButtons = new System.Windows.Forms.Panel();
            this.m_ctlBtn3 = new System.Windows.Forms.Button();
            this.m_ctlBtn2 = new System.Windows.Forms.Button();
            this.m_ctlBtn1 = new System.Windows.Forms.Button();
            this.m_ctlPnlWeb = new System.Windows.Forms.Panel();
            this.m_ctlWeb = new System.Windows.Forms.WebBrowser();
            this.m_ctlPnlMessage.SuspendLayout();
            this.m_ctlPnlButtons.SuspendLayout();
            this.m_ctlPnlWeb.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ctlPnlMessage
            // 
            this.m_ctlPnlMessage.Controls.Add(this.m_ctlLblMessage);
            this.m_ctlPnlMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_ctlPnlMessage.Location = new System.Drawing.Point(0, 0);
            this.m_ctlPnlMessage.Name = "m_ctlPnlMessage";
            this.m_ctlPnlMessage.Size = new System.Drawing.Size(441, 51);
            this.m_ctlPnlMessage.TabIndex = 0;
            // 
            // m_ctlLblMessage
            // 
            this.m_ctlLblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ctlLblMessage.Location = new System.Drawing.Point(0, 0);
            this.m_ctlLblMessage.Name = "m_ctlLblMessage";
            this.m_ctlLblMessage.ReadOnly = true;
            this.m_ctlLblMessage.Size = new System.Drawing.Size(441, 51);
            this.m_ctlLblMessage.TabIndex = 0;
            this.m_ctlLblMessage.Text = "";
            // 
            // m_ctlPnlButtons
            // 
            this.m_ctlPnlButtons.Controls.Add(this.m_ctlBtn3);
            this.m_ctlPnlButtons.Controls.Add(this.m_ctlBtn2);
            this.m_ctlPnlButtons.Controls.Add(this.m_ctlBtn1);
            this.m_ctlPnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_ctlPnlButtons.Location = new System.Drawing.Point(0, 327);
            this.m_ctlPnlButtons.Name = "m_ctlPnlButtons";
            this.m_ctlPnlButtons.Size = new System.Drawing.Size(441, 37);
            this.m_ctlPnlButtons.TabIndex = 1;
            // 
            // m_ctlBtn3
            // 
            this.m_ctlBtn3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ctlBtn3.Location = new System.Drawing.Point(363, 6);
            this.m_ctlBtn3.Name = "m_ctlBtn3";
            this.m_ctlBtn3.Size = new System.Drawing.Size(75, 23);
            this.m_ctlBtn3.TabIndex = 2;
            this.m_ctlBtn3.Text = "m_ctlBtn3";
            this.m_ctlBtn3.UseVisualStyleBackColor = true;
            // 
            // m_ctlBtn2
            // 
            this.m_ctlBtn2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ctlBtn2.Location = new System.Drawing.Point(282, 6);
            this.m_ctlBtn2.Name = "m_ctlBtn2";
            this.m_ctlBtn2.Size = new System.Drawing.Size(75, 23);
            this.m_ctlBtn2.TabIndex = 1;
            this.m_ctlBtn2.Text = "m_ctlBtn2";
            this.m_ctlBtn2.UseVisualStyleBackColor = true;
            // 
            // m_ctlBtn1
            // 
            this.m_ctlBtn1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ctlBtn1.Location = new System.Drawing.Point(201, 6);
            this.m_ctlBtn1.Name = "m_ctlBtn1";
            this.m_ctlBtn1.Size = new System.Drawing.Size(75, 23);
            this.m_ctlBtn1.TabIndex = 0;
            this.m_ctlBtn1.Text = "m_ctlBtn1";
            this.m_ctlBtn1.UseVisualStyleBackColor = true;
            // 
            // m_ctlPnlWeb
            // 
            this.m_ctlPnlWeb.Controls.Add(this.m_ctlWeb);
            this.m_ctlPnlWeb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ctlPnlWeb.Location = new System.Drawing.Point(0, 51);
            this.m_ctlPnlWeb.Name = "m_ctlPnlWeb";
            this.m_ctlPnlWeb.Size = new System.Drawing.Size(441, 276);
            this.m_ctlPnlWeb.TabIndex = 2;
            // 
            // m_ctlWeb
            // 
            this.m_ctlWeb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ctlWeb.Location = new System.Drawing.Point(0, 0);
            this.m_ctlWeb.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_ctlWeb.Name = "m_ctlWeb";
            this.m_ctlWeb.Size = new System.Drawing.Size(441, 276);
            this.m_ctlWeb.TabIndex = 0;
            // 
            // FrmHtmlPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 364);
            this.ControlBox = false;
            this.Controls.Add(this.m_ctlPnlWeb);
            this.Controls.Add(this.m_ctlPnlButtons);
            this.Controls.Add(this.m_ctlPnlMessage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmHtmlPopup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FrmHtmlPopup";
            this.m_ctlPnlMessage.ResumeLayout(false);
            this.m_ctlPnlButtons.ResumeLayout(false);
            this.m_ctlPnlWeb.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="clsOwner">Owner of this dialog window</param>
        /// <param name="strMessage">Message that will be shown</param>
        /// <param name="strCaption">Dialog box caption</param>
        /// <param name="strUrl">Url of the web page to show</param>
        /// <param name="eButtons">Button style</param>
        public FrmHtmlPopup(Form clsOwner, string strMessage, string strCaption, string strUrl,
            MessageBoxButtons eButtons)
        {
            // With the owner set and the start position set to CenterParent, the dialog opens
            // centred over the owner.
            Owner = clsOwner;
            m_strMessage = strMessage;
            m_strCaption = strCaption;
            m_strUrl = strUrl;
            m_eButtons = eButtons;
            // InitializeComponent does not read the stored fields; OnLoad applies them later.
            InitializeComponent();
        }
        #endregion

        #region Public Static Methods
        /// <summary>Show the web page dialog</summary>
        /// <param name="clsOwner">Owner of this dialog box</param>
        /// <param name="strMessage">Messaqge to display above the web page</param>
        /// <param name="strCaption">Title of the dialog box</param>
        /// <param name="strUrl">Url of the web page to display</param>
        /// <param name="eButtons">Style of buttons</param>
        /// <returns>Dialog result</returns>
        public static DialogResult Show(Form clsOwner, string strMessage, string strCaption, string strUrl,
            MessageBoxButtons eButtons)
        {
            DialogResult eDialogResult;
            // A modal form is only hidden when it closes, so the using block is what disposes it
            // once ShowDialog returns.
            using (FrmHtmlPopup clsFrmHtmlPopup = new FrmHtmlPopup(clsOwner, strMessage, strCaption, strUrl, eButtons))
            {
                eDialogResult = clsFrmHtmlPopup.ShowDialog();
            }
            return eDialogResult;
        }
        #endregion

        #region Private Members
        private System.Windows.Forms.Panel m_ctlPnlMessage;
        private System.Windows.Forms.Panel m_ctlPnlButtons;
        private System.Windows.Forms.Button m_ctlBtn3;
        private System.Windows.Forms.Button m_ctlBtn2;
        private System.Windows.Forms.Button m_ctlBtn1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel m_ctlPnlWeb;
        private System.Windows.Forms.WebBrowser m_ctlWeb;
        /// <summary>
        /// These hold the constructor arguments until OnLoad copies them into the controls.
        /// </summary>
        private string m_strMessage;
        private string m_strCaption;
        private string m_strUrl;
        private MessageBoxButtons m_eButtons;
        /// <summary>
        /// A read-only rich text box that the designer docks to fill the top message panel.
        /// </summary>
        private System.Windows.Forms.RichTextBox m_ctlLblMessage;
        #endregion
    }
}
