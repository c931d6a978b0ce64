internal delegate void MessageReceivedHandler(object sender, MessageReceivedArgs e);
