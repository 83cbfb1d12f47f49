using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fields are set in the Inspector; this class defines no behaviour beyond holding them.
/// </summary>
public class Clock : MonoBehaviour {
	[SerializeField] Text timerText;
	[SerializeField] RectTransform secondArm;
	[SerializeField] RectTransform minuteArm;
	[SerializeField] Animator anim;
	int secBump;
	public float timeMultiplier = 1;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
