/*
 * Shows the tutorial's left and right tap hints and a text popup; Clear hides all three, and
 * ActiveTap sets each one from its arguments.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour 
{

	public GameObject TapLeft;
	public GameObject TapRight;
	public GameObject Popup;

	void Awake()
	{
		Clear();
	}

	public void Clear()
	{
		TapLeft.SetActive(false);
		TapRight.SetActive(false);
		Popup.SetActive(false);
	}

	public void ActiveTap(bool left, bool right, string str)
	{
		if(left) 
		{
			TapLeft.SetActive(true);
			// A CrossFade with zero duration restarts the Tap animation on the first child each
			// time the hint is shown.
			TapLeft.transform.GetChild(0).GetComponent<Animator>().CrossFade("Tap",0);

		}
		else 
		{
			TapLeft.SetActive(false);
		}

		if(right) 
		{
			TapRight.SetActive(true);
			TapRight.transform.GetChild(0).GetComponent<Animator>().CrossFade("Tap",0);
		}
		else 
		{
			TapRight.SetActive(false);
		}

		// An empty string hides the popup; otherwise the text goes to the popup's second child.
		if(str.Length > 0) 
		{
			Popup.SetActive(true);
			Popup.GetComponent<Animator>().CrossFade("PopupOpen",0);
			Popup.transform.GetChild(1).GetComponent<Text>().text = str;
		}
		else 
		{
			Popup.SetActive(false);
		}
	}

}
