/*
 * Holds the player's saved data and converts it to and from a fixed 29-byte layout. The layout is
 * seven four-byte integers with a one-byte bool between char_selection and max_boss_encounter.
 * Data is read back in the order it was written.
 */
using System.IO;
using UnityEngine;

public class GameData
{
	public class Data
	{
		public uint record = 0;
		public uint total_distance = 0;
		public uint play_num = 0;
		public uint skill = 0;
		public int char_selection = 0;
		public bool tutorial_enable = true;
		public uint max_boss_encounter = 0;
		public uint money = Rails._INITIAL_GOLD;
	}

	public Data data = new Data();

	public void AddMoney(int amount, bool save)
	{
		// A negative amount spends money. When save is true, the data is also stored through
		// SocialSvc.
		data.money = (uint)(data.money + amount);
		if(HUD._Instance != null)
			HUD._Instance.SetMoney(data.money);
		if(save)
			SocialSvc.SaveGameData();
	}

	public byte[] GetData()
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(data.record);
		w.Write(data.total_distance);
		w.Write(data.play_num);
		w.Write(data.skill);
		w.Write(data.char_selection);
		w.Write(data.tutorial_enable);
		w.Write(data.max_boss_encounter);
		w.Write(data.money);
		return ms.ToArray();
	}

	/// <summary>
	/// Fields must be read in the order GetData writes them. An array shorter than 29 bytes makes
	/// BinaryReader throw EndOfStreamException.
	/// </summary>
	public void SetData(byte[] bytes)
	{
		BinaryReader r = new BinaryReader(new MemoryStream(bytes));
		data.record = r.ReadUInt32();
		data.total_distance = r.ReadUInt32();
		data.play_num = r.ReadUInt32();
		data.skill = r.ReadUInt32();
		data.char_selection = r.ReadInt32();
		data.tutorial_enable = r.ReadBoolean();
		data.max_boss_encounter = r.ReadUInt32();
		data.money = r.ReadUInt32();
	}
}
