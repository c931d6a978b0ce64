internal delegate void StateChangedHandler2(EntryDescriptor clsSync, bool debugMessageActive);
