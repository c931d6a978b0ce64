/// <summary>
/// Maps a SystemFamily to a PlatformKind, and falls back to hardware tag probes when the family has
/// no direct match.
/// </summary>
internal static class PlatformDetector
{
	public static PlatformKind DetectPlatform(SystemFamily family)
	{
		PlatformKind result = PlatformKind.GenericPlatform;
		// The four router families all map to UbiquityRouter; each other listed family maps to its
		// own kind.
		switch (family)
		{
		case SystemFamily.Router:
		case SystemFamily.RouterV2:
		case SystemFamily.RouterV3:
		case SystemFamily.RouterV4:
			result = PlatformKind.UbiquityRouter;
			break;
		default:
			if (family == SystemFamily.HMI50)
			{
				result = PlatformKind.HMI50;
			}
			else if (family == SystemFamily.Rt50_WebPanel)
			{
				result = PlatformKind.RT50_WebPanel;
			}
			else if (family == SystemFamily.HMI55)
			{
				result = PlatformKind.HMI55;
			}
			else if (family == SystemFamily.WP55)
			{
				result = PlatformKind.WP55;
			}
			else if (family == SystemFamily.HMI60)
			{
				result = PlatformKind.HMI60;
			}
			else if (family == SystemFamily.HMI80)
			{
				result = PlatformKind.HMI80;
			}
			else if (family == SystemFamily.HMI100)
			{
				result = PlatformKind.HMI100;
			}
			else if (family == SystemFamily.WP100)
			{
				result = PlatformKind.WP100;
			}
			else if (family == SystemFamily.CMEEPanel)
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
