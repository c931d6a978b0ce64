public interface IFlagChecker {
    bool IsPrivateAddress(uint address);
    bool IsReserved(uint address);
}
