internal delegate void MessageHandler2(string message);
