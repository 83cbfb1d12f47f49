/*
 * Drives a level-select screen where planets sit on a ring around the camera and the player turns
 * the camera with touch drags to pick one. The static `selectionState` steers everything: `Update`
 * runs drag handling and picks the planet nearest screen centre only in `SelectLevel`, while the
 * button handlers and `BackButtonPressed` move between states. Those moves run coroutines that
 * fade `CanvasGroup` panels and turn the camera. `transitionCoroutine` acts as a lock so only one
 * inspect/select transition runs at a time. Server highscores reach the screen through the
 * `HighscoreManager` event, which calls `HighscoresFill` for the selected planet.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using static SkinManager;

public class PlanetGroup : MonoBehaviour {

	[Header("Planet Setup")]
	[SerializeField]
	private Transform positionPlacer;
	[SerializeField]
	private NewLevelButton[] planets;
	private int planetCount;
	[SerializeField]
	private float distance;
	[SerializeField]
	private float degrees;

	[Header("Other")]
	[SerializeField]
	private Camera cam;
	private Vector2 touchLastPos;
	private Vector2 touchDelta;
	private Vector2 touchStartPos;

	public static PlanetGroup instance = null;

	/// <summary>
	/// One timestamped horizontal touch sample, stored by `TouchPosAdd` in `touchPosList`.
	/// </summary>
	public class TouchNode {
		public float time;
		public float value;

		public TouchNode(float value, float time) {
			this.time = time;
			this.value = value;
		}
	}

	private GameInfo_SO gameInfo;
	public Action<Level.Levelindex> OnLevelUnlocked;

	void Awake() {
		instance = this;

		// Loaded in `Awake` so the asset is ready before any `Start` runs.
		gameInfo = Resources.Load<GameInfo_SO>("GameInfo_SO");
	}

	// Use this for initialization
	void Start () {
		HighscoreManager.Refresh();

		// setup circle
		positionPlacer.transform.position = Vector3.forward * distance;
		// Spreads the planets evenly around the ring: with 4 planets `degrees` becomes 90, so they
		// land at 0, 90, 180 and 270 degrees of yaw.
		planetCount = planets.Length;
		degrees = 360f / planetCount;

		// Each pass turns this object and copies `positionPlacer`'s world position. The planets
		// spread around a circle of radius `distance` only if the placer turns with this object.
		// Each planet faces away from the camera, which is the direction `Update` and
		// `CheckForClickOnLevel` compare with the camera's forward.
		for (int i = 0; i < planetCount; i++) {
			transform.rotation = Quaternion.Euler(Vector3.up * degrees * i);
			planets[i].transform.position = positionPlacer.transform.position;
			planets[i].transform.forward = planets[i].transform.position - cam.transform.position;
		}
		
		// setup camera
		cam.transform.rotation = Quaternion.Euler(0, levelSelected * degrees, 0);

		// `selectionState` is also static, so `StartState` snaps the screen back to the state it
		// had when the scene was left, with no transition.
		StartState(selectionState);
		LoginLogoutButtonShow();

		Auth.instance.responseText -= AuthResponse;       // Prevent add multiple times.
		Auth.instance.responseText += AuthResponse;

		HighscoreManager.instance.OnReturnFromServer -= HighscoreResponse;
		HighscoreManager.instance.OnReturnFromServer += HighscoreResponse;

		// Display equip popup on return from boss fight as a reward for defeating it.
		if (cameFromBossFight) {
			// Cleared before the popup is shown, so one boss win gives one popup.
			cameFromBossFight = false;

			EquipPanel panel;
			EquipPanel.ShowEquipPopup(Skin.Sunglasses, out panel);
			panel.OnEquipButtonClicked += this.OnEquipPanelButtonClicked;
		}
	}

	void OnEquipPanelButtonClicked(EquipPanel panel, bool clickedEquipped) {
		// A one-shot handler: it unsubscribes first so a reused panel does not call it twice.
		panel.OnEquipButtonClicked -= this.OnEquipPanelButtonClicked;
		
		// Set Sunglasses equipped state according to button clicked.
		PlayerPrefs.SetInt("Equipped Sunglasses", clickedEquipped ? 1 : 0);
		
		panel.gameObject.SetActive(false);

		// End of campaign for players who've just completed the campaign for the first time.
		// Mark PlayerPref as -1 here to ensure that ShowCampaignEndPopup() runs only once on the first time.
		if (PlayerPrefs.GetInt("Complete First Time") == 1) {
			PlayerPrefs.SetInt("Complete First Time", -1);
			ShowCampaignEndPopup();
		}
	}

	void ShowCampaignEndPopup() {
		endCampaignPopupPanel.SetActive(true);
	}

	/// <summary>
	/// `choice` must exactly match one of the three strings. Any other string leaves both panels as
	/// they are.
	/// </summary>
	public void CampaignEndButtonClicked(string choice) {
		if (choice == "No") {
			endCampaignPopupPanel.SetActive(false);
		} else if (choice == "Of course") {
			endCampaignPopupPanel.SetActive(false);
		} else if (choice == "But how") {
			endCampaignPopupPanel.SetActive(false);
			butHowPanel.SetActive(true);
		}
	}

	public void ButHowPanelButtonClicked() {
		butHowPanel.SetActive(false);
	}

	private void AuthResponse(string response){
		// Only this exact response string refreshes the login/logout buttons and backs out of the
		// login screen. Every response still forces a highscore reload.
		if (response == "Login Success!") {
			LoginLogoutButtonShow ();
			BackButtonPressed ();
		}
		HighscoreManager.ForceRefresh ();
	}

	// Unsubscribes so the long-lived manager does not fill the table of a destroyed level select.
	void OnDestroy() {
		HighscoreManager.instance.OnReturnFromServer -= HighscoreResponse;
	}

	private void HighscoreResponse() {
		// Wraps the static index back into range before it is used as an array index. For example,
		// 7 with 5 planets gives 2.
		levelSelected %= planetCount;
		HighscoresFill(planets[levelSelected].levelId);
	}

	public enum SelectionState { MainMenu, SelectLevel, InspectLevel, StartLevel, UnlockNewLevel, LoginScreen, Settings }

	/// <summary>
	/// Unless `runAnyway` is set, asking for the current state does nothing. Each case starts
	/// parallel fade coroutines rather than setting alphas at once. A duration of 0 still finishes
	/// in one frame: `timer / 0` is infinite and `Mathf.Lerp` clamps it to the target. `StartLevel`
	/// and `UnlockNewLevel` change the state but start no visuals here.
	/// </summary>
	public void SetState(SelectionState state, bool runAnyway = false) {
		if (!runAnyway && state == selectionState) return;
		selectionState = state;
		switch(state) {
			case SelectionState.MainMenu:
				StartCoroutine(MainMenuRoutine());
				StartCoroutine(LoginPanelVisibilityRoutine(0, 0.25f));
				StartCoroutine(SettingsVisibilityRoutine(0, 0.25f));
				break;
			case SelectionState.SelectLevel:
				StartCoroutine(BotPanelVisibilityRoutine(1, 0));
				StartCoroutine(InspectionVisibilityRoutine(0f, 0f));
				StartCoroutine(LoginPanelVisibilityRoutine(0, 0.25f));
				ToggleSelectAndPlayButton();
				break;
			case SelectionState.InspectLevel:
				StartCoroutine(LoginPanelVisibilityRoutine(0, 0.25f));
				StartCoroutine(BotPanelVisibilityRoutine(1, 0.25f));
				StartCoroutine(InspectionVisibilityRoutine(1f, 0.25f));
				ToggleSelectAndPlayButton(true);
				break;
			case SelectionState.StartLevel:
				break;
			case SelectionState.LoginScreen:
				StartCoroutine(LoginPanelVisibilityRoutine(1, 0.25f));
				StartCoroutine(BotPanelVisibilityRoutine(0, 0.25f));
				StartCoroutine(InspectionVisibilityRoutine(0, 0.25f));
				StartCoroutine(SettingsVisibilityRoutine(0, 0.25f));

				ToggleSelectAndPlayButton(false, true);
				break;
			case SelectionState.Settings:
				StartCoroutine(LoginPanelVisibilityRoutine(0, 0.25f));
				StartCoroutine(BotPanelVisibilityRoutine(1, 0.25f));
				StartCoroutine(TitlePanelVisibilityRoutine(0, 0.25f));
				StartCoroutine(InspectionVisibilityRoutine(0, 0.25f));
				StartCoroutine(MainMenuVisibilityRoutine(0, 0.25f));
				StartCoroutine(SettingsVisibilityRoutine(1, 0.25f));
				ToggleSelectAndPlayButton(false, true);
				break;
		}
	}

	/// <summary>
	/// Sets up a state with no transition animation, as used on scene start. `InspectLevel` and
	/// `StartLevel` are not restored as such but fall back to `SelectLevel`. `LoginScreen` and
	/// `Settings` fall to `default` and become `MainMenu`.
	/// </summary>
	void StartState(SelectionState state) {
		selectionState = state;
		switch (selectionState) {
			case SelectionState.MainMenu:
				// Keeps the current yaw and only tilts the camera to 90 degrees pitch, the
				// main-menu view that `LevelSelect2MainMenuRoutine` also aims for.
				Vector3 euler = cam.transform.rotation.eulerAngles;
				euler.x = 90;
				cam.transform.rotation = Quaternion.Euler(euler);

				StartCoroutine(BotPanelVisibilityRoutine(0, 0));
				StartCoroutine(InspectionVisibilityRoutine(0, 0));
				StartCoroutine(MainMenuVisibilityRoutine(1, 1));
				break;
			case SelectionState.SelectLevel:
				StartCoroutine(BotPanelVisibilityRoutine(1, 0));
				StartCoroutine(InspectionVisibilityRoutine(0f, 0f));
				ToggleSelectAndPlayButton();
                break;
			case SelectionState.InspectLevel:
				StartState(SelectionState.SelectLevel);
				break;
			case SelectionState.StartLevel:
				StartState(SelectionState.SelectLevel);
				break;
			case SelectionState.UnlockNewLevel:
				StartCoroutine(BotPanelVisibilityRoutine(0, 0));
				StartCoroutine(InspectionVisibilityRoutine(0f, 0f));

				UnlockNewLevel();
				break;
			default:
				StartState(SelectionState.MainMenu);
				break;
		}
	}
	
	void RotCam(float amount) {
		// Multiplying on the right turns the camera about its own up axis, adding yaw on top of
		// its current rotation.
		cam.transform.rotation *= Quaternion.Euler(0, amount, 0);
	}

	/// <summary>
	/// Keeps a rolling window of the last 10 horizontal touch positions with their times. Once it
	/// is full, the oldest sample is dropped before each add.
	/// </summary>
	private void TouchPosAdd(Vector2 pos) {
		if (touchPosList.Count < 10) {
			touchPosList.Add(new TouchNode(pos.x, Time.time));
		} else {
			touchPosList.RemoveAt(0);
			touchPosList.Add(new TouchNode(pos.x, Time.time));
		}
	}

	void OnPlanetUnlocked(NewLevelButton planet, Level.Levelindex levelIndex) {
		// One-shot relay: it detaches from the planet, then passes the unlocked level index on to
		// this object's listeners, if there are any.
		planet.OnLevelUnlocked -=  OnPlanetUnlocked;
		if(OnLevelUnlocked != null)
			OnLevelUnlocked(levelIndex);
	}

	void UnlockNewLevel() {
		topPanelGroup.alpha = 1;

		// `levelsUnlocked` is used as a count, so the newest planet is at index count-1. For
		// example, 3 unlocked plays the sequence on `planets[2]`. A count larger than the ring
		// skips the sequence and goes straight to level selection.
		if (LevelList.levelsUnlocked-1 <= (planets.Length-1)) {
			NewLevelButton planet = planets[LevelList.levelsUnlocked-1];
			if (planet != null) {
				planet.OnLevelUnlocked += OnPlanetUnlocked;
				planet.PlayUnlockSequence();
			} else {
				Debug.LogError("ERROR");
			}
		} else {
			StartState(SelectionState.SelectLevel);
		}
	}

	/// <summary>
	/// `hideBoth` overrides `showStart`. Otherwise exactly one of the two buttons is active.
	/// </summary>
	void ToggleSelectAndPlayButton(bool showStart = false, bool hideBoth = false){
		if (hideBoth) {
			startButton.gameObject.SetActive (false);
			selectButton.gameObject.SetActive (false);
			return;
		}

		if (showStart) {
			startButton.gameObject.SetActive (true);
			selectButton.gameObject.SetActive (false);
		} else {
			startButton.gameObject.SetActive (false);
			selectButton.gameObject.SetActive (true);
		}
	}

	public void SelectButtonPressed() {
		// A non-null `transitionCoroutine` means an inspect or back transition is still running,
		// so the press is ignored. The routine clears the field when it ends.
		if (transitionCoroutine == null) {
			NewLevelButton target = planets[levelSelected];
			target.Clicked();
			HighscoresFill(target.levelId);
			transitionCoroutine = StartCoroutine(LevelInspectorRoutine(target));
		}
	}

	private void CheckForClickOnLevel(Vector3 pos) {
		// Counts as a tap only if the finger ended less than 50 screen pixels from where it began,
		// so drags that rotate the ring do not select a planet.
		if (Vector3.Distance(touchStartPos, pos) < 50) {
			Ray ray = cam.ScreenPointToRay(pos);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit)) {
				float dot = Vector3.Dot(hit.transform.forward, cam.transform.forward);

				// A dot product above 0.95 means the hit planet faces within about 18 degrees of
				// the camera's forward. Only the planet in front can be tapped, not the ones seen
				// at the sides of the ring.
				if (dot > 0.95f) {
					NewLevelButton target = hit.transform.GetComponent<NewLevelButton>();
					if (target != null && transitionCoroutine == null) {
						target.Clicked();
						HighscoresFill(target.levelId);
						transitionCoroutine = StartCoroutine(LevelInspectorRoutine(target));
					}
				}
			}
		}
	}

	void LevelSelection() {
		// Only the first touch is read. A move sets the turn speed from the finger delta. Holding
		// still brakes it quickly, with lerp factor 20, and lifting the finger lets it coast, with
		// factor 3. At 60 fps each coasting frame keeps about 95% of the speed, and each held
		// frame keeps about 67%.
		if (Input.touchCount > 0) {
			Touch touch = Input.touches[0];
			switch (touch.phase) {
				case TouchPhase.Began:
					touchStartPos = touch.position;
					break;
				case TouchPhase.Moved:
					touchDelta = touch.deltaPosition * Time.deltaTime * 4f;
					break;
				case TouchPhase.Stationary:
					touchDelta.x = Mathf.Lerp(touchDelta.x, 0, Time.deltaTime * 20f);
					break;
				case TouchPhase.Ended:
					CheckForClickOnLevel(touch.position);
					break;
			}
		} else {
			touchDelta.x = Mathf.Lerp(touchDelta.x, 0, Time.deltaTime * 3f);
		}
		// The sign is negated so the ring follows the finger's horizontal direction.
		RotCam(-touchDelta.x);
	}

	/// <summary>
	/// Sets `selectionState` directly rather than through `SetState`, so none of `SetState`'s panel
	/// fades run. Over 500 ms the camera turns to the planet's rotation with -20 degrees of yaw,
	/// which `LevelSelectRoutine` later undoes with +20. On the last frame `lerper` can pass 1, and
	/// the `Lerp` calls clamp it.
	/// </summary>
	IEnumerator LevelInspectorRoutine(NewLevelButton target) {
		ToggleSelectAndPlayButton(true);

		selectionState = SelectionState.InspectLevel;
		titleText.text = LevelList.level[target.levelId].displayName;
		ShowOnePlanet(target);
		Quaternion camStartRot = cam.transform.rotation;
		Quaternion camEndRot = target.transform.rotation * Quaternion.Euler(0, -20, 0);
		Vector3 startPos = titleBox.position;
		Vector2 startWidth = titleBox.sizeDelta;
		Vector3 endPos = smallTitleBox.position;
		Vector2 endWidth = smallTitleBox.sizeDelta;

		int totalDuration = 500;

		float timer = 0;
		while (timer < totalDuration / 1000f) {
			timer += Time.deltaTime;
			float lerper = timer / (totalDuration / 1000f);
			cam.transform.rotation = Quaternion.Lerp(camStartRot, camEndRot, lerper);
			titleBox.position = Vector3.Lerp(startPos, endPos, lerper);
			titleBox.sizeDelta = Vector2.Lerp(startWidth, endWidth, lerper);
			levelInspectionPanel.alpha = Mathf.Lerp(levelInspectionPanel.alpha, 1, lerper);
			yield return null;
		}

		// The panel takes input only once the animation has finished.
		levelInspectionPanel.interactable = true;
		levelInspectionPanel.blocksRaycasts = true;

		// Releases the lock that `SelectButtonPressed` and `CheckForClickOnLevel` check.
		transitionCoroutine = null;
	}

	/// <summary>
	/// Reverses `LevelInspectorRoutine`: it shows every planet, adds the 20 degrees of yaw back,
	/// grows the title to the large box and fades the inspection panel. The do/while runs at least
	/// one frame even with a zero duration. The state returns to `SelectLevel` only at the end, so
	/// dragging stays off during the animation.
	/// </summary>
	IEnumerator LevelSelectRoutine(float duration = 0.25f) {
		ToggleSelectAndPlayButton();
		ShowAllPlanets();
		Quaternion camStartRot = cam.transform.rotation;
		Quaternion camEndRot = camStartRot * Quaternion.Euler(0, 20, 0);
		Vector3 startPos = titleBox.position;
		Vector2 startWidth = titleBox.sizeDelta;
		Vector3 endPos = largeTitleBox.position;
		Vector2 endWidth = largeTitleBox.sizeDelta;

		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			cam.transform.rotation = Quaternion.Lerp(camStartRot, camEndRot, lerper);
			titleBox.position = Vector3.Lerp(startPos, endPos, lerper);
			titleBox.sizeDelta = Vector2.Lerp(startWidth, endWidth, lerper);
			levelInspectionPanel.alpha = Mathf.Lerp(levelInspectionPanel.alpha, 0, lerper);
			yield return null;
		} while (timer < duration);
		
		levelInspectionPanel.interactable = false;
		levelInspectionPanel.blocksRaycasts = false;

		transitionCoroutine = null;
		selectionState = SelectionState.SelectLevel;
	}

	/// <summary>
	/// Tilts the camera to 90 degrees pitch over 0.5 s while the bottom panels fade out and the
	/// main menu fades in.
	/// </summary>
	IEnumerator MainMenuRoutine()
	{
		Quaternion camStartRot = cam.transform.rotation;
		Vector3 temp = camStartRot.eulerAngles;
		temp.x = 90;
		Quaternion camEndRot = Quaternion.Euler(temp);
		StartCoroutine(BotPanelVisibilityRoutine(0, 0.25f));
		StartCoroutine(MainMenuVisibilityRoutine(1, 0.25f));

		float timer = 0;
		while (timer < 0.5f) {
			timer += Time.deltaTime;
			float lerper = timer / 0.5f;
			cam.transform.rotation = Quaternion.Lerp(camStartRot, camEndRot, lerper);
			yield return null;
		}
	}

	/// <summary>
	/// Runs the same pan as `LevelSelectRoutine` but never changes state, then widens the field of
	/// view toward 179 degrees.
	/// </summary>
	IEnumerator StartLevelRoutine(float duration = 0.25f) {
		ShowAllPlanets();
		Quaternion camStartRot = cam.transform.rotation;
		Quaternion camEndRot = camStartRot * Quaternion.Euler(0, 20, 0);
		Vector3 startPos = titleBox.position;
		Vector2 startWidth = titleBox.sizeDelta;
		Vector3 endPos = largeTitleBox.position;
		Vector2 endWidth = largeTitleBox.sizeDelta;

		// Camera pan animation lasting duration sec down here
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			cam.transform.rotation = Quaternion.Lerp(camStartRot, camEndRot, lerper);
			titleBox.position = Vector3.Lerp(startPos, endPos, lerper);
			titleBox.sizeDelta = Vector2.Lerp(startWidth, endWidth, lerper);
			levelInspectionPanel.alpha = Mathf.Lerp(levelInspectionPanel.alpha, 0, lerper);
			yield return null;
		} while (timer < duration);

		// Second stage zoom-in animation lasting 2 * duration sec down here
		timer = 0;
		float camStartFieldOfView = cam.fieldOfView;
		do {
			timer += Time.deltaTime;
			// Diretly changing fieldOfView value would result in most of the animation to be invisible. 
			// Here smoothstart formula (time * time) is used to offspeed it and make it more apparent.
			float lerper = (timer * timer) / (duration * 0.2f);
			cam.fieldOfView = Mathf.Lerp(camStartFieldOfView, 179f, lerper);
			yield return null;
		} while (timer < duration * 2);
	}

	/// <summary>
	/// Every visibility routine follows this pattern: it records the start alpha, lerps to the
	/// target over `duration`, then lets the group take input only if the target is above zero.
	/// </summary>
	IEnumerator MainMenuVisibilityRoutine(float targetAlpha, float duration = 0.25f) {
		float startAlpha = mainMenuPanelGroup.alpha;
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			mainMenuPanelGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, lerper);
			yield return null;
		} while (timer < duration);
		if (targetAlpha <= 0) {
			mainMenuPanelGroup.interactable = false;
			mainMenuPanelGroup.blocksRaycasts = false;
		} else {
			mainMenuPanelGroup.interactable = true;
			mainMenuPanelGroup.blocksRaycasts = true;
		}
	}

	/// <summary>
	/// Fades the top and bottom groups together to the same target alpha.
	/// </summary>
	IEnumerator BotPanelVisibilityRoutine(float targetAlpha, float duration = 0.25f) {
		float topStartAlpha = topPanelGroup.alpha;
		float botStartAlpha = botPanelGroup.alpha;
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			topPanelGroup.alpha = Mathf.Lerp(topStartAlpha, targetAlpha, lerper);
			botPanelGroup.alpha = Mathf.Lerp(botStartAlpha, targetAlpha, lerper);
			yield return null;
		} while (timer < duration);
		if (targetAlpha <= 0) {
			topPanelGroup.interactable = false;
			topPanelGroup.blocksRaycasts = false;
			botPanelGroup.interactable = false;
			botPanelGroup.blocksRaycasts = false;
		} else {
			topPanelGroup.interactable = true;
			topPanelGroup.blocksRaycasts = true;
			botPanelGroup.interactable = true;
			botPanelGroup.blocksRaycasts = true;
		}
	}

	/// <summary>
	/// Drives only `topPanelGroup`, leaving the bottom panel as it is.
	/// </summary>
	IEnumerator TitlePanelVisibilityRoutine(float targetAlpha, float duration = 0.25f) {
		float topStartAlpha = topPanelGroup.alpha;
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			topPanelGroup.alpha = Mathf.Lerp(topStartAlpha, targetAlpha, lerper);
			yield return null;
		} while (timer < duration);
		if (targetAlpha <= 0) {
			topPanelGroup.interactable = false;
			topPanelGroup.blocksRaycasts = false;
		} else {
			topPanelGroup.interactable = true;
			topPanelGroup.blocksRaycasts = true;
		}
	}

	IEnumerator InspectionVisibilityRoutine(float targetAlpha, float duration = 0.25f) {
		float inspectStartAlpha = levelInspectionPanel.alpha;
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			levelInspectionPanel.alpha = Mathf.Lerp(inspectStartAlpha, targetAlpha, lerper);
			yield return null;
		} while (timer < duration);
		if (targetAlpha <= 0) {
			levelInspectionPanel.interactable = false;
			levelInspectionPanel.blocksRaycasts = false;
		} else {
			levelInspectionPanel.interactable = true;
			levelInspectionPanel.blocksRaycasts = true;
		}
	}

	IEnumerator LoginPanelVisibilityRoutine(float targetAlpha, float duration = 0.25f) {
		float loginPanelAlpha = loginPanel.alpha;
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			loginPanel.alpha = Mathf.Lerp(loginPanelAlpha, targetAlpha, lerper);
			yield return null;
		} while (timer < duration);
		if (targetAlpha <= 0) {
			loginPanel.interactable = false;
			loginPanel.blocksRaycasts = false;
		} else {
			loginPanel.interactable = true;
			loginPanel.blocksRaycasts = true;
		}
	}

	IEnumerator SettingsVisibilityRoutine(float targetAlpha, float duration = 0.25f) {
		float settingsAlpha = settingsPanel.alpha;
		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			settingsPanel.alpha = Mathf.Lerp(settingsAlpha, targetAlpha, lerper);
			yield return null;
		} while (timer < duration);
		if (targetAlpha <= 0) {
			settingsPanel.interactable = false;
			settingsPanel.blocksRaycasts = false;
		} else {
			settingsPanel.interactable = true;
			settingsPanel.blocksRaycasts = true;
		}
	}

	/// <summary>
	/// Swings the camera from the main-menu tilt to level height, facing `levelSelected`, then
	/// enters `SelectLevel` through `SetState` once the swing ends. Dragging and the planet picking
	/// in `Update` therefore start only after the camera arrives.
	/// </summary>
	IEnumerator MainMenu2LevelSelectRoutine(float duration = 0.25f) {
		StartCoroutine(BotPanelVisibilityRoutine(1, duration));
		StartCoroutine(MainMenuVisibilityRoutine(0, 0.25f));
		Quaternion startCam = cam.transform.rotation;
		Quaternion endCam = Quaternion.Euler(0, levelSelected * degrees, 0);

		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			cam.transform.rotation = Quaternion.Lerp(startCam, endCam, lerper);
			yield return null;
		} while (timer < duration);

		SetState(SelectionState.SelectLevel);
	}
	
	IEnumerator LevelSelect2MainMenuRoutine(float duration = 0.25f) {
		StartCoroutine(BotPanelVisibilityRoutine(0, duration));
		StartCoroutine(MainMenuVisibilityRoutine(1, 0.25f));
		Quaternion startCam = cam.transform.rotation;
		// Keeps the selected planet's yaw but uses 90 degrees pitch, the main-menu tilt.
		Quaternion endCam = Quaternion.Euler(90, levelSelected * degrees, 0);

		float timer = 0;
		do {
			timer += Time.deltaTime;
			float lerper = timer / duration;
			cam.transform.rotation = Quaternion.Lerp(startCam, endCam, lerper);
			yield return null;
		} while (timer < duration);
	}

	/// <summary>
	/// Hides every planet first, then shows the target again. This relies on the target being one
	/// of `planets`.
	/// </summary>
	void ShowOnePlanet(NewLevelButton target) {
		for (int i = 0; i < planetCount; i++) {
			planets[i].Hide();
		}
		target.Show();
	}

	void ShowAllPlanets() {
		for (int i = 0; i < planetCount; i++) {
			planets[i].Show();
		}
	}

	/// <summary>
	/// Needs at least 10 `HighscoreButton` children under `highscorePanel`. With a positive rank,
	/// the player's own score goes into slot rank-1, or into slot 9 if the rank is lower. For
	/// example, rank 3 with 10 scores puts `myscore` in slot 2. With 4 scores and rank 7 it lands
	/// in slot 4, the first empty one, and slots 5 to 9 are cleared. A rank of 0 or less is never
	/// inserted.
	/// </summary>
	void HighscoresFill(int levelId) { //Runs whenever scores are downloaded from the server (onClick or when selecting/inspecting a new level)
		if (highscorePanel == null) return;

		Level.LevelInfo levelInfo;

		if (LevelList.level.TryGetValue(levelId, out levelInfo)) {
			bool inserted = levelInfo.myscore != null;

			int myRank = 0;
			if (inserted) {
				myRank = levelInfo.myscore.rank;
				if (myRank <= 0) inserted = false;
			}

			HighscoreButton[] highscores = highscorePanel.GetComponentsInChildren<HighscoreButton>();

			int num = levelInfo.highscores.Count;
			for (int i = 0; i < 10; i++) {
				if (i < num) {
					if(inserted) {
						if ((i + 1) == myRank || (i == 9)) { // if i is the badscore
							highscores [i].MyScore(true);
							highscores [i].entry = levelInfo.myscore;
							highscores [i].SetText();

							inserted = false;
						}
						else {
							highscores[i].entry = levelInfo.highscores[i];
							highscores[i].SetText();
							highscores[i].MyScore(false);
						}
					}
					else {
						highscores [i].entry = levelInfo.highscores [i];
						highscores [i].SetText();
						highscores [i].MyScore (false);
					}
				} else {
					if (inserted) {
						highscores [i].entry = levelInfo.myscore;
						highscores [i].SetText ();
						highscores [i].MyScore (true);
						inserted = false;
					}
					else {
						highscores [i].entry = null;
						highscores [i].SetText ();
						highscores [i].MyScore (false);
					}
				}
			}

			// The local row is read from PlayerPrefs keys made from the level id, such as
			// "score103". Keys that are missing read as 0.
			localEntry.entry = new Highscores.Entry();
			localEntry.entry.username = "Local highscore";
			localEntry.entry.score = PlayerPrefs.GetInt("score" + levelId);
			localEntry.entry.steps = PlayerPrefs.GetInt("step" + levelId);
			localEntry.entry.timer = PlayerPrefs.GetFloat("time" + levelId);
			localEntry.SetText();
		}
	}
	
	public void StartLevelSelection() {
		StartCoroutine(MainMenu2LevelSelectRoutine(0.25f));
	}
	
	/// <summary>
	/// Back navigation follows the state: inspect goes to select, select goes to main menu,
	/// settings goes to main menu, and the login screen returns to the state saved in
	/// `previousState`, with `Settings` as the fallback. While a transition is running, the press
	/// only hides the highscore info.
	/// </summary>
	public void BackButtonPressed() {
		HighscoreInfo.instance.Hide ();

		if (transitionCoroutine == null) {
			if (selectionState == SelectionState.InspectLevel) {
				transitionCoroutine = StartCoroutine(LevelSelectRoutine(0.25f));
			} else if (selectionState == SelectionState.SelectLevel) {
				SetState(SelectionState.MainMenu);
				StartCoroutine (LevelSelect2MainMenuRoutine (0.25f));
			} else if (selectionState == SelectionState.LoginScreen) {
				if (previousState == SelectionState.SelectLevel) {
					SetState(SelectionState.SelectLevel);
				} else if (previousState == SelectionState.InspectLevel) {
					SetState(SelectionState.InspectLevel);
				}
				else {
					SetState(SelectionState.Settings);
				}

			} else if (selectionState == SelectionState.Settings) {
				SetState(SelectionState.MainMenu);
			}
		}
	}

	public void StartLevel() {
		planets[levelSelected].StartLevel();
	}

	public void HideAll() {
		levelInspectionPanel.interactable = false;
		levelInspectionPanel.blocksRaycasts = false;
		StartCoroutine(InspectionVisibilityRoutine(0f, 0.25f));
		StartCoroutine(TitlePanelVisibilityRoutine(0, 0.25f));
		StartCoroutine(BotPanelVisibilityRoutine(0, 0.25f));
		// A duration of 1 makes the final pan last 1 s and the zoom 2 s.
		StartCoroutine(StartLevelRoutine(1));
		
	}

	public void LoginButtonPressed() {
		// Saved before switching, so `BackButtonPressed` can return from the login screen to where
		// the player came from.
		previousState = selectionState;
		SetState(SelectionState.LoginScreen);
	}

	public void LoginLogoutButtonShow() {
		if (Auth.online) {
			loginButton.gameObject.SetActive (false);
			logoutButton.gameObject.SetActive (true);
		} else {
			loginButton.gameObject.SetActive (true);
			logoutButton.gameObject.SetActive (false);
		}
	}

	public void SettingsButtonPressed() {
		SetState(SelectionState.Settings);
	}

	// Update is called once per frame
	void Update () {
		// Called every frame in every state, before the state check.
		HighscoreManager.Refresh();

		if (selectionState == SelectionState.SelectLevel) {
			LevelSelection ();

			// Picks the planet that faces most nearly along the camera's forward. Because `maxDot`
			// starts at 0, index 0 is chosen if no planet faces forward at all.
			int maxIndex = 0;
			float maxDot = 0;
			for (int i = 0; i < planetCount; i++) {
				float dot = Vector3.Dot (cam.transform.forward, planets [i].transform.forward);
				if (dot > maxDot) {
					maxDot = dot;
					maxIndex = i;
				}
			}

			Level.LevelInfo levelInfo;
			levelInfo = LevelList.level [planets [maxIndex].levelId];
			if(levelInfo.unlocked) {
				// The displayed number is the level id minus 100, so id 103 shows as "3. "
				// followed by the name. Locked levels show only "?".
				titleText.text = (levelInfo.id - 100).ToString() + ". " + levelInfo.displayName;
			} else {
				titleText.text = "?";
			}

			// Updated every frame while in `SelectLevel`, so `SelectButtonPressed`, `StartLevel`
			// and later scene loads use the planet currently centred.
			levelSelected = maxIndex;
		} else {
			// init variables
			moveX = 0;
			snapping = true;
			release = false;
			click = false;
			holding = false;
		}
	}

	/// <summary>
	/// Static fields, so their values outlive this object and are shared by any other
	/// `PlanetGroup`.
	/// </summary>
	private static SelectionState previousState;
	public static SelectionState selectionState;
	public Text titleText;

	[SerializeField]
	private RectTransform loginButton;
	[SerializeField]
	private RectTransform logoutButton;
	[SerializeField]
	private RectTransform titleBox;
	[SerializeField]
	private RectTransform highscorePanel;
	[SerializeField]
	private RectTransform largeTitleBox;
	[SerializeField]
	private RectTransform smallTitleBox;
	[SerializeField]
	private RectTransform selectButton, startButton;
	[SerializeField]
	private CanvasGroup topPanelGroup;
	[SerializeField]
	private CanvasGroup botPanelGroup, mainMenuPanelGroup;
	[SerializeField]
	private CanvasGroup levelInspectionPanel;
	[SerializeField]
	private CanvasGroup loginPanel;
	[SerializeField]
	private CanvasGroup settingsPanel;
	[SerializeField]
	private HighscoreButton localEntry;
	[SerializeField]
	private GameObject endCampaignPopupPanel, butHowPanel;
	[SerializeField]
	private GameObject equipPanel;

	private List<TouchNode> touchPosList = new List<TouchNode>();
	/// <summary>
	/// The running inspect or back transition, or null when none is running. It serves as the lock
	/// that stops the transitions from overlapping.
	/// </summary>
	private Coroutine transitionCoroutine;

	[SerializeField]
	private bool holding = false;
	[SerializeField]
	private bool snapping = false;
	[SerializeField]
	private bool release = false;
	private Quaternion snapRot;
	private float snapForce = 0;
	[SerializeField]
	private float moveX = 0f;
	private bool click;

	/// <summary>
	/// While true, the next `Start` shows the sunglasses equip popup and clears the flag.
	/// </summary>
	public static bool cameFromBossFight;
	/// <summary>
	/// Index into `planets` of the centred planet, kept between scene loads and wrapped by
	/// `HighscoreResponse`.
	/// </summary>
	public static int levelSelected;
}
