/*
 * Has empty Start and Update, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour {
	void Start() {
		
	}
	
	void Update() {
		
	}
}
