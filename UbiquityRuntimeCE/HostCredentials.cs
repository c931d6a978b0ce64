internal struct HostCredentials {
    public string Host;
    public string Realm;
    public int Port;
    public int Timeout;
    public string UserName;
    public string Password;
    public string Email;
    public string Nonce;
}
