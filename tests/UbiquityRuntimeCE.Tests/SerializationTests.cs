using System;
using System.Collections.Generic;
using Xunit;

public class SerializationTests
{
    // A registration reply framed as the server sends it comes back field by field in FieldOrder.
    [Fact]
    public void RecordFrameCarriesMessageInFieldOrder()
    {
        ServerConnectionInfo reply = new ServerConnectionInfo();
        reply.Reply = LoginResult.Accepted;
        reply.DeviceName = "device";
        reply.AnonymousID = "123";
        reply.DomainID = 7;
        byte[] payload = RecordSerializer.SerializeObject(reply);
        RecordEnvelope envelope = new RecordEnvelope();
        envelope.Payload = payload;
        envelope.Header.Header = new byte[16];
        envelope.Header.Footer = new byte[16];
        envelope.Header.Kind = MessageKind.RegisterDeviceReply;
        envelope.Header.Flags = payload.Length;
        byte[] frame = RecordSerializer.SerializeEnvelope(envelope);

        NativeBuffer header = RecordSerializer.ReadDescriptor(frame);
        Assert.Equal(MessageKind.RegisterDeviceReply, header.Kind);
        ServerConnectionInfo read = RecordSerializer.DeserializeRange<ServerConnectionInfo>(frame, RecordSerializer.HeaderSize, header.Flags);
        Assert.Equal(LoginResult.Accepted, read.Reply);
        Assert.Equal("device", read.DeviceName);
        Assert.Equal("123", read.AnonymousID);
        Assert.Equal(7, read.DomainID);
    }

    // BinarySerializer carries generic lists, compressed through the zlib of Runtime0.
    [Fact]
    public void BinarySerializerRoundTripsLists()
    {
        FileChunk chunk = new FileChunk();
        chunk.DeviceID = new byte[] { 1, 2, 3 };
        chunk.Entries = new List<string> { "a", "b" };
        FileChunk read = BinarySerializer.Deserialize<FileChunk>(BinarySerializer.Serialize(chunk, true));
        Assert.Equal(new byte[] { 1, 2, 3 }, read.DeviceID);
        Assert.Equal(new List<string> { "a", "b" }, read.Entries);

        chunk.Entries = null; // a list that is not there goes as an empty one
        Assert.Empty(BinarySerializer.Deserialize<FileChunk>(BinarySerializer.Serialize(chunk, false)).Entries);
        byte[] packed = BinarySerializer.Serialize(chunk, true);
        packed[packed.Length - 1] ^= 0xff; // the compressed part does not unpack
        Assert.Throws<FormatException>(() => BinarySerializer.Deserialize<FileChunk>(packed));
    }

    // A length ends the record: nothing beyond it is read; a record cut short is refused.
    [Fact]
    public void RecordEndsAtItsLengthAndACutRecordIsRefused()
    {
        ServerConnectionInfo reply = new ServerConnectionInfo();
        reply.DeviceName = "device";
        byte[] payload = RecordSerializer.SerializeObject(reply);
        Assert.Null(RecordSerializer.DeserializeUpTo<ServerConnectionInfo>(payload, 0).DeviceName);
        byte[] cut = new byte[payload.Length - 1];
        Array.Copy(payload, cut, cut.Length);
        Assert.Throws<FormatException>(() => RecordSerializer.Deserialize<ServerConnectionInfo>(cut));
    }

    // A buffer over part of an array reads and writes its values from its own start.
    [Fact]
    public void ByteBufferValuesStayInItsPart()
    {
        byte[] data = new byte[8];
        ByteBuffer buffer = new ByteBuffer(data, 4);
        buffer.WriteValue(typeof(int), 0, 5);
        Assert.Equal(5, data[4]);
        Assert.Equal(5, buffer.ReadValue(typeof(int), 0));
    }
}
