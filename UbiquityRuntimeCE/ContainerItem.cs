[Marker]
internal struct ContainerItem {
    [FieldOrder(0)]
    public ContainerHeader Container;
    [FieldOrder(1)]
    public string Caption;
}
