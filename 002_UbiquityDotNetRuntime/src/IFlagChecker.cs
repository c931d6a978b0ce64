public interface IFlagChecker {
    bool IsPrivateAddress(uint address);
}
