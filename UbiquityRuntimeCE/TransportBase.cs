/*
 * Declares the contract that each transport subclass must fill: connect and disconnect, start and
 * stop, reset, dispose, sync scheduling, commands, flushing, mode, refresh, authentication and
 * power state, plus two public handler fields. No member has a body here, so call order and error
 * handling rest entirely on the implementations.
 */
using System;
internal abstract class TransportBase : IDisposable
	{
	#region public member data

	/// <summary>
	/// Channel and Cache are public and never assigned here, so they stay null until a subclass or
	/// caller sets them.
	/// </summary>
	public ResultHandler Channel;
	public MessageHandler Cache;
	#endregion
	
	#region public methods
	public abstract void Connect();
	#region memberfunctions...
	public abstract void Disconnect();
	public abstract void Start();
	public abstract void Stop();

	public abstract void Reset();
	#endregion

	#region IDisposable Members

	public abstract void Dispose();

	#endregion

	#endregion

	#region virtual methods
	#region memberfunctions...

	/// <summary>
	/// Nothing here checks that startTime precedes stopTime, so each override has to handle the
	/// arguments in either order.
	/// </summary>
	public abstract void ScheduleSync(string TenChar_firstIDStr_inBcd8el,
	                            DateTime startTime,DateTime stopTime,
	                            bool abortIfReportStillRunning);
	public abstract void SendCommand(string BriefCmdChar_newline_in_B8Pcol7);
	public abstract void Flush();
	public abstract void ConfigureMode(bool abortPackageIfNoTags, 
												bool bDataOnlyPooled);
	public abstract void Refresh();
	public abstract void Authenticate(bool bDataOnlyPooled, string strTag,
										 string strBindKey, string strEAFPath);
	public abstract void SetEnabled(bool bPowerState);
	#endregion
	#endregion
	}
