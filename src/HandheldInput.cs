/*
 * Turns swipes of the first touch into unit moves in moveX and moveY. A swipe counts once it
 * passes 40 pixels along its dominant axis, and ties go to the vertical axis. The start point then
 * resets to the finger's position, so a long drag produces repeated steps. With continuous input
 * the last direction stays held between swipes and clears when the touch ends; without it each
 * swipe gives a single-frame move. moveXDown and moveYDown are always false here.
 */
using UnityEngine;

public class HandheldInput : AbstractInput 
{
	public enum SwipeDir
	{
		None, Left, Right, Up, Down
	}

	Vector2 touchStartPos;
	Vector2 swipeDistance;

	float swipeThreshold = 40.0f;

	SwipeDir swipeDir;

	int lastXDir;
	int lastYDir;

	bool continousInput;

	private void Awake()
	{
		// PlayerPrefs.GetInt returns 0 for a missing key, so continuous input is on unless the
		// stored value is non-zero.
		continousInput = PlayerPrefs.GetInt("continuous input") == 0 ? true : false;
	}

	private void Start () 
	{
		// When the player's mover finishes a move, the swipe anchor moves to the finger's current
		// position.
		Game.player.mover.OnMoveEndEvent += ResetTouchPos;
	}

	void ResetTouchPos()
	{
		if(Input.touchCount > 0)
		{
			var t = Input.touches[0];
			touchStartPos = t.position;
		}
	}

	private void Update()
	{
		int x = 0;
		int y = 0;

		moveXDown = false;
		moveYDown = false;

		if (Input.touchCount > 0)
		{
			var t = Input.touches[0];
			switch (t.phase)
			{
				case TouchPhase.Began:
					touchStartPos = t.position;
					swipeDir = SwipeDir.None;
					break;
				case TouchPhase.Moved:
					swipeDistance = t.position - touchStartPos;
					if (Mathf.Abs(swipeDistance.x) > Mathf.Abs(swipeDistance.y))
					{
						if (swipeDistance.x > swipeThreshold)
						{
							swipeDir = SwipeDir.Right;
							x = 1;

							// Re-anchoring here means a further 40 pixels of drag is needed for
							// the next step.
							touchStartPos = t.position;
							lastXDir = 1;
							lastYDir = 0;
						}
						else if (swipeDistance.x < -swipeThreshold)
						{
							swipeDir = SwipeDir.Left;
							x = -1;

							touchStartPos = t.position;
							lastXDir = -1;
							lastYDir = 0;
						}
					}
					else
					{
						if (swipeDistance.y > swipeThreshold)
						{
							swipeDir = SwipeDir.Up;
							y = 1;

							touchStartPos = t.position;
							lastYDir = y;
							lastXDir = 0;
						}
						else if (swipeDistance.y < -swipeThreshold)
						{
							swipeDir = SwipeDir.Down;
							y = -1;

							touchStartPos = t.position;
							lastYDir = y;
							lastXDir = 0;
						}
					}
					break;
				case TouchPhase.Stationary:
					// A finger resting still keeps the last direction only in continuous mode.
					if(continousInput)
                    {
						x = lastXDir;
						y = lastYDir;
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					lastXDir = 0;
					lastYDir = 0;
					x = 0;
					y = 0;
					Debug.LogError(swipeDir.ToString());
					break;
				default:
					break;
			}
		}

		if (continousInput && x == 0 && y == 0)
		{
			x = lastXDir;
			y = lastYDir;
		}

		moveX = x;
		moveY = y;
	}
}
