internal static class AdapterCatalog {
    public static System.Collections.Generic.List<PacketDetails> GetAdapters() {
return ReadAdapters();
    }
    public static string ToDeviceName(PacketDetails adapter) {
if(adapter.Name!=StringResources.GetResourceString(-1190932174) && !adapter.Name.StartsWith(StringResources.GetResourceString(-1190932217)))
	return adapter.Name.Insert(0, StringResources.GetResourceString(-1190932217));
else return adapter.Name;
    }
    public static string NormalizeDeviceName(string name) {
if( name != StringResources.GetResourceString(-1190932174) &&  !name.StartsWith(StringResources.GetResourceString(-1190932217)))
{
	return name.Insert(0, StringResources.GetResourceString(-1190932217));
}
return name;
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
return false;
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
		int bufferSize=0;
		System.Collections.Generic.List<PacketDetails> adapters=new System.Collections.Generic.List<PacketDetails>();
		nint buffer=System.IntPtr.Zero;
		try
		{
			int result=NativeMethods.GetAdaptersInfo(System.IntPtr.Zero, ref bufferSize);
			if(result != 111 && result != 0)
				throw new System.SystemException();
			buffer=NativeMethods.LocalAlloc(64, bufferSize);
			result=NativeMethods.GetAdaptersInfo(buffer, ref bufferSize);
			if(result==0)
			{
				
				for(AdapterEnumerator entry=new AdapterEnumerator(buffer, 0); entry!=null; entry=entry.Next())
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
			if(buffer != System.IntPtr.Zero)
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
return rules;
    }
    private static string GetFriendlyName(string name) {
object value;
using(Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringResources.GetResourceString(-1190931977), false))
{
	if(key==null)
		return name;
	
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
