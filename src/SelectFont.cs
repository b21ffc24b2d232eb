/*
 * Shows a dialog that lists installed TrueType fonts by file name and previews the selected one.
 * The constructor fills the list from the machine-wide Fonts registry key. Selecting an item loads
 * that file into a private font collection and draws a sample string on the panel. Double-click or
 * OK closes the dialog and leaves the full path in the public fileName field.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using System.IO;
using Microsoft.Win32;

namespace NewDiagTool
{
    public class SelectFont : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the full path of the most recently selected font. It is also set while the user
        /// browses, so after Cancel it can still hold a path, and callers should check DialogResult
        /// first.
        /// </summary>
        public string fileName = string.Empty;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView FontListView;
        private System.Windows.Forms.Panel FontViewPanel;
        private System.Windows.Forms.Button ButtonOK;
        private System.Windows.Forms.Button ButtonCancel;

        public SelectFont(SortedList language_data)
        {
            InitializeComponent();

            ButtonOK.Text = language_data["Set"].ToString();
            ButtonCancel.Text = language_data["Cancel"].ToString();
            RegistryKey fonts_key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Fonts");
            string[] font_names = fonts_key.GetValueNames();
            for (int i = 0; i < font_names.Length; i++)
            {
                string font_desc = font_names[i];
                string font_file = ((string)fonts_key.GetValue(font_names[i])).ToUpper();
                // Keeps only entries whose description contains TrueType (a case-sensitive match)
                // and whose file value has no backslash. That leaves a bare file name, which the
                // handlers later combine with the Fonts folder; entries given as full paths are
                // skipped.
                if (font_desc.Contains("TrueType") && !font_file.Contains("\\"))
                {
                    // Items.Add(key, text, imageKey): the registry description becomes the item's
                    // key and the upper-cased file name becomes its visible text, which is what
                    // the handlers read back.
                    FontListView.Items.Add(font_desc, font_file, "");
                }
            }
            fonts_key.Close();
        }

        private void FontListView_DoubleClick(object sender, EventArgs e)
        {
            if (FontListView.SelectedItems.Count > 0)
            {
                fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), FontListView.SelectedItems[0].Text);

                // Double-click acts like OK once an item is selected; with nothing selected it
                // does nothing.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void FontListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (FontListView.SelectedItems.Count > 0)
            {
                PrivateFontCollection font_collection = new PrivateFontCollection();
                fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), FontListView.SelectedItems[0].Text);
                font_collection.AddFontFile(fileName);

                Font drawFont = null;
                bool font_found = true;

                // The Font constructor throws when a family lacks the requested style. Regular,
                // Bold, Italic and Bold Italic are therefore tried in turn, and the first that
                // succeeds is used; if none does, no preview is drawn.
                try
                {
                    drawFont = new Font(font_collection.Families[0], 25.0f, FontStyle.Regular);
                }
                catch
                {
                    font_found = false;
                }

                if (!font_found)
                {
                    font_found = true;
                    try
                    {
                        drawFont = new Font(font_collection.Families[0], 25.0f, FontStyle.Bold);
                    }
                    catch
                    {
                        font_found = false;
                    }
                }

                if (!font_found)
                {
                    font_found = true;
                    try
                    {
                        drawFont = new Font(font_collection.Families[0], 25.0f, FontStyle.Italic);
                    }
                    catch
                    {
                        font_found = false;
                    }
                }

                if (!font_found)
                {
                    font_found = true;
                    try
                    {
                        drawFont = new Font(font_collection.Families[0], 25.0f, FontStyle.Bold | FontStyle.Italic);
                    }
                    catch
                    {
                        font_found = false;
                    }
                }

                if (font_found)
                {
                    SolidBrush drawBrush = new SolidBrush(Color.DarkBlue);
                    Point drawPoint = new Point(0, 0);

                    // Refresh clears the previous sample before drawing. Because CreateGraphics
                    // draws outside the Paint event, the sample disappears the next time the panel
                    // repaints.
                    FontViewPanel.Refresh();
                    Graphics graphics = FontViewPanel.CreateGraphics();
                    graphics.DrawString("AaBbYyZz", drawFont, drawBrush, drawPoint);
                    graphics.Dispose();
                    drawBrush.Dispose();
                    drawFont.Dispose();
                }
                // A new collection is created for each selection and disposed here, whether or not
                // a preview was drawn.
                font_collection.Dispose();
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.FontListView = new System.Windows.Forms.ListView();
            this.FontViewPanel = new System.Windows.Forms.Panel();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // FontListView
            // 
            this.FontListView.Font = new System.Drawing.Font("Arial", 9F);
            this.FontListView.Location = new System.Drawing.Point(15, 17);
            this.FontListView.MultiSelect = false;
            this.FontListView.Name = "FontListView";
            this.FontListView.Size = new System.Drawing.Size(426, 178);
            this.FontListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.FontListView.TabIndex = 13;
            this.FontListView.UseCompatibleStateImageBehavior = false;
            this.FontListView.View = System.Windows.Forms.View.List;
            this.FontListView.SelectedIndexChanged += new System.EventHandler(this.FontListView_SelectedIndexChanged);
            this.FontListView.DoubleClick += new System.EventHandler(this.FontListView_DoubleClick);
            // 
            // FontViewPanel
            // 
            this.FontViewPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.FontViewPanel.Location = new System.Drawing.Point(467, 64);
            this.FontViewPanel.Name = "FontViewPanel";
            this.FontViewPanel.Size = new System.Drawing.Size(202, 59);
            this.FontViewPanel.TabIndex = 14;
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOK.Font = new System.Drawing.Font("Arial", 9F);
            this.ButtonOK.Location = new System.Drawing.Point(467, 137);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(75, 23);
            this.ButtonOK.TabIndex = 15;
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.Font = new System.Drawing.Font("Arial", 9F);
            this.ButtonCancel.Location = new System.Drawing.Point(594, 137);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 16;
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // SelectFont
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(681, 206);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.FontViewPanel);
            this.Controls.Add(this.FontListView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFont";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open a font";
            this.ResumeLayout(false);
        }
    }
}
