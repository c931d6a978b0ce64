internal delegate void StatusChangedHandler2(object sender, StatusChangedArgs e);
