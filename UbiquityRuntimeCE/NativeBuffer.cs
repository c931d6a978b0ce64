using System.Runtime.InteropServices;

[Marker]
internal struct NativeBuffer
	{
	[FieldOrder(0)]
	public int Size;

	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
	[FieldOrder(1)]
	public byte[] Header;

	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
	[FieldOrder(2)]
	public byte[] Footer;

	[FieldOrder(3)]
	public int Offset;

	[FieldOrder(4)]
	public int Length;

	[FieldOrder(5)]
	public MessageKind Info;

	[FieldOrder(6)]
	public int Flags;

	// the sender's and receiver's ids and the message kind, as the handlers read them
	public byte[] SourceId { get { return Header; } set { Header = value; } }
	public byte[] TargetId { get { return Footer; } set { Footer = value; } }
	public MessageKind Kind { get { return Info; } set { Info = value; } }

	}
