/*
 * Dialog that lets the user pick a favorites folder, defaulting to the user's Favorites folder,
 * and runs the export through a MainGenerator on a worker thread. The generator reports back
 * through two events whose sender carries the data: the percent for progress, and the finished
 * page's full path at the end. The status bar, with its progress bar and a Cancel button added at
 * load, is shown only while an export runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FavoritesExport
{
    public class MainForm : Form
    {
        private IContainer components;
        private FolderBrowserDialog folderBrowserDialog;
        private TextBox textPath;
        private Label label1;
        private Button btnBrowse;
        private Button btnGenerate;
        private Button btnClose;
        private StatusStrip statusBar;
        private Panel panelMain;
        private ToolStripStatusLabel statusProgressLabel;
        private ToolStripProgressBar statusProgressBar;
        private MainGenerator mGenerator;

        // Dispose the components if there are any:
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            folderBrowserDialog = new FolderBrowserDialog();
            textPath = new TextBox();
            label1 = new Label();
            btnBrowse = new Button();
            btnGenerate = new Button();
            btnClose = new Button();
            statusBar = new StatusStrip();
            statusProgressLabel = new ToolStripStatusLabel();
            statusProgressBar = new ToolStripProgressBar();
            panelMain = new Panel();
            statusBar.SuspendLayout();
            panelMain.SuspendLayout();
            SuspendLayout();
            // 
            // textPath
            // 
            textPath.Location = new Point(128, 16);
            textPath.Name = "textPath";
            textPath.ReadOnly = true;
            textPath.Size = new Size(272, 20);
            textPath.TabIndex = 0;
            // 
            // label1
            // 
            label1.Location = new Point(16, 16);
            label1.Name = "label1";
            label1.Size = new Size(100, 23);
            label1.TabIndex = 1;
            label1.Text = "Favorites path:";
            label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnBrowse
            // 
            btnBrowse.Location = new Point(408, 16);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(24, 24);
            btnBrowse.TabIndex = 2;
            btnBrowse.Text = "...";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // btnGenerate
            // 
            btnGenerate.Location = new Point(128, 64);
            btnGenerate.Name = "btnGenerate";
            btnGenerate.Size = new Size(88, 23);
            btnGenerate.TabIndex = 3;
            btnGenerate.Text = "Generate";
            btnGenerate.UseVisualStyleBackColor = true;
            btnGenerate.Click += btnGenerate_Click;
            // 
            // btnClose
            // 
            btnClose.Location = new Point(272, 64);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(88, 23);
            btnClose.TabIndex = 4;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // statusBar
            // 
            statusBar.Items.AddRange(new ToolStripItem[] { statusProgressLabel, statusProgressBar });
            statusBar.Location = new Point(0, 111);
            statusBar.Name = "statusBar";
            statusBar.Size = new Size(463, 22);
            statusBar.SizingGrip = false;
            statusBar.TabIndex = 5;
            statusBar.Visible = false;
            // 
            // statusProgressLabel
            // 
            statusProgressLabel.Name = "statusProgressLabel";
            statusProgressLabel.Size = new Size(64, 17);
            statusProgressLabel.Text = "Generating:";
            // 
            // statusProgressBar
            // 
            statusProgressBar.AutoSize = false;
            statusProgressBar.Name = "statusProgressBar";
            statusProgressBar.Size = new Size(300, 16);
            // 
            // panelMain
            // 
            panelMain.BackColor = Color.Transparent;
            panelMain.Controls.Add(btnClose);
            panelMain.Controls.Add(textPath);
            panelMain.Controls.Add(label1);
            panelMain.Controls.Add(btnGenerate);
            panelMain.Controls.Add(btnBrowse);
            panelMain.Dock = DockStyle.Fill;
            panelMain.Location = new Point(0, 0);
            panelMain.Name = "panelMain";
            panelMain.Size = new Size(463, 133);
            panelMain.TabIndex = 6;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(463, 133);
            Controls.Add(panelMain);
            Controls.Add(statusBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Favorites Export Tool";
            FormClosing += MainForm_FormClosing;
            Load += MainForm_Load;
            statusBar.ResumeLayout(false);
            statusBar.PerformLayout();
            panelMain.ResumeLayout(false);
            panelMain.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            mGenerator = new MainGenerator();
            mGenerator.ProgressChanged += mGenerator_ProgressChanged;
            mGenerator.GenerationFinished += mGenerator_GenerationFinished;
            // Adding the generator as a child control gives it a window handle on the UI thread,
            // which its Invoke calls use to run the event handlers here.
            Controls.Add(mGenerator);

            statusProgressBar.Maximum = 100;
            var btn = new ToolStripButton("Cancel");
            statusBar.Items.Add(btn);
            btn.Alignment = ToolStripItemAlignment.Right;
            btn.Click += btnCancelGenerate_Click;

            textPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
        }

        #region handle buttons

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            folderBrowserDialog.ShowNewFolderButton = false;
            folderBrowserDialog.SelectedPath = textPath.Text;
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                textPath.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            mGenerator.Stop();
            statusBar.Visible = false;
        }

        private void btnCancelGenerate_Click(object sender, EventArgs e)
        {
            mGenerator.Stop();
            statusBar.Visible = false;
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            if (!System.IO.Directory.Exists(textPath.Text))
            {
                MessageBox.Show("Selected directory not exists");
                return;
            }
            statusProgressBar.Value = 0;
            statusBar.Visible = true;

            // Start returns at once while a worker is still running, so a second click does not
            // begin a second export.
            mGenerator.Start(textPath.Text);
        }

        #endregion

        private void mGenerator_ProgressChanged(object sender, EventArgs args)
        {
            int percent;
            // The percent arrives boxed as the sender, so it is read back by parsing its text.
            if (Int32.TryParse(sender.ToString(), out percent))
            {
                // PerformStep adds the bar's step of 10, so the value is set after it.
                statusProgressBar.PerformStep();
                statusProgressBar.Value = percent;
            }
        }

        private void mGenerator_GenerationFinished(object sender, EventArgs args)
        {
            statusBar.Visible = false;
            // The sender is the page's full path, and starting it opens the page in the program
            // tied to its file type. This also runs after a stop or a read error, since the worker
            // reports finishing in every case.
            System.Diagnostics.Process.Start(sender.ToString());
        }
    }
}
