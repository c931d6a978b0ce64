internal delegate void ServerMessageHandler(object sender, DataReceivedArgs e);
