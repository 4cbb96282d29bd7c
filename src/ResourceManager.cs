/*
 * Loads sprites from Resources on every access. The stone properties reload on each read, and
 * flags are looked up by country code.
 */
using UnityEngine;

/**
 * 리소스 관리
 */
internal static class ResourceManager
{
	public static Sprite WhiteStone => Resources.Load("reversi/white", typeof(Sprite)) as Sprite;
	public static Sprite BlackStone => Resources.Load("reversi/black", typeof(Sprite)) as Sprite;

	public static Sprite GetFlag(string countryCode)
	{
		return Resources.Load("flags/" + countryCode, typeof(Sprite)) as Sprite;
	}
}
