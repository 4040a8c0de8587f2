namespace FS2KML
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonSelectFSDB = new System.Windows.Forms.Button();
            this.buttonView = new System.Windows.Forms.Button();
            this.buttonGo = new System.Windows.Forms.Button();
            this.textBoxFSDB = new System.Windows.Forms.TextBox();
            this.openFileDialogFSDB = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // buttonSelectFSDB
            // 
            this.buttonSelectFSDB.Location = new System.Drawing.Point(12, 12);
            this.buttonSelectFSDB.Name = "buttonSelectFSDB";
            this.buttonSelectFSDB.Size = new System.Drawing.Size(76, 23);
            this.buttonSelectFSDB.TabIndex = 0;
            this.buttonSelectFSDB.Text = "Select FSDB";
            this.buttonSelectFSDB.UseVisualStyleBackColor = true;
            this.buttonSelectFSDB.Click += new System.EventHandler(this.buttonSelectFSDB_Click);
            // 
            // buttonView
            // 
            this.buttonView.Enabled = false;
            this.buttonView.Location = new System.Drawing.Point(197, 41);
            this.buttonView.Name = "buttonView";
            this.buttonView.Size = new System.Drawing.Size(75, 23);
            this.buttonView.TabIndex = 1;
            this.buttonView.Text = "View";
            this.buttonView.UseVisualStyleBackColor = true;
            this.buttonView.Click += new System.EventHandler(this.buttonView_Click);
            // 
            // buttonGo
            // 
            this.buttonGo.Location = new System.Drawing.Point(13, 41);
            this.buttonGo.Name = "buttonGo";
            this.buttonGo.Size = new System.Drawing.Size(75, 23);
            this.buttonGo.TabIndex = 2;
            this.buttonGo.Text = "Create";
            this.buttonGo.UseVisualStyleBackColor = true;
            this.buttonGo.Click += new System.EventHandler(this.buttonGo_Click);
            // 
            // textBoxFSDB
            // 
            this.textBoxFSDB.Location = new System.Drawing.Point(94, 15);
            this.textBoxFSDB.Name = "textBoxFSDB";
            this.textBoxFSDB.Size = new System.Drawing.Size(178, 20);
            this.textBoxFSDB.TabIndex = 3;
            this.textBoxFSDB.TextChanged += new System.EventHandler(this.textBoxFSDB_TextChanged);
            // 
            // openFileDialogFSDB
            // 
            this.openFileDialogFSDB.FileName = "*.fsdb";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 70);
            this.Controls.Add(this.textBoxFSDB);
            this.Controls.Add(this.buttonGo);
            this.Controls.Add(this.buttonView);
            this.Controls.Add(this.buttonSelectFSDB);
            this.Name = "FormMain";
            this.Text = "FS2KML v0.1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonSelectFSDB;
        private System.Windows.Forms.Button buttonView;
        private System.Windows.Forms.Button buttonGo;
        private System.Windows.Forms.TextBox textBoxFSDB;
        private System.Windows.Forms.OpenFileDialog openFileDialogFSDB;
    }
}
