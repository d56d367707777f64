/*
 * On start, sets the window to 960 by 640, not fullscreen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Menu : MonoBehaviour {
	void Start() {
		Screen.SetResolution(960, 640, false);
	}
}
