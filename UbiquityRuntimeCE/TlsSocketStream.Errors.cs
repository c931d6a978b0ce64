using System;
using System.Threading;

// Result codes of the native TLS stream (Runtime0 SSLStream* functions).
internal enum CertificateErrorCode : int
{
    OK = 0,
    HANDSHAKE_TO_CONTINUE = 1,
    WRITE_TO_CONTINUE = 2,
    INVALID_CERTIFICATE = 3,
    INVALID_PEER_SUBJECT_NAME = 4,
    EXPIRED_CERTIFICATE = 5,
    SELF_SIGNED_CERTIFICATE = 6,
    COMMUNICATION_ERROR = 7,
}

// A TLS stream error with the native result code it came from.
internal sealed class ConfigurationException : Exception
{
    private CertificateErrorCode details;

    public ConfigurationException(string message) : this(message, CertificateErrorCode.COMMUNICATION_ERROR)
    {
    }

    public ConfigurationException(string message, CertificateErrorCode code) : base(message)
    {
        details = code;
    }

    public ConfigurationException(string message, string detail, CertificateErrorCode code) : base(message + " " + detail)
    {
        details = code;
    }

    public CertificateErrorCode GetDetails()
    {
        return details;
    }
}

// IAsyncResult that the stream completes by hand.
internal sealed class ManualAsyncResult : IAsyncResult
{
    private object state;
    private bool completedSynchronously;
    private bool completed;
    private ManualResetEvent waitHandle = new ManualResetEvent(true);

    public void SetAsyncState(object value) { state = value; }
    public void SetCompletedSynchronously(bool value) { completedSynchronously = value; }
    public void SetCompleted(bool value) { completed = value; }

    public object AsyncState { get { return state; } }
    public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
    public bool CompletedSynchronously { get { return completedSynchronously; } }
    public bool IsCompleted { get { return completed; } }
}

internal sealed partial class TlsSocketStream
{
    // Ends the operations that wait on the socket, each with the error that SetPendingError gave it.
    private void CloseOnError()
    {
        if (handshakeState.status == SendState.SendStatus.Handshaking && handshakeState.operation != null)
        {
            if (handshakeState.error == null)
            {
                handshakeState.error = new ConfigurationException(StringResources.GetResourceString(-1190934092));
            }
            CompleteRequest(false, true);
        }
        if (readState.status == ReceiveState.ReceiveStatus.Pending && readState.operation != null)
        {
            if (readState.error == null)
            {
                readState.error = new ConfigurationException(StringResources.GetResourceString(-1190934092));
            }
            CompleteRead(false, true);
        }
        if (writeState.status == WriteState.WriteStatus.Pending && writeState.operation != null)
        {
            if (writeState.error == null)
            {
                writeState.error = new ConfigurationException(StringResources.GetResourceString(-1190934092));
            }
            CompleteWrite(false, true);
        }
    }
}
