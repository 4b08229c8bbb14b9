/*
 * Maps text keys to English strings for the tutorial, the cloud popup, the buttons, the bosses and
 * the skin. Init fills the table and must run before Get can return these strings. Before that,
 * Get falls back to the key's enum name, so TYPE.BOSS_MIKO gives "BOSS_MIKO". Keys that are
 * missing from the table behave the same way.
 */
using System.Collections.Generic;

public static class LangPack
{
	public enum TYPE
	{
		TUT0, TUT1, TUT2, TUT3, TUT4, TUT5, TUT6, TUT7, TUT8, TUT9, TUT10,
		CLOUDDATA_EXIST,
		BTN_OK,
		BTN_CANCEL,
		BOSS_SAMURAI,
		BOSS_MIKO,
		BOSS_ONININJA,
		BOSS_BENKEI,
		SKIN_NINJA,
	}

	static Dictionary<TYPE, string> _Table = new Dictionary<TYPE, string>();

	public static void Init()
	{
		// Clearing first lets Init run again without keeping anything a previous call left behind.
		_Table.Clear();
		_Table[TYPE.TUT0] = "Tap the left side to turn at the corner";
		_Table[TYPE.TUT1] = "Tap the left side to turn again";
		_Table[TYPE.TUT2] = "Tap the right side to jump over the gap";
		_Table[TYPE.TUT3] = "Tap both sides: turn and jump over the bonfire";
		_Table[TYPE.TUT4] = "Tap the right side to jump onto the foot soldier";
		_Table[TYPE.TUT5] = "Tap the right side to jump over the gaps";
		_Table[TYPE.TUT6] = "Tap the right side again in the air: a double jump";
		_Table[TYPE.TUT7] = "Tap the right side to go on";
		_Table[TYPE.TUT8] = "Tap the right side to jump over the gap";
		_Table[TYPE.TUT9] = "Tap the left side to turn in the air";
		_Table[TYPE.TUT10] = "Tap the right side to jump. Good luck!";
		_Table[TYPE.CLOUDDATA_EXIST] = "A saved game was found in the cloud. Load it?";
		_Table[TYPE.BTN_OK] = "OK";
		_Table[TYPE.BTN_CANCEL] = "Cancel";
		_Table[TYPE.BOSS_SAMURAI] = "Samurai";
		_Table[TYPE.BOSS_MIKO] = "Miko";
		_Table[TYPE.BOSS_ONININJA] = "Oni Ninja";
		_Table[TYPE.BOSS_BENKEI] = "Benkei";
		_Table[TYPE.SKIN_NINJA] = "Ninja";
	}

	public static string Get(TYPE type)
	{
		string str;
		return _Table.TryGetValue(type, out str) ? str : type.ToString();
	}
}
