/*
 * Decides which network adapters a native filter driver should cover, and moves each adapter into
 * or out of that filter using registry edits and native bind calls. The constructor builds a list
 * of excluded names from the system family and then runs Initialize. If the driver configuration
 * key already exists, Initialize trusts it and rebuilds installedAdapters from the prefixed
 * adapter names. Otherwise it does a first-time setup: it clears stale adapter keys, writes the
 * driver settings, installs each selected adapter and loads the driver. ApplyChanges later
 * compares the current selection with installedAdapters, which always holds unprefixed names, and
 * installs or uninstalls the difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal sealed partial class FilterDriverInstaller
{
	private SystemFamily systemFamily;

	/// <summary>
	/// Set to true only when GetDriverState reports the exact compatible driver version; every
	/// failure path leaves it false.
	/// </summary>
	private bool enabled;

	/// <summary>
	/// Adapter names that are never filtered or unfiltered. They are matched exactly against
	/// unprefixed adapter names.
	/// </summary>
	private List<string> entries;

	/// <summary>
	/// Unprefixed names that this instance treats as filtered. ApplyChanges uses it to avoid
	/// installing an adapter twice and to uninstall only adapters it knows about.
	/// </summary>
	private List<string> installedAdapters = new List<string>();

	/// <summary>
	/// Called during first-time setup just before WriteDriverSettings, which writes nothing when
	/// its key cannot be opened.
	/// </summary>
	[DllImport("ndisapi.dll", EntryPoint = "CreateIntermediateAndStreamDriverRegistryKeys")]
	private static extern void CreateDriverRegistryKeys();

	/// <summary>
	/// A family other than the two checked leaves the exclusion list empty. Initialize runs last
	/// because the adapter selection it performs reads that list.
	/// </summary>
	public FilterDriverInstaller(SystemFamily family)
	{
		systemFamily = family;
		SetEntries(new List<string>());
		if (systemFamily == SystemFamily.EnglishUS)
		{
			GetEntries().Add(StringResources.GetResourceString(-1190937865));
		}
		else if (systemFamily == SystemFamily.ChineseTaiwan)
		{
			GetEntries().Add(StringResources.GetResourceString(-1190925075));
		}
		Initialize();
	}

	/// <summary>
	/// When the name starts with the prefix string, the first four characters are dropped;
	/// otherwise the name comes back unchanged.
	/// </summary>
	public static string RemovePrefix(string name)
	{
		if (name.StartsWith(StringResources.GetResourceString(-1190932217)))
		{
			return name.Substring(4);
		}
		return name;
	}

	/// <summary>
	/// Idempotent: a name that already carries the prefix is returned as is, so applying this twice
	/// gives the same result as applying it once.
	/// </summary>
	public static string AddPrefix(string name)
	{
		if (name.StartsWith(StringResources.GetResourceString(-1190932217)))
		{
			return name;
		}
		return StringResources.GetResourceString(-1190932217) + name;
	}

	public bool GetEnabled()
	{
		return enabled;
	}

	private void SetEnabled(bool value)
	{
		enabled = value;
	}

	public List<string> GetEntries()
	{
		return entries;
	}

	private void SetEntries(List<string> value)
	{
		entries = value;
	}

	/// <summary>
	/// Each newly selected adapter is unbound with mode 1, its registry state is written, and it is
	/// bound with mode 2 to the same name that LoadDriver loads. Removal runs these steps in
	/// reverse. Adapters missing from installedAdapters are never uninstalled.
	/// EnableHardwareChannels runs even when nothing changed.
	/// </summary>
	public void ApplyChanges()
	{
		List<string> adaptersToFilter = GetAdaptersToFilter();
		foreach (string adapterName in adaptersToFilter)
		{
			if (installedAdapters.Contains(adapterName))
			{
				continue;
			}
			DriverNative.UnbindAdapter(1, adapterName);
			InstallAdapter(adapterName);
			DriverNative.BindAdapter(2, adapterName, StringResources.GetResourceString(-1190937910));
			installedAdapters.Add(adapterName);
		}
		List<string> adaptersToUnfilter = GetAdaptersToUnfilter();
		foreach (string adapterName in adaptersToUnfilter)
		{
			if (installedAdapters.Contains(adapterName))
			{
				DriverNative.UnbindAdapter(2, adapterName, StringResources.GetResourceString(-1190937910));
				UninstallAdapter(adapterName);
				DriverNative.BindAdapter(1, adapterName);
				installedAdapters.Remove(adapterName);
			}
		}
		SupportClient.EnableHardwareChannels();
	}

	private void Initialize()
	{
		DriverState state = GetDriverState();
		// An Incompatible driver stops setup before any registry change. Unavailable, meaning the
		// driver could not be opened, does not stop here.
		if (state == DriverState.Incompatible)
		{
			Logger.LogError(StringResources.GetResourceString(-1190937904));
			SetEnabled(false);
			return;
		}
		// An existing configuration is reused as it stands. An Unavailable driver leaves enabled
		// false, but the installed adapters are still loaded.
		if (IsDriverConfigured())
		{
			SetEnabled(state == DriverState.Compatible);
			LoadInstalledAdapters();
			return;
		}
		List<string> adapters = GetAdaptersToFilter();
		// The prefixed form is needed because GetInstalledAdapterKeys returns key names trimmed to
		// begin at the prefix.
		List<string> prefixedAdapters = adapters.ConvertAll<string>(name => AddPrefix(name));
		RemoveStaleAdapters(prefixedAdapters);
		CreateDriverRegistryKeys();
		WriteDriverSettings(adapters.ToArray(), SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190937956), 0), SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190937752), StringResources.GetResourceString(-1190937734)));
		foreach (string adapterName in adapters)
		{
			DriverNative.UnbindAdapter(1, adapterName);
			InstallAdapter(adapterName);
			installedAdapters.Add(adapterName);
		}
		SupportClient.EnableHardwareChannels();
		// The state is checked again after loading. Only a Compatible result enables filtering and
		// reaches the service step below.
		LoadDriver();
		if (GetDriverState() == DriverState.Compatible)
		{
			SetEnabled(true);
		}
		else
		{
			Logger.LogError(StringResources.GetResourceString(-1190937904));
			SetEnabled(false);
			return;
		}
		List<string> settings = SettingsManager.GetInstance().GetStringList();
		// The service is registered only when the settings list holds that entry. It is started
		// whenever it is registered, including a registration made earlier.
		if (settings.Contains(StringResources.GetResourceString(-1190932174)) && !ServiceManager.IsRegistered())
		{
			ServiceManager.Register();
		}
		if (ServiceManager.IsRegistered())
		{
			ServiceManager.Start();
		}
	}

	private DriverState GetDriverState()
	{
		bool opened = false;
		try
		{
			DriverNative.DriverInfo info = default(DriverNative.DriverInfo);
			if (!DriverNative.GetDriverInfo(ref info))
			{
				opened = DriverNative.OpenDriver();
				if (!opened)
				{
					return DriverState.Unavailable;
				}
				if (!DriverNative.GetDriverInfo(ref info))
				{
					return DriverState.Incompatible;
				}
			}
			if (info.Major == 2 && info.Minor == 0 && info.Build == 6 && info.Revision == 0)
			{
				return DriverState.Compatible;
			}
			return DriverState.Incompatible;
		}
		catch (MissingMethodException)
		{
		}
		finally
		{
			if (opened)
			{
				DriverNative.CloseDriver();
			}
		}
		return DriverState.Incompatible;
	}

	/// <summary>
	/// Only the existence of the key is tested; none of its values are read.
	/// </summary>
	private bool IsDriverConfigured()
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937790)))
		{
			return key != null;
		}
	}

	private void WriteDriverSettings(string[] adapters, int intValue, string stringValue)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937790), true))
		{
			if (key == null)
			{
				return;
			}
			key.SetValue(StringResources.GetResourceString(-1190937817), adapters, RegistryValueKind.MultiString);
			key.SetValue(StringResources.GetResourceString(-1190937806), intValue, RegistryValueKind.DWord);
			key.SetValue(StringResources.GetResourceString(-1190937854), stringValue, RegistryValueKind.String);
		}
	}

	/// <summary>
	/// There are two selection modes. If the configured filtered list is non-empty, every
	/// non-default adapter not in the exclusion list is chosen, and the contents of that list are
	/// not consulted further. Otherwise an adapter is chosen only when its prefixed name appears in
	/// the settings list or among the licensed names. Chosen names are returned unprefixed.
	/// </summary>
	private List<string> GetAdaptersToFilter()
	{
		List<string> filteredAdapters = AppConfig.GetInstance().GetFilteredAdapters();
		List<string> result = new List<string>();
		if (filteredAdapters.Count != 0)
		{
			PacketDetails[] adapters = AdapterCatalog.GetAdapters().ToArray();
			foreach (PacketDetails adapter in adapters)
			{
				if (!AdapterCatalog.IsDefaultAdapter(adapter))
				{
					string name = RemovePrefix(adapter.Name);
					int index = GetEntries().FindIndex(entry => entry == name);
					if (index == -1)
					{
						result.Add(name);
					}
				}
			}
		}
		else
		{
			List<string> settings = SettingsManager.GetInstance().GetStringList();
			List<string> licensedNames = LicenseValidator.CollectUniqueNames();
			PacketDetails[] adapters = AdapterCatalog.GetAdapters().ToArray();
			foreach (PacketDetails adapter in adapters)
			{
				if (!AdapterCatalog.IsDefaultAdapter(adapter))
				{
					string name = RemovePrefix(adapter.Name);
					int index = GetEntries().FindIndex(entry => entry == name);
					if (index == -1 && (settings.Contains(AddPrefix(adapter.Name)) || licensedNames.Contains(AddPrefix(adapter.Name))))
					{
						result.Add(name);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the non-default adapters that are neither excluded nor selected. For example, with
	/// catalog A, B and C, exclusions {C} and selection {A}, the result is {B}. Excluded adapters
	/// fall in neither list, so ApplyChanges never touches them.
	/// </summary>
	private List<string> GetAdaptersToUnfilter()
	{
		List<string> adaptersToFilter = GetAdaptersToFilter();
		List<string> result = new List<string>();
		PacketDetails[] adapters = AdapterCatalog.GetAdapters().ToArray();
		foreach (PacketDetails adapter in adapters)
		{
			if (!AdapterCatalog.IsDefaultAdapter(adapter))
			{
				string path = RemovePrefix(adapter.Name);
				int index = GetEntries().FindIndex(entry => entry == path);
				if (index == -1)
				{
					index = adaptersToFilter.FindIndex(entry => entry == path);
					if (index == -1)
					{
						result.Add(path);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Picks out catalog adapters whose names start with the four-character prefix and are longer
	/// than it, and records them unprefixed. A name that is only the prefix is ignored.
	/// </summary>
	private void LoadInstalledAdapters()
	{
		PacketDetails[] adapters = AdapterCatalog.GetAdapters().ToArray();
		foreach (PacketDetails adapter in adapters)
		{
			if (!AdapterCatalog.IsDefaultAdapter(adapter) && adapter.Name.Length > 4 && adapter.Name.Substring(0, 4) == StringResources.GetResourceString(-1190932217))
			{
				installedAdapters.Add(RemovePrefix(adapter.Name));
			}
		}
	}

	private void LoadDriver()
	{
		DriverNative.LoadDrivers(1, new string[1] { StringResources.GetResourceString(-1190937910) });
		DriverNative.ActivateDriver(StringResources.GetResourceString(-1190937840));
	}

	/// <summary>
	/// Does nothing when the key, the mapping and the driver list entry all verify. Otherwise all
	/// four steps run again; each step overwrites values or skips duplicates.
	/// </summary>
	private void InstallAdapter(string adapterName)
	{
		string virtualName = StringResources.GetResourceString(-1190932217) + adapterName;
		if (!IsAdapterInstalled(virtualName, adapterName))
		{
			CreateAdapterKey(virtualName, adapterName);
			CreateAdapterMapping(virtualName, adapterName);
			RenameConfig(adapterName, virtualName);
			AddToDriverAdapters(adapterName);
		}
	}

	/// <summary>
	/// Nothing is verified first. Each step returns quietly when its key or value is missing.
	/// </summary>
	private void UninstallAdapter(string adapterName)
	{
		string virtualName = StringResources.GetResourceString(-1190932217) + adapterName;
		RemoveAdapterMapping(virtualName);
		// Bindings are read from the virtual key and written back to the adapter's own key, which
		// reverses the copy made in CreateAdapterKey.
		RestoreAdapterBindings(virtualName, adapterName);
		RenameConfig(virtualName, adapterName);
		RemoveFromDriverAdapters(adapterName);
	}

	/// <summary>
	/// Deletes every adapter key whose prefixed name is not in the current selection. An exception
	/// on one key is swallowed so the remaining keys are still processed. Hardware channels are
	/// re-enabled only if at least one key was deleted.
	/// </summary>
	private void RemoveStaleAdapters(List<string> currentAdapters)
	{
		List<string> installedKeys = GetInstalledAdapterKeys();
		if (installedKeys == null)
		{
			return;
		}
		bool removed = false;
		foreach (string keyName in installedKeys)
		{
			if (currentAdapters.Contains(keyName))
			{
				continue;
			}
			try
			{
				removed |= DeleteAdapterKey(keyName);
			}
			catch
			{
			}
		}
		if (removed)
		{
			SupportClient.EnableHardwareChannels();
		}
	}

	/// <summary>
	/// Each Verify call throws on its first mismatch, and any exception here becomes false.
	/// </summary>
	private bool IsAdapterInstalled(string virtualName, string adapterName)
	{
		try
		{
			VerifyAdapterKey(virtualName, adapterName);
			VerifyAdapterMapping(virtualName, adapterName);
			VerifyDriverAdapter(adapterName);
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Writes four DWord flags and the real adapter name under the virtual adapter's parameters
	/// key. It then copies the two binding lists from the real adapter and strips the driver's own
	/// name from the first list. A list that is null or empty deletes the value instead of storing
	/// an empty multi-string.
	/// </summary>
	private void CreateAdapterKey(string virtualName, string adapterName)
	{
		string path = GetAdapterParamsPath(virtualName);
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(path))
		{
			if (key == null)
			{
				return;
			}
			key.SetValue(StringResources.GetResourceString(-1190920412), 0, RegistryValueKind.DWord);
			key.SetValue(StringResources.GetResourceString(-1190920396), 0, RegistryValueKind.DWord);
			key.SetValue(StringResources.GetResourceString(-1190937649), 1, RegistryValueKind.DWord);
			key.SetValue(StringResources.GetResourceString(-1190937646), 1, RegistryValueKind.DWord);
			key.SetValue(StringResources.GetResourceString(-1190937665), adapterName, RegistryValueKind.String);
			Dictionary<string, string[]> bindings = GetBindings(adapterName);
			foreach (KeyValuePair<string, string[]> binding in bindings)
			{
				// The list is copied so that removing the driver name does not change the array
				// held in the bindings dictionary.
				List<string> values = ((binding.Value != null) ? binding.Value.ToList() : null);
				if (binding.Key == StringResources.GetResourceString(-1190937725) && values != null && values.Contains(StringResources.GetResourceString(-1190937910)))
				{
					values.Remove(StringResources.GetResourceString(-1190937910));
				}
				if (values == null || values.Count() == 0)
				{
					if (key.GetValue(binding.Key) != null)
					{
						key.DeleteValue(binding.Key);
					}
				}
				else
				{
					key.SetValue(binding.Key, values.ToArray(), RegistryValueKind.MultiString);
				}
			}
		}
	}

	/// <summary>
	/// The mapping stores the virtual name against the adapter name with backslashes replaced by
	/// hyphens, so "a\b" is stored as "a-b". VerifyAdapterMapping applies the same replacement
	/// before it compares.
	/// </summary>
	private void CreateAdapterMapping(string virtualName, string adapterName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StringResources.GetResourceString(-1190931977)))
		{
			if (key == null)
			{
				return;
			}
			key.SetValue(virtualName, adapterName.Replace('\\', '-'));
		}
	}

	/// <summary>
	/// Any failure, including a missing configuration, is ignored, so install and uninstall
	/// continue.
	/// </summary>
	private void RenameConfig(string sourceName, string targetName)
	{
		try
		{
			ConfigFile configFile = new ConfigFile(sourceName);
			configFile.Rename(targetName);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Appends the name only if it is absent. Because ReadMultiString drops empty and duplicate
	/// entries, rewriting the list also removes them.
	/// </summary>
	private void AddToDriverAdapters(string adapterName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937790), true))
		{
			if (key == null)
			{
				return;
			}
			string[] adapters = ReadMultiString(key, StringResources.GetResourceString(-1190937817));
			if (adapters != null && adapters.Contains(adapterName))
			{
				return;
			}
			List<string> list = ((adapters != null) ? new List<string>(adapters) : new List<string>());
			list.Add(adapterName);
			key.SetValue(StringResources.GetResourceString(-1190937817), list.ToArray(), RegistryValueKind.MultiString);
		}
	}

	private void RemoveAdapterMapping(string virtualName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringResources.GetResourceString(-1190931977), true))
		{
			if (key == null)
			{
				return;
			}
			if (key.GetValue(virtualName) != null)
			{
				key.DeleteValue(virtualName);
			}
		}
	}

	private void RestoreAdapterBindings(string virtualName, string adapterName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GetAdapterParamsPath(adapterName), true))
		{
			if (key == null)
			{
				return;
			}
			Dictionary<string, string[]> bindings = GetBindings(virtualName);
			if (bindings == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string[]> binding in bindings)
			{
				if (binding.Value == null || binding.Value.Count() == 0)
				{
					if (key.GetValue(binding.Key) != null)
					{
						key.DeleteValue(binding.Key);
					}
				}
				else
				{
					key.SetValue(binding.Key, binding.Value, RegistryValueKind.MultiString);
				}
			}
		}
	}

	/// <summary>
	/// List.Remove drops a single occurrence, which is enough because AddToDriverAdapters never
	/// adds a duplicate.
	/// </summary>
	private void RemoveFromDriverAdapters(string adapterName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937790), true))
		{
			if (key == null)
			{
				return;
			}
			string[] adapters = ReadMultiString(key, StringResources.GetResourceString(-1190937817));
			if (adapters != null && adapters.Contains(adapterName))
			{
				List<string> list = adapters.ToList();
				list.Remove(adapterName);
				key.SetValue(StringResources.GetResourceString(-1190937817), list.ToArray(), RegistryValueKind.MultiString);
			}
		}
	}

	/// <summary>
	/// Returns null when the root key is absent, and RemoveStaleAdapters treats that as nothing to
	/// remove. Each full key name is cut to begin at the prefix; a name without the prefix would
	/// make Substring throw because IndexOf returns -1.
	/// </summary>
	private List<string> GetInstalledAdapterKeys()
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937709)))
		{
			if (key == null)
			{
				return null;
			}
			List<string> keyNames = new List<string>();
			CollectAdapterKeys(key, keyNames);
			return keyNames.ConvertAll<string>(name => name.Substring(name.IndexOf(StringResources.GetResourceString(-1190932217))));
		}
	}

	/// <summary>
	/// A depth-first walk. A key with the marker subkey is recorded and the marker itself is not
	/// entered, while its sibling subkeys are still searched.
	/// </summary>
	private void CollectAdapterKeys(RegistryKey key, List<string> keyNames)
	{
		string[] subKeyNames = key.GetSubKeyNames();
		foreach (string subKeyName in subKeyNames)
		{
			if (subKeyName == StringResources.GetResourceString(-1190938528))
			{
				keyNames.Add(key.Name);
				continue;
			}
			using (RegistryKey subKey = key.OpenSubKey(subKeyName))
			{
				CollectAdapterKeys(subKey, keyNames);
			}
		}
	}

	/// <summary>
	/// Returns false only when the adapter key is absent. After the tree is deleted, each direct
	/// child of the root that now has no subkeys is removed.
	/// </summary>
	private bool DeleteAdapterKey(string keyName)
	{
		string path = StringResources.GetResourceString(-1190926213) + keyName;
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
		{
			if (key == null)
			{
				return false;
			}
		}
		Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(path);
		using (RegistryKey parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937709)))
		{
			string[] subKeyNames = parentKey.GetSubKeyNames();
			foreach (string subKeyName in subKeyNames)
			{
				string text = StringResources.GetResourceString(-1190938508) + subKeyName;
				using (RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(text))
				{
					if (registryKey != null && registryKey.SubKeyCount == 0)
					{
						// The handle is closed before the subkey is deleted.
						registryKey.Close();
						Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(text);
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Checks the same five values that CreateAdapterKey writes. The binding lists are not checked.
	/// </summary>
	private void VerifyAdapterKey(string virtualName, string adapterName)
	{
		string path = GetAdapterParamsPath(virtualName);
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
		{
			if (key == null)
			{
				throw new Exception(StringResources.GetResourceString(-1190938556) + path + StringResources.GetResourceString(-1190938544));
			}
			VerifyIntValue(key, StringResources.GetResourceString(-1190920412), 0);
			VerifyIntValue(key, StringResources.GetResourceString(-1190920396), 0);
			VerifyIntValue(key, StringResources.GetResourceString(-1190937649), 1);
			VerifyIntValue(key, StringResources.GetResourceString(-1190937646), 1);
			VerifyStringValue(key, StringResources.GetResourceString(-1190937665), adapterName);
		}
	}

	private void VerifyAdapterMapping(string virtualName, string adapterName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringResources.GetResourceString(-1190931977)))
		{
			if (key == null)
			{
				throw new Exception(StringResources.GetResourceString(-1190938615));
			}
			VerifyStringValue(key, virtualName, adapterName.Replace('\\', '-'));
		}
	}

	/// <summary>
	/// Throws when the configuration key is missing or its adapter list lacks the name.
	/// </summary>
	private void VerifyDriverAdapter(string adapterName)
	{
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetResourceString(-1190937790), false))
		{
			if (key == null)
			{
				throw new Exception(StringResources.GetResourceString(-1190938425));
			}
			string[] adapters = ReadMultiString(key, StringResources.GetResourceString(-1190937817));
			if (adapters == null || !adapters.Contains(adapterName))
			{
				throw new Exception(StringResources.GetResourceString(-1190938465));
			}
		}
	}

	/// <summary>
	/// Always returns both binding names, with null values when the key or value is missing. The
	/// cast throws if a stored value is not a multi-string.
	/// </summary>
	private Dictionary<string, string[]> GetBindings(string adapterName)
	{
		Dictionary<string, string[]> bindings = new Dictionary<string, string[]>();
		bindings.Add(StringResources.GetResourceString(-1190937725), null);
		bindings.Add(StringResources.GetResourceString(-1190925526), null);
		string path = GetAdapterParamsPath(adapterName);
		using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, false))
		{
			if (key == null)
			{
				return bindings;
			}
			string[] values = (string[])key.GetValue(StringResources.GetResourceString(-1190937725));
			bindings[StringResources.GetResourceString(-1190937725)] = values;
			values = (string[])key.GetValue(StringResources.GetResourceString(-1190925526));
			bindings[StringResources.GetResourceString(-1190925526)] = values;
			return bindings;
		}
	}

	/// <summary>
	/// Builds the path as root + name + suffix; the virtual and real adapters differ only in the
	/// name part.
	/// </summary>
	private string GetAdapterParamsPath(string adapterName)
	{
		return StringResources.GetResourceString(-1190926213) + adapterName + StringResources.GetResourceString(-1190925481);
	}

	/// <summary>
	/// Normalizes the stored value. An array loses its null and empty entries and, through Except,
	/// its duplicates, so {"a","","a","b"} becomes {"a","b"}. A single string becomes a one-element
	/// array, and any other type gives null.
	/// </summary>
	private string[] ReadMultiString(RegistryKey key, string valueName)
	{
		object value = key.GetValue(valueName);
		if (value == null)
		{
			return null;
		}
		if (value.GetType() == typeof(string[]))
		{
			List<string> values = ((string[])value).ToList();
			return values.Except(values.Where(item => string.IsNullOrEmpty(item))).ToArray();
		}
		if (value.GetType() == typeof(string))
		{
			return new string[1] { (string)value };
		}
		return null;
	}

	/// <summary>
	/// A DWord reads back as int, so a value stored as a QWord fails the type check even when the
	/// number matches.
	/// </summary>
	private void VerifyIntValue(RegistryKey key, string valueName, int expected)
	{
		object value = key.GetValue(valueName);
		if (value == null)
		{
			throw new Exception(StringResources.GetResourceString(-1190938273) + valueName);
		}
		if (value.GetType() != typeof(int))
		{
			throw new Exception(StringResources.GetResourceString(-1190938332) + value.GetType());
		}
		if ((int)value != expected)
		{
			throw new Exception(StringResources.GetResourceString(-1190938351) + expected + StringResources.GetResourceString(-1190938162) + (int)value);
		}
	}

	/// <summary>
	/// The comparison is exact and case-sensitive.
	/// </summary>
	private void VerifyStringValue(RegistryKey key, string valueName, string expected)
	{
		object value = key.GetValue(valueName);
		if (value == null)
		{
			throw new Exception(StringResources.GetResourceString(-1190938273) + valueName);
		}
		if (value.GetType() != typeof(string))
		{
			throw new Exception(StringResources.GetResourceString(-1190938148) + value.GetType());
		}
		if ((string)value != expected)
		{
			throw new Exception(StringResources.GetResourceString(-1190938232) + expected + StringResources.GetResourceString(-1190938162) + value);
		}
	}
}
