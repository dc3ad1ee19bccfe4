/*
 * Runs a swipe-to-charge game screen. Each frame, Update sends input to whichever of the battery,
 * exit, rate or share screens is active. On the battery screen, touches on one or two bars fill a
 * per-bar energy buffer, and that buffer drains into the battery and into the produced-energy
 * total. The is*Screen flags and the SetActive calls on the four screen objects are kept in step
 * by hand, so any change of screen must set both. Start must run first: it reads the real battery
 * level, signs in to Google Play Games, loads an interstitial ad and asks ServerController whether
 * the second bar is unlocked.
 */
using GoogleMobileAds.Api;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class MainController : MonoBehaviour {
	public GameObject batteryScreen;
	public GameObject exitScreen;
	public GameObject rateScreen;
	public GameObject facebookScreen;
	public GameObject[] powerFields;
	public Material materialPowerFieldGreen;
	public Material materialPowerFieldYellow;
	public Material materialPowerFieldRed;
	public AudioSource audioSource;
	public AudioClip chargingStartClip;
	public AudioClip chargingStopClip;

	private TextMesh batteryLevelValueTextMesh;
	private TextMesh producedEnergyValueTextMesh;
	private Material swipeBarMaterial1;
	private Material swipeBarPlusMaterial1;
	private Material swipeBarMinusMaterial1;
	private Material swipeBarMaterial2;
	private Material swipeBarPlusMaterial2;
	private Material swipeBarMinusMaterial2;

	/// <summary>
	/// Battery state in two units: batteryEnergy runs from 0 to batteryFullSize, and batteryLevel
	/// is the same amount as a percentage, so 1200 energy is 50%. producedEnergy is the total
	/// drained into the battery during this run.
	/// </summary>
	private float batteryLevel;
	private float batteryEnergy;
	private float producedEnergy;
	/// <summary>
	/// Per-bar buffers filled by swiping and capped at powerLastSecondsMax. UpdateBatteryScreen
	/// drains each one at powerMinusPerSecond, and a bar counts as charging while its buffer is
	/// above zero.
	/// </summary>
	private float producedEnergyLastSeconds1;
	private float producedEnergyLastSeconds2;

	/// <summary>
	/// Blink period of the topmost energy field while charging. powerFieldCurrentTime counts down
	/// from it, powerFieldDisplay is that field's current on/off state, and lastEnergyField is the
	/// index from GetCurrentEnergyField.
	/// </summary>
	private static float powerFieldDisplayTime = 0.7f;
	private float powerFieldCurrentTime = powerFieldDisplayTime;
	private bool powerFieldDisplay;
	private int lastEnergyField;

	/// <summary>
	/// World-space x positions of the last two touch samples on each bar. Both being zero is the
	/// sentinel for no swipe in progress, which ContinueCharging relies on.
	/// </summary>
	private float startPointX1;
	private float endPointX1;
	private bool isCharging1;
	private float startPointX2;
	private float endPointX2;
	private bool isCharging2;

	/// <summary>
	/// At 0.06 per second a full 0.24 buffer drains in 4 seconds. Swipe distance becomes buffer at
	/// 0.02 per world unit per second of frame time.
	/// </summary>
	private static float powerMinusPerSecond = 0.06f;
	private static float powerPlusPerSecond = 0.02f;
	private static float powerLastSecondsMax = 0.24f;
	private static float batteryFullSize = 2400.0f;

	/// <summary>
	/// commercialIntervalCounter adds up drained energy, and releasing a bar shows an ad once it
	/// reaches commercialInterval.
	/// </summary>
	private bool commercialActive = true;
	private static float commercialInterval = 1f;
	private float commercialIntervalCounter = 0f;

	private float lastSoundTimeOffset = 5f;
	private bool isExitScreen;
	private bool isRateScreen;
	private bool isFacebookScreen;
	private bool isExitCommercialShown;

	/// <summary>
	/// The rate prompt appears at most once per install, after producedEnergy reaches
	/// rateOnGoogleInterval, and PlayerPrefs remembers that it was shown.
	/// </summary>
	private bool showRateScreen = true;
	private static float rateOnGoogleInterval = 0.5f;

	/// <summary>
	/// fingerId of the touch that owns each bar, or -1 when no touch does.
	/// </summary>
	private int bar1TouchId = -1;
	private int bar2TouchId = -1;
	private bool isSecondBarEnabled;

	private string userId;

	private GoogleMobileAds.Api.InterstitialAd interstitial = null;
	private AdRequest request = null;

	private bool isGooglePlayActive;

	/// <summary>
	/// wasChargingStartedBefore limits the persisted chargingNumber to one increment per run of
	/// this component.
	/// </summary>
	private bool wasChargingStartedBefore;
	private int chargingNumber;

	public void Start() {
		// A random GUID is stored once and reused on later runs as the id sent to the server.
		if(!PlayerPrefs.HasKey("userid")) {
			Guid g = Guid.NewGuid();
			PlayerPrefs.SetString("userid", g.ToString());
		}
		userId = PlayerPrefs.GetString("userid");

		batteryLevelValueTextMesh = GameObject.Find("BatteryLevelValue").GetComponent<TextMesh>();
		producedEnergyValueTextMesh = GameObject.Find("ProducedEnergyValue").GetComponent<TextMesh>();
		swipeBarMaterial1 = GameObject.Find("Charger").GetComponent<Renderer>().material;
		swipeBarPlusMaterial1 = GameObject.Find("ChargerPlus").GetComponent<Renderer>().material;
		swipeBarMinusMaterial1 = GameObject.Find("ChargerMinus").GetComponent<Renderer>().material;
		swipeBarMaterial2 = GameObject.Find("Charger2").GetComponent<Renderer>().material;
		swipeBarPlusMaterial2 = GameObject.Find("ChargerPlus2").GetComponent<Renderer>().material;
		swipeBarMinusMaterial2 = GameObject.Find("ChargerMinus2").GetComponent<Renderer>().material;

		commercialActive = true;

		// Fallback level, kept when the native battery query throws.
		batteryLevel = 50f;

		try {
			String battery = AndroidBatteryPlugin.getBatteryLevel();
			batteryLevel = Convert.ToSingle(battery);
			// Random.value is in [0,1], so a level below 100 gains up to 0.5%; for example, 73
			// becomes a value from 73 to 73.5.
			if(batteryLevel < 100) {
				batteryLevel += UnityEngine.Random.value/2;
			}
		} catch (Exception ex) {
			Debug.Log("An error occured during execution of native method");
			Debug.LogError(ex);
		}

		PlayGamesPlatform.DebugLogEnabled = false;
		PlayGamesPlatform.Activate();
		// Sign-in completes asynchronously, and until the callback sets isGooglePlayActive the
		// achievement reports below are skipped.
		Social.localUser.Authenticate((bool success) => {
			isGooglePlayActive = success;
		});
		
		// Must follow the battery read so that energy matches the level.
		batteryEnergy = batteryFullSize * batteryLevel/100;
		lastEnergyField = GetCurrentEnergyField();

		// Lights the fields below the current one; the current field is left to blink during
		// charging.
		UpdateEnergyFields();

		ShowBatteryLevelText();
		ShowProducedEnergyText();

		if(commercialActive) {
			this.interstitial = new GoogleMobileAds.Api.InterstitialAd("YOUR_ADMOB_INTERSTITIAL_UNIT_ID");
			this.request = new AdRequest.Builder().Build();
			this.interstitial.AdClosed += this.OnAdClosed;
			this.interstitial.LoadAd(this.request);
		}

		// This server call waits for the response before Start continues.
		if(ServerController.IsFacebookShared(userId)) {
			isSecondBarEnabled = true;
			GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQCA", 100f);
		}

		if(PlayerPrefs.HasKey("rateScreenShown") && PlayerPrefs.GetString("rateScreenShown") == "yes") {
			showRateScreen = false;
		}
	}

	public void Update () {
		// Escape opens the exit screen from the battery screen and closes it again. It is ignored
		// while the rate or share screen is open.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if(isExitScreen) {
				batteryScreen.SetActive(true);
				exitScreen.SetActive(false);
				rateScreen.SetActive(false);
				facebookScreen.SetActive(false);
				isExitScreen = false;
				isRateScreen = false;
				isFacebookScreen = false;
				isExitCommercialShown = false;
			} else if(!isRateScreen && !isFacebookScreen) {
				batteryScreen.SetActive(false);
				exitScreen.SetActive(true);
				rateScreen.SetActive(false);
				facebookScreen.SetActive(false);
				isExitScreen = true;
				isRateScreen = false;
				isFacebookScreen = false;
			}
		}

		// Exactly one screen handler runs per frame, chosen in this priority order.
		if(isExitScreen) {
			UpdateExitScreen();
		} else if(isRateScreen) {
			UpdateRateScreen();
		} else if(isFacebookScreen) {
			UpdateFacebookScreen();
		} else {
			// With no touch the position stays zero, which is the same value the dialog handlers
			// test to skip a frame.
			Vector3 touchPos = Vector3.zero;
			if(Input.touchCount > 0) {
				touchPos = Input.touches[0].position;
			}
			// A tap on the achievements or leaderboard button while not signed in retries sign-in,
			// and the callback opens the view whatever the result.
			if(IsButtonHitted(touchPos,"GPGAchievements")) {
				if(isGooglePlayActive) {
					Social.ShowAchievementsUI();
				} else {
					Social.localUser.Authenticate((bool success) => {
						isGooglePlayActive = success;
						Social.ShowAchievementsUI();
					});
				}
			} else if(IsButtonHitted(touchPos,"GPGLeaderboards")) {
				if(isGooglePlayActive) {
					Social.ShowLeaderboardUI();
				} else {
					Social.localUser.Authenticate((bool success) => {
						isGooglePlayActive = success;
						Social.ShowLeaderboardUI();
					});
				}
			} else {
				UpdateBatteryScreen();
			}
		}
	}

	private void UpdateExitScreen() {
		// The ad is tried only on the first frame of each visit; isExitCommercialShown is cleared
		// when the screen is left.
		if(!isExitCommercialShown) {
			if(commercialActive) {
				ShowCommercial();
			}
			isExitCommercialShown = true;
		}

		Vector3 touchPos = Vector3.zero;
		if(Input.touchCount > 0) {
			touchPos = Input.touches[0].position;
		}
		if(touchPos != Vector3.zero) {
			if(IsButtonHitted(touchPos, "Yes")) {
				// This run's total is added to the stored lifetime total before quitting. The
				// score reported is that total in hundredths, so 3.456 becomes 346.
				float totalProducedEnergy = 0;
				if(PlayerPrefs.HasKey("totalProducedEnergy")) {
					totalProducedEnergy = PlayerPrefs.GetFloat("totalProducedEnergy");
				}
				totalProducedEnergy += producedEnergy;
				PlayerPrefs.SetFloat("totalProducedEnergy", totalProducedEnergy);

				long fullScore = Mathf.RoundToInt(totalProducedEnergy * 100);
				if(isGooglePlayActive) {
					Social.ReportScore(fullScore, "CgkI9MO4_pgPEAIQCg", (bool success) => {});
				}

				Application.Quit();
			} else if(IsButtonHitted(touchPos, "No")) {
				batteryScreen.SetActive(true);
				exitScreen.SetActive(false);
				rateScreen.SetActive(false);
				facebookScreen.SetActive(false);
				isExitScreen = false;
				isRateScreen = false;
				isFacebookScreen = false;
				isExitCommercialShown = false;
			}
		}
	}

	private void UpdateFacebookScreen() {
		Vector3 touchPos = Vector3.zero;
		if(Input.touchCount > 0) {
			touchPos = Input.touches[0].position;
		}
		if(touchPos != Vector3.zero) {
			// Sharing does not enable the second bar here; that happens when the bar is next
			// tapped and the server reports the share.
			if(IsButtonHitted(touchPos, "Yes")) {
				FacebookTools.ShareOnFacebook(userId);

				batteryScreen.SetActive(true);
				exitScreen.SetActive(false);
				facebookScreen.SetActive(false);
				rateScreen.SetActive(false);
				isExitScreen = false;
				isRateScreen = false;
				isFacebookScreen = false;
			} else if(IsButtonHitted(touchPos, "No")) {
				batteryScreen.SetActive(true);
				exitScreen.SetActive(false);
				rateScreen.SetActive(false);
				facebookScreen.SetActive(false);
				isExitScreen = false;
				isRateScreen = false;
				isFacebookScreen = false;
			}
		}
	}

	private void UpdateRateScreen() {
		Vector3 touchPos = Vector3.zero;
		if(Input.touchCount > 0) {
			touchPos = Input.touches[0].position;
		}
		if(touchPos != Vector3.zero) {
			if(IsButtonHitted(touchPos, "Yes")) {
				GooglePlayTools.RateOnGooglePlay();

				batteryScreen.SetActive(true);
				exitScreen.SetActive(false);
				rateScreen.SetActive(false);
				facebookScreen.SetActive(false);
				isExitScreen = false;
				isRateScreen = false;
				isFacebookScreen = false;

				GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQBw", 100f);
			} else if(IsButtonHitted(touchPos, "No")) {
				batteryScreen.SetActive(true);
				exitScreen.SetActive(false);
				rateScreen.SetActive(false);
				facebookScreen.SetActive(false);
				isExitScreen = false;
				isRateScreen = false;
				isFacebookScreen = false;
			}
		}
	}

	/// <summary>
	/// Drains each bar's buffer by the frame's share of powerMinusPerSecond, so with both bars
	/// active the battery fills twice as fast. For example, at 50% (1200 energy) a 0.016 s frame
	/// moves 0.00096 energy, raising the level by 0.00004%. The start sound plays only when neither
	/// bar was already charging.
	/// </summary>
	private void UpdateBatteryScreen() {
		if(producedEnergyLastSeconds1 > 0) {
			if(!isCharging1) {
				isCharging1 = true;
				if(!isCharging2) {
					PlaySound(chargingStartClip);
				}
			}

			float amountForBattery = Time.deltaTime * powerMinusPerSecond;
			producedEnergy += amountForBattery;
			// Once the level reaches 100 the battery stops changing, but producedEnergy keeps
			// growing.
			if(batteryLevel < 100f) {
				batteryEnergy = Math.Min(batteryEnergy + amountForBattery,  batteryFullSize);
				batteryLevel = Math.Min((batteryEnergy / batteryFullSize) * 100,  100);
			}
			producedEnergyLastSeconds1 = Math.Max(producedEnergyLastSeconds1 - amountForBattery, 0);

			commercialIntervalCounter += amountForBattery;
		}

		if(producedEnergyLastSeconds2 > 0) {
			if(!isCharging2) {
				isCharging2 = true;
				if(!isCharging1) {
					PlaySound(chargingStartClip);
				}
			}
			
			float amountForBattery = Time.deltaTime * powerMinusPerSecond;
			producedEnergy += amountForBattery;
			if(batteryLevel < 100f) {
				batteryEnergy = Math.Min(batteryEnergy + amountForBattery,  batteryFullSize);
				batteryLevel = Math.Min((batteryEnergy / batteryFullSize) * 100,  100);
			}
			producedEnergyLastSeconds2 = Math.Max(producedEnergyLastSeconds2 - amountForBattery, 0);

			commercialIntervalCounter += amountForBattery;
		}

		// The blink timer both paces the field blinking and delays the end-of-charging check to a
		// 0.7 s boundary.
		if(powerFieldCurrentTime > 0) {
			powerFieldCurrentTime = Math.Max(powerFieldCurrentTime - Time.deltaTime, 0);
		}
		if(powerFieldCurrentTime == 0) {
			// When both buffers are empty, the blinking field is switched off. If a session was
			// running, it is ended once, playing the stop sound and reporting achievements.
			if(producedEnergyLastSeconds1 == 0 && producedEnergyLastSeconds2 == 0) {
				if(powerFieldDisplay) {
					powerFieldDisplay = false;
					UpdateEnergyField(lastEnergyField, powerFieldDisplay);
				}
				if(isCharging1 || isCharging2) {
					isCharging1 = false;
					isCharging2 = false;
					PlaySound(chargingStopClip);

					// Share of a full battery produced this run. For example, 300 energy is 12.5%,
					// which selects only the middle achievement.
					float percent = Math.Min(producedEnergy / batteryFullSize * 100, 100);
					if(percent > 25) {
						GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQCQ", 100f);
					} else if(percent > 10) {
						GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQAw", 100f);
					} else if(percent > 1) {
						GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQAg", 100f);
					}
					if(batteryLevel >= 100) {
						GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQBA", 100f);
					}
				}
			} else {
				// Clearing a bar's flag here lets its next refill replay the start sound if the
				// other bar is idle.
				if(producedEnergyLastSeconds1 == 0) {
					isCharging1 = false;
				}
				if(producedEnergyLastSeconds2 == 0) {
					isCharging2 = false;
				}
				powerFieldDisplay = !powerFieldDisplay;
				powerFieldCurrentTime = powerFieldDisplayTime;
				UpdateEnergyField(lastEnergyField, powerFieldDisplay);
			}
		}

		// Only the first two touches are handled.
		if(Input.touchCount >= 2) {
			ProceedTouch(Input.touches[0]);
			ProceedTouch(Input.touches[1]);
		} else if (Input.touchCount == 1) {
			ProceedTouch(Input.touches[0]);
		}

		// When the level crosses a 20% boundary, the lower fields are lit again with the colour
		// for the new band.
		int crrEnergyField = GetCurrentEnergyField();
		if(lastEnergyField != crrEnergyField) {
			lastEnergyField = crrEnergyField;
			UpdateEnergyFields();
		}
		
		ShowBatteryLevelText();
		ShowProducedEnergyText();
		
		UpdateBatteryCharger1Color();
		if(isSecondBarEnabled) {
			UpdateBatteryCharger2Color();
		}

		// Advanced only on the battery screen, so time spent on other screens does not count
		// toward the sound cooldown.
		lastSoundTimeOffset += Time.deltaTime;
	}

	/// <summary>
	/// A touch that begins on a bar takes ownership of it. A new touch with the owner's fingerId
	/// that begins elsewhere releases the bar, and ending, cancelling or sliding off the bar also
	/// releases it; each release calls StopCharging.
	/// </summary>
	private void ProceedTouch(Touch touch) {
		if(touch.phase == TouchPhase.Began) {
			if(IsCharger1Hitted(touch.position)) {
				bar1TouchId = touch.fingerId;
				StartCharging1(Camera.main.ScreenToWorldPoint(touch.position));
			} else if(bar1TouchId == touch.fingerId) {
				bar1TouchId = -1;
				StopCharging1();
			}
			if(isSecondBarEnabled) {
				if(IsCharger2Hitted(touch.position)) {
					bar2TouchId = touch.fingerId;
					StartCharging2(Camera.main.ScreenToWorldPoint(touch.position));
				} else if(bar2TouchId == touch.fingerId) {
					bar2TouchId = -1;
					StopCharging2();
				}
			} else if(IsCharger2Hitted(touch.position)) {
				if(ServerController.IsFacebookShared(userId)) {
					isSecondBarEnabled = true;
					GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQCA", 100f);
				} else {
					batteryScreen.SetActive(false);
					exitScreen.SetActive(false);
					rateScreen.SetActive(false);
					facebookScreen.SetActive(true);
					isExitScreen = false;
					isRateScreen = false;
					isFacebookScreen = true;
				}
			}
		} else if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
			if(bar1TouchId == touch.fingerId) {
				bar1TouchId = -1;
				StopCharging1();
			}
			if(isSecondBarEnabled && bar2TouchId == touch.fingerId) {
				bar2TouchId = -1;
				StopCharging2();
			}
		} else if(touch.phase == TouchPhase.Moved) {
			if(bar1TouchId == touch.fingerId) {
				if(!IsCharger1Hitted(touch.position)) {
					bar1TouchId = -1;
					StopCharging1();
				} else {
					ContinueCharging1(Camera.main.ScreenToWorldPoint(touch.position));
					// Moving the start to the current end makes the next Moved phase measure only
					// the movement since this frame.
					startPointX1 = endPointX1;
				}
			}
			if(isSecondBarEnabled && bar2TouchId == touch.fingerId) {
				if(!IsCharger2Hitted(touch.position)) {
					bar2TouchId = -1;
					StopCharging2();
				} else {
					ContinueCharging2(Camera.main.ScreenToWorldPoint(touch.position));
					startPointX2 = endPointX2;
				}
			}
		}
	}
	
	/// <summary>
	/// Maps the level to a 20% band: 45 gives 2, 99.9 gives 4, and only a full battery gives 5.
	/// </summary>
	private int GetCurrentEnergyField() {
		if(batteryLevel < 20) {
			return 0;
		} else if(batteryLevel < 40) {
			return 1;
		} else if(batteryLevel < 60) {
			return 2;
		} else if(batteryLevel < 80) {
			return 3;
		} else if (batteryLevel < 100) {
			return 4;
		}

		return 5;
	}
	
	private void UpdateEnergyFields() {
		for(int i=0;i<lastEnergyField;i++) {
			UpdateEnergyField(i, true);
		}
	}
	
	/// <summary>
	/// The colour depends on lastEnergyField, not on the field index, so all lit fields share one
	/// colour: red below 40%, yellow from 40 to 59.99%, and green from 60%. Blinking uses
	/// lastEnergyField as the index, so a full battery addresses powerFields[5] and the array needs
	/// six entries.
	/// </summary>
	private void UpdateEnergyField(int field, bool active) {
		powerFields[field].SetActive(active);
		if(lastEnergyField < 2) {
			powerFields[field].GetComponent<Renderer>().material = materialPowerFieldRed;
		} else if(lastEnergyField < 3) {
			powerFields[field].GetComponent<Renderer>().material = materialPowerFieldYellow;
		} else {
			powerFields[field].GetComponent<Renderer>().material = materialPowerFieldGreen;
		}
	}
	
	/// <summary>
	/// Casts a ray forward from the touch's world point, up to 100 units, and checks the tag of the
	/// first collider hit.
	/// </summary>
	private bool IsCharger1Hitted(Vector3 position) {
		RaycastHit ray;
		if(Physics.Raycast(Camera.main.ScreenToWorldPoint(position), Vector3.forward, out ray, 100)) {
			if(ray.collider.gameObject.tag == "Charger") {
				return true;
			}
		}
		
		return false;
	}

	private bool IsCharger2Hitted(Vector3 position) {
		RaycastHit ray;
		if(Physics.Raycast(Camera.main.ScreenToWorldPoint(position), Vector3.forward, out ray, 100)) {
			if(ray.collider.gameObject.tag == "Charger2") {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Shown with two decimals, so 57.3 appears as 57.30%.
	/// </summary>
	private void ShowBatteryLevelText() {
		batteryLevelValueTextMesh.text = batteryLevel.ToString("0.00") + "%";
	}
	
	private void ShowProducedEnergyText() {
		producedEnergyValueTextMesh.text = producedEnergy.ToString("0.00") + " mAh";
	}
	
	/// <summary>
	/// Maps buffer 1 to a colour over the first three quarter-ranges of powerLastSecondsMax, 0.06
	/// each. Below 0.06 it moves from (0,130,255) toward green, so 0.045 gives (0,224,64). From
	/// 0.06 to 0.12 red rises to make yellow, and above 0.12 green falls, reaching pure red at the
	/// 0.24 cap. All three bar materials get the same colour.
	/// </summary>
	private void UpdateBatteryCharger1Color() {
		int colorRed = 0;
		int colorGreen = 0;
		int colorBlue = 0;
		
		float trackSize = powerLastSecondsMax / 4;
		float trackSize2 = trackSize*2;
		
		if(producedEnergyLastSeconds1 < trackSize) {
			float partOfSecond = producedEnergyLastSeconds1;
			colorRed = 0;
			colorGreen = 130 + Mathf.RoundToInt((125 * partOfSecond) / trackSize);
			colorBlue = 255 - Mathf.RoundToInt((255 * partOfSecond) / trackSize);
		} else if(producedEnergyLastSeconds1 < trackSize2) {
			float partOfSecond = producedEnergyLastSeconds1 - trackSize;
			colorRed = Mathf.RoundToInt((255 * partOfSecond) / trackSize);
			colorGreen = 255;
			colorBlue = 0;
		} else {
			float partOfSecond = producedEnergyLastSeconds1 - trackSize2;
			colorRed = 255;
			colorGreen = 255 - Mathf.RoundToInt((255 * partOfSecond) / trackSize);
			colorBlue = 0;
		}
		
		swipeBarMaterial1.color = new Color(colorRed/255.0f, colorGreen/255.0f, colorBlue/255.0f);
		swipeBarPlusMaterial1.color = new Color(colorRed/255.0f, colorGreen/255.0f, colorBlue/255.0f);
		swipeBarMinusMaterial1.color = new Color(colorRed/255.0f, colorGreen/255.0f, colorBlue/255.0f);
	}

	/// <summary>
	/// Same mapping as UpdateBatteryCharger1Color, applied to buffer 2 and the second bar's
	/// materials.
	/// </summary>
	private void UpdateBatteryCharger2Color() {
		int colorRed = 0;
		int colorGreen = 0;
		int colorBlue = 0;
		
		float trackSize = powerLastSecondsMax / 4;
		float trackSize2 = trackSize*2;
		
		if(producedEnergyLastSeconds2 < trackSize) {
			float partOfSecond = producedEnergyLastSeconds2;
			colorRed = 0;
			colorGreen = 130 + Mathf.RoundToInt((125 * partOfSecond) / trackSize);
			colorBlue = 255 - Mathf.RoundToInt((255 * partOfSecond) / trackSize);
		} else if(producedEnergyLastSeconds2 < trackSize2) {
			float partOfSecond = producedEnergyLastSeconds2 - trackSize;
			colorRed = Mathf.RoundToInt((255 * partOfSecond) / trackSize);
			colorGreen = 255;
			colorBlue = 0;
		} else {
			float partOfSecond = producedEnergyLastSeconds2 - trackSize2;
			colorRed = 255;
			colorGreen = 255 - Mathf.RoundToInt((255 * partOfSecond) / trackSize);
			colorBlue = 0;
		}
		
		swipeBarMaterial2.color = new Color(colorRed/255.0f, colorGreen/255.0f, colorBlue/255.0f);
		swipeBarPlusMaterial2.color = new Color(colorRed/255.0f, colorGreen/255.0f, colorBlue/255.0f);
		swipeBarMinusMaterial2.color = new Color(colorRed/255.0f, colorGreen/255.0f, colorBlue/255.0f);
	}

	/// <summary>
	/// Start and end are equal, so the first measured drag is zero.
	/// </summary>
	private void StartCharging1(Vector3 position) {
		startPointX1 = position.x;
		endPointX1 = startPointX1;
	}

	private void StartCharging2(Vector3 position) {
		startPointX2 = position.x;
		endPointX2 = startPointX2;
	}
	
	/// <summary>
	/// Zeroing both points marks the swipe as finished for ContinueCharging1. Releasing a bar is
	/// when the one-time rate prompt and the periodic ad can appear, and the ad counter is reset
	/// even when ads are off.
	/// </summary>
	private void StopCharging1() {
		startPointX1 = 0;
		endPointX1 = 0;

		if(showRateScreen && producedEnergy >= rateOnGoogleInterval) {
			PlayerPrefs.SetString("rateScreenShown", "yes");
			showRateScreen = false;
			batteryScreen.SetActive(false);
			exitScreen.SetActive(false);
			rateScreen.SetActive(true);
			isExitScreen = false;
			isRateScreen = true;
		}

		if(commercialIntervalCounter >= commercialInterval) {
			if(commercialActive) {
				ShowCommercial();
			}
			commercialIntervalCounter = 0;
		}
	}

	/// <summary>
	/// Same as StopCharging1 for the second bar; the rate prompt and the ad counter are shared
	/// between the bars.
	/// </summary>
	private void StopCharging2() {
		startPointX2 = 0;
		endPointX2 = 0;

		if(showRateScreen && producedEnergy >= rateOnGoogleInterval) {
			PlayerPrefs.SetString("rateScreenShown", "yes");
			showRateScreen = false;
			batteryScreen.SetActive(false);
			exitScreen.SetActive(false);
			rateScreen.SetActive(true);
			isExitScreen = false;
			isRateScreen = true;
		}

		if(commercialIntervalCounter >= commercialInterval) {
			if(commercialActive) {
				ShowCommercial();
			}
			commercialIntervalCounter = 0;
		}
	}

	/// <summary>
	/// Only leftward movement charges, because dragX is start minus end. Moving from x=3 to x=2
	/// gives 1, which at a 0.02 s frame time adds 0.0004 to the buffer, capped at 0.24. Moving
	/// right ends the swipe through StopCharging1.
	/// </summary>
	private void ContinueCharging1(Vector3 position) {
		if(startPointX1 == 0 && endPointX1 == 0) {
			StartCharging1(position);
			return;
		}
		
		endPointX1 = position.x;
		float dragX = startPointX1 - endPointX1;
		if(dragX > 0) {
			float amountForBattery = Time.deltaTime * powerPlusPerSecond * dragX;
			producedEnergyLastSeconds1 = Math.Min(producedEnergyLastSeconds1 + amountForBattery, powerLastSecondsMax);
			// The first charging movement of this run reports the first-charge achievement and
			// increments the stored run count, which unlocks further achievements at 3 and at 10.
			if(!wasChargingStartedBefore) {
				GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQAQ", 100f);
				wasChargingStartedBefore = true;
				if(PlayerPrefs.HasKey("chargingNumber")) {
					chargingNumber = PlayerPrefs.GetInt("chargingNumber");
				}
				chargingNumber++;
				PlayerPrefs.SetInt("chargingNumber", chargingNumber);
				if(chargingNumber >= 10) {
					GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQBg", 100f);
				} else if(chargingNumber >= 3) {
					GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQBQ", 100f);
				}
			}
		} else if(dragX < 0) {
			StopCharging1();
		}
	}
	
	/// <summary>
	/// Mirror of ContinueCharging1 for the second bar. wasChargingStartedBefore is shared, so only
	/// the first bar to charge in a run increments the count.
	/// </summary>
	private void ContinueCharging2(Vector3 position) {
		if(startPointX2 == 0 && endPointX2 == 0) {
			StartCharging2(position);
			return;
		}
		
		endPointX2 = position.x;
		float dragX = startPointX2 - endPointX2;
		if(dragX > 0) {
			float amountForBattery = Time.deltaTime * powerPlusPerSecond * dragX;
			producedEnergyLastSeconds2 = Math.Min(producedEnergyLastSeconds2 + amountForBattery, powerLastSecondsMax);
			if(!wasChargingStartedBefore) {
				GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQAQ", 100f);
				wasChargingStartedBefore = true;
				if(PlayerPrefs.HasKey("chargingNumber")) {
					chargingNumber = PlayerPrefs.GetInt("chargingNumber");
				}
				chargingNumber++;
				PlayerPrefs.SetInt("chargingNumber", chargingNumber);
				if(chargingNumber >= 10) {
					GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQBg", 100f);
				} else if(chargingNumber >= 3) {
					GooglePlayGamesUnlockAchievement("CgkI9MO4_pgPEAIQBQ", 100f);
				}
			}
		} else if(dragX < 0) {
			StopCharging2();
		}
	}
	
	/// <summary>
	/// Matches the hit object's name against "Button" plus the given suffix, so "Yes" looks for
	/// ButtonYes.
	/// </summary>
	private bool IsButtonHitted(Vector3 position, string name) {
		RaycastHit ray;
		if(Physics.Raycast(Camera.main.ScreenToWorldPoint(position), Vector3.forward, out ray, 100)) {
			if(ray.collider.gameObject.name == "Button"+name) {
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Plays at most one clip per second of battery-screen time. The counter starts at 5, so the
	/// first clip always plays.
	/// </summary>
	private void PlaySound(AudioClip sound) {
		if(lastSoundTimeOffset > 1) {
			audioSource.PlayOneShot(sound);
			lastSoundTimeOffset = 0;
		}
	}

	/// <summary>
	/// When no ad is ready this only requests one, so that chance is skipped rather than shown
	/// later.
	/// </summary>
	private void ShowCommercial() {
		if(this.interstitial.IsLoaded()) {
			this.interstitial.Show();
		} else {
			this.interstitial.LoadAd(this.request);
		}
	}

	/// <summary>
	/// Requests the next ad as soon as one is dismissed, so a later ShowCommercial can show it.
	/// </summary>
	public void OnAdClosed(object sender, EventArgs args) {
		this.interstitial.LoadAd(this.request);
	}

	/// <summary>
	/// Reports are sent only while signed in, and their result is ignored; a value of 100 marks the
	/// achievement as complete.
	/// </summary>
	public void GooglePlayGamesUnlockAchievement(string achievementId, float value) {
		if(isGooglePlayActive) {
			Social.ReportProgress(achievementId, value, (bool success) => {});
		}
	}
}
