/// <summary>
/// Keys for user-facing text, numbered implicitly from zero in declaration order, so inserting a
/// member shifts the value of every later key.
/// </summary>
public enum LocalizationKey
{
	YES,
	NO,
	CANCEL,
	NOTICE,
	FAIL,

	COMPUTER,
	GUEST,		

	EXIT,
	RETRY,
	RESIGN,
	RESTART,
	HOME,

	LOBBY_MENU_SINGLEPLAYER,
	LOBBY_MENU_MULTIPLAYER,
	LOBBY_MENU_LEADERBOARD,
	LOBBY_MENU_PROFILE,

	LEVEL_EASY,
	LEVEL_MEDIUM,
	LEVEL_HARD,

	GAME_WIN,
	GAME_LOSE,
	GAME_DRAW,

	POPUP_RESIGN,
	POPUP_APPLICATION_EXIT,

	YOU,
	OPPONENT,

	SERVER_FAIL,	
	CONNECTION_CLOSE,

    OK,
}
