using System;

internal sealed class PlatformVersion
{
	private PlatformID platform;
	private int major;
	private int minor;
	private int build;
	private int productType;
	private int suiteMask;
	public PlatformVersion(PlatformID platform, int major, int minor, int build, int suiteMask)
	{
		this.platform = platform;
		this.major = major;
		this.minor = minor;
		this.build = build;
		this.suiteMask = suiteMask;
	}
	public PlatformVersion(PlatformID platform, int major, int minor, int build, int suiteMask, int productType)
	{
		this.platform = platform;
		this.major = major;
		this.minor = minor;
		this.build = build;
		this.productType = productType;
		this.suiteMask = suiteMask;
	}
	public override string ToString()
	{
		switch (this.platform)
		{
		default: break;
		case System.PlatformID.WinCE: return GetCeName();
		case System.PlatformID.Win32NT: return GetNtName();
		}
		return String.Empty;
	}
	private string GetCeName()
	{
		if (this.major == 6 && this.minor == 0)
		{
			return StringResources.GetResourceString(-1190931842);
		}
		if (this.major == 7)
		{
			return StringResources.GetResourceString(-1190931876) + this.minor;
		}
		object[] parts = new object[4];
		parts[0] = StringResources.GetResourceString(-1190931906);
		parts[1] = this.major;
		parts[2] = StringResources.GetResourceString(-1190931858);
		parts[3] = this.minor;
		return String.Concat(parts);
	}
	private string GetNtName()
	{
		if (this.major == 5)
		{
			if (this.IsPersonal())
			{
				return StringResources.GetResourceString(-1190931960);
			}
			if (this.IsServer() && this.minor == 2)
			{
				return StringResources.GetResourceString(-1190931736);
			}
			if (this.minor == 0)
			{
				return StringResources.GetResourceString(-1190931726);
			}
			if (this.minor == 1)
			{
				return StringResources.GetResourceString(-1190931745);
			}
			if (this.minor == 2)
			{
				return StringResources.GetResourceString(-1190931794);
			}
		}
		if (this.major == 6)
		{
			if (this.minor == 0)
			{
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931826);
				}
				return StringResources.GetResourceString(-1190931824);
			}
			if (this.minor == 1)
			{
				if (this.IsPersonal())
				{
					return StringResources.GetResourceString(-1190931588);
				}
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931618);
				}
				return StringResources.GetResourceString(-1190931651);
			}
			if (this.minor == 2)
			{
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931699);
				}
				return StringResources.GetResourceString(-1190931689);
			}
			if (this.minor == 3)
			{
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931481);
				}
				return StringResources.GetResourceString(-1190931510);
			}
		}
		if (this.major == 10 && this.minor == 0)
		{
			if (this.IsServer())
			{
				if (this.build < 17677)
				{
					return StringResources.GetResourceString(-1190931500);
				}
				return StringResources.GetResourceString(-1190931522);
			}
			return StringResources.GetResourceString(-1190931584);
		}
		return String.Empty;
	}
	private bool IsServer()
	{
		if (this.productType != 0 && this.productType != 1)
		{
			return true;
		}
		return (this.suiteMask & Int32.MinValue) != 0;
	}
	private bool IsPersonal()
	{
		return (this.suiteMask & 64) != 0;
	}
}
