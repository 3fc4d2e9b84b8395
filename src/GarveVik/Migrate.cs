/*
 * Shows a fixed tool window, centered on screen, with no window buttons and no taskbar entry. It
 * holds a marquee progress bar under a wait message.
 */
using System;
using System.ComponentModel;


using System.Windows.Forms;


namespace GarveVik
{
    public class Migrate : Form
    {
        System.ComponentModel.IContainer components;
        ProgressBar progressBar1;
        Label label1;

        public Migrate()
        {
            InitializeComponent();
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Disposes the designer container only on explicit disposal, then lets the base form clean
        /// up.
        /// </summary>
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

            this.progressBar1 = new System.Windows.Forms.ProgressBar { Location = new System.Drawing.Point(16, 34), Margin = new System.Windows.Forms.Padding { All = 0}, Name = "progressBar1", Size = new System.Drawing.Size(491, 28), Style = System.Windows.Forms.ProgressBarStyle.Marquee, TabIndex = 0, Value = 100 };
            this.label1 = new System.Windows.Forms.Label { AutoSize = true, Location = new System.Drawing.Point(16, 8), Margin = new System.Windows.Forms.Padding(4,0,4,0), Name = "label1", Size = new System.Drawing.Size(295, 17), TabIndex = 1, Text = "Please wait while we upgrade your products..." };
            this.SuspendLayout();
            this.label1.Click += new System.EventHandler(this.label1_Click);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(527, 56);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(531, 96);
            this.Name = "Migrate";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TradingApp Store";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
