/*
 * Drives one pooled animal enemy through a state machine held in state. Reset returns it to Free
 * and deactivates it. Init makes it Idle and schedules CheckForRemoval. Provoked starts Running,
 * CheckForAttack switches to Attacking, BecomeSafe drops back to Idle, and Die marks it Dead until
 * Remove hands it to GameController. Update does the per-frame sensing: attack range, the obstacle
 * linecast and slope alignment. FixedUpdate sets the rigidbody velocity. Reset must run first,
 * because it caches myTransform, myRigidbody and playerTransform, which every other method reads.
 */
using UnityEngine;
using System.Collections;

public class Enemy : MonoBehaviour
{
    //Animation Declaration
    public string idleAnimName;
    public string deathAnimName;
    public string runningAnimName;
    public string attackAnimName;
    /// <summary>
    /// End point of the obstacle linecast; Reset moves it to the height of the ray's start so the
    /// line runs level.
    /// </summary>
    public Transform lineCastEnd;
    public bool canTakeDamage = true;
    public bool canAttack;
    public bool isSmall;
    private bool shouldStopLooking = false;
	/// <summary>
	/// Set to maxHealth by Reset and lowered by ApplyDamage; Init only displays it, so Reset has to
	/// come before Init.
	/// </summary>
	private int health;
	public int maxHealth = 80;
	public int rewardValue = 60;
    public int smallColliderMultiplier = 1; //Used for when we have a small enemy we want them to seems "near ground"
	/// <summary>
	/// Seconds since the last terrain contact; once it passes 0.5, DoPhysics forces the rigidbody
	/// downward.
	/// </summary>
	private float inAirTime;
    public int damageValue;
    //Bullets and Range check for damage
    public float distanceCheckValue = 10.0f;
    //Movement values
    public int speed;
    public float runAnimSpeed;
    public float attackAnimSpeed = 1.0f;
    public Constants.EnemyType type;
    public Constants.ExtraType extra;
    //sounds
    public AudioSource deathSource;
    public AudioSource attackSource;

    public EnergyBar energyBar;
    public GameObject bloodEffect;
    public GameObject dieEffect;
    public LayerMask linecastTargetLayer;

    /// <summary>
    /// Picks what Update and FixedUpdate run; only Init, Reset, Provoked, CheckForAttack,
    /// CheckInFront, BecomeSafe and Die change it.
    /// </summary>
    Constants.EnemyState state;

	/// <summary>
	/// Looked up from type in Reset and used by UpdateStats as the key for the kill counter.
	/// </summary>
	private int typeNumber;
	
	private bool isGrounded;
    /// <summary>
    /// Set true by Init and BecomeSafe; while it is false, CheckForRemoval compares the player
    /// distance against the escape limit.
    /// </summary>
    private bool isSafe;

	private Rigidbody myRigidbody;
    private Transform myTransform;
    private Transform playerTransform;
	private Vector3 targetDir;

    private void Start()
	{
        Init();
	}
    private void OnDestroy()
    {
        // Cancels both the repeating removal check and any pending player-damage invoke.
        this.CancelInvoke();
    }
    private void OnCollisionEnter(Collision other)
    {
        // Only terrain contacts count as ground; landing on other bodies lets inAirTime keep
        // growing.
        if (other.gameObject.CompareTag("Terrain"))
        {
            isGrounded = true;
            inAirTime = 0.0f;
        }
    }
    private void OnCollisionExit(Collision other) 
    {
        if (other.gameObject.CompareTag("Terrain"))
        {
            isGrounded = false;
        }
    }
    private void Update()
	{
        // Idle, Free and Dead enemies skip all sensing; attack checks run only for attackers, and
        // only while Running or Attacking.
        if (state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyChangingDirection 
            || state == Constants.EnemyState.kEnemyAttacking)
        {
            if (state == Constants.EnemyState.kEnemyAttacking || state == Constants.EnemyState.kEnemyRunning)
            {
                if (canAttack)
                {
                    CheckForAttack();
                }
            }
            if (state != Constants.EnemyState.kEnemyAttacking)
            {
                // Steering and slope alignment pause while attacking and whenever the
                // GameController disallows interaction.
                if (GameController.SharedController().CanInteract)
                {
                    CheckInFront();
                    RotateOnSlope();
                }
            }
        }
        // Air time accumulates in every state, including Idle and Dead.
        UpdateAirTime();
	}
    private void FixedUpdate()
    {
        DoPhysics();
    }
    //Actions
    private void CheckForAttack()
    {
        float distance = Vector3.Distance(myTransform.position, playerTransform.position);
        // An attack starts within distanceCheckValue but ends here only beyond twice that. With
        // 10, it begins at 10 or less and is dropped at 20 or more, while the damage invoke itself
        // quits once the player is past 10.
        if (distance <= distanceCheckValue)
        {
            if (state != Constants.EnemyState.kEnemyAttacking)
            {
                state = Constants.EnemyState.kEnemyAttacking;
                animation[attackAnimName].speed = attackAnimSpeed;
                animation.CrossFade(attackAnimName);
                // Clears any earlier damage schedule so a second repeating invoke does not stack
                // on an old one.
                CancelInvoke("DecreasePlayerHealth");
                float clipTime = animation.GetClip(attackAnimName).length;
                // Two damage ticks per clip: for a 1.2 s clip, hits land at 0.6 s, 1.2 s, 1.8 s
                // and so on until cancelled.
                InvokeRepeating("DecreasePlayerHealth", clipTime / 2.0f, clipTime / 2.0f);
                CheckForPlayerRotation();
                if(attackSource)
                {
                    attackSource.Play();
                }
            }
            targetDir = Vector3.Normalize(playerTransform.position - myTransform.position);
            // Eases toward the player by Slerp at twice the frame time each frame instead of
            // snapping.
            myTransform.forward = Vector3.Slerp(myTransform.forward, targetDir, Time.deltaTime * 2.0f);
        }
        else
        {
            if(state == Constants.EnemyState.kEnemyAttacking)
            {
                if(distance >= distanceCheckValue * 2.0f)
                {
                    CancelInvoke("DecreasePlayerHealth");
                    BecomeSafe();
                }
            }
        }
    }
    private void CheckForPlayerRotation()
    {
        // Asks the player to face this enemy and keeps the returned flag; this is done at attack
        // start and on each hit.
        KTPlayer player = playerTransform.GetComponent<KTPlayer>();
        shouldStopLooking = player.MakeLookAt(gameObject.GetComponent<Enemy>());
    }
    private void DecreasePlayerHealth()
    {
        float distance = Vector3.Distance(myTransform.position, playerTransform.position);
        KTPlayer player = playerTransform.GetComponent<KTPlayer>();
        // Each tick re-checks the state, the player's readiness and the range; if any check fails,
        // the attack ends and the enemy returns to Idle.
        if (state == Constants.EnemyState.kEnemyAttacking && player.CanTakeDamage() && distance <= distanceCheckValue)
        {
            //We do this because we have 2 hits per attack
            GameController.SharedController().ApplyPlayerDamage(damageValue / 2);
            // The halving above is integer division, so damageValue 15 deals 7 per tick and 14 per
            // attack cycle.
            player.TakeDamage();
            CheckForPlayerRotation();
        }
        else
        {
            CancelInvoke("DecreasePlayerHealth");
            BecomeSafe();
        }
    }
    //AI collision detection and change of direction
    private void CheckInFront()
    {
        RaycastHit hit;
        // Raises the ray start for small enemies and lowers it for others. With a half-height
        // extent of 1, a small enemy with multiplier 1 casts from 0.5 above center and a large one
        // from 0.5 below.
        float heightOffset = 0.0f;
        if(isSmall)
        {
            heightOffset = collider.bounds.extents.y / 2.0f * smallColliderMultiplier;  
        }
        else
        {
            heightOffset = (-collider.bounds.extents.y / 2.0f);
        }
        bool hasHit = Physics.Linecast(new Vector3(collider.bounds.center.x, 
            collider.bounds.center.y + heightOffset, collider.bounds.center.z), 
            lineCastEnd.position, out hit);
        if (hasHit)
        {
            // Only the player, other enemies and terrain count as obstacles; other hits change
            // nothing.
            if (hit.transform.CompareTag("Player") || hit.transform.GetComponent<Enemy>()
                || hit.transform.CompareTag("Terrain"))
            {
                if (hit.transform.gameObject != gameObject)
                {
                    if (state != Constants.EnemyState.kEnemyChangingDirection)
                    {
                        state = Constants.EnemyState.kEnemyChangingDirection;
                    }
                    // Yaws at 1000 degrees per second, about 16.7 degrees per frame at 60 fps,
                    // until the line is clear.
                    myTransform.Rotate(Vector3.up * Time.deltaTime * 1000.0f);
                }
            }
        }
        else
        {
            // A clear line ends the turn; Running resumes and DoPhysics steers again.
            if (state == Constants.EnemyState.kEnemyChangingDirection)
            {
                state = Constants.EnemyState.kEnemyRunning;
            }
        }
    }

    private void CheckForRemoval()
    {
        // Runs every 5 s, or every 2 s for attackers. An unsafe enemy farther than 100 units from
        // the player, or 30 for attackers, gives up the chase.
        if(!isSafe)
        {
            float distance = Vector3.Distance(myTransform.position, playerTransform.position);
            float maxDistance = 100.0f;
            if(canAttack)
            {
                maxDistance = 30.0f;
            }
            if (distance > maxDistance)
            {
                BecomeSafe();
            }
        }
        // Passing the terrain's X or Z limit kills the enemy without sound and without reward,
        // since UpdateStats is not called.
        if (myTransform.position.x > GameController.SharedController().maxTerrainXPos ||
            myTransform.position.z > GameController.SharedController().maxTerrainZPos)
        {
            Die(false);
        }
    }
    private void UpdateAirTime()
	{
		if(!isGrounded)
        {
            inAirTime += Time.deltaTime;
        }
	}
	/// <summary>
	/// A negative local x means the player lies on this enemy's left side.
	/// </summary>
	private bool IsPlayerOnLeft()
    {
        if (myTransform.InverseTransformPoint(playerTransform.position).x < 0.0f)
        {
            return true;
        }
        return false;
    }
	/// <summary>
	/// Attackers keep their own heading; others take the player's facing as their running direction
	/// until CalculateMoveDirection overrides it.
	/// </summary>
	private void CalculateInitialDirection()
	{
        if(canAttack)
        {
            targetDir = myTransform.forward;
        }
        else
        {
            targetDir = playerTransform.forward;
        }
	}
    private void CalculateMoveDirection()
    {
        // The enemy veers only when the normalized offset has a vertical part beyond 0.02;
        // otherwise targetDir keeps its last value. It leans 0.4 local units away from the player:
        // a player on the left gives local x +0.4, turning right.
        Vector3 playerVector = myTransform.position - playerTransform.position;
        playerVector.Normalize();
        // The forward axis in its own local space is about (0, 0, 1), so the new target is forward
        // with a sideways lean.
        Vector3 vecLocal = myTransform.InverseTransformDirection(myTransform.forward);

        if (playerVector.y > 0.02f || playerVector.y < -0.02f)
        {
            if (IsPlayerOnLeft())
            {
                targetDir = myTransform.TransformDirection(new Vector3(0.4f, vecLocal.y, vecLocal.z));
            }
            else
            {
                targetDir = myTransform.TransformDirection(new Vector3(-0.4f, vecLocal.y, vecLocal.z));
            }
        }
    }
    
    /// <summary>
    /// Releases the player's look-at on this enemy; this runs on escape and on death.
    /// </summary>
    private void StopLooking()
    {
        KTPlayer player = playerTransform.GetComponent<KTPlayer>();
        player.StopLookAt(gameObject.GetComponent<Enemy>());
    }
	//Basically moves the gameobject forward
	private void DoPhysics()
	{
		// Only Running moves the body, and Idle gets just the fall correction below; Attacking,
		// ChangingDirection and Dead leave the velocity untouched here.
		if( state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyIdle)
		{
            if (state == Constants.EnemyState.kEnemyRunning)
            {
                if(canAttack)
                {
                    // Attackers chase on a flat heading; zeroing y stops them tilting toward a
                    // player above or below.
                    targetDir = Vector3.Normalize(playerTransform.position - myTransform.position);
                    targetDir.y = 0.0f;
                }
                else
                {
                    CalculateMoveDirection();
                }
                myTransform.forward = Vector3.Slerp(myTransform.forward, targetDir, Time.deltaTime * 2.0f);
                // Time.deltaTime inside FixedUpdate is the fixed step, so with speed 200 and a
                // 0.02 s step the velocity is 200 × 0.02 × 0.75 = 3 units per second.
                myRigidbody.velocity = myTransform.forward * speed * Time.deltaTime * 0.75f;
            }
            //We do this to keep from the bug where the enemy jumps ocassionally
            if (this.inAirTime > 0.5f)
            {
                // The z speed is copied into y as a downward speed: velocity (1, 2, 3) becomes (1,
                // -3, 3), and a z of -2 gives a y of -2.
                float z = myRigidbody.velocity.z;
                if (z > 0)
                {
                    z *= -1;
                }
                Vector3 velocity = new Vector3(myRigidbody.velocity.x, z,
                                        myRigidbody.velocity.z);
                // An idle enemy stuck in the air is pushed straight down at 50 units per second.
                if(state != Constants.EnemyState.kEnemyRunning)
                {
                    velocity = new Vector3(0, -50, 0);
                }
                myRigidbody.velocity = velocity;
            }
		}
	}
    //Handles the slope rotation
    private void RotateOnSlope()
    {
        // Casts down from the collider center for twice the half-height, the collider's full
        // height, and eases the up axis toward the ground normal at four times the frame time.
        RaycastHit hit;
        Ray ray = new Ray(collider.bounds.center,
                   Vector3.down);
        if (Physics.Raycast(ray, out hit, collider.bounds.extents.y * 2.0f))
        {
            Quaternion rot = Quaternion.FromToRotation(myTransform.up, hit.normal)
                * myTransform.rotation;
            // Keeps pitch and yaw from the ground-aligned rotation and the animal's own roll.
            rot.eulerAngles = new Vector3(rot.eulerAngles.x, rot.eulerAngles.y, myTransform.eulerAngles.z);
            myTransform.rotation = Quaternion.Lerp(myTransform.rotation, rot, Time.deltaTime * 4.0f);
        }
    }
    //Death
	private void Die(bool shouldPlaySound)
	{
        // Stops the removal check and freezes the body so the corpse stays put; Reset later swaps
        // FreezeAll back to FreezeRotation.
        energyBar.gameObject.SetActive(false);
		state = Constants.EnemyState.kEnemyDead;
        CancelInvoke("CheckForRemoval");
        myRigidbody.velocity = Vector3.zero;
        myRigidbody.constraints = RigidbodyConstraints.FreezeAll;
        if(deathSource && shouldPlaySound)
        {
            deathSource.Play();
        }
		// A death clip is preferred. Enemies without one use dieEffect instead: the collider
		// becomes a trigger, the effect is toggled off then on so it replays, and the renderer is
		// hidden after 0.25 s.
		if(animation[deathAnimName] != null)
        {
            animation.CrossFade(deathAnimName);
        }
        else if (dieEffect != null)
        {
            collider.isTrigger = true;
            if (dieEffect.activeSelf)
            {
                dieEffect.SetActive(false);
            }
            dieEffect.SetActive(true);
            StartCoroutine (TurnOffRenderer());
        }
        // Drops the tag that Init assigned; the next Init sets it again.
        gameObject.tag = "Untagged";
        StopLooking();
    }
    private IEnumerator TurnOffRenderer()
    {
        yield return new WaitForSeconds(0.25f);
        if(gameObject.GetComponentInChildren<Renderer>())
        {
            gameObject.GetComponentInChildren<Renderer>().enabled = false;
        }
    }
    /// <summary>
    /// Called only after a kill by damage: it records one kill for this type, adds rewardValue to
    /// the currency and reports the kill to GameController.
    /// </summary>
    private void UpdateStats()
    {
        Controller.UpdateKills(typeNumber, 1);
        Controller.UpdateCurrency(rewardValue);
        GameController.SharedController().UpdateData(rewardValue, type, extra);
    }
	/// <summary>
	/// Each hit starts its own one-second timer, so the earliest pending one hides the effect even
	/// when later hits follow.
	/// </summary>
	private IEnumerator StopBlood()
	{
        yield return new WaitForSeconds(1.0f);
        bloodEffect.SetActive(false);
	}
	//For testing in the editor
	private void OnDrawGizmos()
	{
		// Always draws from the lowered start used by non-small enemies, so for small ones it
		// differs from the real linecast.
		Gizmos.color = Color.red;
        Gizmos.DrawLine(new Vector3(collider.bounds.center.x, collider.bounds.center.y - collider.bounds.extents.y / 2.0f,
												   collider.bounds.center.z),
									lineCastEnd.position);
	}

    //FUNCTIONS
    public void Provoked()
    {
        // Only Idle enemies react; calls while Running or Attacking do nothing.
        if(state == Constants.EnemyState.kEnemyIdle)
        {
            CalculateInitialDirection();
            state = Constants.EnemyState.kEnemyRunning;
            animation.CrossFade(runningAnimName);
        }
    }
    public void Reset()
    {
        shouldStopLooking = false;
        // Cancelling every invoke stops both removal checks and player damage, so a pooled enemy
        // runs nothing while Free.
        this.CancelInvoke();
        // The player transform is fetched once and kept across reuses.
        if (GameController.SharedController().player != null && playerTransform == null)
        {
            playerTransform = GameController.SharedController().player.transform;
        }
        state = Constants.EnemyState.kEnemyFree;
        animation.CrossFade(idleAnimName);
        health = maxHealth;
        inAirTime = 0.0f;
        isGrounded = true;
        collider.isTrigger = false;
        // Every other method reads these caches, so Reset must run before Init, Update or
        // FixedUpdate.
        myTransform = transform;
        myRigidbody = rigidbody;
        typeNumber = GameController.SharedController().GetEnemyTypeNumber(type);
        animation[runningAnimName].speed = runAnimSpeed;
        myRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        // Uses the same height rule as CheckInFront, so placing lineCastEnd at that height keeps
        // the linecast level.
        float heightOffset = 0.0f;
        if(isSmall)
        {
            heightOffset = collider.bounds.extents.y / 2.0f * smallColliderMultiplier;
        }
        else
        {
            heightOffset = (-collider.bounds.extents.y / 2.0f);
        }
        // Undoes TurnOffRenderer for enemies that died through dieEffect.
        if(gameObject.GetComponentInChildren<Renderer>() && !gameObject.GetComponentInChildren<Renderer>().enabled)
        {
            gameObject.GetComponentInChildren<Renderer>().enabled = true;
        }
        lineCastEnd.position = new Vector3(lineCastEnd.position.x, collider.bounds.center.y + heightOffset, lineCastEnd.position.z);
        // Leaves the enemy inactive; whoever places it must activate it and call Init.
        gameObject.SetActive(false);
    }
	public void Init()
	{
        shouldStopLooking = false;
        // The enemy starts safe and Idle, so it neither chases nor gets distance checks until it
        // is provoked and made unsafe.
        isSafe = true;
        gameObject.tag = GameController.SharedController().GetEnemyTag(type);
        state = Constants.EnemyState.kEnemyIdle;
        energyBar.gameObject.SetActive(true);
        // Shows the health that Reset set; the bar starts green and ApplyDamage turns it red.
        energyBar.SetValueMax(maxHealth);
        energyBar.SetValueCurrent(health);
        EnergyBarToolkit.FilledRenderer3D filledBar = energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRenderer3D>();
        filledBar.textureBarColor = Color.green;
        int removalInterval = 5;
        if(canAttack)
        {
            removalInterval = 2;
        }
        if(!canTakeDamage)
        {
            energyBar.gameObject.SetActive(false);
        }
        // Removal checks start after one interval and repeat: every 5 s, or every 2 s for
        // attackers.
        InvokeRepeating("CheckForRemoval", removalInterval, removalInterval);
	}
    public void BecomeSafe()
    {
        // Only a Running or Attacking enemy calms down; Idle, Free, Dead and ChangingDirection
        // enemies are left unchanged.
        if (state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyAttacking)
        {
            isSafe = true;
            state = Constants.EnemyState.kEnemyIdle;
            animation.CrossFade(idleAnimName);
            StopLooking();
        }
    }
    public void ApplyDamage(int playerDamage)
    {
        if (state != Constants.EnemyState.kEnemyDead)
        {
            if (canTakeDamage)
            {
                // With maxHealth 80, a 50-point hit leaves 30, turns the bar red (35 or less) and
                // shows blood; a further 30-point hit reaches 0, kills the enemy and awards stats.
                health -= playerDamage;
                energyBar.SetValueCurrent(health);
                if (health <= 0)
                {
                    Die(true);
                    UpdateStats();
                }
                else
                {
                    bloodEffect.SetActive(true);
                    StartCoroutine(StopBlood());
                    if (health <= 35)
                    {
                        EnergyBarToolkit.FilledRenderer3D filledBar = energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRenderer3D>();
                        if(filledBar.textureBarColor != Color.red)
                        {
                            filledBar.textureBarColor = Color.red;
                        }
                    }
                }
            }
        }
    }
    public void Remove()
    {
        // Only corpses are handed back; a live enemy that goes off-screen stays in play.
        if (state == Constants.EnemyState.kEnemyDead)
        {
            // Passes this enemy to GameController for pool bookkeeping, then hides it.
            GameController.SharedController().ReduceEnemies(gameObject.GetComponent<Enemy>());
            gameObject.SetActive(false);
        }
    }
    public bool CanProvoke()
    {
        // True only while Idle, the same condition Provoked checks.
        if (state == Constants.EnemyState.kEnemyIdle)
        {
            return true;
        }
        return false;
    }
    public bool IsFree ()
    {
        // Free is the pooled state set by Reset; EnemyGenerator only hands out Free enemies.
        if (state == Constants.EnemyState.kEnemyFree)
        {
            return true;
        }
        return false;
    }

	//PROPERTIES
    public bool IsSafe
    {
        get { return isSafe; }
        // The only way isSafe becomes false; CheckForRemoval then watches the player distance.
        set { isSafe = value; }
    }
    public	Constants.EnemyType Type
	{
		get { return type; }
	}
}
