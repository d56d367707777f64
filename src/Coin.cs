/*
 * Drives one coin through its life. A coin is thrown out by ThrowMe, flies to its spot and becomes
 * active. When collected through Hooray it becomes inactive, rises and fades. It then stays
 * inactive, so DropCoin can reuse it. isActive and isFlying are the shared state other code checks
 * before picking up or reusing a coin, and GameManager.SetCoins is called whenever isActive
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Coin : MonoBehaviour
{
    [SerializeField] private AnimationCurve disappearCurve;
    [SerializeField] private AnimationCurve flyCurve;
    [SerializeField] private Transform shadow;

    public bool isActive;
    [SerializeField] private int value = 1;
    [SerializeField] private float flyTime = 1.0f;
    public bool isFlying;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Same depth sorting as characters: the lower on screen, the further in front.
        GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1;
    }

    public int GetValue()
    {
        return value;
    }

    public void Hooray()
    {
        StartCoroutine(GetInMyWallet());
    }

    /// <summary>
    /// Marks the coin inactive and notifies GameManager before moving it, so it cannot be picked up
    /// twice. The coin then rises 0.5 units and fades out.
    /// </summary>
    public IEnumerator GetInMyWallet() {
        isFlying = true;
        float startTime = Time.time;
        
        Vector3 ogPosition = transform.position;
        Vector3 upPosition = new Vector3(ogPosition.x, ogPosition.y + 0.5f, ogPosition.z);
        isActive = false;
        GameManager.instance.SetCoins();
        shadow.gameObject.SetActive(false);

        GetComponent<Animator>().speed = 2f;

        while (isFlying)
        {
            float timeDelta = Time.time - startTime;

            if (timeDelta < flyTime)
            {
                timeDelta /= flyTime;
            }
            else
            {
                timeDelta = 1;
            }

            Color color = GetComponent<SpriteRenderer>().color;
            // Alpha is 1 minus ten times the curve value, so the coin is fully transparent once
            // disappearCurve reaches 0.1. For example, a curve value of 0.05 gives alpha 0.5.
            color.a = 1 - (disappearCurve.Evaluate(timeDelta) * 10);
            GetComponent<SpriteRenderer>().color = color;

            float moveX = (upPosition.x - transform.position.x) * disappearCurve.Evaluate(timeDelta) + transform.position.x;
            float moveY = (upPosition.y - transform.position.y) * disappearCurve.Evaluate(timeDelta) + transform.position.y;

            Vector3 newLocation = new Vector3(moveX, moveY, transform.position.z);
            transform.position = newLocation;

            // Flying ends only when the position exactly equals the raised point.
            if (transform.position == upPosition)
            {
                isFlying = false;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Places the coin at `center` and picks random screen points, turned into world points, until
    /// one lies at least `radius` from center. It then flies there.
    /// </summary>
    public void ThrowMe(Vector3 center, float radius) {
        transform.position = new Vector3(center.x, center.y, transform.position.z);
        bool withinBounds = false;
        Vector3 target = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(0, Screen.width), Random.Range(0, Screen.height), 0));

        while (!withinBounds) {
            if (Mathf.Sqrt(Mathf.Pow(Mathf.Abs(target.x - center.x), 2) + Mathf.Pow(Mathf.Abs(target.y - center.y), 2)) < radius) {
                withinBounds = false;
                target = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(0, Screen.width), Random.Range(0, Screen.height), 0));
            }
            else
            {
                withinBounds = true;
            }
        }

        GetComponent<Animator>().speed = 0.75f;

        // Opacity is restored because GetInMyWallet may have faded this coin out.
        Color color = GetComponent<SpriteRenderer>().color;
        color.a = 1;
        GetComponent<SpriteRenderer>().color = color;

        StartCoroutine(Fly(new Vector3(target.x, target.y, transform.position.z)));
    }

    public void ThrowMe(Vector3 from, Vector3 to) {
        transform.position = new Vector3(from.x, from.y, transform.position.z);

        GetComponent<Animator>().speed = 0.75f;

        Color color = GetComponent<SpriteRenderer>().color;
        color.a = 1;
        GetComponent<SpriteRenderer>().color = color;

        StartCoroutine(Fly(new Vector3(to.x, to.y, transform.position.z)));
    }

    private IEnumerator Fly(Vector3 position) {
        float startTime = Time.time;
        // The flight lasts a random 0.6 to 8 seconds.
        float speed = Random.Range(0.6f, 8.0f);
        isFlying = true;

        while (transform.position != position) {
            float timeDelta = Time.time - startTime;

            if (timeDelta < speed)
            {
                timeDelta /= speed;
            }
            else
            {
                timeDelta = 1;
            }

            // Each frame covers fraction t of the remaining distance, with t rising linearly, so
            // the coin reaches the goal exactly when t reaches 1.
            float moveX = (position.x - transform.position.x) * timeDelta + transform.position.x;
            float moveY = (position.y - transform.position.y) * timeDelta + transform.position.y;

            Vector3 newLocation = new Vector3(moveX, moveY, transform.position.z);
            transform.position = newLocation;

            yield return new WaitForEndOfFrame();
        }

        isFlying = false;
        // The coin becomes collectable only after landing.
        isActive = true;
        GameManager.instance.SetCoins();
    }
}
