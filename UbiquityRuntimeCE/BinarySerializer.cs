/*
 * Converts values to and from a tagged byte format. Serialize walks a value by reflection and
 * writes each supported kind as a marker byte followed by its bytes. The supported kinds are
 * integers, strings, byte arrays, booleans, dates, List<T> and non-generic structs. WrapPayload
 * then adds a compression flag and optionally compresses the result. Deserialize reverses this:
 * UnwrapPayload strips the flag and decompresses, then ReadValue rebuilds the value from the
 * requested type, visiting struct fields in the order FieldOrderCache.GetCachedFields yields them.
 * No type information is stored and marker bytes are never checked, so writer and reader must
 * agree on types and field order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Text;

internal static class BinarySerializer
{
	#region Helpers
	/// <summary>
	/// Selects the struct path: any non-primitive, non-generic value type other than an enum.
	/// DateTime and DateTimeOffset also qualify but are matched earlier in ReadValue and
	/// WriteValue.
	/// </summary>
	private static bool IsSerializableObject(Type type)
	{
		return (type.IsPrimitive==false && type.IsValueType && type.IsGenericType==false) && !type.IsEnum;
	}
	
	/// <summary>
	/// True only for closed List&lt;T&gt; types; arrays other than byte[] and other collection
	/// types fall through to the unsupported case.
	/// </summary>
	private static bool IsGenericList(Type type)
	{
		if (type.IsGenericType)
		{
			return (type.GetGenericTypeDefinition()==typeof(List<>));
		}
		return false;
	}
	
	/// <summary>
	/// Compressed form is a true flag byte, the 4-byte uncompressed length, then the compressed
	/// bytes. Plain form is a false flag byte then the payload, so 100 bytes become 101.
	/// </summary>
	private static void WrapPayload(ref byte[] payload, bool compress)
	{
		if (compress)
		{
			try
			{
				var sig = ZlibWrapper.Compress(payload);
				var data = BitConverter.GetBytes(true);
				var length = BitConverter.GetBytes(payload.Length);
				var newArray = new byte[data.Length+length.Length+sig.Length];
				System.Buffer.BlockCopy(data, 0, newArray, 0, data.Length);
				System.Buffer.BlockCopy(length, 0, newArray, data.Length, length.Length);
				System.Buffer.BlockCopy(sig, 0, newArray, data.Length+length.Length, sig.Length);
				payload=newArray;
			}
			catch
			{
				// If compression throws, the plain form is written instead, so Serialize still
				// returns data.
				WrapPayload(ref payload, false);
			}
		}
		else
		{
			var data = BitConverter.GetBytes(false);
			var newArray = new byte[data.Length+payload.Length];
			
			System.Buffer.BlockCopy(data, 0, newArray, 0, data.Length);
			System.Buffer.BlockCopy(payload, 0, newArray, data.Length, payload.Length);
			payload=newArray;
		}
	}
	
	/// <summary>
	/// Inverse of WrapPayload: reads the flag at offset 0 and, when it is set, the uncompressed
	/// length at offset 1 that Decompress needs.
	/// </summary>
	private static void UnwrapPayload(ref byte[] payload)
	{
		var isSigned = BitConverter.ToBoolean(payload, 0);
		if (isSigned)
		{
			var length = BitConverter.ToInt32(payload, 1);
			// Drops the five header bytes (flag plus length) before decompressing.
			var real = new byte[payload.Length-(1+4)];
			System.Buffer.BlockCopy(payload, (1+4), real, 0, real.Length);
			payload=real;
			try
			{
				var unsigned = ZlibWrapper.Decompress(payload, length);
				payload = unsigned;
			}
			catch
			{
			}
			// Throws FormatException when decompression yields null.
			if (payload == null)
			{
				throw new FormatException();
			}
		}
		else
		{
			// Plain form: only the flag byte is dropped.
			var real = new byte[payload.Length-(1)];
			System.Buffer.BlockCopy(payload, 1, real, 0, real.Length);
			payload=real;
		}
	}
	#endregion
	
	#region Main methods
	/// <summary>
	/// T must be the type that was serialized, since the bytes carry no type information.
	/// </summary>
	public static T Deserialize<T>(byte[] payload)
	{
		return (T)Deserializer.DeserializeRoot<T>(payload);
	}
	
	/// <summary>
	/// Returns null for a null payload; compress only chooses the wrapped form and falls back to
	/// plain if compression fails.
	/// </summary>
	public static byte[] Serialize(object payload, bool compress)
	{
		return Serializer.Serialize(payload, compress);
	}
	#endregion
	
	#region Binary deserializer
	/// <summary>
	/// Every reader skips one marker byte without inspecting it. When position has already reached
	/// limit, a reader leaves position unchanged and yields the type's default, which is how fields
	/// absent from shorter data read back as defaults.
	/// </summary>
	private static class Deserializer
	{
		private static void ReadString(byte[] buffer, ref int position, int limit, out string value)
		{
			value = string.Empty;
			if (position<limit)
			{
				position++;
				// Length counts bytes of UTF-16 text, not characters; zero gives String.Empty, so
				// a serialized null string comes back empty.
				int length = BitConverter.ToInt32(buffer, position);
				position += 4;
				if (length > 0)
				{
					value = Encoding.Unicode.GetString(buffer, position, length);
					position+=length;
				}
			}
		}
		private static void ReadInt16(byte[] buffer, ref int position, int limit, out short value)
		{
			value=0;
			if (position<limit)
			{
				position++;
				value=BitConverter.ToInt16(buffer, position);
				position+=sizeof(short);
			}
		}
		private static void ReadUInt16(byte[] buffer, ref int position, int limit, out ushort value)
		{
			value=0;
			if (position<limit)
			{
				position++;
				value = BitConverter.ToUInt16(buffer, position);
				position+=sizeof(ushort);
			}
		}
		private static void ReadInt32(byte[] buffer, ref int position, int limit, out int value)
		{
			value=0;
			if (position<limit)
			{
				position++;
				// At position 10, the marker is at 10, the value occupies bytes 11 to 14, and
				// position ends at 15.
				value=BitConverter.ToInt32(buffer, position);
				position+=sizeof(int);
			}
		}
		private static void ReadBytes(byte[] buffer, ref int position, int limit, out byte[] value)
		{
			value=null;
			if (position<limit)
			{
				position++;
				int length = BitConverter.ToInt32(buffer, position);
				position += 4;
				if (length > 0)
				{
					// A zero length yields null rather than an empty array; position advances past
					// the data either way.
					value=new byte[length];
					Buffer.BlockCopy(buffer, position, value, 0, length);
				}
				position+=length;
			}
		}
		private static void ReadInt64(byte[] buffer, ref int position, int limit, out long value)
		{
			value=0;
			if (position<limit)
			{
				position++;
				value=BitConverter.ToInt64(buffer, position);
				position+=sizeof(long);
			}
		}
		private static void ReadUInt64(byte[] buffer, ref int position, int limit, out ulong value)
		{
			value=0;
			if (position<limit)
			{
				position++;
				value=BitConverter.ToUInt64(buffer, position);
				position+=sizeof(ulong);
			}
		}
		private static void ReadBoolean(byte[] buffer, ref int position, int limit, out bool value)
		{
			value=false;
			if (position<limit)
			{
				position++;
				value=BitConverter.ToBoolean(buffer, position);
				position+=sizeof(bool);
			}
		}
		private static void ReadDateTime(byte[] buffer, ref int position, int limit, out DateTime value)
		{
			value=new DateTime();
			if (position<limit)
			{
				position++;
				// Ticks were written as ulong; reading them as long keeps the same bits.
				long ticks = BitConverter.ToInt64(buffer, position);
				value=new DateTime(ticks);
				position+=sizeof(long);
			}
		}
		private static void ReadDateTimeOffset(byte[] buffer, ref int position, int limit, out DateTimeOffset value)
		{
			value=new DateTimeOffset();
			if (position<limit)
			{
				position++;
				long ticksDT = BitConverter.ToInt64(buffer, position);
				position+=sizeof(long);
				long ticksTS = BitConverter.ToInt64(buffer, position);
				position+=sizeof(long);
				// Rebuilt from the clock-time ticks followed by the offset ticks, the order
				// WriteDateTimeOffset uses.
				value=new DateTimeOffset(new DateTime(ticksDT), new TimeSpan(ticksTS));
			}
		}
		private static void ReadUInt32(byte[] buffer, ref int position, int limit, out uint value)
		{
			value=0;
			if (position<limit)
			{
				position++;
				value=BitConverter.ToUInt32(buffer, position);
				position+=sizeof(uint);
			}
		}
		private static object ReadValue(byte[] buffer, ref int position, int limit, Type type)
		{
			return ReadValue(buffer, ref position, limit, type, false);
		}
		/// <summary>
		/// Dispatches on the requested type, not on the marker in the buffer; forcedlength is true
		/// only for the root call, where a struct has no length prefix.
		/// </summary>
		private static object ReadValue(byte[] buffer, ref int position, int limit, Type type, bool forcedlength)
		{
			if (type==typeof(short))
			{
				short result;
				ReadInt16(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(ushort))
			{
				ushort result;
				ReadUInt16(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(int) || type.IsEnum)
			{
				// Enums share the 32-bit int path, matching WriteValue.
				int result;
				ReadInt32(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(uint))
			{
				uint result;
				ReadUInt32(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(String))
			{
				String result = String.Empty;
				ReadString(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(Boolean))
			{
				bool result;
				ReadBoolean(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(DateTime))
			{
				DateTime result=new DateTime();
				ReadDateTime(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(DateTimeOffset))
			{
				DateTimeOffset result=new DateTimeOffset();
				ReadDateTimeOffset(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(Int64))
			{
				Int64 result;
				ReadInt64(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(UInt64))
			{
				UInt64 result;
				ReadUInt64(buffer, ref position, limit, out result);
				return result;
			}
			else if (type==typeof(byte[]))
			{
				Byte[] result=new byte[0];
				ReadBytes(buffer, ref position, limit, out result);
				return result;
			}
			else if (IsGenericList(type))
			{
				IList result=(IList)Activator.CreateInstance(type);
				if (position<limit)
				{
					position++;
					// The element count follows the marker, and each element carries its own
					// marker. For example, List<int>{7,8} spans 1+4+5+5 = 15 bytes.
					int count = BitConverter.ToInt32(buffer, position);
					position+=4;
					for (int i=0; i<count; i++)
					{
						result.Add(ReadValue(buffer, ref position, limit, type.GetGenericArguments()[0]));
					}
				}
				return result;
			}
			else if (IsSerializableObject(type))
			{
				object result = Activator.CreateInstance(type);
				
				int length = 0;
				if (forcedlength)
				{
					// Root struct: no prefix was written, so the field region runs to the end of
					// the buffer.
					length=limit;
				}
				else if (position<limit)
				{
					position++;
					// Nested struct: the 4-byte size of the field bytes that follow.
					length = BitConverter.ToInt32(buffer, position);
					position+=4;
				}
				int start = position;
				foreach(var item in FieldOrderCache.GetCachedFields(type))
				{
					// Each field is bounded by the struct's end, so fields missing from the data
					// take defaults instead of reading into the following values.
					item.SetValue(result, ReadValue(buffer, ref position, start+length, item.FieldType));
				}
				// Skips trailing bytes not consumed, such as fields this reader does not know, so
				// the next value starts in the right place.
				if (position<(start+length))
				{
					position=start+length;
				}
				return result;
			}
			// Unsupported types consume nothing and yield null, mirroring the empty array the
			// writer emits for them.
			return null;
		}
		public static T DeserializeRoot<T>(byte[] buffer)
		{
			if (buffer!=null)
			{
				UnwrapPayload(ref buffer);
			}
			var pos = 0;
			// A null buffer gives limit 0, so the result is the reader's default for T.
			return (T)ReadValue(buffer, ref pos, buffer==null?0:buffer.Length, typeof(T), true);
		}
	}
	#endregion
	
	#region Binary serializer
	/// <summary>
	/// Each value is built as its own array, a marker byte plus data, and containers concatenate
	/// their children's arrays.
	/// </summary>
	private static class Serializer
	{
		#region Standard types
		private static byte[] WriteString(String value)
		{
			if (value!=null)
			{
				var data = Encoding.Unicode.GetBytes(value);
				var ldata = BitConverter.GetBytes(data.Length);
				// For example, "ab" encodes to 4 UTF-16 bytes, so the array is 1+4+4 = 9 bytes.
				var newArray = new byte[data.Length+ldata.Length+1];
				newArray[0]=2;
				System.Buffer.BlockCopy(ldata, 0, newArray, 1, ldata.Length);
				System.Buffer.BlockCopy(data, 0, newArray, 1+ldata.Length, data.Length);
				return newArray;
			}
			// Null is written as a zero-length string, indistinguishable from String.Empty.
			var nulldata = BitConverter.GetBytes(0);
			var nullarray = new byte[nulldata.Length+1];
			nullarray[0]=2;
			System.Buffer.BlockCopy(nulldata, 0, nullarray, 1, nulldata.Length);
			return nullarray;
		}
		private static byte[] WriteInt16(short value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=10;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteUInt16(ushort value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=11;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteInt32(int value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=1;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteBytes(byte[] value)
		{
			// Null and empty arrays both write length 0, and both read back as null.
			var count = value==null?0:value.Length;
			var len = BitConverter.GetBytes(count);
			var newArray = new byte[1+len.Length+count];
			newArray[0]=3;
			System.Buffer.BlockCopy(len, 0, newArray, 1, len.Length);
			if (value!=null)
			{
				System.Buffer.BlockCopy(value, 0, newArray, 1+len.Length, value.Length);
			}
			return newArray;
		}
		private static byte[] WriteInt64(long value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=4;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteUInt64(ulong value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=9;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteBoolean(bool value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=5;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteDateTime(DateTime value)
		{
			// Only Ticks is written, so DateTime.Kind is not preserved.
			var data = BitConverter.GetBytes((ulong)value.Ticks);
			var newArray = new byte[1+data.Length];
			newArray[0]=8;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		private static byte[] WriteDateTimeOffset(DateTimeOffset value)
		{
			// Writes the clock-time ticks then the offset ticks, 17 bytes in all.
			var data = BitConverter.GetBytes((ulong)value.DateTime.Ticks);
			var data2 = BitConverter.GetBytes((ulong)value.Offset.Ticks);
			var newArray = new byte[1+data.Length+data2.Length];
			newArray[0]=12;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			System.Buffer.BlockCopy(data2, 0, newArray, 1+data.Length, data2.Length);
			return newArray;
		}
		private static byte[] WriteUInt32(uint value)
		{
			var data = BitConverter.GetBytes(value);
			var newArray = new byte[1+data.Length];
			newArray[0]=7;
			System.Buffer.BlockCopy(data, 0, newArray, 1, data.Length);
			return newArray;
		}
		
		private static byte[] WriteValue(object value, Type type)
		{
			return WriteValue(value, type, false);
		}
		/// <summary>
		/// root marks the top-level call and changes only the struct encoding.
		/// </summary>
		private static byte[] WriteValue(object value, Type type, bool root)
		{
			// Null strings, byte arrays and lists are encoded as empty values; any other null
			// returns null instead of bytes.
			if (value==null && type!=typeof(String) && type!=typeof(byte[]) && !IsGenericList(type))
			{
				return null;
			}
			else if (type==typeof(short))
			{
				return WriteInt16((short)value);
			}
			else if (type==typeof(ushort))
			{
				return WriteUInt16((ushort)value);
			}
			else if (type==typeof(int) || type.IsEnum)
			{
				return WriteInt32((int)value);
			}
			else if (type==typeof(uint))
			{
				return WriteUInt32((uint)value);
			}
			else if (type==typeof(String))
			{
				return WriteString((String)value);
			}
			else if (type==typeof(Boolean))
			{
				return WriteBoolean((bool)value);
			}
			else if (type==typeof(DateTime))
			{
				return WriteDateTime((DateTime)value);
			}
			else if (type==typeof(DateTimeOffset))
			{
				return WriteDateTimeOffset((DateTimeOffset)value);
			}
			else if (type==typeof(Int64))
			{
				return WriteInt64((Int64)value);
			}
			else if (type==typeof(UInt64))
			{
				return WriteUInt64((UInt64)value);
			}
			else if (type==typeof(byte[]))
			{
				return WriteBytes((Byte[])value);
			}
			else if (IsGenericList(type))
			{
				// A null list is written as an empty one; the element type comes from the list's
				// runtime type.
				var list = (IList)value ?? (IList)Activator.CreateInstance(type);
				var byteList = new System.Collections.Generic.List<Byte[]>();
				foreach (var item in list)
				{
					byteList.Add(WriteValue(item, list.GetType().GetGenericArguments()[0]));
				}
				var countso = BitConverter.GetBytes(list.Count);
				var blen = 1+countso.Length;
				foreach (var item in byteList)
				{
					blen+=item.Length;
				}
				var newArray = new byte[blen];
				newArray[0]=13;
				System.Buffer.BlockCopy(countso, 0, newArray, 1, countso.Length);
				var count = 1+countso.Length;
				foreach (var item in byteList)
				{
					System.Buffer.BlockCopy(item, 0, newArray, count, item.Length);
					count+=item.Length;
				}
				return newArray;
			}
			else if (IsSerializableObject(type))
			{
				// The root struct omits both marker and length, and the reader takes the whole
				// unwrapped buffer as its extent.
				if (root)
				{
					var byteList = new System.Collections.Generic.List<Byte[]>();
					foreach(var info in FieldOrderCache.GetCachedFields(value.GetType()))
					{
						byteList.Add(WriteValue(info.GetValue(value), info.FieldType));
					}
					int tcount_ = 0;
					foreach(var item in byteList)
					{
						tcount_+=item.Length;
					}
					var blen = tcount_;
					var newArray_ = new byte[blen];
					int count_=0;
					foreach(var item in byteList)
					{
						System.Buffer.BlockCopy(item, 0, newArray_, count_, item.Length);
						count_+=item.Length;
					}
					return newArray_;
				}
				else
				{
					var byteList = new System.Collections.Generic.List<Byte[]>();
					foreach(var info in FieldOrderCache.GetCachedFields(value.GetType()))
					{
						byteList.Add(WriteValue(info.GetValue(value), info.FieldType));
					}
					int tcount = 0;
					foreach(var item in byteList)
					{
						tcount+=item.Length;
					}
					// Nested structs carry the byte size of their fields, so the reader can stop
					// at their end or skip to it.
					var len = BitConverter.GetBytes(tcount);
					var blen = 1+len.Length+tcount;
					var newArray = new byte[blen];
					newArray[0]=14;
					System.Buffer.BlockCopy(len, 0, newArray, 1, len.Length);
					int count=1+len.Length;
					foreach(var item in byteList)
					{
						System.Buffer.BlockCopy(item, 0, newArray, count, item.Length);
						count+=item.Length;
					}
					return newArray;
				}
			}
			// Unsupported types write nothing.
			return new byte[0];
		}
		#endregion
		public static byte[] Serialize(object value, bool compress)
		{
			if (value==null) return null;
			// The runtime type chooses the encoding, so Deserialize must be called with that same
			// type.
			var data = WriteValue(value, value.GetType(), true);
			WrapPayload(ref data, compress);
			return data;
		}
	}
	#endregion
}
