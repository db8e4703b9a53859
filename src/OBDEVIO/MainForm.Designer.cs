namespace OBDEVIO
{
    partial class MainForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.textBoxFile1 = new System.Windows.Forms.TextBox();
            this.buttonWrite1 = new System.Windows.Forms.Button();
            this.textBoxFile2 = new System.Windows.Forms.TextBox();
            this.buttonWrite2 = new System.Windows.Forms.Button();
            this.checkBoxIntrFls = new System.Windows.Forms.CheckBox();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(12, 12);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(120, 19);
            this.textBoxPort.TabIndex = 0;
            // 
            // textBoxFile1
            // 
            this.textBoxFile1.Location = new System.Drawing.Point(12, 41);
            this.textBoxFile1.Name = "textBoxFile1";
            this.textBoxFile1.Size = new System.Drawing.Size(360, 19);
            this.textBoxFile1.TabIndex = 1;
            // 
            // buttonWrite1
            // 
            this.buttonWrite1.Location = new System.Drawing.Point(380, 39);
            this.buttonWrite1.Name = "buttonWrite1";
            this.buttonWrite1.Size = new System.Drawing.Size(75, 23);
            this.buttonWrite1.TabIndex = 2;
            this.buttonWrite1.Text = "Write 1";
            this.buttonWrite1.UseVisualStyleBackColor = true;
            this.buttonWrite1.Click += new System.EventHandler(this.buttonWrite1_Click);
            // 
            // textBoxFile2
            // 
            this.textBoxFile2.Location = new System.Drawing.Point(12, 70);
            this.textBoxFile2.Name = "textBoxFile2";
            this.textBoxFile2.Size = new System.Drawing.Size(360, 19);
            this.textBoxFile2.TabIndex = 3;
            // 
            // buttonWrite2
            // 
            this.buttonWrite2.Location = new System.Drawing.Point(380, 68);
            this.buttonWrite2.Name = "buttonWrite2";
            this.buttonWrite2.Size = new System.Drawing.Size(75, 23);
            this.buttonWrite2.TabIndex = 4;
            this.buttonWrite2.Text = "Write 2";
            this.buttonWrite2.UseVisualStyleBackColor = true;
            this.buttonWrite2.Click += new System.EventHandler(this.buttonWrite2_Click);
            // 
            // checkBoxIntrFls
            // 
            this.checkBoxIntrFls.AutoSize = true;
            this.checkBoxIntrFls.Location = new System.Drawing.Point(12, 97);
            this.checkBoxIntrFls.Name = "checkBoxIntrFls";
            this.checkBoxIntrFls.Size = new System.Drawing.Size(130, 16);
            this.checkBoxIntrFls.TabIndex = 5;
            this.checkBoxIntrFls.Text = "write internal flash";
            this.checkBoxIntrFls.UseVisualStyleBackColor = true;
            // 
            // textBoxLog
            // 
            this.textBoxLog.Location = new System.Drawing.Point(12, 121);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(443, 200);
            this.textBoxLog.TabIndex = 6;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(467, 333);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.textBoxFile1);
            this.Controls.Add(this.buttonWrite1);
            this.Controls.Add(this.textBoxFile2);
            this.Controls.Add(this.buttonWrite2);
            this.Controls.Add(this.checkBoxIntrFls);
            this.Controls.Add(this.textBoxLog);
            this.Name = "MainForm";
            this.Text = "OBDEVIO";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.TextBox textBoxPort;
        internal System.Windows.Forms.TextBox textBoxFile1;
        internal System.Windows.Forms.Button buttonWrite1;
        internal System.Windows.Forms.TextBox textBoxFile2;
        internal System.Windows.Forms.Button buttonWrite2;
        internal System.Windows.Forms.CheckBox checkBoxIntrFls;
        internal System.Windows.Forms.TextBox textBoxLog;
    }
}
