internal static class RecordSerializer {
    public static readonly byte[] PrimaryBuffer;
    public static readonly byte[] SecondaryBuffer;
    public static readonly byte[] TertiaryBuffer;
    public static readonly byte[] QuaternaryBuffer;
    public static readonly int MinRecordLength;
    public static readonly int MaxRecordLength;
    public static int HeaderSize;
    public static int CurrentRecordCount;
    public static readonly int FormatVersion;
    public static readonly System.DateTime EpochStart;
    public static readonly System.DateTime DefaultTimestamp;
    static RecordSerializer() {
        PrimaryBuffer = new byte[] { 0x55, 0x42, 0x51, 0x01 };
        SecondaryBuffer = new byte[] { 0x55, 0x42, 0x51, 0x02 };
        TertiaryBuffer = new byte[] { 0x55, 0x42, 0x51, 0x50 };
        QuaternaryBuffer = new byte[] { 0x55, 0x42, 0x51, 0x04 };
        HeaderSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeBuffer));
        MinRecordLength = HeaderSize;
        MaxRecordLength = 16 * 1024 * 1024;
        FormatVersion = 1;
        EpochStart = new System.DateTime(1970, 1, 1);
        DefaultTimestamp = EpochStart;
    }
    public static string CombinePaths(string first, string second) {
        return System.IO.Path.Combine(first, second);
    }
    public static string NormalizePathSeparators(string path) {
        return path.Replace('/', '\\');
    }
    public static int ScaleWithOverhead(int size) {
        return (int)(size * 1005L / 1000L + 12L);
    }
    public static LicenseType MapLicenseCode(LicenseCode code) {
        switch (code) {
        case LicenseCode.Basic:
        case LicenseCode.BasicExtended:
            return LicenseType.Basic;
        case LicenseCode.Pro:
        case LicenseCode.ProExtended:
            return LicenseType.Pro;
        case LicenseCode.ProR:
        case LicenseCode.ProRExtended:
            return LicenseType.ProR;
        default:
            return LicenseType.Undefined;
        }
    }
    public static byte[] BuildHeaderBlock(RecordEnvelope envelope) {
        byte[] block = new byte[HeaderSize];
        byte[] header = SerializeDescriptor(envelope.Header);
        System.Buffer.BlockCopy(header, 0, block, 0, header.Length);
        return block;
    }
    public static NativeBuffer ReadDescriptor(byte[] data) {
        NativeBuffer descriptor = StructConverter.FromBytes<NativeBuffer>(data);
        return descriptor;
    }
    public static NativeBuffer ReadDescriptorAt(byte[] data, int offset) {
        NativeBuffer descriptor = StructConverter.FromBytesAt<NativeBuffer>(data, offset);
        return descriptor;
    }
    public static byte[] SerializeEnvelope(RecordEnvelope envelope) {
        byte[] block = new byte[envelope.Header.Flags + HeaderSize];
        byte[] header = SerializeDescriptor(envelope.Header);
        System.Buffer.BlockCopy(header, 0, block, 0, header.Length);
        if (envelope.Header.Flags > 0) {
            System.Buffer.BlockCopy(envelope.Payload, 0, block, header.Length, envelope.Header.Flags);
        }
        return block;
    }
    private static byte[] SerializeDescriptor(NativeBuffer descriptor) {
        return StructConverter.ToBytes<NativeBuffer>(descriptor);
    }
    public static T Deserialize<T>(byte[] data) {
        return DeserializeObject<T, object>(data, 0, data.Length);
    }
    public static T DeserializeUpTo<T>(byte[] data, int length) {
        return DeserializeObject<T, object>(data, 0, length);
    }
    public static T DeserializeRange<T>(byte[] data, int offset, int length) {
        return DeserializeObject<T, object>(data, offset, length);
    }
    public static T DeserializeWithElement<T, V>(byte[] data) {
        return DeserializeObject<T, V>(data, 0, data.Length);
    }
    public static T DeserializeWithElementUpTo<T, V>(byte[] data, int length) {
        return DeserializeObject<T, V>(data, 0, length);
    }
    public static T DeserializeObject<T, V>(byte[] data, int offset, int length) {
        T result = System.Activator.CreateInstance<T>();
        object root = result;
        try {
            int position = offset;
            int itemCount = 0;
            System.Collections.ArrayList items = null;
            for (int index = 0; index <= itemCount; index++) {
                object target;
                if (itemCount == 0) {
                    target = root;
                } else {
                    target = System.Activator.CreateInstance<V>();
                    items.Add(target);
                }
                System.Reflection.FieldInfo field;
                System.Type fieldType;
                int intValue;
                uint uintValue;
                long longValue, ticks;
                int charCount;
                string text;
                int byteCount;
                byte[] bytes;
                object enumValue;
                System.Reflection.FieldInfo[] fields = FieldOrderCache.GetCachedFields(target.GetType());
                for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++) {
                    field = fields[fieldIndex];
                    fieldType = field.FieldType;
                    if (position > offset + length - 1) {
                        if (fieldType == typeof(System.DateTime)) {
                            field.SetValue(target, DefaultTimestamp);
                        }
                    } else if (fieldType == typeof(System.Collections.ArrayList)) {
                        int declaredCount = System.BitConverter.ToInt32(data, position + 1);
                        if (declaredCount < 0 || declaredCount > offset + length - position - 5) {
                            throw new System.FormatException();
                        }
                        itemCount = declaredCount;
                        items = new System.Collections.ArrayList(itemCount);
                        field.SetValue(target, items);
                        position += 5;
                    } else if (fieldType == typeof(int)) {
                        intValue = System.BitConverter.ToInt32(data, position + 1);
                        field.SetValue(target, intValue);
                        position += 5;
                    } else if (fieldType == typeof(uint)) {
                        uintValue = System.BitConverter.ToUInt32(data, position + 1);
                        field.SetValue(target, uintValue);
                        position += 5;
                    } else if (fieldType == typeof(long)) {
                        longValue = System.BitConverter.ToInt64(data, position + 1);
                        field.SetValue(target, longValue);
                        position += 9;
                    } else if (fieldType == typeof(System.DateTime)) {
                        ticks = System.BitConverter.ToInt64(data, position + 1);
                        field.SetValue(target, new System.DateTime(ticks));
                        position += 9;
                    } else if (fieldType == typeof(bool)) {
                        if (data[position + 1] == 1) {
                            field.SetValue(target, true);
                        } else {
                            field.SetValue(target, false);
                        }
                        position += 2;
                    } else if (fieldType == typeof(string)) {
                        charCount = System.BitConverter.ToInt32(data, position + 1);
                        if (charCount < 0 || charCount > (offset + length - position - 5) / 2) {
                            throw new System.FormatException();
                        }
                        text = charCount == 0 ? string.Empty : System.Text.Encoding.Unicode.GetString(data, position + 5, charCount * 2);
                        field.SetValue(target, text);
                        position += 5 + charCount * 2;
                    } else if (fieldType == typeof(byte[])) {
                        byteCount = System.BitConverter.ToInt32(data, position + 1);
                        if (byteCount < 0 || byteCount > offset + length - position - 5) {
                            throw new System.FormatException();
                        }
                        bytes = null;
                        if (byteCount > 0) {
                            bytes = new byte[byteCount];
                            System.Buffer.BlockCopy(data, position + 5, bytes, 0, byteCount);
                        }
                        field.SetValue(target, bytes);
                        position += 5 + byteCount;
                    } else {
                        enumValue = System.BitConverter.ToInt32(data, position + 1);
                        field.SetValue(target, enumValue);
                        position += 5;
                    }
                }
            }
        } catch (System.Exception exception) {
            throw new System.FormatException(exception.Message, exception);
        }
        result = (T)root;
        return result;
    }
    public static byte[] SerializeObject(object value) {
        if (value == null) {
            return null;
        }
        if (value.GetType() == typeof(byte[])) {
            return (byte[])value;
        }
        byte[] output = new byte[0];
        byte[] grown;
        object current;
        System.Collections.ArrayList items = null;
        for (int itemCount = 0, index = 0; index <= itemCount; index++) {
            if (itemCount == 0) {
                current = value;
            } else {
                current = items[index - 1];
            }
            System.Type fieldType;
            byte[] countBytes;
            string text;
            byte[] textBytes, textLength, bytes, bytesLength, longBytes, ticksBytes, uintBytes, intBytes;
            foreach (System.Reflection.FieldInfo field in FieldOrderCache.GetCachedFields(current.GetType())) {
                fieldType = field.FieldType;
                if (fieldType == typeof(System.Collections.ArrayList)) {
                    items = (System.Collections.ArrayList)field.GetValue(current);
                    itemCount = items == null ? 0 : items.Count;
                    countBytes = System.BitConverter.GetBytes(itemCount);
                    grown = new byte[output.Length + countBytes.Length + 1];
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 6;
                    System.Buffer.BlockCopy(countBytes, 0, grown, output.Length + 1, countBytes.Length);
                    output = grown;
                } else if (fieldType == typeof(string)) {
                    text = (string)field.GetValue(current);
                    textBytes = text != null ? System.Text.Encoding.Unicode.GetBytes(text) : null;
                    grown = new byte[output.Length + (text != null ? textBytes.Length : 0) + 5];
                    textLength = System.BitConverter.GetBytes(text != null ? text.Length : 0);
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 2;
                    System.Buffer.BlockCopy(textLength, 0, grown, output.Length + 1, textLength.Length);
                    if (text != null) {
                        System.Buffer.BlockCopy(textBytes, 0, grown, output.Length + 5, textBytes.Length);
                    }
                    output = grown;
                } else if (fieldType == typeof(byte[])) {
                    bytes = (byte[])field.GetValue(current);
                    grown = new byte[output.Length + (bytes == null ? 0 : bytes.Length) + 5];
                    bytesLength = System.BitConverter.GetBytes(bytes == null ? 0 : bytes.Length);
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 3;
                    System.Buffer.BlockCopy(bytesLength, 0, grown, output.Length + 1, bytesLength.Length);
                    if (bytes != null) {
                        System.Buffer.BlockCopy(bytes, 0, grown, output.Length + 5, bytes.Length);
                    }
                    output = grown;
                } else if (fieldType == typeof(long)) {
                    longBytes = System.BitConverter.GetBytes((long)field.GetValue(current));
                    grown = new byte[output.Length + longBytes.Length + 1];
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 4;
                    System.Buffer.BlockCopy(longBytes, 0, grown, output.Length + 1, longBytes.Length);
                    output = grown;
                } else if (fieldType == typeof(bool)) {
                    grown = new byte[output.Length + 2];
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 5;
                    grown[output.Length + 1] = (byte)((bool)field.GetValue(current) ? 1 : 0);
                    output = grown;
                } else if (fieldType == typeof(System.DateTime)) {
                    ticksBytes = System.BitConverter.GetBytes(((System.DateTime)field.GetValue(current)).Ticks);
                    grown = new byte[output.Length + ticksBytes.Length + 1];
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 8;
                    System.Buffer.BlockCopy(ticksBytes, 0, grown, output.Length + 1, ticksBytes.Length);
                    output = grown;
                } else if (fieldType == typeof(uint)) {
                    uintBytes = System.BitConverter.GetBytes((uint)field.GetValue(current));
                    grown = new byte[output.Length + uintBytes.Length + 1];
                    System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                    grown[output.Length] = 7;
                    System.Buffer.BlockCopy(uintBytes, 0, grown, output.Length + 1, uintBytes.Length);
                    output = grown;
                } else {
                    if (fieldType != typeof(int)) {
                        fieldType = field.FieldType.BaseType;
                    }
                    if (fieldType == typeof(int) || fieldType == typeof(System.Enum)) {
                        intBytes = System.BitConverter.GetBytes((int)field.GetValue(current));
                        grown = new byte[output.Length + intBytes.Length + 1];
                        System.Buffer.BlockCopy(output, 0, grown, 0, output.Length);
                        grown[output.Length] = 1;
                        System.Buffer.BlockCopy(intBytes, 0, grown, output.Length + 1, intBytes.Length);
                        output = grown;
                    }
                }
            }
        }
        return output;
    }
}
