using System;
using Firebase.Auth;
using UnityEngine;

public class PlayerRepository : Singleton<PlayerRepository>
{
	public FirebaseUser User;
	public Player Player;
	public string Token;

	/// <summary>
	/// Board square colours: SurfaceColor1 where row plus column is even, SurfaceColor2 otherwise.
	/// </summary>
	public Color SurfaceColor1 = new Color32(0, 110, 255, 255);
	public Color SurfaceColor2 = new Color32(63, 146, 255, 255);

	// 타임존
	public readonly String Timezone = TimeZone.CurrentTimeZone.StandardName;

	protected PlayerRepository()
	{
	} // guarantee this will be always a singleton only - can't use the constructor!
}
