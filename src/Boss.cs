/*
 * Drives a grid-hopping boss through three modes chosen in OnUpdate: patrolling a ring of target
 * points, chasing the player along that ring, and ranging, where it jumps in place and lobs
 * projectiles at the player. Each step, volley, hit and death runs as a coroutine that sets the
 * shared moving flag, and OnUpdate starts no new step or volley until that flag clears. Energy
 * orbs thrown onto the target points are counted in orbsLeft, and collecting the last one switches
 * the boss to ranging. Cannon hits lower hp, which shrinks the boss, shortens its steps and
 * lengthens its volleys, and the last hit plays a death sequence that hands over to tinyBoss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Advertisements;



public class Boss : Actor
{
	/// <summary>
	/// Starts at 3; step timing, patrol direction, volley size and the hit shrink are all derived
	/// from it, and reaching 0 starts the death sequence.
	/// </summary>
	public int hp = 3;
	/// <summary>
	/// Orbs thrown and not yet collected; a new set is only thrown while this is 0, and GetOrb
	/// switches to Ranging when it drops back to 0.
	/// </summary>
	public int orbsLeft;
	/// <summary>
	/// Counted down once per chase step; Chase switches to Ranging on the step where it reads 0.
	/// </summary>
	int stepsChasing = -1;
	/// <summary>
	/// Volleys left in Ranging; OnUpdate takes one per volley and switches to Chase once it is 0 or
	/// less.
	/// </summary>
	int enemyAmmo;
	int rockAmmo;
	public AudioClip jumpLandClip;
	public AudioClip throwItemClip;
	public AnimationCurve stepCurve;
	public AnimationCurve megaJumpCurve;
	public GameObject enemyProjectile;
	public GameObject nonEnemyProjectile;
	public GameObject energyOrbProjectile;
	public Transform tinyBoss;
	public Transform water;
	public AnimationCurve projectileCurve;

	public GameObject enemySpawnIndicatorParticles;
	Animator animator;

	/// <summary>
	/// Busy flag set by every step, volley, hit and death coroutine; OnUpdate returns early while
	/// it is true. DieRoutine never clears it, so a dying boss takes no further action.
	/// </summary>
	bool moving;

	/// <summary>
	/// Handles kept so a cannon hit can stop the current step or volley before the hit or death
	/// routine takes over.
	/// </summary>
	Coroutine moveCoroutine;
	Coroutine shootCoroutine;
	public State state;
	public MovementPattern movementPattern;

	[Space(10)]
	public float stepDurationHighHp = 0.5f;
	public float stepDurationLowHp = 0.1f;
	private float stepDuration = 1f;
	public float megaJumpDuration = 1f;
	public float shootDuration = 1f;
	public enum State
	{
		Pattern,
		Chase,
		Ranging
	}

	public enum MovementPattern
	{
		Clockwise, CounterClockwise
	}

	[SerializeField, Space(10)]
	Transform[] targetPoints;
	int totalPoints;
	int pointIndex;
	Transform player;

	protected override void OnAwake()
	{
		base.OnAwake();

		animator = GetComponent<Animator>();
		pointIndex = 0;
		// Cached count used by the index wrapping in OnUpdate and as the size of each orb set.
		totalPoints = targetPoints.Length;
	}

	protected override void OnStart()
	{
		// Cached here because shots and chase steps aim at the player's position.
		player = Game.player.transform;

		SpawnEnergyOrbs();
	}

	void StartShooting()
	{
		enemyAmmo = 4 - hp;
		rockAmmo = enemyAmmo * 2;
		state = State.Ranging;
	}

	void SpawnEnergyOrbs()
	{
		// The guard means a new set is only thrown after every orb of the previous set has been
		// collected.
		if (orbsLeft == 0)
		{
			orbsLeft = totalPoints;
			for (int i = 0; i < totalPoints; i++)
			{
				StartCoroutine(SpawnEnergyOrb(targetPoints[i].position));
			}
		}
	}

	public void GetOrb()
	{
		// Each collected orb lowers the count; the last one ends the chase by switching to
		// Ranging.
		orbsLeft--;
		if (orbsLeft == 0)
		{
			state = State.Ranging;
		}

	}

	void OnTriggerEnter(Collider other)
	{
		// Cannon shots hurt the boss; any other trigger is checked for the player, who dies on
		// contact.
		var projectile = other.GetComponent<CannonProjectile>();
		if (projectile != null)
		{
			//Destroy Projectile
			Destroy(projectile.gameObject);
			// A boss already dying loses no more HP.
			if (hp <= 0) return;
			//lose HP
			hp--;

			// Stopping the running step or volley mid-animation leaves moving true, so OnUpdate
			// stays idle until the routine started below clears it or deactivates the boss. Throws
			// already in flight are separate coroutines and keep going.
			if (shootCoroutine != null)
			{
				StopCoroutine(shootCoroutine);
			}

			if (moveCoroutine != null)
			{
				StopCoroutine(moveCoroutine);
			}

			if (hp <= 0)
			{
				StartCoroutine(DieRoutine());
			}
			else
			{
				StartCoroutine(GetShotRoutine());
			}
		}
		else
		{
			var player = other.GetComponent<Player>();

			if (player != null)
			{
				player.Die(Wobbler.MethodOfDeath.EnemyTouch);
			}
		}
	}

	/// <summary>
	/// Plays three one-second phases: a jump from the boss's ground position to two units below the
	/// origin along megaJumpCurve, a shrink to zero scale, then a 1.5 unit drop of the water while
	/// tinyBoss rises out of it. Deactivating the boss at the end also stops any of its coroutines
	/// still running.
	/// </summary>
	IEnumerator DieRoutine()
	{
		moving = true;


		Vector3 startPos = new Vector3(transform.position.x, 0, transform.position.z);
		Vector3 endPos = Vector3.zero +Vector3.down * 2;

		float timer = 0;

		while(timer < 1)
        {
			timer += Time.deltaTime;

			transform.position = Vector3.Lerp(startPos, endPos, timer) + Vector3.up * megaJumpCurve.Evaluate(timer);

			yield return null;
        }

		timer = 0;
		Vector3 startScale = transform.localScale;
		Vector3 endScale = Vector3.zero;
		while (timer < 1)
        {
			timer += Time.deltaTime;
			transform.localScale = Vector3.Lerp(startScale, endScale, timer);
			yield return null;
        }

		//Big boss now small boss!
		Vector3 startWaterLevel = water.position;
		Vector3 endWaterLevel = startWaterLevel + Vector3.down * 1.5f;

		tinyBoss.gameObject.SetActive(true);
		// tinyBoss's Move stays disabled during the rise so only this routine positions it.
		tinyBoss.GetComponent<Move>().enabled = false;
		timer = 0;
		while(timer < 1)
        {
			timer += Time.deltaTime;
			var lerpPos = Vector3.Lerp(startWaterLevel, endWaterLevel, timer);
			water.transform.position = lerpPos;
			// The small boss starts 0.5 below the water and gains 1.5 over the second, ending 1
			// unit above the lowered water level.
			tinyBoss.transform.position = lerpPos - Vector3.up * 0.5f + Vector3.up * 1.5f * timer;
			yield return null;
        }

		// Only after the rise is tinyBoss handed back to its own movement, idle and with a trigger
		// collider.
		tinyBoss.GetComponent<Collider>().isTrigger = true;
		tinyBoss.GetComponent<Move>().enabled = true;
		tinyBoss.GetComponent<Move>().SetState(global::Move.MoveState.Idle);
		MusicManager.instance.SwitchMusic(MusicManager.MusicType.NonDangerous);
		gameObject.SetActive(false);
	}


	IEnumerator GetShotRoutine()
    {
		moving = true;

		//Get Smaller
		Vector3 startPos = new Vector3(transform.position.x, 0, transform.position.z);
		// Knockback of one unit along x toward x = 0 over a quarter second; Mathf.Sign gives 1 at
		// x = 0, so from there the boss moves to x = -1.
		Vector3 endPos = startPos + new Vector3(-Mathf.Sign(startPos.x), 0, 0);
		// Scale jumps straight to 0.25 per remaining hp plus one: 0.75 at hp 2, 0.5 at hp 1.
		transform.localScale = new Vector3(0.25f, 0.25f, 0.25f) * (hp + 1);

		var timer = 0f;
        while (timer < 0.25f)
        {
			timer += Time.deltaTime;
			transform.position = Vector3.Lerp(startPos, endPos, timer * 4);
			yield return null;
        }

		// After a hit the boss always resumes with a volley.
		state = State.Ranging;
		moving = false;
	}

	/// <summary>
	/// One grid hop along dir over duration, landing at y = 0. If the boss is not already facing
	/// dir it first hops in place while turning, with its own landing sound and pause, so a turning
	/// step takes about four durations and a straight one about two.
	/// </summary>
	IEnumerator Move(Vector3 dir, float duration)
	{
		moving = true;

		var startPos = transform.position;
		var endPos = new Vector3(startPos.x,0,startPos.z) + dir;

		if (transform.forward != dir)
        {
			animator.CrossFadeInFixedTime("Jump", 0.15f);
			float rotTime = 0;
			var fromRot = transform.rotation;
			var toRot = Quaternion.LookRotation(dir);
			var pos = transform.position;
			while (rotTime < duration)
            {
				rotTime += Time.deltaTime;
				float amount = rotTime / duration;

				transform.position = pos + Vector3.up * stepCurve.Evaluate(amount);
				transform.rotation = Quaternion.Lerp(fromRot, toRot, amount);
				yield return null;
            }

			MusicManager.instance.soundFXPlayer.PlayOneShot(jumpLandClip);
			// The pause after each landing spaces the steps out; moving stays true through it.
			yield return new WaitForSeconds(duration);
        }

		animator.CrossFadeInFixedTime("Jump", 0.15f);
		float timer = 0;
		while(timer < duration)
        {
			timer += Time.deltaTime;
			float amount = timer / duration;
			var pos = Vector3.Lerp(startPos, endPos, amount);
			pos += Vector3.up * stepCurve.Evaluate(amount);
			transform.position = pos;

			yield return null;
        }
		MusicManager.instance.soundFXPlayer.PlayOneShot(jumpLandClip);
		yield return new WaitForSeconds(duration);

		moving = false;
	}

	IEnumerator Shoot()
	{
		moving = true;

		var pos = transform.position;

        // Volley size grows as hp falls: 1 + (3 - hp) * 2 gives 1 jump at hp 3, 3 at hp 2 and 5 at
        // hp 1.
        int repeats = 1 + (3 - hp) * 2;
        for (int i = 0; i < repeats; i++)
        {
            var rot = transform.rotation;
            var toRot = Quaternion.LookRotation(new Vector3(player.transform.position.x, 0, player.transform.position.z) - transform.position);

            float timer = 0;
            while(timer < megaJumpDuration)
            {
                timer += Time.deltaTime;
                var amount = timer / megaJumpDuration;
                transform.position = pos + Vector3.up * megaJumpCurve.Evaluate(amount);
                // Doubling amount finishes the turn toward the player halfway through the jump;
                // Quaternion.Lerp clamps the rest.
                transform.rotation = Quaternion.Lerp(rot, toRot, amount * 2);

                yield return null;
            }

			// When the player is more than 6 units from x = 0 on either side, nonEnemyProjectile
			// is thrown instead of enemyProjectile. The throw is not awaited, so the next jump
			// starts at once.
			if(player.transform.position.x > 6 || player.transform.position.x < -6)
            {
				StartCoroutine(SpawnEnemy(nonEnemyProjectile));
			}
            else
            {
				StartCoroutine(SpawnEnemy(enemyProjectile));

			}


            yield return null;

        }

        moving = false;
	}

	/// <summary>
	/// Lobs prefab from the boss to where the player stood at throw time, with x and z rounded to
	/// whole units (2.6, 0, -1.4 lands at 3, 0, -1), over shootDuration along projectileCurve, with
	/// an indicator marking the landing spot throughout.
	/// </summary>
	IEnumerator SpawnEnemy(GameObject prefab)
    {
		Vector3 startPos = transform.position;
		Vector3 endPos = player.position;
		endPos.x = Mathf.Round(endPos.x);
		endPos.z = Mathf.Round(endPos.z);


		GameObject temp = Instantiate(prefab, transform.position, Quaternion.identity);

		Actor tempActor = temp.GetComponent<Actor>();

        if (tempActor is FallingRock)
        {
			temp.transform.localScale = Vector3.one * 0.6f;
		}

		Move move = temp.GetComponent<Move>();

        if (move != null)
        {
			// Keeps the thrown object's own movement off in flight so only the lerp below places
			// it; it is switched back on after landing.
			move.enabled = false;
        }

        MusicManager.instance.soundFXPlayer.PlayOneShot(throwItemClip);

        GameObject particle = Instantiate(enemySpawnIndicatorParticles, endPos, Quaternion.identity);

        float timer = 0;

        while (timer < shootDuration)
        {
            timer += Time.deltaTime;

			float amount = timer / shootDuration;
			temp.transform.position = Vector3.Lerp(startPos, endPos, amount) + Vector3.up * projectileCurve.Evaluate(amount);
            yield return null;
        }

		if(tempActor != null)
        {
			tempActor.GetComponent<Animator>().CrossFadeInFixedTime("LandDown", 0.05f);
        }

		if(move != null)
        {
			move.enabled = true;
        }
        else
        {
			// Objects without a Move are checked for FallingRock, which is told to fade out once
			// landed.
			var fallingRock = temp.GetComponent<FallingRock>();

			if(fallingRock != null)
            {
				fallingRock.fadeOut = true;
            }
        }

		Destroy(particle);
	}

	/// <summary>
	/// Throws one orb to half a unit above pos over shootDuration, with a yellow indicator at the
	/// landing spot.
	/// </summary>
	IEnumerator SpawnEnergyOrb(Vector3 pos)
    {
		Vector3 startPos = transform.position;
		GameObject tempOrb = Instantiate(energyOrbProjectile, transform.position, Quaternion.identity);
		EnergyOrbBossFight bossFightOrb = tempOrb.GetComponent<EnergyOrbBossFight>();
		bossFightOrb.boss = this;
		// The collider stays off in flight, so the orb can only be collected after it lands.
		bossFightOrb.GetComponent<Collider>().enabled = false;
		GameObject particle = Instantiate(enemySpawnIndicatorParticles, pos, Quaternion.identity);
		particle.GetComponent<LineRenderer>().startColor = Color.yellow;
		particle.GetComponent<LineRenderer>().endColor = Color.yellow;
		particle.GetComponent<ParticleSystem>().startColor = Color.yellow;

		float timer = 0;

		while (timer < shootDuration)
		{
			timer += Time.deltaTime;

			float amount = timer / shootDuration;
			tempOrb.transform.position = Vector3.Lerp(startPos, pos + Vector3.up * 0.5f, amount) + Vector3.up * projectileCurve.Evaluate(amount);
			yield return null;
		}

		bossFightOrb.GetComponent<Collider>().enabled = true;
		Destroy(particle);
	}

	protected override void OnUpdate()
	{
		if(Game.gameState != Game.GameState.RoundStarted)
        {
			return;
        }


		// While a coroutine holds moving nothing new starts, so only one step, volley or hit
		// routine drives the boss at a time.
		if (moving)
        {
			return;
        }

		// t = (hp - 1) * 0.5 gives 1 at hp 3 (0.5 s with the defaults), 0.5 at hp 2 (0.3 s) and 0
		// at hp 1 (0.1 s); Mathf.Lerp clamps t outside 0 to 1.
		float t = ((float)hp - 1) * 0.5f;
		stepDuration = Mathf.Lerp(stepDurationLowHp, stepDurationHighHp, t);

		Vector3 dir = Vector3.zero;
		switch (state)
		{
			case State.Pattern:
				// Patrol direction flips with hp: (hp + 1) % 2 is 0 (Clockwise) at hp 3 and hp 1,
				// and 1 (CounterClockwise) at hp 2.
				movementPattern = (MovementPattern)((hp + 1) % 2);

				switch (movementPattern)
                {
					case MovementPattern.Clockwise:
						// Within about 0.71 units (squared distance under 0.5) the current point
						// counts as reached and the index moves to the next one, wrapping from the
						// last point to 0.
						if (Vector3.SqrMagnitude(transform.position - targetPoints[pointIndex].position) < 0.5f)
                        {
							pointIndex++;
                            if (pointIndex == totalPoints)
                            {
								pointIndex = 0;
							}
						}

						dir = targetPoints[pointIndex].position - transform.position;

						dir.Normalize();
						// Rounding each component of the unit vector gives a one-unit grid step,
						// e.g. (0.8, 0, 0.6) becomes (1, 0, 1) and (0.95, 0, 0.3) becomes (1, 0,
						// 0).
						dir = new Vector3(Mathf.RoundToInt(dir.x), Mathf.RoundToInt(dir.y), Mathf.RoundToInt(dir.z));

						print(dir);

						moveCoroutine = StartCoroutine(Move(dir, stepDuration));
						break;
					case MovementPattern.CounterClockwise:
						if (Vector3.SqrMagnitude(transform.position - targetPoints[pointIndex].position) < 0.5f)
                        {
							// Same as Clockwise but stepping down, wrapping from 0 to the last
							// point.
							pointIndex--;
                            if (pointIndex == -1)
                            {
								pointIndex = totalPoints-1;
                            }
						}


						dir = targetPoints[pointIndex].position - transform.position;

						dir.Normalize();
						dir = new Vector3(Mathf.RoundToInt(dir.x), Mathf.RoundToInt(dir.y), Mathf.RoundToInt(dir.z));

						moveCoroutine = StartCoroutine(Move(dir, stepDuration));
						break;
				}
				
				break;
			case State.Chase:

				// The next point is only re-chosen once the current one is reached; until then
				// each step keeps heading for it.
				if (Vector3.SqrMagnitude(transform.position - targetPoints[pointIndex].position) < 0.5f)
				{
					int closestPointIndex = 0;

					var closestSqr = Vector3.SqrMagnitude(player.transform.position - targetPoints[closestPointIndex].position);
					var secondClosestIndex = -1;
					var secondClosestSqr = -1f;
					float tempSqr;
					// One pass finds the closest and second-closest points to the player; a new
					// closest pushes the old one down to second, and ties keep the lower index.
					for (int i = 1; i < totalPoints; i++)
					{
						tempSqr = Vector3.SqrMagnitude(targetPoints[i].position - player.transform.position);
						if (tempSqr < closestSqr)
						{
							//Set second closest to old closest point
							secondClosestIndex = closestPointIndex;
							secondClosestSqr = closestSqr;

							//set new closest point
							closestPointIndex = i;
							closestSqr = tempSqr;

						}
						else
						{
							if(secondClosestIndex == -1)
                            {
								//set new second closest if old second closest is not set
								secondClosestIndex = i;
								secondClosestSqr = tempSqr;
							}
							else if(tempSqr < secondClosestSqr)
							{
								//Set new second closest point
								secondClosestIndex = i;
								secondClosestSqr = tempSqr;
							}
						}
					}

					// Standing on the player's closest point, the boss steps one index toward the
					// second-closest; otherwise it steps one index toward the closest. The
					// direction comes from comparing indices, with the first and last treated as
					// neighbours.
					if (pointIndex == closestPointIndex)
					{
						//Move away from closest point
						if (secondClosestIndex > pointIndex)
						{
							if (pointIndex == 0 && secondClosestIndex == totalPoints - 1)
							{
								pointIndex = totalPoints - 1;
							}
							else
							{
								//Move Up
								pointIndex += 1;
								if (pointIndex > totalPoints - 1)
								{
									pointIndex = 0;
								}
							}
						}
						else
						{
							if (pointIndex == totalPoints - 1 && secondClosestIndex == 0)
							{
								pointIndex = 0;
							}
							else
							{
								//Move down
								pointIndex -= 1;
								if (pointIndex < 0)
								{
									pointIndex = totalPoints - 1;
								}
							}
						}
					}
					else
					{
						if (closestPointIndex > pointIndex)
						{
							// With four points: at index 0 with the closest at 3 the boss wraps to
							// 3; at index 1 with the closest at 3 it moves to 2.
							if (pointIndex == 0 && closestPointIndex == totalPoints - 1)
							{
								pointIndex = totalPoints - 1;
							}
							else
							{
								//Move Up
								pointIndex += 1;
								if (pointIndex > totalPoints - 1)
								{
									pointIndex = 0;
								}
							}
						}
						else
						{
							if (pointIndex == totalPoints - 1 && closestPointIndex == 0)
							{
								pointIndex = 0;
							}
							else
							{
								//Move down
								pointIndex -= 1;
								if (pointIndex < 0)
								{
									pointIndex = totalPoints - 1;
								}
							}
						}
					}
				}

				dir = targetPoints[pointIndex].position - transform.position;

				dir.Normalize();
				dir = new Vector3(Mathf.RoundToInt(dir.x), Mathf.RoundToInt(dir.y), Mathf.RoundToInt(dir.z));

				moveCoroutine = StartCoroutine(Move(dir, stepDuration));

				// The step just started still runs; a switch to Ranging takes effect at the first
				// OnUpdate after it ends.
				if(stepsChasing == 0)
                {
					state = State.Ranging;
					stepsChasing--;
                }
                else
                {
					stepsChasing--;
                }
				break;
			case State.Ranging:
				// Each Ranging update starts one volley; once enemyAmmo is used up the boss
				// switches to Chase, and a new orb set is thrown if the last set has been fully
				// collected.
				shootCoroutine = StartCoroutine(Shoot());
				if(enemyAmmo <= 0)
				{
					state = State.Chase;
					SpawnEnergyOrbs();
				}
                else
                {
					enemyAmmo--;
				}
				break;
		}
	}
}
