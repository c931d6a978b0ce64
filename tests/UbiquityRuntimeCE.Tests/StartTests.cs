using System.Diagnostics;
using System.IO;
using LocalizationResources;
using Xunit;

[Collection("program")]
public class StartTests
{
    private static Process Start(string home, string arguments)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + arguments);
        info.UseShellExecute = false;
        info.RedirectStandardError = true;
        info.EnvironmentVariables["HOME"] = home;
        return Process.Start(info);
    }

    [Fact]
    public void StartEndsWithoutPrerequisitesAndASecondStartHandsItsCommandLineToTheFirst()
    {
        string emptyHome = Path.Combine(Path.GetTempPath(), "ubiquity-tests-home");
        Directory.CreateDirectory(emptyHome);
        using (Process start = Start(emptyHome, ""))
        {
            Assert.Contains(AppResources.QPlatformRegistryKey, start.StandardError.ReadToEnd());
            start.WaitForExit();
            Assert.Equal(0, start.ExitCode);
        }

        string[] received = null;
        MessageHub hub = MessageHub.GetInstance();
        hub.CommandLineReceived = args => { received = args; return 5; };
        hub.SetCaption(AppResources.CompanyAndRuntimeName);
        try
        {
            using (Process second = Start(System.Environment.GetEnvironmentVariable("HOME"), "/connect /flags:8"))
            {
                second.StandardError.ReadToEnd();
                Assert.True(second.WaitForExit(60000));
                Assert.Equal(5, second.ExitCode);
            }
            Assert.Equal(new[] { "/connect", "/flags:8" }, received);
        }
        finally
        {
            hub.SetCaption(null);
        }
    }
}
