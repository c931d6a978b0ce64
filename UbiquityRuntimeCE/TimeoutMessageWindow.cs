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
        return this.Hwnd;
    }
    protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message message) {
if(message.HWnd == this.Hwnd && message.Msg==(int)MessageHub.GetInstance().GetRefreshMessageId())
{
	host.HandleControlMessage((ControlMessageType)message.WParam.ToInt32() , message.LParam);
}
else
	base.WndProc(ref message);
    }
}
