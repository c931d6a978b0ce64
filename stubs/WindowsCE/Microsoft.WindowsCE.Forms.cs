// Stand-in for Microsoft.WindowsCE.Forms, the Windows CE host's library (MessageWindow, Message, InputPanel).
// A MessageWindow here is a UDP socket on loopback: its Hwnd is the port, a caption given to it is
// registered in a folder of this machine so that other processes of the program find it (FindWindow),
// and a message sent to it runs its WndProc in the receiving process.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message message = new Message();
            message.HWnd = hWnd;
            message.Msg = msg;
            message.WParam = wparam;
            message.LParam = lparam;
            return message;
        }
    }

    public class MessageWindow : IDisposable
    {
        public static string WindowFolder = Path.Combine(Path.GetTempPath(), "ubiquity-windows");
        private readonly UdpClient socket;
        private readonly Thread reader;
        private string text;
        private volatile bool disposed;

        public MessageWindow()
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
        }

        public IntPtr Hwnd
        {
            get { return new IntPtr(((IPEndPoint)socket.Client.LocalEndPoint).Port); }
        }

        // The caption; a window with a caption can be found from other processes.
        public string Text
        {
            get { return text; }
            set
            {
                Unregister();
                text = value;
                if (!string.IsNullOrEmpty(text))
                {
                    Directory.CreateDirectory(WindowFolder);
                    File.WriteAllText(CaptionFile(text), Hwnd.ToInt32() + " " + System.Diagnostics.Process.GetCurrentProcess().Id);
                }
            }
        }

        internal static string CaptionFile(string caption)
        {
            return Path.Combine(WindowFolder, Uri.EscapeDataString(caption));
        }

        // The window registered under the caption, or zero when none answers.
        public static IntPtr FindWindow(string caption)
        {
            try
            {
                string[] entry = File.ReadAllText(CaptionFile(caption)).Split(' ');
                // the window lives while the process that registered it runs
                System.Diagnostics.Process.GetProcessById(int.Parse(entry[1])).Dispose();
                return new IntPtr(int.Parse(entry[0]));
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is FormatException || e is IndexOutOfRangeException)
            {
                return IntPtr.Zero;
            }
        }

        // Posts the message to the window whose Hwnd it names, in whatever process of this machine.
        public static void PostMessage(ref Message message)
        {
            byte[] data = new byte[16];
            BitConverter.GetBytes(message.HWnd.ToInt32()).CopyTo(data, 0);
            BitConverter.GetBytes(message.Msg).CopyTo(data, 4);
            BitConverter.GetBytes(message.WParam.ToInt32()).CopyTo(data, 8);
            BitConverter.GetBytes(message.LParam.ToInt32()).CopyTo(data, 12);
            using (UdpClient client = new UdpClient())
            {
                try
                {
                    client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, message.HWnd.ToInt32()));
                }
                catch (SocketException)
                {
                    // no such window (any more): the message is lost, as PostMessage to a closed window
                }
            }
        }

        public static void SendMessage(ref Message message)
        {
            PostMessage(ref message);
        }

        private void Read()
        {
            IPEndPoint from = null;
            while (!disposed)
            {
                byte[] data;
                try
                {
                    data = socket.Receive(ref from);
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (data.Length < 16)
                {
                    continue;
                }
                Message message = Message.Create(new IntPtr(BitConverter.ToInt32(data, 0)), BitConverter.ToInt32(data, 4),
                    new IntPtr(BitConverter.ToInt32(data, 8)), new IntPtr(BitConverter.ToInt32(data, 12)));
                WndProc(ref message);
            }
        }

        protected virtual void WndProc(ref Message message)
        {
        }

        private void Unregister()
        {
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    File.Delete(CaptionFile(text));
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            disposed = true;
            Unregister();
            socket.Close();
        }
    }

    // The soft keyboard of the device; this machine has none to show.
    public class InputPanel : IDisposable
    {
        public bool Enabled { get; set; }

        public void Dispose()
        {
        }
    }
}
