// Stand-in for the Unity engine: the UI text and the scene manager's namespace, which a script only names.
namespace UnityEngine.UI
{
	// a change to the text of an active one is printed, so that the player sees the HUD
	public class Text : Behaviour
	{
		string _Text = "";
		public string text {
			get { return _Text; }
			set { _Text = Engine.ShowText(this, _Text, value); }
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}
