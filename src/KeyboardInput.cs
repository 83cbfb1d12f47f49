/*
 * Reads two raw input axes and turns each into -1, 0 or 1, ignoring magnitudes up to 0.5; the down
 * flags come from GetButtonDown on the same names.
 */
using UnityEngine;

public class KeyboardInput : AbstractInput
{
	[SerializeField] string inputXStr = "Horizontal";
	[SerializeField] string inputYStr = "Vertical";

	private void Awake()
	{
	}

	void Update()
	{
		float x = Input.GetAxisRaw(inputXStr);
		float y = Input.GetAxisRaw(inputYStr);

		moveX = 0;
		moveY = 0;

		if (Mathf.Abs(x) > 0.5f)
		{
			moveX = Mathf.Sign(x);
		}

		if (Mathf.Abs(y) > 0.5f)
		{
			moveY = Mathf.Sign(y);
		}

		moveXDown = Input.GetButtonDown(inputXStr);
		moveYDown = Input.GetButtonDown(inputYStr);
	}
}
