using System;
using System.Net.Sockets;
using System.Threading;

internal sealed partial class TlsSocketStream : IDisposable
{
  private static object nativeLock = new object();

  private Socket socket;
  private IntPtr sslHandle;
  private byte[] socketBuffer;
  private SendState handshakeState;
  private ReceiveState readState;
  private WriteState writeState;
  private AsyncCallback writeSentCallback;
  private AsyncCallback handshakeSentCallback;
  private AsyncCallback receivedCallback;
  private volatile bool disposed;
  private Exception requestError;
  private int bytesRead;
  private Exception readError;
  private Exception writeError;
  private ConnectionInfo sessionInfo;
  private object syncRoot = new object();
  private AutoResetEvent requestDone = new AutoResetEvent(false);
  private AutoResetEvent readDone = new AutoResetEvent(false);
  private AutoResetEvent writeDone = new AutoResetEvent(false);
  private bool ownsSocket = true;

  public TlsSocketStream(Socket socket, bool ownsSocket)
  {
    this.ownsSocket = ownsSocket;
    this.socket = socket;
    lock (nativeLock)
    {
      sslHandle = SslNativeWrapper.CreateStream();
    }
    if (sslHandle == IntPtr.Zero)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190933554));
    }
    handshakeState.status = SendState.SendStatus.Idle;
    handshakeSentCallback = new AsyncCallback(result =>
    {
      int sent = EndSendSafe(result);
      if (sent <= 0)
      {
        CloseOnError();
        return;
      }
      SendChunk chunk = (SendChunk)result.AsyncState;
      int remaining = chunk.data.Length - chunk.offset - sent;
      if (remaining > 0)
      {
        if (!SendRemaining(chunk.data, chunk.offset + sent))
        {
          return;
        }
      }
      PumpHandshake();
    });
    writeSentCallback = new AsyncCallback(OnWriteSent);
    receivedCallback = new AsyncCallback(result =>
    {
      int received = EndReceiveSafe(result);
      if (received <= 0)
      {
        CloseOnError();
        return;
      }
      ProcessReceived(received);
    });
    socketBuffer = new byte[65536];
  }

  public static CertificateErrorCode SetTargetHost(string trustStore)
  {
    lock (nativeLock)
    {
      return SslNativeWrapper.SetTrustStore(trustStore);
    }
  }

  public ConnectionInfo GetSessionInfo()
  {
    return sessionInfo;
  }

  private void SetSessionInfo(ConnectionInfo info)
  {
    sessionInfo = info;
  }

  public bool IsSendFinished()
  {
    return handshakeState.status == SendState.SendStatus.Connected;
  }

  public IAsyncResult BeginRequest(string host, AsyncCallback callback, object state)
  {
    SslNativeWrapper.DataResult result;
    lock (syncRoot)
    {
      lock (nativeLock)
      {
        if (disposed)
        {
          throw new ObjectDisposedException(StringResources.GetResourceString(-1190933598));
        }
        SslNativeWrapper.StartHandshake(sslHandle, host);
        result = SslNativeWrapper.GetEncryptedData(sslHandle);
      }
    }
    if (result.Data == null)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190933618));
    }
    handshakeState.status = SendState.SendStatus.Handshaking;
    AsyncOperation operation = new AsyncOperation();
    operation.callback = callback;
    operation.state = state;
    handshakeState.operation = operation;
    SendHandshakeData(result.Data);
    ManualAsyncResult asyncResult = new ManualAsyncResult();
    asyncResult.SetAsyncState(state);
    asyncResult.SetCompletedSynchronously(false);
    return asyncResult;
  }

  public void EndRequest(IAsyncResult asyncResult)
  {
    handshakeState.operation = null;
    if (handshakeState.error != null)
    {
      ConfigurationException configError = handshakeState.error as ConfigurationException;
      CertificateErrorCode code;
      if (configError != null)
      {
        code = configError.GetDetails();
      }
      else
      {
        code = CertificateErrorCode.COMMUNICATION_ERROR;
      }
      SetSessionInfo(new ConnectionInfo());
      GetSessionInfo().SetStatus(code);
      Exception error = handshakeState.error;
      handshakeState.error = null;
      throw error;
    }
    handshakeState.status = SendState.SendStatus.Connected;
  }

  public IAsyncResult BeginReadData(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
  {
    if (!IsSendFinished())
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934404));
    }
    if (readState.status != ReceiveState.ReceiveStatus.Idle)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934444));
    }
    AsyncOperation operation = new AsyncOperation();
    operation.buffer = buffer;
    operation.bufferOffset = offset;
    operation.count = count;
    operation.callback = callback;
    operation.state = state;
    readState.operation = operation;
    if (!readState.buffer.IsEmpty())
    {
      bool finished = CopyPendingData();
      return CompleteRead(true, finished);
    }
    SslNativeWrapper.DataResult result;
    lock (syncRoot)
    {
      if (disposed)
      {
        throw new ObjectDisposedException(StringResources.GetResourceString(-1190933598));
      }
      result = SslNativeWrapper.GetDecryptedData(sslHandle);
    }
    if (result.Data != null)
    {
      ReceiveBuffer pending = new ReceiveBuffer();
      pending.data = result.Data;
      pending.offset = 0;
      readState.buffer = pending;
      bool done = CopyPendingData();
      return CompleteRead(true, done);
    }
    readState.status = ReceiveState.ReceiveStatus.Pending;
    BeginReceive(true);
    ManualAsyncResult asyncResult = new ManualAsyncResult();
    asyncResult.SetAsyncState(state);
    asyncResult.SetCompletedSynchronously(false);
    asyncResult.SetCompleted(false);
    return asyncResult;
  }

  public int EndReadData(IAsyncResult asyncResult)
  {
    if (readState.status != ReceiveState.ReceiveStatus.Completed)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934522));
    }
    readState.operation = null;
    readState.status = ReceiveState.ReceiveStatus.Idle;
    if (readState.error != null)
    {
      Exception error = readState.error;
      readState.error = null;
      throw error;
    }
    return readState.bytesTransferred;
  }

  public IAsyncResult BeginWriteData(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
  {
    if (!IsSendFinished())
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934282));
    }
    if (writeState.status != WriteState.WriteStatus.Idle)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934359));
    }
    AsyncOperation operation = new AsyncOperation();
    operation.buffer = buffer;
    operation.bufferOffset = offset;
    operation.count = count;
    operation.callback = callback;
    operation.state = state;
    operation.length = count;
    writeState.operation = operation;
    bool written;
    SslNativeWrapper.DataResult result;
    lock (syncRoot)
    {
      if (disposed)
      {
        throw new ObjectDisposedException(StringResources.GetResourceString(-1190933598));
      }
      written = WriteToNative(buffer, offset, count);
      result = SslNativeWrapper.GetEncryptedData(sslHandle);
    }
    if (!written)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934376));
    }
    if (result.Data == null)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934153));
    }
    writeState.status = WriteState.WriteStatus.Pending;
    SendWriteData(result.Data, 0);
    ManualAsyncResult asyncResult = new ManualAsyncResult();
    asyncResult.SetAsyncState(state);
    asyncResult.SetCompletedSynchronously(false);
    asyncResult.SetCompleted(false);
    return asyncResult;
  }

  public void EndWriteData(IAsyncResult asyncResult)
  {
    if (writeState.status != WriteState.WriteStatus.Completed)
    {
      throw new ConfigurationException(StringResources.GetResourceString(-1190934182));
    }
    writeState.operation = null;
    writeState.status = WriteState.WriteStatus.Idle;
    if (writeState.error != null)
    {
      Exception error = writeState.error;
      writeState.error = null;
      throw error;
    }
  }

  public void Request(string host)
  {
    requestError = null;
    BeginRequest(host, new AsyncCallback(OnRequestCompleted), null);
    requestDone.WaitOne();
    if (requestError != null)
    {
      throw requestError;
    }
  }

  private void OnRequestCompleted(IAsyncResult asyncResult)
  {
    try
    {
      EndRequest(asyncResult);
    }
    catch (Exception ex)
    {
      requestError = ex;
    }
    requestDone.Set();
  }

  public int ReadData(byte[] buffer, int offset, int count)
  {
    readError = null;
    BeginReadData(buffer, offset, count, new AsyncCallback(OnReadCompleted), null);
    readDone.WaitOne();
    if (readError != null)
    {
      throw readError;
    }
    return bytesRead;
  }

  private void OnReadCompleted(IAsyncResult asyncResult)
  {
    try
    {
      bytesRead = EndReadData(asyncResult);
    }
    catch (Exception ex)
    {
      readError = ex;
    }
    readDone.Set();
  }

  public void WriteData(byte[] buffer, int offset, int count)
  {
    writeError = null;
    BeginWriteData(buffer, offset, count, new AsyncCallback(OnWriteCompleted), null);
    writeDone.WaitOne();
    if (writeError != null)
    {
      throw writeError;
    }
  }

  private void OnWriteCompleted(IAsyncResult asyncResult)
  {
    try
    {
      EndWriteData(asyncResult);
    }
    catch (Exception ex)
    {
      writeError = ex;
    }
    writeDone.Set();
  }

  private void Dispose(bool disposing)
  {
    if (!disposed)
    {
      disposed = true;
      if (disposing && ownsSocket)
      {
        CloseSocket();
      }
      lock (syncRoot)
      {
        lock (nativeLock)
        {
          if (sslHandle != IntPtr.Zero)
          {
            SslNativeWrapper.CloseStream(sslHandle);
          }
          sslHandle = IntPtr.Zero;
        }
      }
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  private void CloseSocket()
  {
    try
    {
      if (socket.Connected)
      {
        socket.Shutdown(SocketShutdown.Both);
      }
      socket.Close();
    }
    catch
    {
    }
  }

  private void OnWriteSent(IAsyncResult asyncResult)
  {
    int sent = EndSendSafe(asyncResult);
    if (sent <= 0)
    {
      CloseOnError();
      return;
    }
    SendChunk chunk = (SendChunk)asyncResult.AsyncState;
    int remaining = chunk.data.Length - chunk.offset - sent;
    if (remaining > 0)
    {
      ContinueWriteData(chunk.data, chunk.offset + sent);
      return;
    }
    CompleteWrite(false, true);
  }

  private void PumpHandshake()
  {
    int received = ReceiveBlocking();
    PumpResult result = PumpResult.Continue;
    while (result == PumpResult.Continue && received > 0)
    {
      result = ProcessHandshakeData(received);
      switch (result)
      {
        case PumpResult.Continue:
          received = ReceiveBlocking();
          break;
        case PumpResult.Completed:
          CompleteHandshake();
          break;
        case PumpResult.Stop:
          break;
      }
    }
  }

  private PumpResult ProcessHandshakeData(int count)
  {
    CertificateErrorCode code;
    SslNativeWrapper.DataResult result;
    lock (syncRoot)
    {
      lock (nativeLock)
      {
        if (disposed)
        {
          return PumpResult.Disposed;
        }
        SslNativeWrapper.FlushReadData(sslHandle, socketBuffer, 0, count);
        code = SslNativeWrapper.ContinueHandshake(sslHandle);
        result = SslNativeWrapper.GetEncryptedData(sslHandle);
      }
    }
    if (result.Data != null && !TrySendRemaining(result.Data, 0))
    {
      return PumpResult.Stop;
    }
    if (IsHandshakeFinished(code))
    {
      return PumpResult.Completed;
    }
    if (code == CertificateErrorCode.HANDSHAKE_TO_CONTINUE)
    {
      return PumpResult.Continue;
    }
    SetPendingError(CreateError(StringResources.GetResourceString(-1190934268), code));
    CloseOnError();
    return PumpResult.Stop;
  }

  private void ProcessReceived(int count)
  {
    SslNativeWrapper.DataResult result;
    lock (syncRoot)
    {
      if (disposed)
      {
        return;
      }
      SslNativeWrapper.FlushReadData(sslHandle, socketBuffer, 0, count);
      result = SslNativeWrapper.GetDecryptedData(sslHandle);
    }
    if (result.Status != CertificateErrorCode.OK)
    {
      SetPendingError(CreateError(StringResources.GetResourceString(-1190934254), result.Status));
      CloseOnError();
      return;
    }
    if (result.Data != null)
    {
      readState.buffer.data = result.Data;
      readState.buffer.offset = 0;
      bool finished = CopyPendingData();
      CompleteRead(false, finished);
      return;
    }
    BeginReceive(false);
  }

  private bool BeginReceive(bool rethrow)
  {
    try
    {
      socket.BeginReceive(socketBuffer, 0, socketBuffer.Length, SocketFlags.None, receivedCallback, null);
      return true;
    }
    catch (Exception ex)
    {
      if (rethrow)
      {
        throw;
      }
      SetPendingError(ex);
      CloseOnError();
      return false;
    }
  }

  private int ReceiveBlocking()
  {
    try
    {
      int received = socket.Receive(socketBuffer);
      if (received <= 0)
      {
        throw new ConfigurationException(StringResources.GetResourceString(-1190934068));
      }
      return received;
    }
    catch (Exception ex)
    {
      SetPendingError(ex);
      CloseOnError();
      return -1;
    }
  }

  private bool SendHandshakeData(byte[] data)
  {
    SendChunk chunk = new SendChunk();
    chunk.data = data;
    chunk.offset = 0;
    return BeginSendChunk(chunk, handshakeSentCallback, true);
  }

  private bool SendWriteData(byte[] data, int offset)
  {
    SendChunk chunk = new SendChunk();
    chunk.data = data;
    chunk.offset = offset;
    return BeginSendChunk(chunk, writeSentCallback, true);
  }

  private bool ContinueWriteData(byte[] data, int offset)
  {
    SendChunk chunk = new SendChunk();
    chunk.data = data;
    chunk.offset = offset;
    return BeginSendChunk(chunk, writeSentCallback, false);
  }

  private bool BeginSendChunk(SendChunk chunk, AsyncCallback callback, bool rethrow)
  {
    try
    {
      socket.BeginSend(chunk.data, chunk.offset, chunk.data.Length - chunk.offset, SocketFlags.None, callback, chunk);
      return true;
    }
    catch (Exception ex)
    {
      if (rethrow)
      {
        throw;
      }
      SetPendingError(ex);
      CloseOnError();
      return false;
    }
  }

  private bool SendRemaining(byte[] data, int offset)
  {
    return SendAll(data, offset, true);
  }

  private bool TrySendRemaining(byte[] data, int offset)
  {
    return SendAll(data, offset, false);
  }

  private bool SendAll(byte[] data, int offset, bool rethrow)
  {
    try
    {
      do
      {
        int sent = socket.Send(data, offset, data.Length - offset, SocketFlags.None);
        offset += sent;
        if (sent <= 0)
        {
          throw new ConfigurationException(StringResources.GetResourceString(-1190934056));
        }
      } while (offset != data.Length);
      return true;
    }
    catch (Exception ex)
    {
      if (rethrow)
      {
        throw;
      }
      SetPendingError(ex);
      CloseOnError();
      return false;
    }
  }

  private int EndReceiveSafe(IAsyncResult asyncResult)
  {
    Exception error = null;
    int received = -1;
    try
    {
      received = socket.EndReceive(asyncResult);
    }
    catch (Exception ex)
    {
      error = ex;
    }
    if (received <= 0)
    {
      SetPendingError(error != null ? error : new ConfigurationException(StringResources.GetResourceString(-1190934092), CertificateErrorCode.COMMUNICATION_ERROR));
    }
    return received;
  }

  private int EndSendSafe(IAsyncResult asyncResult)
  {
    Exception error = null;
    int sent = -1;
    try
    {
      sent = socket.EndSend(asyncResult);
    }
    catch (Exception ex)
    {
      error = ex;
    }
    if (sent <= 0)
    {
      SetPendingError(error != null ? error : new ConfigurationException(StringResources.GetResourceString(-1190934092)));
    }
    return sent;
  }

  private ConfigurationException CreateError(string message, CertificateErrorCode code)
  {
    string detail;
    lock (syncRoot)
    {
      detail = SslNativeWrapper.GetErrorMessage(sslHandle);
    }
    if (detail.Length > 0)
    {
      return new ConfigurationException(message, detail, code);
    }
    return new ConfigurationException(message, code);
  }

  private void SetPendingError(Exception error)
  {
    if (handshakeState.status == SendState.SendStatus.Handshaking)
    {
      handshakeState.error = error;
    }
    if (readState.status == ReceiveState.ReceiveStatus.Pending)
    {
      readState.error = error;
    }
    if (writeState.status == WriteState.WriteStatus.Pending)
    {
      writeState.error = error;
    }
  }

  private bool IsHandshakeFinished(CertificateErrorCode code)
  {
    switch (code)
    {
      case CertificateErrorCode.OK:
      case CertificateErrorCode.INVALID_CERTIFICATE:
      case CertificateErrorCode.INVALID_PEER_SUBJECT_NAME:
      case CertificateErrorCode.EXPIRED_CERTIFICATE:
      case CertificateErrorCode.SELF_SIGNED_CERTIFICATE:
        return true;
      default:
        return false;
    }
  }

  private void CompleteHandshake()
  {
    lock (syncRoot)
    {
      SetSessionInfo(SslNativeWrapper.GetHandshakeResult(sslHandle));
    }
    CompleteRequest(false, true);
  }

  private bool WriteToNative(byte[] buffer, int offset, int count)
  {
    CertificateErrorCode code = SslNativeWrapper.WriteData(sslHandle, buffer, offset, count);
    if (code == CertificateErrorCode.OK)
    {
      return true;
    }
    if (code == CertificateErrorCode.WRITE_TO_CONTINUE)
    {
      return false;
    }
    throw new ConfigurationException(StringResources.GetResourceString(-1190934123), code);
  }

  private bool CopyPendingData()
  {
    int available = readState.buffer.data.Length - readState.buffer.offset;
    int copied = Math.Min(available, readState.operation.count);
    if (available > 0)
    {
      Buffer.BlockCopy(readState.buffer.data, readState.buffer.offset, readState.operation.buffer, readState.operation.bufferOffset, copied);
    }
    readState.bytesTransferred = copied;
    if (available > copied)
    {
      readState.buffer.offset += copied;
      return false;
    }
    readState.buffer.Reset();
    return true;
  }

  private ManualAsyncResult CompleteRequest(bool completedSynchronously, bool isCompleted)
  {
    handshakeState.status = SendState.SendStatus.HandshakeCompleted;
    ManualAsyncResult asyncResult = new ManualAsyncResult();
    asyncResult.SetAsyncState(handshakeState.operation.state);
    asyncResult.SetCompletedSynchronously(completedSynchronously);
    asyncResult.SetCompleted(isCompleted);
    handshakeState.operation.callback.Invoke(asyncResult);
    return asyncResult;
  }

  private ManualAsyncResult CompleteRead(bool completedSynchronously, bool isCompleted)
  {
    readState.status = ReceiveState.ReceiveStatus.Completed;
    ManualAsyncResult asyncResult = new ManualAsyncResult();
    asyncResult.SetAsyncState(readState.operation.state);
    asyncResult.SetCompletedSynchronously(completedSynchronously);
    asyncResult.SetCompleted(isCompleted);
    readState.operation.callback.Invoke(asyncResult);
    return asyncResult;
  }

  private ManualAsyncResult CompleteWrite(bool completedSynchronously, bool isCompleted)
  {
    writeState.status = WriteState.WriteStatus.Completed;
    ManualAsyncResult asyncResult = new ManualAsyncResult();
    asyncResult.SetAsyncState(writeState.operation.state);
    asyncResult.SetCompletedSynchronously(completedSynchronously);
    asyncResult.SetCompleted(isCompleted);
    writeState.operation.callback.Invoke(asyncResult);
    return asyncResult;
  }

  internal sealed class ConnectionInfo
  {
    private CertificateErrorCode status;
    private string host;
    private string protocol;
    private int keySize;
    private string cipher;
    private string hash;
    private string keyExchange;
    private string certificate;
    private string issuer;

    public CertificateErrorCode GetStatus()
    {
      return status;
    }

    public void SetStatus(CertificateErrorCode value)
    {
      status = value;
    }

    public string GetHost()
    {
      return host;
    }

    public void SetHost(string value)
    {
      host = value;
    }

    public string GetProtocol()
    {
      return protocol;
    }

    public void SetProtocol(string value)
    {
      protocol = value;
    }

    public int GetKeySize()
    {
      return keySize;
    }

    public void SetKeySize(int value)
    {
      keySize = value;
    }

    public string GetCipher()
    {
      return cipher;
    }

    public void SetCipher(string value)
    {
      cipher = value;
    }

    public string GetHash()
    {
      return hash;
    }

    public void SetHash(string value)
    {
      hash = value;
    }

    public string GetKeyExchange()
    {
      return keyExchange;
    }

    public void SetKeyExchange(string value)
    {
      keyExchange = value;
    }

    public string GetCertificate()
    {
      return certificate;
    }

    public void SetCertificate(string value)
    {
      certificate = value;
    }

    public string GetIssuer()
    {
      return issuer;
    }

    public void SetIssuer(string value)
    {
      issuer = value;
    }
  }

  private enum PumpResult
  {
    Continue = 0,
    Stop = 1,
    Completed = 2,
    Disposed = 3
  }

  private struct ReceiveBuffer
  {
    public byte[] data;
    public int offset;

    public void Reset()
    {
      data = null;
      offset = 0;
    }

    public bool IsEmpty()
    {
      return data == null;
    }
  }

  private struct WriteState
  {
    public AsyncOperation operation;
    public WriteStatus status;
    public Exception error;

    public enum WriteStatus
    {
      Idle = 0,
      Pending = 1,
      Completed = 2
    }
  }

  private sealed class AsyncOperation
  {
    public byte[] buffer;
    public int bufferOffset;
    public int count;
    public AsyncCallback callback;
    public object state;
    public int length;
  }

  private struct ReceiveState
  {
    public AsyncOperation operation;
    public ReceiveStatus status;
    public int bytesTransferred;
    public ReceiveBuffer buffer;
    public Exception error;

    public enum ReceiveStatus
    {
      Idle = 0,
      Pending = 1,
      Completed = 2
    }
  }

  private struct SendState
  {
    public SendStatus status;
    public AsyncOperation operation;
    public Exception error;

    public enum SendStatus
    {
      Idle = 0,
      Handshaking = 1,
      HandshakeCompleted = 2,
      Connected = 3
    }
  }

  private sealed class SendChunk
  {
    public byte[] data;
    public int offset;
  }
}
