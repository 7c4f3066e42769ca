/*
 * Shows a black window filled by a docked rich text box. DisplayText appends each string it
 * receives and then a newline. The constructor builds the box, so DisplayText works on any
 * constructed form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VehiclesKeeperV
{
    public class DEBUG_FORM : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.RichTextBox DebugRTB;

        
        public DEBUG_FORM()
        {
            this.InitializeComponent();
        }

        public void DisplayText(string Text)
        {
            // Appending keeps earlier lines, so the text only grows until the box is cleared
            // elsewhere.
            this.DebugRTB.AppendText(Text + Environment.NewLine);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.DebugRTB = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            this.DebugRTB.BackColor = System.Drawing.Color.Black;
            this.DebugRTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DebugRTB.ForeColor = System.Drawing.Color.LightGray;
            this.DebugRTB.Location = new System.Drawing.Point(0, 0);
            this.DebugRTB.Name = "DebugRTB";
            this.DebugRTB.Size = new System.Drawing.Size(584, 907);
            this.DebugRTB.TabIndex = 0;
            this.DebugRTB.Text = "";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(584, 907);
            this.Controls.Add(this.DebugRTB);
            this.Name = "DEBUG_FORM";
            this.Text = "DEBUG_FORM";
            this.ResumeLayout(false);
        }

    }
}
