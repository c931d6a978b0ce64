/// <summary>
/// Handler signature that takes a sender and StatusChangedArgs and returns nothing.
/// </summary>
internal delegate void StatusChangedHandler(object sender, StatusChangedArgs e);
