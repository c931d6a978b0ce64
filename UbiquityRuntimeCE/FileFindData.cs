/*
 * Lays out an attribute word, three FileTime stamps, two 32-bit size fields, a reserved word and a
 * fixed 260-character name buffer in declaration order for native marshaling, with CharSet.Auto
 * choosing the string encoding; FileTime holds two 32-bit parts, Low then High.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct FileFindData
    {
    public uint Attributes;
    public FileTime CreationTime;
    public FileTime LastAccessTime;
    public FileTime LastWriteTime;
    public uint SizeHigh;
    public uint SizeLow;
    public uint ReservedFlags;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string FileName;
    }

internal struct FileTime
    {
    public uint Low;
    public uint High;
    }
