/*
 * Holds the shared game state: player, enemy, character and coin lists, audio, the wave spawner
 * and the win and lose screens. Awake registers the instance, hides both end screens and builds
 * the lists. Start starts the music, spawns one enemy and begins the Wave coroutine, which keeps
 * spawning while the player lives. SetEnemies then SetCharacters run after each spawn and enemy
 * death, in that order because SetCharacters copies the enemy list. Win and Lose fade in their
 * screens.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to wake; later copies destroy their own GameObject.
    /// </summary>
    public static GameManager instance = null;

    [SerializeField] private AudioClip songMain;
    [SerializeField] private AudioClip sndMenuSelect;
    [SerializeField] private AudioClip sndDeath;
    [SerializeField] private AudioClip sndVictory;
    [SerializeField] private AudioClip[] sndPunches;
    [SerializeField] private AudioClip[] sndCoinCollect;
    [SerializeField] private AudioClip[] sndEnemyCoinCollect;
    [SerializeField] private AudioClip[] sndEnemyDeath;

    private AudioSource audioSource;

    private GameObject player;
    private int killCount;
    private int wave;
    private bool won;

    [SerializeField] private List<GameObject> enemyTypes = new List<GameObject>();
    private List<GameObject> enemies = new List<GameObject>();
    private List<GameObject> characters = new List<GameObject>();

    [SerializeField] private Transform coin;

    private List<GameObject> coins = new List<GameObject>();


    /// <summary>
    /// Wave pacing: the delay starts at 12.5 seconds and shrinks toward minTimer, while spawnCount
    /// grows with the wave number.
    /// </summary>
    private int spawnCount = 1;
    private float spawnTimer = 12.5f;
    private float minTimer = 7.5f;

    /// <summary>
    /// World-space corners of the camera view, taken once in Awake; Player clamps movement to them.
    /// </summary>
    public Vector2 screenMin;
    public Vector2 screenMax;

    private GameObject winScreen;
    private GameObject loseScreen;
    [SerializeField] private AnimationCurve fadeCurve;

    void Awake() {
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
        }
        audioSource = GetComponent<AudioSource>();
		winScreen = GameObject.FindGameObjectWithTag("Win");
        loseScreen = GameObject.FindGameObjectWithTag("Lose");

		// Both end screens start fully transparent so the fades can raise their alpha from zero.
		Color winColor = winScreen.GetComponent<SpriteRenderer>().color;
		Color loseColor = loseScreen.GetComponent<SpriteRenderer>().color;
        winColor.a = 0.0f;
        loseColor.a = 0.0f;
		winScreen.GetComponent<SpriteRenderer>().color = winColor;
		loseScreen.GetComponent<SpriteRenderer>().color = loseColor;

        SetEnemies();
        player = GameObject.FindGameObjectWithTag("Player");
        SetCharacters();
        SetCoins();

        screenMin = Camera.main.ScreenToWorldPoint(new Vector2(0, 0));
        screenMax = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
    }

    void Start() {
        audioSource.Stop();
        audioSource.loop = true;
        audioSource.clip = songMain;
        audioSource.volume = 0.5f;
        audioSource.Play();
        SpawnEnemy();
        StartCoroutine(Wave());
    }

    void Update() {
		// Cancel returns to the Menu scene, and R reloads the Game scene.
		if(Input.GetButtonDown("Cancel")) {
			SceneManager.LoadScene("Menu");
		}
        if(Input.GetKeyDown(KeyCode.R)) {
            SceneManager.LoadScene("Game");
        }
    }

    /// <summary>
    /// Waits spawnTimer, then, if the player lives, spawns a wave and reschedules itself; once the
    /// player is dead the chain stops.
    /// </summary>
    IEnumerator Wave() {
        yield return new WaitForSeconds(spawnTimer);
        if(!player.GetComponent<Character>().isDead) {
            wave++;
            // The wait shrinks by 0.5 each wave, so 12.5 reaches the 7.5 floor after ten waves.
            spawnTimer -= 0.5f;
            spawnTimer = Mathf.Max(spawnTimer, minTimer);
            // Integer division: waves 1 and 2 spawn 1 enemy, 3 to 5 spawn 2, and 6 onward spawn 3.
            spawnCount = Mathf.Min(Mathf.FloorToInt(wave / 3) + 1, 3);
            for(int i = 0; i < spawnCount; i++) {
                SpawnEnemy();
            }
            StartCoroutine(Wave());
        }
    }

    public void PlayMenuSelect() {
        audioSource.PlayOneShot(sndMenuSelect, 0.5f);
    }

    public void PlayDeath() {
        // Each clip plays at a random volume between 0.25 and 0.3; the array versions below also
        // pick a random clip.
        audioSource.PlayOneShot(sndDeath, Random.Range(0.25f, 0.3f));
    }

    public void PlayPunch() {
        audioSource.PlayOneShot(sndPunches[Random.Range(0, sndPunches.Length)], Random.Range(0.25f, 0.3f));
    }

    public void PlayCoinCollect() {
        audioSource.PlayOneShot(sndCoinCollect[Random.Range(0, sndCoinCollect.Length)], Random.Range(0.25f, 0.3f));
    }

    public void PlayEnemyCoinCollect() {
        audioSource.PlayOneShot(sndEnemyCoinCollect[Random.Range(0, sndEnemyCoinCollect.Length)], Random.Range(0.25f, 0.3f));
    }

    public void PlayEnemyDeath() {
        audioSource.PlayOneShot(sndEnemyDeath[Random.Range(0, sndEnemyDeath.Length)], Random.Range(0.25f, 0.3f));
    }

    public List<GameObject> GetCharacters() {
        return characters;
    }

    public List<GameObject> GetEnemies() {
        return enemies;
    }

    public List<GameObject> GetCoins() {
        return coins;
    }

    /// <summary>
    /// Builds a new list each call, so a list returned earlier by GetCharacters keeps the old
    /// contents; enemies must be current first.
    /// </summary>
    public void SetCharacters() {
        List<GameObject> tempChars = new List<GameObject>();
        tempChars.AddRange(enemies);
        tempChars.Add(player);
        characters = tempChars;
    }

    /// <summary>
    /// Refills the same list in place, keeping only active enemies whose isDead is false.
    /// </summary>
    public void SetEnemies() {
        enemies.Clear();
        GameObject[] tempEnemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach(GameObject enemy in tempEnemies) {
            if(enemy.activeSelf && !enemy.GetComponent<Character>().isDead) {
                enemies.Add(enemy);
            }
        }
    }

    public void SetCoins() {
        coins.Clear();
        GameObject[] tempCoins = GameObject.FindGameObjectsWithTag("Coin");
        foreach(GameObject coin in tempCoins) {
            if(coin.activeSelf && coin.GetComponent<Coin>().isActive && !coin.GetComponent<Coin>().isFlying) {
                coins.Add(coin);
            }
        }
    }

    public void SpawnEnemy() {
        // At most 8 live enemies, and none after a win.
        if(enemies.Count < 8 && !won) {
            GameObject enemytype = enemyTypes[Random.Range(0, enemyTypes.Count)];
            Vector3 newSpawn;
            // Picks one of four edges and a random point along it, then moves the spawn past the
            // edge by half the prefab collider's size plus 1 unit so it enters from off screen.
            int rand = Random.Range(0, 4);
            switch(rand) {
                case 0:
                    // spawn bottomBorder
                    Vector3 mid = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(0, Screen.width), 0, 0));
                    newSpawn = new Vector3(mid.x, mid.y - enemytype.GetComponent<SphereCollider>().bounds.size.y / 2 - 1, transform.position.z);
                    break;
                case 1:
                    // spawn topBorder
                    mid = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(0, Screen.width), Screen.height, 0));
                    newSpawn = new Vector3(mid.x, mid.y + enemytype.GetComponent<SphereCollider>().bounds.size.y / 2 + 1, transform.position.z);
                    break;
                case 2:
                    // spawn rightBorder
                    mid = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Random.Range(0, Screen.height), 0));
                    newSpawn = new Vector3(mid.x + enemytype.GetComponent<SphereCollider>().bounds.size.x / 2 + 1, mid.y, transform.position.z);
                    break;
                case 3:
                default:
                    // spawn leftBorder
                    mid = Camera.main.ScreenToWorldPoint(new Vector3(0, Random.Range(0, Screen.height), 0));
                    newSpawn = new Vector3(mid.x - enemytype.GetComponent<SphereCollider>().bounds.size.x / 2 - 1, mid.y, transform.position.z);
                    break;
            }
            Instantiate(enemytype.transform, newSpawn, Quaternion.identity);
            // Rebuilds both lists after the spawn, enemies first since characters copies them.
            SetEnemies();
            SetCharacters();
        }
    }

    public GameObject AddCoin(Vector3 pos) {
        Transform newCoin = Instantiate(coin, pos, Quaternion.identity);
        return newCoin.gameObject;
    } 

    public void RemoveEnemy(GameObject enemy) {
        enemies.Remove(enemy);
    }

    public GameObject GetPlayer() {
        return player;
    }

    public void AddKill(int num) {
        killCount += num;
    }

    public void Lose() {
        StartCoroutine(LoseScreen());
    }

    public void Win() {
        // won blocks further spawns; each listed enemy then gets the silent KillMe.
        won = true;
        audioSource.PlayOneShot(sndVictory, 0.5f);
        for(int i = 0; i < enemies.Count; i++) {
            enemies[i].GetComponent<Enemy>().KillMe();
        }
        StartCoroutine(WinScreen());
    }

    IEnumerator LoseScreen() {
        float startTime = Time.time;
        float timeDelta = 0.0f;
		float fadeTimer = 2.0f;
		// Elapsed time is scaled by the 2-second fade to a 0 to 1 value and pinned at exactly 1.0
		// once the fade time passes, which ends the loop; e.g. 1 second in gives 0.5. The curve
		// value is multiplied by 10 for alpha.
		while(timeDelta != 1.0f) {
            timeDelta = Time.time - startTime;
            if(timeDelta < fadeTimer) {
                timeDelta /= fadeTimer;
            } else {
                timeDelta = 1.0f;
            }
			Color color = loseScreen.GetComponent<SpriteRenderer>().color;
			color.a = fadeCurve.Evaluate(timeDelta) * 10.0f;
			loseScreen.GetComponent<SpriteRenderer>().color = color;
			yield return new WaitForEndOfFrame();
		}
    }

    IEnumerator WinScreen() {
        float startTime = Time.time;
        float timeDelta = 0.0f;
		float fadeTimer = 2.0f;
		// Same fade as LoseScreen, applied to the win screen.
		while(timeDelta != 1.0f) {
            timeDelta = Time.time - startTime;
            if(timeDelta < fadeTimer) {
                timeDelta /= fadeTimer;
            } else {
                timeDelta = 1.0f;
            }
			Color color = winScreen.GetComponent<SpriteRenderer>().color;
			color.a = fadeCurve.Evaluate(timeDelta) * 10.0f;
			winScreen.GetComponent<SpriteRenderer>().color = color;
			yield return new WaitForEndOfFrame();
		}
    }
}
