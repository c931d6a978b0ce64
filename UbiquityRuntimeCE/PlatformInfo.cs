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
if (instance == null)
{
    lock (syncRoot)
    {
        if (instance == null)
        {
            instance = new PlatformInfo();
        }
    }
}
return instance;
    }
    public string GetPlatform() {
return platform;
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
		
		value=key.GetValue(StringResources.GetResourceString(-1190929637), null);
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

		value=key.GetValue(StringResources.GetResourceString(-1190944638), null);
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
