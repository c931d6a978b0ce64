internal static class PlatformDetector
{
	public static PlatformKind DetectPlatform(ErrorCode code)
	{
		PlatformKind result = PlatformKind.GenericPlatform;
		switch (code)
		{
		case ErrorCode.Router:
		case ErrorCode.RouterV2:
		case ErrorCode.RouterV3:
		case ErrorCode.RouterV4:
			result = PlatformKind.UbiquityRouter;
			break;
		default:
			if (code == ErrorCode.HMI50)
			{
				result = PlatformKind.HMI50;
			}
			else if (code == ErrorCode.Rt50_WebPanel)
			{
				result = PlatformKind.RT50_WebPanel;
			}
			else if (code == ErrorCode.HMI55)
			{
				result = PlatformKind.HMI55;
			}
			else if (code == ErrorCode.WP55)
			{
				result = PlatformKind.WP55;
			}
			else if (code == ErrorCode.HMI60)
			{
				result = PlatformKind.HMI60;
			}
			else if (code == ErrorCode.HMI80)
			{
				result = PlatformKind.HMI80;
			}
			else if (code == ErrorCode.HMI100)
			{
				result = PlatformKind.HMI100;
			}
			else if (code == ErrorCode.WP100)
			{
				result = PlatformKind.WP100;
			}
			else if (code == ErrorCode.CMEEPanel)
			{
				result = PlatformKind.CMEE_1756;
			}
			else if (PlatformInfo.GetInstance().HasPrimaryTag())
			{
				result = PlatformKind.HMI30;
			}
			else if (PlatformInfo.GetInstance().HasSecondaryTag())
			{
				result = PlatformKind.R271iMX6;
			}
			else if (PlatformInfo.GetInstance().HasTertiaryTag())
			{
				result = PlatformKind.HMI40;
			}
			else if (PlatformInfo.GetInstance().HasQuaternaryTag())
			{
				result = PlatformKind.LBM40;
			}
			break;
		}
		return result;
	}
}
