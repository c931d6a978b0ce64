using System;

internal sealed class MessageReceivedArgs : EventArgs {
    public string Text;
}
