/*
 * Wraps a ue handler; IIndexLookup maps either a pointer or a device name to an int.
 */
using System;
[Marker]
internal struct HandlerRef
	{
	[FieldOrder(0)]
	public ue Handler;
	}

public interface IIndexLookup
    {
        int Lookup(IntPtr pIP_Addr_A);
        int Lookup(string pDeviceName);
    }
