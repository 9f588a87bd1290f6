/*
 * Main window whose button opens FormUpgrade modally with the shared DebugForm; CreateTCPCommand
 * frames commands for the device over one static TCP connection, reopened from the DeviceAddress
 * and DevicePort settings when it is missing or disconnected.
 */
using System;
using System.Configuration;
using System.Net.Sockets;
using System.Windows.Forms;

namespace HHD264
{
    public class Form1 : Form
    {
        public enum DEVICECOMMANDS
        {
            COMMAND_UPGRADE_FIRMWARE
        }

        static TcpClient Device;
        public DebugForm _DbgForm = new DebugForm();
        private System.Windows.Forms.Button buttonForm1Upgrade;

        public Form1()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.buttonForm1Upgrade = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonForm1Upgrade
            // 
            this.buttonForm1Upgrade.Location = new System.Drawing.Point(12, 12);
            this.buttonForm1Upgrade.Name = "buttonForm1Upgrade";
            this.buttonForm1Upgrade.Size = new System.Drawing.Size(120, 23);
            this.buttonForm1Upgrade.TabIndex = 0;
            this.buttonForm1Upgrade.Text = "Upgrade Firmware";
            this.buttonForm1Upgrade.UseVisualStyleBackColor = true;
            this.buttonForm1Upgrade.Click += new System.EventHandler(this.buttonForm1Upgrade_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 101);
            this.Controls.Add(this.buttonForm1Upgrade);
            this.Name = "Form1";
            this.Text = "Device";
            this.ResumeLayout(false);
        }

        private void buttonForm1Upgrade_Click(object sender, EventArgs e)
        {
            using (FormUpgrade Upgrade = new FormUpgrade(_DbgForm))
            {
                Upgrade.ShowDialog(this);
            }
        }

        /// <summary>
        /// Writes Value big-endian whatever the host byte order: 1013 gives bytes 00 00 03 F5 at
        /// Index through Index+3.
        /// </summary>
        static void PutUInt32(byte[] Buffer, int Index, UInt32 Value)
        {
            byte[] target = BitConverter.GetBytes(Value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(target);
            }
            Array.Copy(target, 0, Buffer, Index, 4);
        }

        /// <summary>
        /// CMDBuffer needs at least 8 bytes for the command code and then the payload length; its
        /// later bytes go out as the caller left them, followed by the payload.
        /// </summary>
        public static void CreateTCPCommand(ref byte[] CMDBuffer, DEVICECOMMANDS Command, ref byte[] Payload)
        {
            PutUInt32(CMDBuffer, 0, Convert.ToUInt32(Command));
            PutUInt32(CMDBuffer, 4, Convert.ToUInt32(Payload.Length));
            if (Device == null || !Device.Connected)
            {
                Device = new TcpClient();
                Device.Connect(ConfigurationManager.AppSettings["DeviceAddress"], int.Parse(ConfigurationManager.AppSettings["DevicePort"]));
            }
            NetworkStream Stream = Device.GetStream();
            Stream.Write(CMDBuffer, 0, CMDBuffer.Length);
            Stream.Write(Payload, 0, Payload.Length);
        }
    }
}
