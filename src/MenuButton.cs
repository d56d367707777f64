/*
 * Loads the configured scene when clicked, and while hovered turns both tagged fists toward this
 * button's direction string.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuButton : MonoBehaviour {
	public string scene;
	public string direction;
	void OnMouseDown() {
		SceneManager.LoadScene(scene);
	}

	void OnMouseOver() {
		GameObject.FindGameObjectWithTag("RightHand").GetComponent<Fist>().SetPosition(direction);
		GameObject.FindGameObjectWithTag("LeftHand").GetComponent<Fist>().SetPosition(direction);
	}
}
