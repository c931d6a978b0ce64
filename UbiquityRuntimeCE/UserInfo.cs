/// <summary>
/// Describes a user by name, a LicenseType role, email, phone and location strings, and age, level,
/// score and rank integers, all independent fields.
/// </summary>
[Marker]
internal struct UserInfo
    {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public LicenseType Role;
    [FieldOrder(2)]
    public string Email;
    [FieldOrder(3)]
    public string Phone;
    [FieldOrder(4)]
    public string City;
    [FieldOrder(5)]
    public string Region;
    [FieldOrder(6)]
    public string Country;
    [FieldOrder(7)]
    public int Age;
    [FieldOrder(8)]
    public int Level;
    [FieldOrder(9)]
    public int Score;
    [FieldOrder(10)]
    public int Rank;
    }
