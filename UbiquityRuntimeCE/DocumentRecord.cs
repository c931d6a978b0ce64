/*
 * Holds one document's full record in fifty-three fields ordered 0 to 52: identity and size,
 * preview images, page layout and margins, descriptive strings, timestamps, flags, ranges, tags
 * and location. It is a value type, so copying it copies every scalar but leaves both copies
 * sharing the same arrays and the Tags list.
 */
using System.Collections.Generic;
using System;

[Marker]
internal struct DocumentRecord
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Title;
	[FieldOrder(2)]
	public int Width;
	[FieldOrder(3)]
	public int Height;
	[FieldOrder(4)]
	public byte[] Preview;
	[FieldOrder(5)]
	public byte[] Thumbnail;
	[FieldOrder(6)]
	public int PageCount;
	[FieldOrder(7)]
	public int Revision;
	[FieldOrder(8)]
	public int Rotation;
	[FieldOrder(9)]
	public int Zoom;
	[FieldOrder(10)]
	public string Author;
	[FieldOrder(11)]
	public string Subject;
	[FieldOrder(12)]
	public string Keywords;
	[FieldOrder(13)]
	public string Producer;
	[FieldOrder(14)]
	public int Left;
	[FieldOrder(15)]
	public int Top;
	[FieldOrder(16)]
	public int Right;
	[FieldOrder(17)]
	public int Bottom;
	[FieldOrder(18)]
	public int Margin;
	[FieldOrder(19)]
	public int Padding;
	[FieldOrder(20)]
	public int Spacing;
	/// <summary>
	/// CreatedAt, ModifiedAt and ExpiresAt are DateTime, while Start, End, Min, Max and Anchor are
	/// DateTimeOffset, so moving a value between the two kinds either drops the offset or has to
	/// supply one.
	/// </summary>
	[FieldOrder(21)]
	public DateTime CreatedAt;
	[FieldOrder(22)]
	public DateTime ModifiedAt;
	[FieldOrder(23)]
	public int Version;
	[FieldOrder(24)]
	public byte[] Signature;
	[FieldOrder(25)]
	public int Flags;
	[FieldOrder(26)]
	public int Status;
	[FieldOrder(27)]
	public bool IsLocked;
	[FieldOrder(28)]
	public LicenseType Owner;
	[FieldOrder(29)]
	public int Priority;
	[FieldOrder(30)]
	public string Category;
	[FieldOrder(31)]
	public DateTimeOffset Start;
	[FieldOrder(32)]
	public DateTimeOffset End;
	[FieldOrder(33)]
	public bool IsHidden;
	[FieldOrder(34)]
	public RuleAction Layer;
	[FieldOrder(35)]
	public DateTimeOffset Min;
	[FieldOrder(36)]
	public DateTimeOffset Max;
	[FieldOrder(37)]
	public string Label;
	[FieldOrder(38)]
	public int Columns;
	[FieldOrder(39)]
	public int Rows;
	[FieldOrder(40)]
	public int Tier;
	[FieldOrder(41)]
	public List<HistoryEntry> Tags;
	[FieldOrder(42)]
	public string Summary;
	/// <summary>
	/// Revision2 is an int separate from Revision at order 7, and nothing here keeps the two in
	/// step.
	/// </summary>
	[FieldOrder(43)]
	public int Revision2;
	[FieldOrder(44)]
	public int Index;
	/// <summary>
	/// Size is a long, unlike the other counts, so it can hold values beyond int range.
	/// </summary>
	[FieldOrder(45)]
	public long Size;
	[FieldOrder(46)]
	public bool IsPublished;
	[FieldOrder(47)]
	public bool IsArchived;
	[FieldOrder(48)]
	public DateTime ExpiresAt;
	[FieldOrder(49)]
	public DateTimeOffset Anchor;
	[FieldOrder(50)]
	public string Url;
	[FieldOrder(51)]
	public string Host;
	[FieldOrder(52)]
	public string Path;
	}
