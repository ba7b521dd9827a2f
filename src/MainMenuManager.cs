/*
 * Runs the main menu scene: on start it fits the camera to a background object, sets spawn tuning
 * values on the shared GlobalControl singleton, grants a daily coin bonus, and fills the coin,
 * bonus and sound displays. Buttons route through the bonus purchase, sound toggle, ad reward and
 * panel methods. These read and write GlobalControl.Instance and call SaveGameSettings after
 * changing coins or bonuses. Each popup opens and closes through the PanelGrow coroutine, which
 * scales a panel between 0 and 1 and can close it again by itself. Success and error sounds play
 * from the second and third AudioSource on this object, and only when sound is on.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class MainMenuManager : MonoBehaviour
{
	//MAIN MENU VAR
	public GameObject BuyBonusConfirmPanel, BonusImage, SuccessBonusImage, BonusBuySuccessPanel, BonusBuyErrorPanel;
	public GameObject WatchAdsConfirmPanel, CoinsByAdsSuccessPanel, CoinsByAdsErrorPanel, LoadingPanel;
	public GameObject SuccessPurchasePanel, ErrorPurchasePanel;
	public GameObject EverydayBonusPanel;
	public GameObject CameraBG, SoundButton;
	public Sprite X2BonusImage, SlowBonusImage, OneCatBonusImage, SoundON, SoundOFF;
	/// <summary>
	/// Scale targets for PanelGrow: zero hides a popup and one shows it at full size. They are set
	/// in Start.
	/// </summary>
	private Vector2 minPopupSize, maxPopupSize;

	public Text CoinsAmount, X2BonusAmount, SlowBonusAmount, OneCatBonusAmount, AdsSuccessMessage, AdsErrorMessage, PurchaseAmountText, EverydayBonusAmountText;
	public string CurrentBonusName;
	public int CurrentBonusPrice;
	/// <summary>
	/// Set by EveryDayBonusCoins, and true only when at least one calendar day has passed since the
	/// bonus check last ran.
	/// </summary>
	private bool AllowEverydayBonus;

	/// <summary>
	/// Offset from the camera to the background, and its depth along the camera's forward axis.
	/// Both are computed once in Start and used by Update to size the field of view.
	/// </summary>
	public Vector3 heading;
	public float distance;
	public Camera MainCamera;
	/// <summary>
	/// Every AudioSource on this object, in component order. Index 1 plays for success and index 2
	/// for errors or failures, so at least three must exist.
	/// </summary>
	private AudioSource[] SoundArray;

	//ADS SETTINGS
	public float initTimeout = 15.0f; // Throw a warning if the ads don't initialize in this many seconds.
	public float showTimeout = 15.0f; // Throw a warning if the ads aren't ready to show in this many seconds.
	private float _yieldTime = 0.5f; // Check after this number of seconds whether ads are ready

	private void Start ()
	{
		// Gathered before EveryDayBonusCoins runs, because a granted bonus plays SoundArray[1].
		SoundArray = gameObject.GetComponents<AudioSource>();

		heading = CameraBG.transform.position - MainCamera.transform.position;
		// Projects the offset onto the camera's forward axis, so only the depth counts and any
		// sideways offset is ignored.
		distance = Vector3.Dot (heading, MainCamera.transform.forward);
		//Set Speed boost for difficulty balance
		GlobalControl.Instance.SpawnCatSpeedCoeff = 3.5f;
		GlobalControl.Instance.SpawnCatSpeedEnlargeCoeff = 0.0001f;
		GlobalControl.Instance.SpawnCatAmountCoeff = 2f;

		minPopupSize = new Vector2 (0, 0);
		maxPopupSize = new Vector2 (1, 1);

		// Order matters: the daily bonus may change CoinsAmount, so it runs before the coin
		// display is filled.
		EveryDayBonusCoins();
		ShowBonusAmount();
		ShowCoinsAmount();
		ShowSoundManager();
		PlaySounds();
	}

	private void Update()
	{
		// Vertical field of view that makes the background's height exactly span the view at its
		// depth: 2·atan((height/2)/distance). For example, height 10 at distance 5 gives
		// 2·atan(1), which is 90 degrees. It is recomputed every frame, so scale changes are
		// followed.
		MainCamera.fieldOfView = 2.0f * Mathf.Atan(CameraBG.transform.localScale.y * 0.5f / distance) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Brings the first AudioSource on this object in line with the PlaySound flag. It stops the
	/// source if sound is off, starts it if sound is on, and leaves it alone when it already
	/// matches.
	/// </summary>
	public void PlaySounds()
	{
		//Play or not play sounds in login Panel at first time
		if(gameObject.GetComponent<AudioSource>().isPlaying && GlobalControl.Instance.PlaySound == false)
		{
			gameObject.GetComponent<AudioSource>().Stop();
		}

		if(!gameObject.GetComponent<AudioSource>().isPlaying && GlobalControl.Instance.PlaySound == true)
		{
			gameObject.GetComponent<AudioSource>().Play();
		}
	}

	/// <summary>
	/// Toggles the sound setting and stores it as 1 or 0 under the PlaySound key in PlayerPrefs,
	/// saving at once. It then refreshes the button sprite and playback.
	/// </summary>
	public void SetSoundManager()
	{
		if (GlobalControl.Instance.PlaySound) 
		{
			GlobalControl.Instance.PlaySound = false;
			PlayerPrefs.SetInt("PlaySound", 0);
			Debug.Log(PlayerPrefs.GetInt ("PlaySound"));
		}
		else
		{
			GlobalControl.Instance.PlaySound = true;
			PlayerPrefs.SetInt("PlaySound", 1);
			Debug.Log(PlayerPrefs.GetInt ("PlaySound"));
		}
		PlayerPrefs.Save();
		ShowSoundManager();
		PlaySounds();
	}

	public void ShowSoundManager()
	{
		if (GlobalControl.Instance.PlaySound) 
		{
			SoundButton.GetComponent<Image>().sprite = SoundON;
		}
		else
		{
			SoundButton.GetComponent<Image>().sprite = SoundOFF;
		}

	}

	/// <summary>
	/// Loads the gameplay scene by name, so that scene must be included in the build.
	/// </summary>
	public void StartPlay()
	{
		SceneManager.LoadScene("mainScene");
	}

	/// <summary>
	/// Grants a daily coin reward that grows with whole calendar days since LastOpenedTime: a gap
	/// of at most one day gives 1 coin, and each further day adds one more, up to 7 coins at 7
	/// days. After more than 7 days no coins are given and LastOpenedTime is reset to now, so the
	/// count starts over.
	/// </summary>
	public void EveryDayBonusCoins()
	{
		// Only the Date parts are compared, so 23:59 one day to 00:01 the next counts as 1 day.
		GlobalControl.Instance.DayCounter = (System.DateTime.Now.Date - GlobalControl.Instance.LastOpenedTime.Date).Days;
		GlobalControl.Instance.EverydayBonusActivatedCounter = (System.DateTime.Now.Date - GlobalControl.Instance.EverydayBonusActivatedTime.Date).Days;
	
		// The bonus is allowed only if the previous check fell on an earlier calendar day.
		// Example: last check yesterday and LastOpenedTime three days ago give counters 1 and 3,
		// so 3 coins are added and the panel shows "3".
		if (GlobalControl.Instance.EverydayBonusActivatedCounter >= 1)
		{
			AllowEverydayBonus = true;
		}
		else
		{
			AllowEverydayBonus = false;
		}

		// Stamped on every call, so a second visit on the same day yields a counter of 0 and no
		// bonus.
		GlobalControl.Instance.EverydayBonusActivatedTime = System.DateTime.Now;

		// DayCounter is an integer, so each band such as 1 < d <= 2 matches exactly one day count,
		// and a count of 0 falls into this first band.
		if (GlobalControl.Instance.DayCounter <= 1) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount++;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "1";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		if (1 < GlobalControl.Instance.DayCounter && GlobalControl.Instance.DayCounter <= 2) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount += 2;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "2";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		if (2 < GlobalControl.Instance.DayCounter && GlobalControl.Instance.DayCounter <= 3) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount += 3;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "3";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		if (3 < GlobalControl.Instance.DayCounter && GlobalControl.Instance.DayCounter <= 4) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount += 4;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "4";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		if (4 < GlobalControl.Instance.DayCounter && GlobalControl.Instance.DayCounter <= 5) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount += 5;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "5";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		if (5 < GlobalControl.Instance.DayCounter && GlobalControl.Instance.DayCounter <= 6) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount += 6;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "6";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		if (6 < GlobalControl.Instance.DayCounter && GlobalControl.Instance.DayCounter <= 7) 
		{
			if (AllowEverydayBonus)
			{
				//bonus
				GlobalControl.Instance.CoinsAmount += 7;
				OpenNewMenuPanelAutoClose(EverydayBonusPanel);
				EverydayBonusAmountText.text = "7";
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
			}
		}
		else
		{
			// Reached only when more than 7 days have passed; no coins are given on this path.
			GlobalControl.Instance.LastOpenedTime = System.DateTime.Now;
			print(GlobalControl.Instance.LastOpenedTime);
		}

		print(GlobalControl.Instance.EverydayBonusActivatedCounter);

		// Saves whether or not a bonus was given, so the new activation time persists.
		ShowCoinsAmount();
		GlobalControl.Instance.SaveGameSettings();
	}

	public void ShowCoinsAmount()
	{
		CoinsAmount.text = GlobalControl.Instance.CoinsAmount.ToString();
	}

	public void ShowBonusAmount()
	{
		X2BonusAmount.text = GlobalControl.Instance.X2BonusAmount.ToString();
		SlowBonusAmount.text = GlobalControl.Instance.SlowBonusAmount.ToString();
		OneCatBonusAmount.text = GlobalControl.Instance.OneCatBonusAmount.ToString();
	}

	//Show PopUp Panel for Buy Bonus
	public void OnBonusButtonPress(string BonusName)
	{
		ShowConfirmBonusPanel(BonusName, true);
	}

	//Close PopUp Panel for Buy Bonus
	public void OnLaterButtonPress()
	{
		// Passes the last chosen bonus, so the switch keeps the same selection while the panel
		// shrinks.
		ShowConfirmBonusPanel(CurrentBonusName, false);
	}

	//Show PopUp Panel for Buy Bonus
	public void ShowConfirmBonusPanel(string BonusName, bool Active)
	{
		float TransitionTime = 0.2f;

		// Chooses the sprite, name and price: X2Bonus costs 5, SlowBonus 9 and OneCatBonus 7
		// coins. An unrecognized name keeps the previous choice and the panel still animates.
		switch (BonusName)
		{
			case "X2Bonus":
				BonusImage.GetComponent<Image>().sprite = X2BonusImage;
				CurrentBonusName = "X2Bonus";
				CurrentBonusPrice = 5;
			break;
			case "SlowBonus":
				BonusImage.GetComponent<Image>().sprite = SlowBonusImage;
				CurrentBonusName = "SlowBonus";
				CurrentBonusPrice = 9;
			break;
			case "OneCatBonus":
				BonusImage.GetComponent<Image>().sprite = OneCatBonusImage;
				CurrentBonusName = "OneCatBonus";
				CurrentBonusPrice = 7;
			break;
		}
		StartCoroutine (PanelGrow (BuyBonusConfirmPanel, TransitionTime, Active, false));
	}

	//when user confirm purchase
	public void OnBuyBonusConfirm()
	{
		//if current money amount is bigger than price, can buy
		if (CurrentBonusPrice <= GlobalControl.Instance.CoinsAmount)
		{
			// Each purchase adds 5 units whatever the price. For example, 12 coins buying
			// SlowBonus at 9 leave 3 coins and add 5 slow bonuses.
			GlobalControl.Instance.CoinsAmount -= CurrentBonusPrice;

			switch (CurrentBonusName)
			{
				case "X2Bonus":
					GlobalControl.Instance.X2BonusAmount += 5;
				break;
				case "SlowBonus":
					GlobalControl.Instance.SlowBonusAmount += 5;
				break;
				case "OneCatBonus":
					GlobalControl.Instance.OneCatBonusAmount += 5;
				break;
			}
			// Saved before the displays update and the success panel opens.
			GlobalControl.Instance.SaveGameSettings();
			ShowCoinsAmount();
			ShowBonusAmount();

			//show successfull buy panel
			ShowBonusBuySuccessPanel(CurrentBonusName);
		}
		else
		{
			//show error panel
			ShowBonusBuyErrorPanel();
		}
	}

	/// <summary>
	/// Shrinks and hides the confirm panel while growing the success panel, which closes itself
	/// after its pause. Both coroutines run side by side.
	/// </summary>
	public void ShowBonusBuySuccessPanel(string BonusName)
	{
		switch (BonusName)
		{
			case "X2Bonus":
				SuccessBonusImage.GetComponent<Image>().sprite = X2BonusImage;
			break;
			case "SlowBonus":
				SuccessBonusImage.GetComponent<Image>().sprite = SlowBonusImage;
			break;
			case "OneCatBonus":
				SuccessBonusImage.GetComponent<Image>().sprite = OneCatBonusImage;
			break;
		}

		float TransitionTime = 0.2f;
		if (GlobalControl.Instance.PlaySound)
		{
			SoundArray[1].Play();
		}
		StartCoroutine (PanelGrow (BuyBonusConfirmPanel, TransitionTime, false, false));
		StartCoroutine (PanelGrow (BonusBuySuccessPanel, TransitionTime, true, true));
	}

	/// <summary>
	/// Same pattern as the success path, with the error sound and the error panel.
	/// </summary>
	public void ShowBonusBuyErrorPanel()
	{	
		float TransitionTime = 0.2f;
		if (GlobalControl.Instance.PlaySound)
		{
			SoundArray[2].Play();
		}
		StartCoroutine (PanelGrow (BuyBonusConfirmPanel, TransitionTime, false, false));
		StartCoroutine (PanelGrow (BonusBuyErrorPanel, TransitionTime, true, true));
	}

 	//ANIMATIONS
	IEnumerator PanelGrow(GameObject scalePanel, float time, bool Active, bool AutoClose)
	{
		// The target is full popup size when opening and zero when closing.
		Vector2 targetSize;

		if (Active == true) {
			targetSize=maxPopupSize;
		} else {
			targetSize=minPopupSize;
		}

		// Starts from the panel's current scale. With AutoClose, this is also the scale the panel
		// returns to before it is hidden.
		Vector2 originalScale = scalePanel.transform.localScale;
		if (Active == true)
		{
			// Activated first so the growth is visible. A closing panel stays active until it has
			// shrunk.
			scalePanel.SetActive(Active);
		}

		float currentTime = 0.0f;
		// The do-while runs at least one frame even when time is 0. The last step can pass t=1,
		// which Lerp clamps, and the line after the loop snaps the scale to the exact target.
		do{
			scalePanel.transform.localScale = Vector2.Lerp(originalScale, targetSize, currentTime / time);
			currentTime += Time.deltaTime;
			yield return null;
		}while(currentTime <= time);

		scalePanel.transform.localScale = targetSize;

		// The loop ends only once currentTime exceeds time, so the first test always holds here.
		// Closing panels are deactivated, while auto-closing ones are left to the block below.
		if (time-currentTime < 0 && Active == false && AutoClose == false)
		{
			scalePanel.SetActive(Active);
		}

		//AUTO CLOSE NOTIFINCATION PANEL
		if (AutoClose)
		{
			// The notification stays fully shown for 1.5 seconds, then shrinks back to its
			// starting scale and is always deactivated.
			yield return new WaitForSeconds(1.5f);

			currentTime = 0.0f;
			
			do{

				scalePanel.transform.localScale = Vector2.Lerp(targetSize, originalScale, currentTime / time);
				currentTime += Time.deltaTime;
				
				yield return null;

			}while(currentTime <= time);

			scalePanel.transform.localScale = originalScale;
			scalePanel.SetActive(false);
		}
	}

	/// <summary>
	/// All menu panels opened or closed through these helpers use a 0.5 second transition.
	/// </summary>
	public void OpenNewMenuPanel(GameObject PanelToOpen)
	{
		StartCoroutine (PanelGrow (PanelToOpen, 0.5f, true, false));
	}

	public void CloseMenuPanel(GameObject PanelToClose)
	{
		StartCoroutine (PanelGrow (PanelToClose, 0.5f, false, false));
	}

	public void OpenNewMenuPanelAutoClose(GameObject PanelToOpen)
	{
		StartCoroutine (PanelGrow (PanelToOpen, 0.5f, true, true));
	}

	//error purchase
	public void ShowErrorPurchasePanel()
	{
		if (GlobalControl.Instance.PlaySound)
		{
			SoundArray[2].Play();
		}
		OpenNewMenuPanelAutoClose(ErrorPurchasePanel);
	}

	//success purchase
	public void BougthCoinsApply(int amount)
	{
		if (GlobalControl.Instance.PlaySound)
		{
			SoundArray[1].Play();
		}
		OpenNewMenuPanelAutoClose(SuccessPurchasePanel);
		PurchaseAmountText.text = amount.ToString();
		ShowCoinsAmount();
	}

	//success buy infinite life
	public void BougthInfiniteLifeApply()
	{
		if (GlobalControl.Instance.PlaySound)
		{
			SoundArray[1].Play();
		}
		OpenNewMenuPanelAutoClose(SuccessPurchasePanel);
		PurchaseAmountText.text = "Infinite Life Activated!";
	}

	/// <summary>
	/// Shows the loading panel, hides the confirm panel and starts polling for a rewarded ad.
	/// Whichever path ends the flow closes the loading panel.
	/// </summary>
	public void ShowRevardedVideo()
	{
		OpenNewMenuPanel(LoadingPanel);
		CloseMenuPanel(WatchAdsConfirmPanel);
		StartCoroutine(ShowAdWhenReady());
	}

	/////////////////////////////////////
	//WATCH ADS FOR GET COINS
	/////////////////////////////////////
	public IEnumerator ShowAdWhenReady()
	{
		// Times use seconds since the scene loaded, and each wait phase has its own timeout.
		float startTime = Time.timeSinceLevelLoad;

		if (!Advertisement.isSupported) 
		{
			AdsErrorMessage.text = "Check internet connection.";
			CloseMenuPanel(LoadingPanel);
			OpenNewMenuPanelAutoClose(CoinsByAdsErrorPanel);
			yield break;
		}

		// Polls every _yieldTime seconds. With a 15 second timeout and a 0.5 second step, that is
		// about 30 checks before giving up.
		while (!Advertisement.isInitialized) 
		{
			if (Time.timeSinceLevelLoad - startTime > initTimeout) 
			{
				AdsErrorMessage.text = "Check internet connection.";
				CloseMenuPanel(LoadingPanel);
				OpenNewMenuPanelAutoClose(CoinsByAdsErrorPanel);
				Debug.LogWarning ("Unity Ads failed to initialize in a timely manner.");
				yield break;
			}

			yield return new WaitForSeconds (_yieldTime);
		}

		Debug.Log ("Unity Ads has finished initializing. Waiting for ads to be ready...");
		// Reset so that the readiness wait gets its own full showTimeout.
		startTime = Time.timeSinceLevelLoad;

		while (!Advertisement.IsReady("rewardedVideo")) 
		{
			if (Time.timeSinceLevelLoad - startTime > showTimeout) 
			{
				AdsErrorMessage.text = "Check internet connection.";
				CloseMenuPanel(LoadingPanel);
				OpenNewMenuPanelAutoClose(CoinsByAdsErrorPanel);
				Debug.LogWarning ("Unity Ads failed to be ready in a timely manner.");
				
				yield break;
			}

			yield return new WaitForSeconds (_yieldTime);
		}

		Debug.Log ("Ads are available and ready.");
		// The result is delivered to HandleShowResult once the ad ends.
		var options = new ShowOptions { resultCallback = HandleShowResult };
       	Advertisement.Show ("rewardedVideo", options);
	}

	/// <summary>
	/// Only a fully watched ad pays: 5 coins, saved at once. Skipped and failed ads close the
	/// loading panel and show the error panel with a reason.
	/// </summary>
	private void HandleShowResult(ShowResult result)
	{
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
				GlobalControl.Instance.CoinsAmount += 5;
				GlobalControl.Instance.SaveGameSettings();
				ShowCoinsAmount();
				CloseMenuPanel(LoadingPanel);
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[1].Play();
				}
				OpenNewMenuPanelAutoClose(CoinsByAdsSuccessPanel);
            break;
            case ShowResult.Skipped:
				AdsErrorMessage.text = "Please watch ads fully.";
				CloseMenuPanel(LoadingPanel);
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[2].Play();
				}
				OpenNewMenuPanelAutoClose(CoinsByAdsErrorPanel);
                Debug.Log("The ad was skipped before reaching the end.");
            break;
            case ShowResult.Failed:
                AdsErrorMessage.text = "Check internet connection.";
				CloseMenuPanel(LoadingPanel);
				if (GlobalControl.Instance.PlaySound)
				{
					SoundArray[2].Play();
				}
				OpenNewMenuPanelAutoClose(CoinsByAdsErrorPanel);
                Debug.LogError("The ad failed to be shown.");
            break;
        }
    }

	private void OnGUI()
	{
		// Handler for pressing android's physical back button. Required to close the app
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}
}
