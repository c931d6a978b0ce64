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
return (host & mask) + (((0xff - mask) * 2)/3);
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
