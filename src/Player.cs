/*
 * Controls the player: keyboard movement clamped to the screen bounds GameManager records, punches
 * on mouse buttons, and coin throws on Jump. Health doubles as ammunition: a throw costs 1 and a
 * picked-up coin adds its value, and every change goes to HealthBar, which may end the game with a
 * win. While isInvuln is set the sprite blinks until 0.65 seconds pass, then the flag clears.
 */
using UnityEngine;

public class Player : Character {
    private float timer;
    private float invulnerableTime = 0.65f;
    private bool skipFrame;

    void Start() {
        base.Start();
        HealthBar.instance.UpdateHealth(maxHealth, health);
    }

    void Update() {
        base.Update();
        if(isInvuln) {
            // A zero timer means the blink period has not started yet, so the first invulnerable
            // frame stores the start time.
            if(timer == 0) {
                timer = Time.time;
            }
            float delta = Time.time - timer;
            Color color = GetComponent<SpriteRenderer>().color;
            // Alpha toggles between 1 and 0.4 on every second frame, giving a slower blink.
            if(!skipFrame) {
                if(color.a == 1) {
                    color.a = 0.4f;
                } else {
                    color.a = 1.0f;
                }
                GetComponent<SpriteRenderer>().color = color;
            }
            skipFrame = !skipFrame;
            // Ending restores full alpha and zeroes the timer for the next hit.
            if(delta >= invulnerableTime) {
                isInvuln = false;
                timer = 0;
                color.a = 1.0f;
                GetComponent<SpriteRenderer>().color = color;
            }
        }
        if(!isRolling && !isDead) {
            lastPosition = transform.position;

            transform.position = GetUpdatedPosition(GetInputs());

            // Requiring more than 1 health means a throw never leaves less than 1.
            if(Input.GetButtonDown("Jump") && health > 1) {
                CoinThrow();
            }
        }
    }

    void CoinThrow() {
        GameObject coin = null;
        GameObject[] tempCoins = GameObject.FindGameObjectsWithTag("Coin");
        // Reuses a coin that is not flying and inactive; the last such match in the array wins,
        // and a new coin is made only when none qualify.
        foreach(GameObject tempCoin in tempCoins) {
            if(!tempCoin.activeSelf || !tempCoin.GetComponent<Coin>().isActive) {
                if(!tempCoin.GetComponent<Coin>().isFlying) {
                    coin = tempCoin;
                }
            }
        }
        if(coin == null) {
            coin = GameManager.instance.AddCoin(transform.position);
        } 
        coin.GetComponent<Coin>().ThrowMe(this.transform.position, GetMousePosition());
        health -= 1;
        HealthBar.instance.UpdateHealth(maxHealth, health);
    }

    public override void CoinPickup(GameObject coin) {
        Coin newCoin = coin.GetComponent<Coin>();
        health += newCoin.GetValue();
        HealthBar.instance.UpdateHealth(maxHealth, health);
        GameManager.instance.PlayCoinCollect();
        newCoin.Hooray();
    }

    Vector2 GetInputs() {
        Vector3 keyboard = GetKeyboardInput();
        Vector3 mouse = GetMousePosition();

        target = mouse;

        if(Input.GetMouseButtonDown(0)) {
            ThrowPunchLeft();
        }

        if(Input.GetMouseButtonDown(1)) {
            ThrowPunchRight();
        }

        return keyboard;
    }

    Vector2 GetKeyboardInput() {
        return new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
    }

    /// <summary>
    /// Takes the world-space origin of the ray through the cursor as the mouse's world point.
    /// </summary>
    Vector3 GetMousePosition() {
        return Camera.main.ScreenPointToRay(Input.mousePosition).origin;
    }

    Vector3 GetUpdatedPosition(Vector2 _keyboard) {
        // Raw axes give -1, 0 or 1 per key, applied to each axis independently, then each
        // coordinate is clamped to screenMin and screenMax; z becomes 0.
        float newXPos = transform.position.x + _keyboard.x * movementSpeed * Time.deltaTime;
        float newYPos = transform.position.y + _keyboard.y * movementSpeed * Time.deltaTime;

        if(newXPos < GameManager.instance.screenMin.x) {
            newXPos = GameManager.instance.screenMin.x;
        } else if(newXPos > GameManager.instance.screenMax.x) {
            newXPos = GameManager.instance.screenMax.x;
        }

        if(newYPos < GameManager.instance.screenMin.y) {
            newYPos = GameManager.instance.screenMin.y;
        } else if(newYPos > GameManager.instance.screenMax.y) {
            newYPos = GameManager.instance.screenMax.y;
        }

        return new Vector3(newXPos, newYPos);
    }

    public override void YouDied() {
        GameManager.instance.PlayDeath();
        // Body sorts by height, with both fists one order behind it.
        GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1;
        fistLeft.GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1 - 1;
        fistRight.GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1 - 1;
        animator.SetBool("isDead", true);
        fistLeft.GetComponent<Fist>().SetPosition("Dead");
        fistRight.GetComponent<Fist>().SetPosition("Dead");
        isDead = true;
        legs.SetActive(false);
        GameManager.instance.Lose();
    }
}
