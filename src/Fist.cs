/*
 * Places a fist sprite at one of five preset local offsets named by a direction string, starting
 * in the down pose when the object wakes; MenuButton and Player call SetPosition to change it.
 */
using UnityEngine;

public class Fist : MonoBehaviour {
    [SerializeField] private Vector2 dirUp;
    [SerializeField] private Vector2 dirDown;
    [SerializeField] private Vector2 dirLeft;
    [SerializeField] private Vector2 dirRight;
    [SerializeField] private Vector2 dirDead;

    void Awake() {
        transform.localPosition = dirDown;
    }

    public void SetPosition(string direction) {
        switch(direction) {
            case "Up":
                transform.localPosition = dirUp;
                break;
            case "Down":
                transform.localPosition = dirDown;
                break;
            case "Left":
                transform.localPosition = dirLeft;
                break;
            case "Right":
                transform.localPosition = dirRight;
                break;
            case "Dead":
                transform.localPosition = dirDead;
                break;
            // Unrecognised strings leave the fist where it is.
            default:
                break;
        }
    }
}
