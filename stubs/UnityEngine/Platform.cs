// Stand-in for the Unity engine: time, input, screen, application and the log.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time;
		public static float deltaTime { get { return 1f / 60f; } }
		// 0 stops FixedUpdate, Time.time and WaitForSeconds while Update goes on
		public static float timeScale = 1f;
	}

	public enum KeyCode { A, L, M }
	public enum TouchPhase { Began }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	// fed frame by frame by the host: a key pressed is down on its frame and up on the next
	public static class Input
	{
		static readonly HashSet<KeyCode> _Down = new HashSet<KeyCode>(), _Up = new HashSet<KeyCode>();
		static readonly List<Touch> _Touches = new List<Touch>();

		public static bool GetKeyDown(KeyCode key) { return _Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _Up.Contains(key); }
		public static int touchCount { get { return _Touches.Count; } }
		public static Touch GetTouch(int index) { return _Touches[index]; }

		// host: a key pressed on the coming frame
		public static void PressKey(KeyCode key) { _Down.Add(key); }
		// host: a touch begun on the coming frame at a point of the screen, x and y from 0 to 1
		public static void Tap(float x, float y) {
			_Touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(x * Screen.width, y * Screen.height) });
		}
		internal static void NextFrame() {
			_Up.Clear();
			_Up.UnionWith(_Down);
			_Down.Clear();
			_Touches.Clear();
		}
		internal static void Clear() { _Down.Clear(); _Up.Clear(); _Touches.Clear(); }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		public static Resolution currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		public static int width = 1920, height = 1080;
		public static void SetResolution(int w, int h, bool fullscreen) {
			width = w;
			height = h;
			Engine.Print("screen: " + w + "x" + h + (fullscreen ? " fullscreen" : ""));
		}
	}

	public static class Application
	{
		public static int targetFrameRate = 60;
		public static bool isEditor { get { return false; } }
		// taken from a setting, so that a run or a test chooses its folder
		public static string persistentDataPath = Environment.GetEnvironmentVariable("NINJA_SAVE_DIR") ?? "save";
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Print(message == null ? "Null" : message.ToString()); }
	}
}
