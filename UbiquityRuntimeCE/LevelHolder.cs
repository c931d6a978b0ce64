[Marker]
internal struct LevelHolder {
    [FieldOrder(0)]
    public int Level;
}
