using System;
using System.Runtime.CompilerServices;

internal interface ISecureChannel : IDisposable, IRelayClient {
    [MethodImpl(MethodImplOptions.Synchronized)]
    void Attach(ProgressHandler handler);
    [MethodImpl(MethodImplOptions.Synchronized)]
    void Detach(ProgressHandler handler);
    bool VerifySignature(byte[] data, byte[] signature, MessageKind kind, object state);
    bool VerifySignatureWithOptions(byte[] data, byte[] signature, MessageKind kind, object state, PatchOption option);
    bool ValidateRequest(RecordEnvelope envelope);
}
