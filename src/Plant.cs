/*
 * Sorts the plant by height, with lower plants drawn in front.
 */
using UnityEngine;

public class Plant : MonoBehaviour {
    
    void Start() {
        GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1 - 65;
    }
}
