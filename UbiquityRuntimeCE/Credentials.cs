/// <summary>
/// Holds a user name, password and domain as three plain strings.
/// </summary>
[Marker]
internal struct Credentials
    {
    [FieldOrder(0)]
    public string UserName;
    [FieldOrder(1)]
    public string Password;
    [FieldOrder(2)]
    public string Domain;
    }
