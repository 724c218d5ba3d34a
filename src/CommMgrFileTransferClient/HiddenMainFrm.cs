/*
 * A hidden Windows Forms form that builds a binary message and a TCP client channel, which
 * defaults to localhost:8099, and then creates the file-transfer service proxy from them in its
 * constructor.
 */
using System.Windows.Forms;
using BelviNor;
using RemObjects.SDK;

namespace CommMgrFileTransferClient
{
    /// <summary>
    /// The hidden form that owns the channel, the message and the service proxy behind API.
    /// </summary>
    public class HiddenMainFrm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private BinMessage message;
        public TcpClientChannel ClientChannel;
        public IFileTransferService fFileTransfer;

        public HiddenMainFrm()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because message and ClientChannel stay
            // null until InitializeComponent assigns them.
            fFileTransfer = CoFileTransferService.Create(message, ClientChannel);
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
            this.components = new System.ComponentModel.Container();
            this.message = new BinMessage();
            this.ClientChannel = new TcpClientChannel();
            this.SuspendLayout();
            // 
            // ClientChannel
            // 
            this.ClientChannel.Hostname = "localhost";
            this.ClientChannel.Port = 8099;
            // 
            // HiddenMainFrm
            // 
            this.ClientSize = new System.Drawing.Size(120, 40);
            this.Name = "HiddenMainFrm";
            this.ShowInTaskbar = false;
            this.Text = "HiddenMainFrm";
            this.ResumeLayout(false);
        }
    }
}
