/// <summary>
/// Where Network is in its connection chain. The order matters: OnApplicationQuit sends a
/// disconnect only in states after MGMS_Connected, so the states with a live game-server link
/// (MGMS_Connected, USER_Info_Received) come last.
/// </summary>
public enum NetworkState
{
	None,
	GDMS_Connecting,
	GDMS_DuplicateCheck,
	GDMS_Connected,
	MGMS_Connecting,
	MGMS_Disconnected,
	MGMS_Reconnecting,
	MGMS_Connected,
	USER_Info_Received,
}
