/*
 * Keeps frames in an untyped ArrayList beside a Count that nothing here keeps in step with it.
 */
using System.Collections;
[Marker]
internal struct FrameList
	{
	[FieldOrder(0)]
	public int Count;
	[FieldOrder(1)]
	public ArrayList Frames;
	}
