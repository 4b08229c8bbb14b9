/*
 * Holds the save data and the achievement state in shared static fields and moves them between a
 * local file, the platform's cloud save and achievement reports. Saving writes the same bytes
 * locally and, once the user is signed in, to the cloud. A failed achievement report leaves its
 * slot unmarked, so the next call for that index reports it again.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;

public static class SocialSvc
{
	const string SAVE_NAME = "gamedata.bin";

	public static GameData _GameData = new GameData();
	public static bool _GetAchvState = false;
	/// <summary>
	/// One slot per achievement, indexed from 0; the reported id is the index plus one, so slot 2
	/// is ACHIEVEMENT_ID_3.
	/// </summary>
	public static byte[] _AchvState = new byte[6];	// 2 = 달성

	static string SavePath
	{
		get { return Path.Combine(Application.persistentDataPath, SAVE_NAME); }
	}

	public static void Init()
	{
		_GetAchvState = false;
		_AchvState = new byte[6];
	}

	public static void InitAd()
	{
		Advertisement.Initialize("ninja");
	}

	// 로컬 세이브가 없으면 false (첫 실행)
	public static bool LoadGameData()
	{
		// A fresh object replaces the old one before the file check, so a first execution starts
		// from the defaults rather than from data left by an earlier load.
		_GameData = new GameData();
		if(!File.Exists(SavePath))
			return false;
		_GameData.SetData(File.ReadAllBytes(SavePath));
		return true;
	}

	public static void SaveGameData()
	{
		byte[] bytes = _GameData.GetData();
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllBytes(SavePath, bytes);
		if(Social.localUser.authenticated)
			CloudSave.Save(SAVE_NAME, bytes);
	}

	public static void Login(Action<bool> callback)
	{
		Social.localUser.Authenticate(callback);
	}

	// 클라우드 세이브, 없으면 null
	public static void CloudTest(Action<byte[]> callback)
	{
		CloudSave.Load(SAVE_NAME, callback);
	}

	public static void ReportAchievement(int idx)
	{
		if(_AchvState[idx] == 2)
			return;
		string id = "ACHIEVEMENT_ID_" + (idx + 1);
		Social.ReportProgress(id, 100.0, (bool success) => {
			if(success)
				_AchvState[idx] = 2;
			Debug.Log(" * Achievement " + id + " reported=" + success);
		});
	}
}
