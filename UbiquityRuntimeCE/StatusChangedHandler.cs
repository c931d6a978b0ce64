internal delegate void StatusChangedHandler(bool all_serverTagsEmpty,string message,SocketConnection cmdType,bool dataOnly,string tagToFilterOn);
