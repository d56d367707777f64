/*
 * Runs the shared behaviour of every fighter: each frame a living character refreshes the enemies
 * and coins near it, picks up at most one touching coin, turns to face `target`, and re-sorts its
 * sprites by height on screen. Punches run as a chain of coroutines per fist: ChargePunch waits
 * one frame and calls ThrowPunch, which flies the fist toward `target` and calls ReturnPunch,
 * which brings it back and clears that fist's flags. A landed punch calls TakeHit on the victim,
 * which costs health, starts a knockback roll, shakes the camera and, for the player, scatters
 * coins. Subclasses supply coin pickup and death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Character : MonoBehaviour
{
    /// <summary>
    /// Longest reach of a thrown fist. ThrowPunch clamps the fist's local position to this length,
    /// so it is measured from the origin of the fist's parent.
    /// </summary>
    [SerializeField] protected float armLength = 2.0f;

    [SerializeField] protected float movementSpeed = 0.1f;
    /// <summary>
    /// Seconds a fist takes to go out, and again to come back.
    /// </summary>
    [SerializeField] protected float punchSpeed = 0.2f;
    /// <summary>
    /// Seconds a knockback roll lasts in RollToPosition.
    /// </summary>
    [SerializeField] protected float chargeSpeed = 1.0f;
    /// <summary>
    /// Distance within which living enemies count as in range. DropCoin also uses it as the least
    /// distance a dropped coin lands from the character.
    /// </summary>
    [SerializeField] protected float inRangeRadius = 2.0f;
    /// <summary>
    /// Distance, in the x/y plane, within which coins are gathered into coinsInRange.
    /// </summary>
    [SerializeField] protected float coinRadius = 2.0f;
    [SerializeField] protected GameObject fistLeft;
    [SerializeField] protected GameObject fistRight;
    [SerializeField] protected GameObject legs;

    [SerializeField] protected AnimationCurve rollCurve;
    [SerializeField] protected AnimationCurve punchCurve;
    

    /// <summary>
    /// Health taken from the victim per landed punch. For the player it is also the number of coins
    /// dropped when hit.
    /// </summary>
    [SerializeField] protected float strength;
    [SerializeField] protected float minSpeed;
    [SerializeField] protected float maxSpeed;

    protected Animator animator;
    protected Vector2 target;

    protected List<GameObject> charsInRange = new List<GameObject>();
    protected List<GameObject> coinsInRange = new List<GameObject>();

    /// <summary>
    /// Resting local positions of the fists. They are refreshed whenever the facing changes, and
    /// ReturnPunch steers back to them.
    /// </summary>
    protected Vector3 fistLeftPosition;
    protected Vector3 fistRightPosition;
    /// <summary>
    /// Compared with the current position to drive the legs' isMoving flag.
    /// </summary>
    protected Vector3 lastPosition;

    protected enum Direction { Up, Down, Left, Right }
    protected Direction direction = Direction.Down;

    public bool isDead = false;

    protected bool isAttacking = false;
    protected bool isRolling = false;
    public bool isInvuln = false;

    /// <summary>
    /// Set by TakeHit during a roll so the running roll stops. RollToPosition clears it.
    /// </summary>
    protected bool rollInterrupt = false;

    protected bool isFacingRight;

    public float maxHealth = 100.0f;
    public float health;

    /// <summary>
    /// Per-fist guards that stop a second charge, throw or return coroutine from starting for a
    /// fist already busy.
    /// </summary>
    protected bool isChargingLeft = false;
    protected bool isChargingRight = false;
    protected bool isPunchingLeft = false;
    protected bool isPunchingRight = false;
    protected bool canReturnPunchLeft = false;
    protected bool canReturnPunchRight = false;

    // Start is called before the first frame update
    protected void Start()
    {
        animator = GetComponent<Animator>();

        // Resting fist positions are read from the scene once here, before any facing change can
        // alter them.
        fistLeftPosition = fistLeft.transform.localPosition;
        fistRightPosition = fistRight.transform.localPosition;
    }

    // Update is called once per frame
    protected void Update()
    {
        if (!isDead)
        {
            // The range lists are rebuilt at the start of each frame, so the coin check below and
            // any punch landing this frame use current data.
            GetCharsInRange();
            GetCoinsInRange();

            float deltaX = target.x - transform.position.x;
            float deltaY = target.y - transform.position.y;

            int directionLeft = 1;
            int directionRight = 1;

            if (coinsInRange.Count > 0)
            {
                // The pickup zone is the character's own SphereCollider radius scaled by
                // localScale.x, so only coins actually touching it are taken, not every coin
                // within coinRadius.
                Collider[] hitColliders = Physics.OverlapSphere(transform.position, transform.localScale.x * GetComponent<SphereCollider>().radius);
                if (hitColliders.Length > 0)
                {
                    for (int i = 0; i < hitColliders.Length; i++)
                    {
                        if (coinsInRange.Contains(hitColliders[i].gameObject))
                        {
                            if (hitColliders[i].gameObject.GetComponent<Coin>().isActive) {
                                CoinPickup(hitColliders[i].gameObject);
                                // At most one coin is picked up per frame.
                                break;
                            }
                        }
                    }
                }
            }
         
            // Facing follows the larger component of the offset to `target`, and ties go vertical.
            // For example, with an offset of (1, 3) the character faces Up, and with (-4, 2) it
            // faces Left. Each branch runs only on a change of facing, so the triggers fire once
            // per turn.
            if (direction != Direction.Up && deltaY >= 0 && Mathf.Abs(deltaY) >= Mathf.Abs(deltaX))
            {
                direction = Direction.Up;
                animator.SetTrigger("goUp");
                legs.GetComponent<Animator>().SetTrigger("goUp");
                fistLeft.GetComponent<Fist>().SetPosition("Up");
                fistRight.GetComponent<Fist>().SetPosition("Up");

                // The Fist position change has just moved the fists, so the new resting positions
                // are stored for ReturnPunch.
                fistLeftPosition = fistLeft.transform.localPosition;
                fistRightPosition = fistRight.transform.localPosition;
            }
            else if (direction != Direction.Down && deltaY < 0 && Mathf.Abs(deltaY) >= Mathf.Abs(deltaX))
            {
                direction = Direction.Down;
                animator.SetTrigger("goDown");
                legs.GetComponent<Animator>().SetTrigger("goDown");
                fistLeft.GetComponent<Fist>().SetPosition("Down");
                fistRight.GetComponent<Fist>().SetPosition("Down");

                fistLeftPosition = fistLeft.transform.localPosition;
                fistRightPosition = fistRight.transform.localPosition;
            }
            else if (direction != Direction.Left && deltaX < 0 && Mathf.Abs(deltaY) < Mathf.Abs(deltaX))
            {
                direction = Direction.Left;
                animator.SetTrigger("goLeft");
                legs.GetComponent<Animator>().SetTrigger("goLeft");
                fistLeft.GetComponent<Fist>().SetPosition("Left");
                fistRight.GetComponent<Fist>().SetPosition("Left");

                fistLeftPosition = fistLeft.transform.localPosition;
                fistRightPosition = fistRight.transform.localPosition;
            }
            else if (direction != Direction.Right && deltaX >= 0 && Mathf.Abs(deltaY) < Mathf.Abs(deltaX))
            {
                direction = Direction.Right;
                animator.SetTrigger("goRight");
                legs.GetComponent<Animator>().SetTrigger("goRight");
                fistLeft.GetComponent<Fist>().SetPosition("Right");
                fistRight.GetComponent<Fist>().SetPosition("Right");

                fistLeftPosition = fistLeft.transform.localPosition;
                fistRightPosition = fistRight.transform.localPosition;
            }

            // The legs animate only when the position differs from lastPosition.
            if (transform.position == lastPosition)
            {
                legs.GetComponent<Animator>().SetBool("isMoving", false);
            }
            else
            {
                legs.GetComponent<Animator>().SetBool("isMoving", true);
            }

            // Per-fist offset to the sorting order. A value of -1 draws that fist behind the body
            // and +1 draws it in front. Facing Up puts both fists behind, and facing sideways puts
            // the far fist behind.
            if (direction == Direction.Up)
            {
                directionLeft = -1;
                directionRight = -1;
            }
            else if (direction == Direction.Down)
            {
                directionLeft = 1;
                directionRight = 1;
            }
            else if (direction == Direction.Left)
            {
                directionLeft = -1;
                directionRight = 1;
            }
            else if (direction == Direction.Right)
            {
                directionLeft = 1;
                directionRight = -1;
            }

            // Lower on screen means drawn in front. For example, y = 1.234 gives RoundToInt(123.4)
            // = 123, so the order is -123, while y = 0.5 gives -50, which is drawn above it.
            GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1;
            legs.GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(transform.position.y * 100) * -1;
            fistLeft.GetComponent<SpriteRenderer>().sortingOrder = (Mathf.RoundToInt(transform.position.y * 100) * -1) + directionLeft;
            fistRight.GetComponent<SpriteRenderer>().sortingOrder = (Mathf.RoundToInt(transform.position.y * 100) * -1) + directionRight;
        }
    }

    /// <summary>
    /// Fills coinsInRange with every coin from GameManager within coinRadius. Vector2.Distance
    /// ignores z.
    /// </summary>
    protected void GetCoinsInRange()
    {
        coinsInRange.Clear();
        if (GameManager.instance.GetCoins().Count > 0)
        {
            for (int i = 0; i < GameManager.instance.GetCoins().Count; i++)
            {
                float distance = Vector2.Distance(transform.position, GameManager.instance.GetCoins()[i].transform.position);
                if (distance <= coinRadius)
                {
                    coinsInRange.Add(GameManager.instance.GetCoins()[i]);
                }
            }
        }
    }

    /// <summary>
    /// Fills charsInRange with characters that have a different tag, are not this object and are
    /// not dead, and that lie within inRangeRadius in the x/y plane. Same-tag characters can
    /// therefore never be punched by each other.
    /// </summary>
    protected void GetCharsInRange()
    {
        charsInRange.Clear();
        if (GameManager.instance.GetCharacters().Count > 0)
        {
            for (int i = 0; i < GameManager.instance.GetCharacters().Count; i++)
            {
                if (gameObject.tag != GameManager.instance.GetCharacters()[i].tag 
                    && GameManager.instance.GetCharacters()[i] != gameObject
                    && !GameManager.instance.GetCharacters()[i].GetComponent<Character>().isDead)
                {
                    float distance = Vector2.Distance(transform.position, GameManager.instance.GetCharacters()[i].transform.position);
                    if (distance <= inRangeRadius)
                    {
                        charsInRange.Add(GameManager.instance.GetCharacters()[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// In the editor the range circle turns red while any enemy is in range.
    /// </summary>
    protected void OnDrawGizmos()
    {
        if (charsInRange.Count > 0)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.white;
        }
        Gizmos.DrawWireSphere(transform.position, inRangeRadius);
    }

    /// <summary>
    /// Entry point for a left punch. The flag keeps repeated calls from stacking ChargePunch
    /// coroutines.
    /// </summary>
    protected void ChargePunchLeft()
    {
        if (!isChargingLeft)
        {
            print("???");
            isChargingLeft = true;
            StartCoroutine(ChargePunch(fistLeft));
        }
    }

    protected void ChargePunchRight()
    {
        if (!isChargingRight)
        {
            isChargingRight = true;
            StartCoroutine(ChargePunch(fistRight));
        }
    }

    /// <summary>
    /// Clears the charge flag so the next charge can start, but a throw is ignored while this fist
    /// is still out.
    /// </summary>
    protected void ThrowPunchLeft()
    {
        isChargingLeft = false;
        if (!isPunchingLeft)
        {
            isPunchingLeft = true;
            StartCoroutine(ThrowPunch(fistLeft));
        }
    }

    protected void ThrowPunchRight()
    {
        isChargingRight = false;
        if (!isPunchingRight)
        {
            isPunchingRight = true;
            StartCoroutine(ThrowPunch(fistRight));
        }
    }

    /// <summary>
    /// Runs only once ThrowPunch has finished moving this fist outward.
    /// </summary>
    protected void ReturnPunchLeft()
    {
        if (canReturnPunchLeft)
        {
            StartCoroutine(ReturnPunch(fistLeft));
        }
    }

    protected void ReturnPunchRight()
    {
        if (canReturnPunchRight)
        {
            StartCoroutine(ReturnPunch(fistRight));
        }
    }

    /// <summary>
    /// Returns the first collider overlapping the fist's scaled sphere that belongs to an in-range,
    /// non-invulnerable enemy. It returns null when there is none or when no enemy is in range.
    /// </summary>
    private Collider CheckPunchLand(GameObject fist)
    {
        Collider target = null;

        if (charsInRange.Count > 0)
        {
            Collider[] hitColliders = Physics.OverlapSphere(fist.transform.position, fist.transform.localScale.x * fist.GetComponent<SphereCollider>().radius);
            if (hitColliders.Length > 0)
            {
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    if (charsInRange.Contains(hitColliders[i].gameObject))
                    {
                        if (!hitColliders[i].GetComponent<Character>().isInvuln)
                        {
                            target = hitColliders[i];
                            break;
                        }
                    }
                }
            }
        }

        return target;
    }

    /// <summary>
    /// The charge lasts one frame: it waits for the end of the frame and then throws with the same
    /// fist.
    /// </summary>
    public IEnumerator ChargePunch(GameObject fist)
    {
        yield return new WaitForEndOfFrame();

        if (fist == fistLeft)
        {
            ThrowPunchLeft();
        }
        else if (fist == fistRight)
        {
            ThrowPunchRight();
        }
    }

    public IEnumerator ThrowPunch(GameObject fist)
    {
        // `target` is turned into the fist's local space and scaled by the fist's localScale, so
        // adding it to localPosition gives a goal in the parent's space. The goal is then clamped
        // to armLength.
        Vector3 location = fist.transform.InverseTransformPoint(target);

        location = Vector3.ClampMagnitude(new Vector3(fist.transform.localPosition.x + (location.x*fist.transform.localScale.x), 
            fist.transform.localPosition.y + (location.y * fist.transform.localScale.y), 
            fist.transform.localPosition.z), 
            armLength);

        float startTime = Time.time;

        bool returnFist = false;

        while (!returnFist)
        {

            // Elapsed time is normalised to 0..1 over punchSpeed and held at 1 afterwards.
            float timeDelta = Time.time - startTime;

            if (timeDelta < punchSpeed)
            {
                timeDelta /= punchSpeed;
            }
            else
            {
                timeDelta = 1;
            }

            // Each frame the fist moves by punchCurve(t) times the distance still remaining, not
            // the distance from its start. It lands exactly on the goal only once the curve
            // returns 1.
            float moveX = (location.x - fist.transform.localPosition.x) * punchCurve.Evaluate(timeDelta) + fist.transform.localPosition.x;
            float moveY = (location.y - fist.transform.localPosition.y) * punchCurve.Evaluate(timeDelta) + fist.transform.localPosition.y;

            Vector3 newLocation = new Vector3(moveX, moveY, fist.transform.localPosition.z);
            // The distance moved this frame is passed to TakeHit as the force of the hit.
            float speed = Vector3.Distance(fist.transform.localPosition, newLocation);
            fist.transform.localPosition = newLocation;

            Collider hit = CheckPunchLand(fist);

            // A hit ends the punch at once, so each throw damages at most one character.
            if (hit)
            {
                returnFist = true;
                hit.GetComponent<Character>().TakeHit(fist, speed, strength);
            } else if (fist.transform.localPosition == location)
            {
                returnFist = true;
            }

            yield return new WaitForEndOfFrame();
        }

        // Setting the flag before the call lets ReturnPunchLeft start the return immediately.
        if (fist == fistLeft)
        {
            canReturnPunchLeft = true;
            ReturnPunchLeft();
        }
        else if (fist == fistRight)
        {
            canReturnPunchRight = true;
            ReturnPunchRight();
        }
    }

    public IEnumerator ReturnPunch(GameObject fist)
    {
        Vector3 location;
        if (fist == fistLeft)
        {
            location = fistLeftPosition;
        }
        else
        {
            location = fistRightPosition;
        }
        // The original destination is kept so the loop can notice when a facing change has moved
        // the resting position.
        Vector3 ogLocation = location;

        float startTime = Time.time;
        float timeDelta = 0f;

        while (fist.transform.localPosition != location && timeDelta != 1)
        {
            timeDelta = Time.time - startTime;

            // If the character turned during the return, the fist heads for the new resting
            // position.
            if (fist == fistLeft && fistLeftPosition != ogLocation)
            {
                location = fistLeftPosition;
            }
            else if (fist == fistRight && fistRightPosition != ogLocation)
            {
                location = fistRightPosition;

            }

            if (timeDelta < punchSpeed)
            {
                timeDelta /= punchSpeed;
                float moveX = (location.x - fist.transform.localPosition.x) * punchCurve.Evaluate(timeDelta) + fist.transform.localPosition.x;
                float moveY = (location.y - fist.transform.localPosition.y) * punchCurve.Evaluate(timeDelta) + fist.transform.localPosition.y;
                Vector3 newLocation = new Vector3(moveX, moveY, fist.transform.localPosition.z);
                fist.transform.localPosition = newLocation;
            }
            else
            {
                // After punchSpeed the fist snaps to its resting spot, and t = 1 ends the loop.
                timeDelta = 1;
                fist.transform.localPosition = location;
            }

            yield return new WaitForEndOfFrame();
        }
        fist.transform.localPosition = location;

        if (fist == fistLeft)
        {
            // Only here are the punching flags cleared, so a new punch on this fist waits until
            // the return ends.
            isPunchingLeft = false;
            canReturnPunchLeft = false;
        }
        else if (fist == fistRight)
        {
            isPunchingRight = false;
            canReturnPunchRight = false;
        }

        isAttacking = false;

    }

    public abstract void CoinPickup(GameObject coin);

    /// <summary>
    /// Applies a landed punch. It costs `str` health, clamped at 0, which calls YouDied, and
    /// otherwise plays the punch sound. It also knocks the character away from the fist and shakes
    /// the camera harder as health drops.
    /// </summary>
    public void TakeHit(GameObject fist, float force, float str)
    {

        // A roll already in progress is told to stop. The new roll below waits until that stop is
        // done.
        if (isRolling)
        {
            rollInterrupt = true;
        }

        health -= str;

        if (health <= 0)
        {
            health = 0;
            YouDied();
        }
        else
        {
            GameManager.instance.PlayPunch();
        }

        // Knockback moves the character by its offset from the fist, so it ends twice as far from
        // the fist as it started.
        Vector3 dirVector = transform.position - fist.transform.position;

        StartCoroutine(RollToPosition(new Vector3(transform.position.x + dirVector.x, transform.position.y + dirVector.y, transform.position.z)));
        // Shake intensity is the fraction of health lost. For example, maxHealth 100 and health 60
        // give 0.4.
        float camCurve = (maxHealth - health) / maxHealth;
        StartCoroutine(Camera.main.GetComponent<Cam>().ShakeCamera(camCurve));

        if (CompareTag("Player")) {
            isInvuln = true;
            HealthBar.instance.UpdateHealth(maxHealth, health);
            // The loop runs for every whole number below str. For example, str 2.5 drops coins for
            // i = 0, 1 and 2, which is three coins.
            for (int i = 0; i < str; i++) {
                DropCoin();
            }
        }

    }

    /// <summary>
    /// Ends on reaching the goal or on an interrupt, which the next hit sets; the new roll started
    /// by that hit waits until this one has stopped.
    /// </summary>
    public IEnumerator RollToPosition(Vector3 position)
    {
        while (rollInterrupt)
        {
            yield return new WaitForEndOfFrame();
        }
        float startTime = Time.time;

        isRolling = true;

        while (isRolling)
        {
            float timeDelta = Time.time - startTime;

            if (timeDelta < chargeSpeed)
            {
                timeDelta /= chargeSpeed;
            }
            else
            {
                timeDelta = 1;
            }

            // Same easing as the punch: each frame covers rollCurve(t) of the distance that
            // remains.
            float moveX = (position.x - transform.position.x) * rollCurve.Evaluate(timeDelta) + transform.position.x;
            float moveY = (position.y - transform.position.y) * rollCurve.Evaluate(timeDelta) + transform.position.y;

            Vector3 newLocation = new Vector3(moveX, moveY, transform.position.z);
            transform.position = newLocation;

            if (transform.position == position || rollInterrupt)
            {
                isRolling = false;
                rollInterrupt = false;
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    public abstract void YouDied();

    /// <summary>
    /// Reuses a coin tagged "Coin" that is disabled or inactive and not flying, and takes the last
    /// such coin found. Only when none exists does it ask GameManager for a new one. The coin is
    /// then thrown outside inRangeRadius.
    /// </summary>
    public void DropCoin()
    {
        GameObject curr = null;

        GameObject[] coins = GameObject.FindGameObjectsWithTag("Coin");

        foreach (GameObject coin in coins) {
            if (!coin.activeSelf || !coin.GetComponent<Coin>().isActive)
            {
                if (!coin.GetComponent<Coin>().isFlying) {
                    curr = coin;
                }
            }
        }

        if (curr == null)
        {
            curr = GameManager.instance.AddCoin(transform.position);
        } 

        curr.GetComponent<Coin>().ThrowMe(transform.position, inRangeRadius);
    }
}
