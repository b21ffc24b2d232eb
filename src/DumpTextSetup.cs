/*
 * A modal dialog that lets the user pick one of three dump-text output modes (0, 1 or 2) and a
 * file name, writing them into the stored pDumpTextData. The constructor clears DataEnable, checks
 * the radio button that matches the incoming Mode, applies captions from language_data and calls
 * ShowStatus. Each radio selection writes Mode at once and re-runs ShowStatus. OK copies Mode and
 * the file name and sets DataEnable true; Cancel leaves it false, but Mode may already hold the
 * last clicked choice.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using static NewDiagTool.Parser;


namespace NewDiagTool
{
    /// <summary>
    /// Summary description for DumpTextSetup.
    /// </summary>
    public class DumpTextSetup : System.Windows.Forms.Form
	{
        /// <summary>
        /// Dump text 설정 data.
        /// </summary>
        private _DumpTextArray pDumpTextData = null;

		#region controls
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox RadioGroupDumpMode;
		private System.Windows.Forms.RadioButton RadioGroupDumpMode3;
		private System.Windows.Forms.RadioButton RadioGroupDumpMode2;
		private System.Windows.Forms.RadioButton RadioGroupDumpMode1;
		private System.Windows.Forms.Label LabelFileName;
		private System.Windows.Forms.TextBox EditFileName;
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;
		#endregion controls
		
		public DumpTextSetup(SortedList language_data, ref _DumpTextArray pDumpTextArray)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Cleared first, so closing the dialog any way other than OK leaves DataEnable false.
            pDumpTextArray.DataEnable = false;
            pDumpTextData = pDumpTextArray;

            // Setting Checked fires RadioGroupDumpMode_CheckedChanged, which writes Mode back. Any
            // Mode other than 1 or 2 checks the first button, so a Mode of 5 becomes 0.
            if (pDumpTextData.Mode == 1) RadioGroupDumpMode2.Checked = true;
            else if (pDumpTextData.Mode == 2) RadioGroupDumpMode3.Checked = true;
            else RadioGroupDumpMode1.Checked = true;
           
            // 언어별 메세지 설정
            RadioGroupDumpMode.Text = language_data["Dump Text Setup"].ToString();
            // Every key must exist, because SortedList returns null for a missing key and ToString
            // then throws.
            RadioGroupDumpMode1.Text = language_data["Print Label"].ToString();
            RadioGroupDumpMode2.Text = language_data["Save to SD Card"].ToString();
            RadioGroupDumpMode3.Text = language_data["Save to File"].ToString();
            LabelFileName.Text = language_data["File Name"].ToString();
            ButtonOK.Text = language_data["OK"].ToString();
			ButtonCancel.Text = language_data["Cancel"].ToString();

            ShowStatus();
		}

        /// <summary>
        /// status 
        /// </summary>
        private void ShowStatus()
        {
                
            // Only Mode 1 shows the file name controls; Mode 0 and every other value hide them.
            if (pDumpTextData.Mode == 0)
            {                
                LabelFileName.Visible = EditFileName.Visible = false;
                RadioGroupDumpMode1.Checked = true;
            } 
            else if (pDumpTextData.Mode == 1)
            {
                LabelFileName.Visible = EditFileName.Visible = true;
                RadioGroupDumpMode2.Checked = true;
            } 
            else
            {
                LabelFileName.Visible = EditFileName.Visible = false;
                RadioGroupDumpMode3.Checked = true;
            }
        }

        /// <summary>
        /// radio button event.
        /// </summary>        
		private void RadioGroupDumpMode_CheckedChanged(object sender, System.EventArgs e)
        {
			RadioButton radio = (RadioButton)sender;
			// A selection change raises the event for both the unchecked and the newly checked
			// button; the unchecked one is ignored here.
			if(radio.Checked == false) return;

            // Buttons are matched by their designer Name. Any name that does not match falls
            // through to Mode 2.
            if (radio.Name.Equals("RadioGroupDumpMode1")) pDumpTextData.Mode = 0;
            else if(radio.Name.Equals("RadioGroupDumpMode2")) pDumpTextData.Mode = 1;
            else pDumpTextData.Mode = 2;

            ShowStatus();
        }
        

        private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
            pDumpTextData.DataEnable = false;
            this.DialogResult = DialogResult.Cancel; 
			this.Close(); 
        }
		
		private void ButtonOK_Click(object sender, System.EventArgs e)
		{
            // Mode is recomputed from the buttons; if none is checked it falls back to 0.
            if(RadioGroupDumpMode1.Checked == true) pDumpTextData.Mode = 0;
            else if(RadioGroupDumpMode2.Checked == true) pDumpTextData.Mode = 1;
            else if(RadioGroupDumpMode3.Checked == true) pDumpTextData.Mode = 2;
            else pDumpTextData.Mode = 0;

            // The file name is copied whatever the mode, even while the field is hidden.
            pDumpTextData.FileName = EditFileName.Text;

            // OK is the only path that sets DataEnable to true.
            pDumpTextData.DataEnable = true;

            this.DialogResult = DialogResult.OK; 
			this.Close(); 

        }
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only when disposing is true.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.RadioGroupDumpMode = new System.Windows.Forms.GroupBox();
            this.RadioGroupDumpMode3 = new System.Windows.Forms.RadioButton();
            this.RadioGroupDumpMode2 = new System.Windows.Forms.RadioButton();
            this.RadioGroupDumpMode1 = new System.Windows.Forms.RadioButton();
            this.LabelFileName = new System.Windows.Forms.Label();
            this.EditFileName = new System.Windows.Forms.TextBox();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.RadioGroupDumpMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // RadioGroupDumpMode
            // 
            this.RadioGroupDumpMode.Controls.Add(this.RadioGroupDumpMode3);
            this.RadioGroupDumpMode.Controls.Add(this.RadioGroupDumpMode2);
            this.RadioGroupDumpMode.Controls.Add(this.RadioGroupDumpMode1);
            this.RadioGroupDumpMode.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RadioGroupDumpMode.Location = new System.Drawing.Point(7, 7);
            this.RadioGroupDumpMode.Name = "RadioGroupDumpMode";
            this.RadioGroupDumpMode.Size = new System.Drawing.Size(210, 98);
            this.RadioGroupDumpMode.TabIndex = 0;
            this.RadioGroupDumpMode.TabStop = false;
            // 
            // RadioGroupDumpMode3
            // 
            this.RadioGroupDumpMode3.AutoSize = true;
            this.RadioGroupDumpMode3.Location = new System.Drawing.Point(9, 72);
            this.RadioGroupDumpMode3.Name = "RadioGroupDumpMode3";
            this.RadioGroupDumpMode3.Size = new System.Drawing.Size(95, 19);
            this.RadioGroupDumpMode3.TabIndex = 2;
            this.RadioGroupDumpMode3.TabStop = true;
            this.RadioGroupDumpMode3.Text = "radioButton1";
            this.RadioGroupDumpMode3.UseVisualStyleBackColor = true;
            this.RadioGroupDumpMode3.CheckedChanged += new System.EventHandler(this.RadioGroupDumpMode_CheckedChanged);
            // 
            // RadioGroupDumpMode2
            // 
            this.RadioGroupDumpMode2.AutoSize = true;
            this.RadioGroupDumpMode2.Location = new System.Drawing.Point(9, 46);
            this.RadioGroupDumpMode2.Name = "RadioGroupDumpMode2";
            this.RadioGroupDumpMode2.Size = new System.Drawing.Size(95, 19);
            this.RadioGroupDumpMode2.TabIndex = 1;
            this.RadioGroupDumpMode2.TabStop = true;
            this.RadioGroupDumpMode2.Text = "radioButton1";
            this.RadioGroupDumpMode2.UseVisualStyleBackColor = true;
            this.RadioGroupDumpMode2.CheckedChanged += new System.EventHandler(this.RadioGroupDumpMode_CheckedChanged);
            // 
            // RadioGroupDumpMode1
            // 
            this.RadioGroupDumpMode1.AutoSize = true;
            this.RadioGroupDumpMode1.Location = new System.Drawing.Point(9, 20);
            this.RadioGroupDumpMode1.Name = "RadioGroupDumpMode1";
            this.RadioGroupDumpMode1.Size = new System.Drawing.Size(95, 19);
            this.RadioGroupDumpMode1.TabIndex = 0;
            this.RadioGroupDumpMode1.TabStop = true;
            this.RadioGroupDumpMode1.Text = "radioButton1";
            this.RadioGroupDumpMode1.UseVisualStyleBackColor = true;
            this.RadioGroupDumpMode1.CheckedChanged += new System.EventHandler(this.RadioGroupDumpMode_CheckedChanged);
            // 
            // LabelFileName
            // 
            this.LabelFileName.AutoSize = true;
            this.LabelFileName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelFileName.Location = new System.Drawing.Point(8, 123);
            this.LabelFileName.Name = "LabelFileName";
            this.LabelFileName.Size = new System.Drawing.Size(41, 15);
            this.LabelFileName.TabIndex = 1;
            this.LabelFileName.Text = "label1";
            // 
            // EditFileName
            // 
            this.EditFileName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EditFileName.Location = new System.Drawing.Point(97, 119);
            this.EditFileName.Name = "EditFileName";
            this.EditFileName.Size = new System.Drawing.Size(120, 21);
            this.EditFileName.TabIndex = 2;
            this.EditFileName.Text = "Dump.txt";
            // 
            // ButtonOK
            // 
            this.ButtonOK.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonOK.Location = new System.Drawing.Point(26, 160);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(74, 23);
            this.ButtonOK.TabIndex = 3;
            this.ButtonOK.Text = "button1";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonCancel.Location = new System.Drawing.Point(127, 160);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(74, 23);
            this.ButtonCancel.TabIndex = 4;
            this.ButtonCancel.Text = "button1";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // DumpTextSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(228, 195);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.EditFileName);
            this.Controls.Add(this.LabelFileName);
            this.Controls.Add(this.RadioGroupDumpMode);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DumpTextSetup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dump Text Setup";
            this.RadioGroupDumpMode.ResumeLayout(false);
            this.RadioGroupDumpMode.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
