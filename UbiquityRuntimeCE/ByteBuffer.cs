[System.Reflection.DefaultMemberAttribute("Item")]
internal class ByteBuffer {
    protected byte[] data;
    protected int offset;
    public ByteBuffer(int size) {
        data = new byte[size];
        offset = 0;
    }
    public ByteBuffer(byte[] buffer, int startOffset) {
        data = buffer;
        offset = startOffset;
    }
    public char ReadChar(int position) {
return System.BitConverter.ToChar(data, offset+position);
    }
    public void WriteChar(int position, char value) {
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, data, offset+position, 2);
    }
    public int ReadInt32(int position) {
return System.BitConverter.ToInt32(data, offset+position);
    }
    public void WriteInt32(int position, int value) {
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, data, offset + position, 4);
    }
    public uint ReadUInt32(int position) {
return System.BitConverter.ToUInt32(data, offset+position);
    }
    public void WriteUInt32(int position, uint value) {
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, data, offset+position, 4);
    }
    public short ReadInt16(int position) {
return System.BitConverter.ToInt16(data, offset+position);
    }
    public void WriteInt16(int position, short value) {
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, data, offset+position, 2);
    }
    public ushort ReadUInt16(int position) {
return System.BitConverter.ToUInt16(data, offset+position);
    }
    public void WriteUInt16(int position, ushort value) {
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, data, offset+position, 2);
    }
    public string ReadUnicodeString(int position, int length) {
string text = System.Text.Encoding.Unicode.GetString(data, offset+position, length);
int terminator = text.IndexOf('\0');
if(terminator>-1)
	text=text.Substring(0, terminator);
return text;
    }
    public string ReadAsciiString(int position, int length) {
string text = System.Text.Encoding.ASCII.GetString(data, offset+position, length);
int terminator = text.IndexOf('\0');
if(terminator>-1)
	text=text.Substring(0, terminator);
return text;
    }
    public byte[] ReadBytes(int position, int length) {
byte[] result = new byte[length];
System.Buffer.BlockCopy(data, offset+position, result, 0, length);
return result;
    }
    public void WriteString(string value, int position, int maxLength) {
System.Text.Encoding.Unicode.GetBytes(value, 0, System.Math.Min(value.Length, maxLength), data, offset + position);
    }
    public byte ReadByte(int position) {
return data[offset+position];
    }
    public void WriteByte(int position, byte value) {
        data[offset+position] = value;
    }
    public object ReadValue(System.Type type, int position) {
if(type.IsPrimitive)
{
	if(type.BaseType==typeof(int) || type==typeof(int))
		return ReadInt32(position);
	else if(type.BaseType==typeof(short) || type==typeof(short))
		return ReadInt16(position);
	else if(type.BaseType==typeof(uint) || type==typeof(uint))
		return ReadUInt32(position);
	else if(type.BaseType==typeof(ushort) || type==typeof(ushort))
		return ReadUInt16(position);
	else if(type.BaseType==typeof(byte) || type==typeof(byte))
		return ReadByte(position);
}
return null;
    }
    public void WriteValue(System.Type type, int position, object value) {
if ( type.IsPrimitive )
{
    if( type.BaseType  == typeof(int) ||  type == typeof(int) )
    {
        WriteInt32(position, (int) value);
        return;
    }
    else if( type.BaseType  == typeof(short) ||  type == typeof(short) )
    {
        WriteInt16(position, (short) value);
        return;
    }
    else if( type.BaseType  == typeof(uint) ||  type == typeof(uint) )
    {
        WriteUInt32(position, (uint) value);
        return;
    }
    else if( type.BaseType  == typeof(ushort) ||  type == typeof(ushort) )
    {
        WriteUInt16(position, (ushort) value);
        return;
    }
    else if( type.BaseType  == typeof(byte) ||  type == typeof(byte) )
    {
        WriteByte(position, (byte) value);
        return;
    }
}
else if (type==typeof(string))
{
    WriteString((string) value, position, ((string)value).Length);
}
    }
    public byte[] GetBuffer() {
return data;
    }
}
