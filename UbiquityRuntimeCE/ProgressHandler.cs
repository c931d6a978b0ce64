/// <summary>
/// Handler signature for progress events that takes a sender and ProgressEventArgs.
/// </summary>
internal delegate void ProgressHandler(object sender,ProgressEventArgs e);
