internal delegate void DataReceivedHandler(object sender, ClientAcceptedEventArgs e);
