using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace HHD264
{
    public class FormUpgrade : Form
    {
        public DebugForm _DbgForm;
        byte[] Memory = new byte[1];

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
            this.openFileDialogUpgradeForm = new System.Windows.Forms.OpenFileDialog();
            this.buttonUpgradeFormSelectFile = new System.Windows.Forms.Button();
            this.textBoxUpgradeFormFilename = new System.Windows.Forms.TextBox();
            this.buttonUpgradeFormCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // openFileDialogUpgradeForm
            // 
            this.openFileDialogUpgradeForm.Filter = "\"HHD264 Upgrade Files | *.PKG | All Files | *.*\"";
            this.openFileDialogUpgradeForm.Title = "Select File";
            // 
            // buttonUpgradeFormSelectFile
            // 
            this.buttonUpgradeFormSelectFile.Location = new System.Drawing.Point(12, 38);
            this.buttonUpgradeFormSelectFile.Name = "buttonUpgradeFormSelectFile";
            this.buttonUpgradeFormSelectFile.Size = new System.Drawing.Size(75, 56);
            this.buttonUpgradeFormSelectFile.TabIndex = 0;
            this.buttonUpgradeFormSelectFile.Text = "Select Firmware File";
            this.buttonUpgradeFormSelectFile.UseVisualStyleBackColor = true;
            this.buttonUpgradeFormSelectFile.Click += new System.EventHandler(this.buttonUpgradeFormSelectFile_Click);
            // 
            // textBoxUpgradeFormFilename
            // 
            this.textBoxUpgradeFormFilename.Location = new System.Drawing.Point(5, 12);
            this.textBoxUpgradeFormFilename.Name = "textBoxUpgradeFormFilename";
            this.textBoxUpgradeFormFilename.Size = new System.Drawing.Size(271, 20);
            this.textBoxUpgradeFormFilename.TabIndex = 1;
            // 
            // buttonUpgradeFormCancel
            // 
            this.buttonUpgradeFormCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonUpgradeFormCancel.Location = new System.Drawing.Point(212, 67);
            this.buttonUpgradeFormCancel.Name = "buttonUpgradeFormCancel";
            this.buttonUpgradeFormCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonUpgradeFormCancel.TabIndex = 2;
            this.buttonUpgradeFormCancel.Text = "Cancel";
            this.buttonUpgradeFormCancel.UseVisualStyleBackColor = true;
            this.buttonUpgradeFormCancel.Click += new System.EventHandler(this.buttonUpgradeFormCancel_Click);
            // 
            // FormUpgrade
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonUpgradeFormCancel;
            this.ClientSize = new System.Drawing.Size(288, 112);
            this.Controls.Add(this.buttonUpgradeFormCancel);
            this.Controls.Add(this.textBoxUpgradeFormFilename);
            this.Controls.Add(this.buttonUpgradeFormSelectFile);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpgrade";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Upgrade Firmware";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.OpenFileDialog openFileDialogUpgradeForm;
        private System.Windows.Forms.Button buttonUpgradeFormSelectFile;
        private System.Windows.Forms.TextBox textBoxUpgradeFormFilename;
        private System.Windows.Forms.Button buttonUpgradeFormCancel;

        public FormUpgrade(DebugForm DbgForm)
        {
            InitializeComponent();
            _DbgForm = DbgForm;
        }

        private void buttonUpgradeFormCancel_Click(object sender, EventArgs e)
        {

        }

        public bool ReadBinImage(string BinFile)
        {
            bool Success = false;
            if (System.IO.File.Exists(BinFile))
            {
                Success = true;
                try
                {
                    using (BinaryReader BinR = new BinaryReader(File.Open(BinFile, FileMode.Open, FileAccess.Read)))
                    {
                        Array.Resize(ref Memory, (int)BinR.BaseStream.Length);
                        BinR.Close();
                        Memory = System.IO.File.ReadAllBytes(BinFile);
                    }
                }
                catch (FileNotFoundException) // FileNotFoundException
                {
                    _DbgForm.Error("ERROR ReadBinImage() Unable to open file - (" + Marshal.GetLastWin32Error().ToString() + ")\n", true, null);
                    Success = false;
                }
            }
            else
            {
                _DbgForm.Error("ERROR ReadBinImage() File doesn't exist - (" + Marshal.GetLastWin32Error().ToString() + ")\n", true, null);
                Success = false;
            }
            return Success;
        }

        private void buttonUpgradeFormSelectFile_Click(object sender, EventArgs e)
        {
            //Create the dialog  
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Firmware files (*.pkg;)|*.pkg;|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = false;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    UInt32 Offset = 0;

                    UInt32 Count;
                    int ChunkSize = 8192;
                    textBoxUpgradeFormFilename.Text = openFileDialog1.FileName;
                    if (ReadBinImage(openFileDialog1.FileName))
                    {
                        Count = (uint)Memory.Length;
                        while (Count > 0)
                        {
                            byte[] CMDBuffer = new byte[20];
                            byte[] Payload = new byte[13];
                            Payload[0] = 1;
                            byte[] target = BitConverter.GetBytes(Convert.ToUInt32(Memory.Length));
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(target);
                            }
                            Array.Copy(target, 0, Payload, 1, 4);
                            target = BitConverter.GetBytes(Offset);
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(target);
                            }
                            Array.Copy(target, 0, Payload, 5, 4);
                            if (Count < ChunkSize)
                            {
                                ChunkSize = (int)(Memory.Length - Offset);
                            }
                            target = BitConverter.GetBytes(Convert.ToUInt32(ChunkSize));
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(target);
                            }
                            Array.Copy(target, 0, Payload, 9, 4);
                            Array.Resize(ref Payload, ChunkSize + 13);
                            Array.Copy(Memory, Offset, Payload, 13, ChunkSize);
                            Form1.CreateTCPCommand(ref CMDBuffer, Form1.DEVICECOMMANDS.COMMAND_UPGRADE_FIRMWARE, ref Payload);

                            Console.WriteLine("Sent {0}", Offset);

                            Offset += (uint)ChunkSize;
                            Count -= (uint)ChunkSize;
                        }
                    }
                }
                catch (Exception Err)
                {
                    _DbgForm.Error("ERROR buttonUpgradeFormSelectFile_Click() - (" + Marshal.GetLastWin32Error().ToString() + ")\n", true, Err);
                }
            }
        }
    }
}
