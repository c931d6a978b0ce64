/*
 * Links a confirmation dialog and an assistance dialog to a transport. Each dialog runs modally on
 * its own new thread, centered on the primary screen. Each dialog is given one of the controller's
 * delegate fields, which at construction hold OnFlagChanged and OnMessageReceived. These handlers
 * either enable the transport or call Authenticate on it, passing null details or the
 * organization, department and location from the message. Dispose removes the controller's own
 * handlers from both delegates, and does so only once.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

internal sealed class ShellController : IDisposable
{
	private Thread ownerThread;

	private EventHandler<FlagChangedArgs> flagChanged;

	private EventHandler<MessageEventArgs> messageReceived;

	private bool disposed;

	private Form form;

	private TransportBase transport;

	public ShellController(Form form, TransportBase transport)
	{
		this.SetForm(form);
		this.SetTransport(transport);
		this.ownerThread = Thread.CurrentThread;
		this.flagChanged += this.OnFlagChanged;
		this.messageReceived += this.OnMessageReceived;
	}

	public void ShowErrorDialogInThread(bool recoverable)
	{
		Thread thread;
		ShellController.ErrorDialogLauncher launcher = new ShellController.ErrorDialogLauncher();
		launcher.Recoverable = recoverable;
		launcher.Owner = this;
		thread = new Thread(new ThreadStart(launcher.Run));
		thread.Start();
	}

	public void ShowNotificationDialog()
	{
		// The dialog receives the delegate value current at this moment. Delegates are immutable,
		// so handlers removed later are still in the dialog's copy.
		Thread thread = new Thread(delegate()
		{
			AssistanceDialog dialog = new AssistanceDialog(this.messageReceived);
			this.CenterOnScreen(dialog);
			dialog.ShowDialog();
			dialog.Dispose();
		});
		thread.Start();
	}

	private void OnFlagChanged(object sender, FlagChangedArgs e)
	{
		// A true flag enables the transport; a false flag requests authentication with no
		// organization, department or location.
		if (e.GetFlag())
		{
			this.GetTransport().SetEnabled(true);
			return;
		}
		this.GetTransport().Authenticate(true, null, null, null);
	}

	private void OnMessageReceived(object sender, MessageEventArgs e)
	{
		TransportBase target = this.GetTransport();
		target.Authenticate(true, e.GetOrganization(), e.GetDepartment(), e.GetLocation());
	}

	private void CenterOnScreen(Form dialog)
	{
		Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
		// A working area 800 pixels wide and a dialog 300 pixels wide give left = 250. The top is
		// worked out the same way from the heights.
		int left = workingArea.Width / 2 - dialog.Width / 2;
		Rectangle workingArea2 = Screen.PrimaryScreen.WorkingArea;
		dialog.Location = new Point(left, workingArea2.Height / 2 - dialog.Height / 2);
	}

	private Form GetForm()
	{
		return this.form;
	}

	private void SetForm(Form value)
	{
		this.form = value;
	}

	private TransportBase GetTransport()
	{
		return this.transport;
	}

	private void SetTransport(TransportBase value)
	{
		this.transport = value;
	}

	/// <summary>
	/// These accessors lock on the instance, so concurrent adds and removes do not lose handlers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	private void AddFlagChangedHandler(EventHandler<FlagChangedArgs> handler)
	{
		this.flagChanged += handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	private void RemoveFlagChangedHandler(EventHandler<FlagChangedArgs> handler)
	{
		this.flagChanged -= handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	private void AddMessageHandler(EventHandler<MessageEventArgs> handler)
	{
		this.messageReceived += handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	private void RemoveMessageHandler(EventHandler<MessageEventArgs> handler)
	{
		this.messageReceived -= handler;
	}

	protected void ReleaseHandlers(bool disposing)
	{
		// The disposed flag makes every call after the first do nothing.
		if (!this.disposed)
		{
			if (disposing)
			{
				this.flagChanged -= this.OnFlagChanged;
				this.messageReceived -= this.OnMessageReceived;
			}
			this.disposed = true;
		}
	}

	public void Dispose()
	{
		this.ReleaseHandlers(true);
	}

	/// <summary>
	/// Carries the owner and the recoverable flag into the thread that ShowErrorDialogInThread
	/// starts.
	/// </summary>
	private sealed class ErrorDialogLauncher
	{
		public ShellController Owner;

		public bool Recoverable;

		public void Run()
		{
			ConfirmDialog dialog = new ConfirmDialog(this.Recoverable, this.Owner.flagChanged);
			this.Owner.CenterOnScreen(dialog);
			dialog.ShowDialog();
			dialog.Dispose();
		}
	}
}
