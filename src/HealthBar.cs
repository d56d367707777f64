/*
 * Shows health as a row of child sprites, each worth up to 3 points, and declares victory when
 * health reaches 45. Player calls UpdateHealth after each change, and Awake gathers the children
 * in hierarchy order.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthBar : MonoBehaviour {
    public static HealthBar instance = null;

    [SerializeField] private Sprite healthGold;
    [SerializeField] private Sprite healthSilver;
    [SerializeField] private Sprite healthBronze;

    private List<Transform> healths = new List<Transform>();

    void Awake() {
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
        }

        for(int i = 0; i < this.transform.childCount; i++) {
            healths.Add(this.transform.GetChild(i).transform);
        }
    }

    public void UpdateHealth(float maxHealth, float health) {
        // Each slot holds 3 points; e.g. health 7 gives fullSpaces 2 and remainder 1, so two gold
        // slots, then a bronze one, and the rest hidden. Health 0 gives -1, hiding every slot.
        float fullSpaces = Mathf.Ceil(health / 3) - 1;
        float remainder = health % 3;
        for(int i = 0; i < healths.Count; i++) {
            Transform obj = healths[i];
            if(i < fullSpaces) {
                obj.GetComponent<SpriteRenderer>().sprite = healthGold;
                obj.gameObject.SetActive(true);
            } else if(i == fullSpaces) {
                if(remainder == 2) {
                    obj.GetComponent<SpriteRenderer>().sprite = healthSilver;
                } else if(remainder == 1) {
                    obj.GetComponent<SpriteRenderer>().sprite = healthBronze;
                } else if(remainder == 0) {
                    obj.GetComponent<SpriteRenderer>().sprite = healthGold;
                }
                obj.gameObject.SetActive(true);
            } else {
                obj.gameObject.SetActive(false);
            }
        }
        // Only an exact 45 wins.
        if(health == 45) {
            GameManager.instance.Win();
        }
    }
}
