using System.IO;
using Xunit;

public class StringResourcesTests
{
    // Every id of the table reads back its text through GetResourceString (redirected entries, ANSI and
    // UTF-16 texts, and the long ones that are stored compressed).
    [Fact]
    public void EveryTableIdReadsItsText()
    {
        string table = Path.Combine(TestPaths.Source, "StringTable.txt");
        int count = 0;
        foreach (string line in File.ReadAllLines(table))
        {
            if (line.StartsWith("#") || line.Trim().Length == 0)
            {
                continue;
            }
            string[] parts = line.Split(new[] { '\t' }, 2);
            string expected = parts[1].Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\u0001", "\\");
            Assert.Equal(expected, StringResources.GetResourceString(int.Parse(parts[0])));
            count++;
        }
        Assert.True(count > 200);
        Assert.Equal("The connection failed.", StringResources.GetResourceString(-1190934092));
    }
}

internal static class TestPaths
{
    public static string Source
    {
        get
        {
            string dir = Path.GetDirectoryName(typeof(TestPaths).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "UbiquityRuntimeCE")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "UbiquityRuntimeCE");
        }
    }
}
