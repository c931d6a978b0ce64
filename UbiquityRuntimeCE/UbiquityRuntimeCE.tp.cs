[System.Reflection.DefaultMemberAttribute("Item")]
internal class ByteBuffer {
    protected byte[] data;
    protected int offset;
    public ByteBuffer(int size) {
        data = new byte[size];
        offset = 0;
    }
    public ByteBuffer(byte[] buffer, int startOffset) {
        data = buffer;
        offset = startOffset;
    }
    public char ReadChar(int position) {
return (char)System.BitConverter.ToChar(data, offset+position);
    }
    public void WriteChar(int position, char value) {
        System.Buffer.BlockCopy((System.Array)System.BitConverter.GetBytes(value), 0, (System.Array)data, offset+position, 2);
    }
    public int ReadInt32(int position) {
return (int)System.BitConverter.ToInt32(data, offset+position);
    }
    public void WriteInt32(int position, int value) {
        System.Buffer.BlockCopy((System.Array)System.BitConverter.GetBytes(value), 0, (System.Array)data, offset + position, 4);
    }
    public uint ReadUInt32(int position) {
return (uint)System.BitConverter.ToUInt32(data, offset+position);
    }
    public void WriteUInt32(int position, uint value) {
        System.Buffer.BlockCopy((System.Array)System.BitConverter.GetBytes(value), 0, (System.Array)data, offset+position, 4);
    }
    public short ReadInt16(int position) {
return (short)System.BitConverter.ToInt16(data, offset+position);
    }
    public void WriteInt16(int position, short value) {
        System.Buffer.BlockCopy((System.Array)System.BitConverter.GetBytes(value), 0, (System.Array)data, offset+position, 2);
    }
    public ushort ReadUInt16(int position) {
return (ushort)System.BitConverter.ToUInt16(data, offset+position);
    }
    public void WriteUInt16(int position, ushort value) {
        System.Buffer.BlockCopy((System.Array)System.BitConverter.GetBytes(value), 0, (System.Array)data, offset+position, 2);
    }
    public string ReadUnicodeString(int position, int length) {
string text = System.Text.Encoding.Unicode.GetString(data, offset+position, length);
int terminator = text.IndexOf('\0');
if(terminator>-1)
	text=text.Substring(0, terminator);
return(string)text;
    }
    public string ReadAsciiString(int position, int length) {
string text = System.Text.Encoding.ASCII.GetString(data, offset+position, length);
int terminator = text.IndexOf('\0');
if(terminator>-1)
	text=text.Substring(0, terminator);
return(string)text;
    }
    public byte[] ReadBytes(int position, int length) {
byte[] result = new byte[length];
System.Buffer.BlockCopy((System.Array)data, offset+position, (System.Array)result, 0, length);
return (byte[])result;
    }
    public void WriteString(string value, int position, int maxLength) {
System.Text.Encoding encoding=System.Text.Encoding.Unicode;
string source=value;
int charIndex=0;
int charCount=value.Length;
int limit=maxLength;
encoding.GetBytes(source, charIndex, System.Math.Min(charCount, limit), data, offset + position);
    }
    public byte ReadByte(int position) {
return (byte)data[offset+position];
    }
    public void WriteByte(int position, byte value) {
        data[offset+position] = value;
    }
    public object ReadValue(System.Type type, int position) {
if(type.IsPrimitive)
{
	if(type.BaseType==typeof(int) || type==typeof(int))
		return ReadInt32(position);
	else if(type.BaseType==typeof(short) || type==typeof(short))
		return ReadInt16(position);
	else if(type.BaseType==typeof(uint) || type==typeof(uint))
		return ReadUInt32(position);
	else if(type.BaseType==typeof(ushort) || type==typeof(ushort))
		return ReadUInt16(position);
	else if(type.BaseType==typeof(byte) || type==typeof(byte))
		return ReadByte(position);
}
return null;
    }
    public void WriteValue(System.Type type, int position, object value) {
if ( type.IsPrimitive )
{
    if( type.BaseType  == typeof(int) ||  type == typeof(int) )
    {
        WriteInt32(position, (int) value);
        return;
    }
    else if( type.BaseType  == typeof(short) ||  type == typeof(short) )
    {
        WriteInt16(position, (short) value);
        return;
    }
    else if( type.BaseType  == typeof(uint) ||  type == typeof(uint) )
    {
        WriteUInt32(position, (uint) value);
        return;
    }
    else if( type.BaseType  == typeof(ushort) ||  type == typeof(ushort) )
    {
        WriteUInt16(position, (ushort) value);
        return;
    }
    else if( type.BaseType  == typeof(byte) ||  type == typeof(byte) )
    {
        WriteByte(position, (byte) value);
        return;
    }
}
else if (type==typeof(string))
{
    WriteString((string) value, position, ((string)value).Length);
}
    }
    public byte[] GetBuffer() {
return (byte[])data;
    }
}
internal static class AdapterCatalog {
    public static System.Collections.Generic.List<PacketDetails> GetAdapters() {
return ReadAdapters();
    }
    public static string ToDeviceName(PacketDetails adapter) {
if(adapter.Name!=StringResources.GetResourceString(-1190932174) && !adapter.Name.StartsWith(StringResources.GetResourceString(-1190932217)))
	return(string)adapter.Name.Insert(0, StringResources.GetResourceString(-1190932217));
else return(string)adapter.Name;
    }
    public static string NormalizeDeviceName(string name) {
string candidate=name;

if( candidate != StringResources.GetResourceString(-1190932174) &&  !name.StartsWith(StringResources.GetResourceString(-1190932217)))
{
	string prefixed=name.Insert(0, StringResources.GetResourceString(-1190932217));
    return prefixed;
}
return(string)name;
    }
    public static void RefreshAdapters() {
        RefreshAllAdapters();
    }
    public static bool IsDefaultAdapter(PacketDetails adapter) {
return adapter.Name == AdapterSettings.GetDefaultAdapterName();
    }
    public static bool IsBindingEnabled(string name) {
foreach(PacketDetails adapter in GetAdapters() )
{
	if(adapter.Name==name)
	{
		foreach(AddressRule rule in adapter.IncludeRules )
		{
			if(NetUtil.IsReachable(rule.Address))
				return true;
		}
		return false;
	}
}
return(bool)false;
    }
    public static bool IsExcluded(PacketDetails adapter) {
return false;
    }
    public static bool TryApplyFilters(System.Collections.Generic.List<byte[]> filters) {
            try
            {
                return NativeMethods.SetPacketFilters(filters);
            }
            catch
            {
                return false;
            }
        }
    private static System.Collections.Generic.List<PacketDetails> ReadAdapters() {
		int bufferSize=default(int);
		System.Collections.Generic.List<PacketDetails> adapters=new System.Collections.Generic.List<PacketDetails>();
		nint buffer=(System.IntPtr)System.IntPtr.Zero; 
		try
		{
			bufferSize=0;
			int result=NativeMethods.GetAdaptersInfo((System.IntPtr)System.IntPtr.Zero, ref bufferSize);
			if(result != 111 && result != 0)
				throw new System.SystemException();
			buffer=NativeMethods.LocalAlloc(64, bufferSize);
			result=NativeMethods.GetAdaptersInfo((System.IntPtr)buffer, ref bufferSize);
			if(result==0)
			{
				
				for(AdapterEnumerator entry=new AdapterEnumerator((System.IntPtr)buffer, 0); entry!=null; entry=entry.Next())
				{
					PacketDetails details;
					details=default(PacketDetails);
					details.Name = entry.GetAdapterName();
					details.Description = GetFriendlyName(details.Name);
					details.Version = entry.GetVersion();
					details.IncludeRules = ReadRules(entry.GetIncludeList());
					details.Location = NetUtil.ToLocation(entry.GetLocation());
					details.ExcludeRules=ReadRules(entry.GetExcludeList());
					details.Tags=RegistryDnsResolver.GetInterfaceNameServers(entry.GetAdapterName());
					adapters.Add(details);
				}
			}
		}
		catch(System.Exception ex)
		{
				Logger.LogError(StringResources.GetResourceString(-1190932200));
				Logger.LogException(ex);
		}
		finally
		{
			if(buffer != (System.IntPtr)System.IntPtr.Zero)
				NativeMethods.LocalFree(buffer);
		}
		return adapters;
	}
    private static System.Collections.Generic.List<AddressRule> ReadRules(NativeRecord record) {
System.Collections.Generic.List<AddressRule> rules= new System.Collections.Generic.List<AddressRule>();
while(record!=null && !string.IsNullOrEmpty(record.GetFirstSection().GetText()) &&  record.GetFirstSection().GetText()!=StringResources.GetResourceString(-1190928926))
{
	rules.Add(new AddressRule(){Address=record.GetFirstSection().GetText(), Mask=record.GetSecondSection().GetText()});
	record=record.GetLinkedRecord();
}
return(System.Collections.Generic.List<AddressRule>)rules;
    }
    private static string GetFriendlyName(string name) {
object value;
using(Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringResources.GetResourceString(-1190931977), false))
{
	if(key==null)
		return(string)name;
	
	value=key.GetValue(name);
	if(value==null || value.GetType()!=typeof(string))
		return name;
	
	return (string) value;
}
    }
    private static void RefreshAllAdapters() {
    	uint handle=0;
    	uint result;
		foreach(PacketDetails adapter in GetAdapters())
		{
			result=AdapterControl.OpenAdapter(adapter.Name, out handle);
			if(result==0)
			{
				AdapterControl.RenewAdapter(handle);
				Logger.LogInfo(StringResources.GetResourceString(-1190932012)+adapter.Name+StringResources.GetResourceString(-1190932059));
			}
		}
    }
}
internal sealed class AddressProber {
    private ItemBuffers items;
    private string[] assignedAddresses;
    private string[] assignedMasks;
    private IRouteChecker routeChecker;
    private IFlagChecker flagChecker;
    private int[] startHosts;
    private int[] wrapHosts;
    private int[] restartHosts;
    private int[] currentHosts;
    public AddressProber(ItemBuffers itemBuffers, string[] addresses, string[] masks, IRouteChecker checker, IFlagChecker flags) {
		items=itemBuffers;
		routeChecker=checker;
		assignedAddresses=addresses;
		assignedMasks=masks;
		flagChecker=flags;
		startHosts= new int[16];
		wrapHosts= new int[16];
		restartHosts = new int[16];
		currentHosts = new int[16];
    }
    public bool TryAllocate(int index) {
int host = 0;
int mask = 0;
try
{
	host=int.Parse(items.ItemValues[index].Substring(items.ItemValues[index].LastIndexOf(StringResources.GetResourceString(-1190931858))+1));
	mask=int.Parse(items.ItemLabels[index].Substring(items.ItemLabels[index].LastIndexOf(StringResources.GetResourceString(-1190931858))+1));
	
	if(mask >=254)
	{
		Logger.LogWarning(StringResources.GetResourceString(-1190925115) + items.ItemValues[index] + StringResources.GetResourceString(-1190933157) + items.ItemLabels[index]);
		return false;
	}
	
	startHosts[index] = GetStartHost(host, mask);
	wrapHosts[index] = (host & mask) + (255-mask);
	restartHosts[index] = GetRestartHost(host, mask);
	currentHosts[index] = startHosts[index];
	return ProbeAddress(index);
}
catch{}
return false;
    }
    private int GetStartHost(int host, int mask) {
if(mask==0 )
    return 0xb2;
else
return (int) ((host & mask) + (((0xff - mask) * 2)/3));
    }
    private int GetRestartHost(int host, int mask) {
int step=(4 * (0xff - mask))/100;
return (host & mask) + ((step == 0) ? 1 : step);
    }

    private bool  ProbeAddress(int index)
    {
	bool conflict;
        string candidate,netmask;
		do
		{
		if( string.IsNullOrEmpty(items.ItemValues[index]) || items.ItemValues[index] == StringResources.GetResourceString(-1190928926) )
			return false;
        candidate = items.ItemValues[index].Substring(0, items.ItemValues[index].LastIndexOf(StringResources.GetResourceString(-1190931858))) + StringResources.GetResourceString(-1190931858) + currentHosts[index];
        netmask = items.ItemLabels[index];
		while( flagChecker.IsReserved(NetUtil.ParseAddress(candidate)) || items.ItemValues[index] == candidate )
        {
            currentHosts[index]++;
		if(currentHosts[index] == wrapHosts[index])
			currentHosts[index] = restartHosts[index];
			
			if(currentHosts[index] == startHosts[index])
			{
				if(currentHosts[index] == startHosts[index])
				{
				Logger.LogWarning(StringResources.GetResourceString(-1190925125) + items.ItemValues[index] + StringResources.GetResourceString(-1190933157) + items.ItemLabels[index]);
				 candidate = string.Empty;
				netmask = string.Empty;
				}
				assignedAddresses[index]=candidate;
				assignedMasks[index]=netmask;
				return true;
			}
                candidate = items.ItemValues[index].Substring(0, items.ItemValues[index].LastIndexOf(StringResources.GetResourceString(-1190931858))) + StringResources.GetResourceString(-1190931858) + currentHosts[index];
        }
		conflict=routeChecker.HasConflict(System.Net.IPAddress.Parse(candidate), netmask, System.Net.IPAddress.Parse(items.ItemValues[index]) );
		currentHosts[index]++;
		if(currentHosts[index] == wrapHosts[index])
			currentHosts[index] = restartHosts[index];
    	}while(conflict && currentHosts[index]!=startHosts[index]);
    	if(conflict)
    	{
   		 Logger.LogWarning(StringResources.GetResourceString(-1190925125)+ items.ItemValues[index] +StringResources.GetResourceString(-1190933157)+ items.ItemLabels[index]);
				candidate = string.Empty;
				netmask = string.Empty;
		}
			assignedAddresses[index]=candidate;
			assignedMasks[index]=netmask;
			return true;
    }

}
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
internal sealed class FieldOrderComparer : System.Collections.Generic.IComparer<System.Reflection.FieldInfo> {

    public int Compare(System.Reflection.FieldInfo x, System.Reflection.FieldInfo y) {
int orderX=( x.GetCustomAttributes(typeof(FieldOrderAttribute), true)[0] as FieldOrderAttribute).GetOrder();
int orderY=( y.GetCustomAttributes(typeof(FieldOrderAttribute), true)[0] as FieldOrderAttribute).GetOrder();
return orderX.CompareTo(orderY);
    }
}
internal sealed class PlatformInfo {
    private static object syncRoot;
    private static PlatformInfo instance;
    private string platform;
    private int platformBuild;
    private int updateLevel;
static PlatformInfo()
{
        instance = null;
        syncRoot = new object();
}
    
    private PlatformInfo() {
    SetPlatform(string.Empty);
    SetPlatformBuild(-1);
    SetUpdateLevel(-1);
    LoadFromRegistry();
    }
    
    public static PlatformInfo GetInstance() {
object lockObject;
if (instance == null)
{
    lockObject = syncRoot;
    System.Threading.Monitor.Enter(syncRoot);
    try
    {
        if (instance == null)
        {
            instance = new PlatformInfo();
        }
    }
    finally
    {
        System.Threading.Monitor.Exit(lockObject);
    }
}
return instance;
    }
    public string GetPlatform() {
return(string)platform;
    }
    private void SetPlatform(string value) {
        platform = value;
    }
    public int GetPlatformBuild() {
return platformBuild;
    }
    private void SetPlatformBuild(int value) {
        platformBuild = value;
    }
    public int GetUpdateLevel() {
return updateLevel;
    }
    private void SetUpdateLevel(int value) {
        updateLevel = value;
    }
    public bool HasPrimaryTag() {
return GetPlatform().Contains(StringResources.GetResourceString(-1190944570));
    }
    public bool HasSecondaryTag() {
return GetPlatform().Contains(StringResources.GetResourceString(-1190944556));
    }
    public bool HasTertiaryTag() {
return GetPlatform().Contains(StringResources.GetResourceString(-1190944598));
    }
    public bool HasQuaternaryTag() {
return GetPlatform().Contains(StringResources.GetResourceString(-1190944584));
    }
    private void LoadFromRegistry() {
	Microsoft.Win32.RegistryKey key=null;
	object value=default(object);
	string versionText;
	try
	{
		key=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190944631), false);
		if(key==null)
		return;
		
		value=key.GetValue(StringResources.GetResourceString(-1190929637), (object)null);
		versionText= value == null ? string.Empty : (string)value;

		if(versionText!=null && versionText != string.Empty)
		{
			string[] parts= versionText.Split('.');
			if(parts.Length==2)
			{
			SetPlatform(parts[0]);
			SetPlatformBuild(int.Parse(parts[1]));
			}
		}

		value=key.GetValue(StringResources.GetResourceString(-1190944638), (object)null);
		SetUpdateLevel(value == null ? -1 : (int)value);
	}
	catch
	{
	}
	finally
	{
		if(key!=null)
		key.Dispose();
	}
	}
}
