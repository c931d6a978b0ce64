/*
 * Describes a media item in twenty-seven fields ordered 0 to 26: dimensions and duration;
 * thumbnail, header, footer and artwork bytes; text tags; audio format numbers; track and rating
 * data; start and end offsets; and chapters.
 */
using System.Collections;
[Marker]
internal struct MediaInfo
    {
    /// <summary>
    /// Width, Height and Duration are uint while the other numbers are int, so arithmetic that
    /// mixes them needs a cast.
    /// </summary>
    [FieldOrder(0)]
    public uint Width;
    [FieldOrder(1)]
    public uint Height;
    [FieldOrder(2)]
    public uint Duration;
    [FieldOrder(3)]
    public byte[] Thumbnail;
    [FieldOrder(4)]
    public byte[] Header;
    [FieldOrder(5)]
    public byte[] Footer;
    [FieldOrder(6)]
    public string Title;
    [FieldOrder(7)]
    public string Artist;
    [FieldOrder(8)]
    public string Album;
    [FieldOrder(9)]
    public int Bitrate;
    [FieldOrder(10)]
    public int Channels;
    [FieldOrder(11)]
    public int SampleRate;
    [FieldOrder(12)]
    public int BitDepth;
    [FieldOrder(13)]
    public int FrameCount;
    [FieldOrder(14)]
    public int TrackNumber;
    [FieldOrder(15)]
    public int DiscNumber;
    [FieldOrder(16)]
    public int Year;
    [FieldOrder(17)]
    public int Rating;
    [FieldOrder(18)]
    public int PlayCount;
    [FieldOrder(19)]
    public int Codec;
    [FieldOrder(20)]
    public byte[] Artwork;
    [FieldOrder(21)]
    public string Genre;
    [FieldOrder(22)]
    public int StartOffset;
    [FieldOrder(23)]
    public int EndOffset;
    [FieldOrder(24)]
    public string Comment;
    [FieldOrder(25)]
    public int Reserved;
    /// <summary>
    /// Chapters is an untyped ArrayList, so any object can be stored and readers must cast each
    /// entry.
    /// </summary>
    [FieldOrder(26)]
    public ArrayList Chapters;
    }
