[Marker]
internal struct ProfileCertificate {
    [FieldOrder(0)]
    public CertificateProfile Profile;
    [FieldOrder(1)]
    public byte[] Certificate;
}
