internal sealed class TimeoutMessageWindow : Microsoft.WindowsCE.Forms.MessageWindow {
    private CommandLineHost host;
    private int elapsedSeconds;
    private int timeoutSeconds;
    private System.Windows.Forms.Timer timer;
    public TimeoutMessageWindow(CommandLineHost commandLineHost) {
        elapsedSeconds = 0;
        timeoutSeconds = -1;
        host = commandLineHost;
    }
    public void StartTimer(int seconds) {
        timeoutSeconds = seconds;
        elapsedSeconds = 0;
        if(timer!=null)
            timer.Dispose();
        timer = new System.Windows.Forms.Timer();
        timer.Interval = 1000;
        timer.Tick += new System.EventHandler(OnTimerTick);
        timer.Enabled = true;
    }
    private void OnTimerTick(object sender, System.EventArgs e) {
elapsedSeconds++;
if(elapsedSeconds==timeoutSeconds)
{
	timer.Enabled = false;
	host.OnTimeout();
}
    }
    public nint GetWindowHandle() {
        return (System.IntPtr)this.Hwnd;
    }
    protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message message) {
if(message.HWnd == (System.IntPtr)this.Hwnd && message.Msg==(int)MessageHub.GetInstance().GetRefreshMessageId())
{
	nint wParam=(nint)message.WParam;
	host.HandleControlMessage((ControlMessageType)((System.IntPtr)wParam).ToInt32() , message.LParam);
}
else
	base.WndProc(ref message);
    }
}
