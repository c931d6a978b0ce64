using System;

internal sealed class StatusChangedArgs : EventArgs {
    public int StatusCode;
}
