internal delegate void ProbeResponseHandler(EntryDescriptor entry, bool success);
