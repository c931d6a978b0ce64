/*
 * Starts the runtime as a single instance. If a window with the runtime's title already exists,
 * the command line is handed to that instance and its exit code is returned. Otherwise the code
 * sets up logging from stored settings, checks that required registry entries and files exist,
 * loads the trust store and settings, and runs the main form. An unhandled exception is logged
 * and, once per process, leads to a delayed relaunch of the executable.
 */
using LocalizationResources;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

internal static class Program
{
	public static string RuntimeDisplayName;

	/// <summary>
	/// Holds 0 until the first unhandled exception claims the restart, then 1; it changes only
	/// through Interlocked.CompareExchange.
	/// </summary>
	private static int restartScheduled;

	static Program()
	{
		Program.RuntimeDisplayName = AppResources.RuntimeDisplayName;
		Program.restartScheduled = 0;
	}

	private static bool IsAlreadyRunning()
	{
		return NativeMethods.FindWindow(IntPtr.Zero, AppResources.CompanyAndRuntimeName) != IntPtr.Zero;
	}

	[MTAThread]
	private static int Main(string[] args)
	{
		// Registered before anything else, so failures during startup also reach the crash
		// handler.
		AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Program.OnUnhandledException);
		if (Program.IsAlreadyRunning())
		{
			CommandLineHost.GetInstance().SendCommandLine(args);
			return CommandLineHost.GetInstance().WaitForExitCode();
		}
		string text = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190939637), StringResources.GetResourceString(-1190928755));
		Logger.Initialize(SettingsStore.GetInstance().GetVersion(), StringResources.GetResourceString(-1190939624), text);
		Version version = Assembly.GetExecutingAssembly().GetName().Version;
		string versionText = string.Format(StringResources.GetResourceString(-1190939410), version.Major, version.Minor, version.Build);
		Logger.LogInfo(StringResources.GetResourceString(-1190939400) + versionText + StringResources.GetResourceString(-1190939447));
		if (!NativeMethods.IsSystemTimeValid())
		{
			Logger.LogWarning(StringResources.GetResourceString(-1190939426));
		}
		if (Program.CheckPrerequisites())
		{
			TrustStore.GetInstance().EnsureLoaded();
			Program.LoadSettings();
			HostContext hostContext = new HostContext();
			MainForm mainForm = new MainForm(hostContext);
			// The form is set on the context only after construction, because MainForm takes the
			// context in its constructor.
			hostContext.Form = mainForm;
			Application.Run(mainForm);
		}
		// Returns 0 whether or not the prerequisites passed.
		return 0;
	}

	private static bool CheckPrerequisites()
	{
		// Both registry keys are read under the same value name. A missing value fails the check,
		// and the log names the key that was absent.
		object value = Registry.GetValue(AppResources.QPlatformRegistryKey, StringResources.GetResourceString(-1190928702), null);
		if (value == null)
		{
			Logger.LogError(StringResources.GetResourceString(-1190939496) + AppResources.QPlatformRegistryKey + StringResources.GetResourceString(-1190939296));
			return false;
		}
		object value2 = Registry.GetValue(AppResources.TrustStoreRegistryKey, StringResources.GetResourceString(-1190928702), null);
		// The second value must name a directory that contains the required file.
		if (value2 == null || !File.Exists(Path.Combine((string)value2, StringResources.GetResourceString(-1190939315))))
		{
			Logger.LogError(StringResources.GetResourceString(-1190939297));
			return false;
		}
		return true;
	}

	private static void LoadSettings()
	{
		SettingsStore.GetInstance().LoadAll();
		string path = Path.Combine(SettingsStore.GetInstance().GetDataDirectory(), StringResources.GetResourceString(-1190936152));
		TrustStore.GetInstance().ImportFile(path);
	}

	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		if (e.ExceptionObject is Exception)
		{
			Exception exception = e.ExceptionObject as Exception;
			Logger.LogCrash(exception);
		}
		// On a UbiquityRouter the first handler waits 1000 ms before relaunching and later
		// handlers sleep 6000 ms. On other platforms these waits are 10000 ms and 15000 ms.
		int delay = (SupportClient.Platform == PlatformKind.UbiquityRouter) ? 1000 : 10000;
		// Only the first caller finds 0 and goes on to relaunch; every later caller only sleeps.
		if (Interlocked.CompareExchange(ref Program.restartScheduled, 1, 0) == 1)
		{
			Thread.Sleep(delay + 5000);
			return;
		}
		SupportClient.Instance.Dispose();
		Thread.Sleep(delay);
		// Under Mono the assembly is relaunched through the mono executable with its path in
		// quotes; otherwise the executable is started from its CodeBase.
		if (Type.GetType("Mono.Runtime") != null)
		{
			MessageHub.GetInstance().Dispose();
			Process.Start("mono", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
			return;
		}
		Process.Start(Assembly.GetExecutingAssembly().GetName().CodeBase, string.Empty);
	}
}
