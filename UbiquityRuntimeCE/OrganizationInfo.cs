[Marker]
internal struct OrganizationInfo {
    [FieldOrder(0)]
    public string Organization;
    [FieldOrder(1)]
    public string Department;
    [FieldOrder(2)]
    public string Location;
}
