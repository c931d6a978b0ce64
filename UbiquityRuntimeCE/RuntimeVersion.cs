/*
 * Exposes the executing assembly's major, minor and build numbers as a formatted string and as an
 * encoded number. Both are computed once by static initializers, which depend on assemblyVersion
 * being declared first.
 */
using System.Reflection;
using System;

internal static class RuntimeVersion
{
    private static readonly Version assemblyVersion = GetAssemblyVersion();

    public static readonly string VersionString = FirmwareVersion.FormatVersion((uint)assemblyVersion.Major, (uint)assemblyVersion.Minor, (uint)assemblyVersion.Build);

    public static readonly uint VersionNumber = FirmwareVersion.EncodeVersion((uint)assemblyVersion.Major, (uint)assemblyVersion.Minor, (uint)assemblyVersion.Build);

    private static Version GetAssemblyVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version;
    }
}
