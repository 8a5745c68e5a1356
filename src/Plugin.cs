/*
 * Declares entry points in the native plugin named by PluginName.native and the Unity helper used
 * to set up UI. PacketApi gives the packet code its header constants, header conversion, cipher
 * and checksum calls. UIBaseEx finds a UI root, a prefab path and two cameras, then passes them to
 * the base Init.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class PluginName
{
	public const string native 	= "native";
}

public class PacketApi
{
	protected const UInt32 MAGICNUM_PKTHDR = 0x38128128;
	protected const int MAX_PACKET_LEN = 8196;
    /// <summary>
    /// Unlike the constants, this is an instance field, so RawSerializer measures the header struct
    /// once for each new PacketApi.
    /// </summary>
    protected readonly int SIZE_PKTHDR = RawSerializer.SizeOf<st_PktHdr>();
	
	[DllImportAttribute(PluginName.native, EntryPoint = "conv_header_to_mix")]
	protected static extern void conv_header_to_mix(ref uint uiMagic, ref uint uiTime);

	[DllImportAttribute(PluginName.native, EntryPoint = "conv_mix_to_header")]
	protected static extern void conv_mix_to_header(ref uint uiMagic, ref uint uiTime);

    [DllImportAttribute(PluginName.native, EntryPoint = "JvEncryption")]
    protected static extern void JvEncryption(UInt64[] public_key, int len, byte[] datain, [Out] byte[] dataout);

    [DllImportAttribute(PluginName.native, EntryPoint = "JvDecryption")]
    protected static extern void JvDecryption(UInt64[] public_key, int len, byte[] datain, [Out] byte[] dataout);

    [DllImport(PluginName.native)]
    private static extern uint CalcCrc32(byte[] data, int len);

    [DllImport(PluginName.native)]
    private static extern ushort CalcCrc16(byte[] data, int len);

    /// <summary>
    /// Checksums always cover the whole array, so a null array throws before the native call is
    /// reached.
    /// </summary>
    public static uint CalcCrc32(byte[] data)
    {
        return CalcCrc32(data, data.Length);
    }
    public static ushort CalcCrc16(byte[] data)
    {
        return CalcCrc16(data, data.Length);
    }

}

/// <summary>
/// UIManager 와 함께 쓰는 UI 를 쉽게 초기화할수 있도록 도와 주는 크레스.
/// Init(name)과 같은 식으로 호출해 주면 원하는 UI 를 사용할수 있게 됨.
/// </summary>
public class UIBaseEx : UIBase
{
    public UIBaseEx() { }

    /// <summary>
    /// 기본 UI 초기화
    /// </summary>
    public void Init(string name, GameObject go = null)
    {
        if (go == null) go = gameObject;
        GameObject root = go.Get("UI Root (2D)");
        // For example, name "Shop" gives the path "UI/Shop".
        string path = string.Format("UI/{0}", name);
        var cam = root.Get<Camera>("Camera");
        var cam2 = go.Get<Camera>("Main Camera");
        if (!Init(root, path, cam, cam2)) return;
    }

    /// <summary>
    /// 게임내 UI 초기화
    /// </summary>
    public void InitInGame(string name, GameObject uiRoot = null)
    {
        if (uiRoot == null) uiRoot = gameObject;
        string path = string.Format("UI/{0}", name);
        var cam = uiRoot.Get<Camera>("Camera");
        // Unlike Init, this searches the whole scene by name rather than looking under the given
        // root.
        var cam2 = GameObject.Find("Main Camera").Get<Camera>();
        if (!Init(uiRoot, path, cam, cam2)) return;
    }
}
