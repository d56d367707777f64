/*
 * Runs an enemy that chases the player, detours to active coins in reach, punches when the player
 * is close, and flees off screen once its purse fills or the player dies. Update chooses a target
 * while isFinished is false and then steps toward it. CoinPickup and the player-death check set
 * isFinished and call RunAway, which moves the target past a screen edge. Reaching that point
 * hides the enemy, and YouDied drops one coin per purse unit.
 */
using UnityEngine;
using System.Collections;

public class Enemy : Character {
    [SerializeField] private int purse;

    private bool isFinished;
    private bool hasExited;

    /// <summary>
    /// Purse size that ends chasing; with 4, a purse of 3 plus a coin worth 1 starts RunAway.
    /// </summary>
    [SerializeField] private int fill = 4;

    void Start() {
        base.Start();
        target = GameManager.instance.GetPlayer().transform.position;
        health = maxHealth;
        // The int overload of Random.Range excludes its maximum, so this adds 0 or 1.
        purse += Random.Range(0, 2);
    }

    void Update() {
        base.Update();
        if(!isDead) {
            lastPosition = transform.position;

            // base movement
            if(!isFinished) {
                if(GameManager.instance.GetPlayer().GetComponent<Character>().isDead) {
                    isFinished = true;
                    RunAway();
                } else {
                    target = GameManager.instance.GetPlayer().transform.position;
                }

                // Coins take priority: while coinsInRange is non-empty the attack branch is not
                // reached. The first listed, active coin found in the sphere becomes the target.
                if(!isRolling && !isAttacking && coinsInRange.Count > 0) {
                    Collider[] cols = Physics.OverlapSphere(this.transform.position, this.transform.localScale.x * coinRadius);
                    if(cols.Length > 0) {
                        for(int i = 0; i < cols.Length; i++) {
                            if(coinsInRange.Contains(cols[i].gameObject) && cols[i].transform.GetComponent<Coin>().isActive) {
                                target = cols[i].transform.position;
                                break;
                            }
                        }
                    }
                } else if(!isRolling && !isAttacking && charsInRange.Contains(GameManager.instance.GetPlayer())) { // Attacking
                    isAttacking = true;
                    int rand = Random.Range(0, 2);
                    if(rand == 1) {
                        ThrowPunchLeft();
                    } else {
                        ThrowPunchRight();
                    }
                }
            }

            // Each axis steps movementSpeed * deltaTime toward the target, so paths run diagonally
            // until one axis lines up.
            if(!isRolling && !isAttacking) {
                float moveX = target.x - transform.position.x;
                float moveY = target.y - transform.position.y;

                float stepX = Mathf.Sign(moveX) * movementSpeed * Time.deltaTime;
                float stepY = Mathf.Sign(moveY) * movementSpeed * Time.deltaTime;
                
                float stepXpos = this.transform.position.x + stepX;
                float stepYpos = this.transform.position.y + stepY;

                // A step past the target snaps onto it; e.g. x 0, target 0.05, step 0.1 ends at
                // 0.05. This also absorbs a zero gap, where Mathf.Sign returns 1.
                if(Mathf.Abs(this.transform.position.x - stepXpos) > Mathf.Abs(this.transform.position.x - target.x)) {
                    stepXpos = target.x;
                }
                if(Mathf.Abs(this.transform.position.y - stepYpos) > Mathf.Abs(this.transform.position.y - target.y)) {
                    stepYpos = target.y;
                }

                this.transform.position = new Vector3(stepXpos, stepYpos);

                if(isFinished) {
                    float distance = Vector2.Distance(transform.position, target);
                    if(distance <= 0.5f) {
                        // While the player lives and hasExited is false, two replacements spawn
                        // before the enemy hides.
                        if(!hasExited && !GameManager.instance.GetPlayer().GetComponent<Character>().isDead) {
                            GameManager.instance.SpawnEnemy();
                            GameManager.instance.SpawnEnemy();
                            this.transform.gameObject.SetActive(false);
                        }
                        this.transform.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    public override void CoinPickup(GameObject coin) {
        Coin newCoin = coin.GetComponent<Coin>();
        purse += newCoin.GetValue();
        GameManager.instance.PlayEnemyCoinCollect();
        newCoin.Hooray();

        // Reaching fill ends chasing and starts the retreat.
        if(purse >= fill) {
            isFinished = true;
            RunAway();
        }
    }

    IEnumerator CallForHelp() {
		hasExited = true;
        GameManager.instance.SpawnEnemy();
        yield return new WaitForSeconds(1.0f);
        GameManager.instance.SpawnEnemy();
        this.transform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Targets a random point just past the screen edge opposite the player, chosen by the offset's
    /// larger axis; e.g. player offset (1, 3) is mostly above, so the bottom edge. Half the
    /// collider size plus 1 unit pushes the whole sprite out of view.
    /// </summary>
    void RunAway() {
        float playerX = GameManager.instance.GetPlayer().transform.position.x - transform.position.x;
        float playerY = GameManager.instance.GetPlayer().transform.position.y - transform.position.y;
        Bounds bounds = GetComponent<SphereCollider>().bounds;
        Vector3 mid;
        if(playerY >= 0 && Mathf.Abs(playerY) >= Mathf.Abs(playerX)) {
            mid = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(0, Screen.width), 0, 0));
            target = new Vector3(mid.x, mid.y - bounds.size.y / 2 - 1, transform.position.z);
        } else if(playerY < 0 && Mathf.Abs(playerY) >= Mathf.Abs(playerX)) {
            mid = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(0, Screen.width), Screen.height, 0));
            target = new Vector3(mid.x, mid.y + bounds.size.y / 2 + 1, transform.position.z);
        } else if(playerX < 0 && Mathf.Abs(playerY) < Mathf.Abs(playerX)) {
            mid = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Random.Range(0, Screen.height), 0));
            target = new Vector3(mid.x + bounds.size.x / 2 + 1, mid.y, transform.position.z);
        } else {
            mid = Camera.main.ScreenToWorldPoint(new Vector3(0, Random.Range(0, Screen.height), 0));
            target = new Vector3(mid.x - bounds.size.x / 2 - 1, mid.y, transform.position.z);
        }
    }

    public override void YouDied() {
        GameManager.instance.PlayEnemyDeath();
        // Lower sprites get higher sorting orders and draw in front; e.g. y 1.23 gives -123 - 50 =
        // -173.
        GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1 - 50;
        fistLeft.SetActive(false);
        fistRight.SetActive(false);

        legs.SetActive(false);

        animator.SetBool("isDead", true);
        // Set before SetEnemies, which skips dead enemies, so the corpse drops out of both lists.
        isDead = true;
        GameManager.instance.SetEnemies();
        GameManager.instance.SetCharacters();
        GameManager.instance.AddKill(1);
        if(GameManager.instance.GetEnemies().Count == 0) {
            GameManager.instance.SpawnEnemy();
        }
        for(int i = 0; i < purse; i++) {
            DropCoin();
        }
    }

    /// <summary>
    /// Death visuals only, without sound, list refresh, kill count or coins; GameManager.Win calls
    /// it on every listed enemy.
    /// </summary>
    public void KillMe() {
        GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1 - 50;
        fistLeft.SetActive(false);
        fistRight.SetActive(false);

        legs.SetActive(false);

        animator.SetBool("isDead", true);
        isDead = true;
    }
}
