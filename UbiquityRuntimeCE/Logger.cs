using System;
using System.IO;

// The program's log file. Initialize sets it up (version, name, level or folder).
internal static class Logger
{
    private static readonly object syncRoot = new object();
    private static string logFile;
    private static string version = string.Empty;
    public static string LogDirectory = Path.Combine(Path.GetTempPath(), "UbiquityRuntimeCE");

    public static void Initialize(string appVersion, string name, string levelOrFolder)
    {
        lock (syncRoot)
        {
            version = appVersion;
            if (!string.IsNullOrEmpty(levelOrFolder) && Path.IsPathRooted(levelOrFolder))
            {
                LogDirectory = levelOrFolder;
            }
            Directory.CreateDirectory(LogDirectory);
            logFile = Path.Combine(LogDirectory, name + ".log");
        }
        LogInfo(name + " " + version);
    }

    private static void Write(string level, string text)
    {
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + text;
        lock (syncRoot)
        {
            if (logFile == null)
            {
                Directory.CreateDirectory(LogDirectory);
                logFile = Path.Combine(LogDirectory, "UbiquityRuntimeCE.log");
            }
            try
            {
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }
        Console.Error.WriteLine(line);
    }

    public static void LogInfo(string text) { Write("INFO", text); }
    public static void LogWarning(string text) { Write("WARN", text); }
    public static void LogError(string text) { Write("ERROR", text); }
    public static void LogException(Exception exception) { Write("ERROR", exception.ToString()); }

    // An exception that ends the program: logged, and kept as a crash log that the next start delivers.
    public static void LogCrash(Exception exception)
    {
        LogException(exception);
        lock (syncRoot)
        {
            Directory.CreateDirectory(LogDirectory);
            File.WriteAllText(Path.Combine(LogDirectory, "crash_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log"), version + Environment.NewLine + exception);
        }
    }
}
