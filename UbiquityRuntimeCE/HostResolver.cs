using System.Net;
using System.Collections.Generic;

internal sealed partial class HostResolver
{
	private List<string> servers;
	private object syncRoot;
	private System.Threading.AutoResetEvent completed;
	public HostResolver(List<string> servers)
	{
		this.servers = servers;
		this.completed = new System.Threading.AutoResetEvent(false);
		this.syncRoot = new object();
	}
	public IPHostEntry ResolveHost(string host)
	{
		lock (this.syncRoot)
		{
			List<LookupTask> tasks = new List<LookupTask>();
			try
			{
				foreach (string server in this.servers)
				{
					LookupTask task = new LookupTask(server, host);
					task.AddCompleted(new LookupTask.LookupCallback(this.OnLookupCompleted));
					tasks.Add(task);
					task.Start();
				}
				while (!AllDone(tasks))
				{
					this.completed.WaitOne();
					IPHostEntry entry = FirstResult(tasks);
					if (entry != null)
					{
						return entry;
					}
				}
				return FirstResult(tasks) ?? throw new HostResolver.HostResolveException(host);
			}
			finally
			{
				this.DetachAll(tasks);
			}
		}
	}
	private static IPHostEntry FirstResult(List<LookupTask> tasks)
	{
		foreach (LookupTask task in tasks)
		{
			if (task.GetResult() != null)
			{
				return task.GetResult();
			}
		}
		return null;
	}
	private static bool AllDone(List<LookupTask> tasks)
	{
		bool done = true;
		foreach (LookupTask task in tasks)
		{
			if (!task.IsDone())
			{
				done = false;
				break;
			}
		}
		return done;
	}
	private void DetachAll(List<LookupTask> tasks)
	{
		foreach (LookupTask task in tasks)
		{
			task.RemoveCompleted(new LookupTask.LookupCallback(this.OnLookupCompleted));
		}
	}
	private void OnLookupCompleted(LookupTask task)
	{
		task.RemoveCompleted(new LookupTask.LookupCallback(this.OnLookupCompleted));
		this.completed.Set();
	}
}
