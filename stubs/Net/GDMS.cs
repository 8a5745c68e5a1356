// Stands in for the missing packet library: the login-server (GDMS) packet records, laid out for
// RawSerializer (Marshal) with fixed-size strings.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSConnectREQ
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szLoginID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szPassword;
	public uint uiClientVer;
	public byte ucCreate;
	public byte ucGameCode;
	public byte ucLocale;
	public byte ucSystemMode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSConnectRES
{
	public ulong ullGameID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szLoginID;
	public uint uiInitFlag;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSDuplicateCheckREQ
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szLoginID;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSGameServerREQ
{
	public byte ucGameCode;
	public uint uiResourceCnt;
}

/// <summary>
/// uiServerIPAddr holds the address as a number whose most significant byte is the first part
/// (127.0.0.1 = 0x7F000001).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSGameServerRES
{
	public byte ucGameCode;
	public uint uiServerIPAddr;
	public ushort usServerPort;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSGoogleBillingInfoREQ
{
	public byte ucGameCode;
}

/// <summary>
/// Followed in the body by uiProdCnt ProductID records.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSGoogleBillingInfoRES
{
	public byte ucGameCode;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string szGoogleLicenseKey;
	public uint uiProdCnt;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class ProductID
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szGoogleProdID;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSGoogleBillingVerifyREQ
{
	public byte ucGameCode;
	public ulong ullTargetGID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szLoginID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szPackageName;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szProdID;
	public long tPurchageTime;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szOrderID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szPurchageToken;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string szSignature;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class GDMSGoogleBillingVerifyRES
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szOrderID;
}
