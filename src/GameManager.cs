/*
 * Runs one round of the cat game scene. Start resets the round state held in
 * GlobalControl.Instance, picks a random background and target cat type, and opens the target
 * panel; StartGame then enables the spawner. Each frame, Update fits the camera's field of view to
 * the background and slowly raises spawn difficulty while the round runs. It also derives the
 * remaining lives, ends the round when they reach zero and counts down the three timed bonuses.
 * The bonus On methods spend a stored charge and start a real-time timer, and Update calls the
 * matching Off method when that timer expires.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public Text ScoreCounter;
    public Text LifeCounter;

    public Text X2BonusCounter;
    public Text SlowBonusCounter;
    public Text OneCatBonusCounter;

    public Text X2BonusAmount;
    public Text SlowBonusAmount;
    public Text OneCatBonusAmount;

    public Text GameOverResultText;

    public GameObject[] CatToClick;

    public GameObject GameOverPanel;

    public GameObject X2BonusButton;
    public GameObject SlowBonusButton;
    public GameObject OneCatBonusButton;

    public GameObject ShowTargetCatPanel;
    public GameObject CatSpawnerPanel;
    public GameObject PausePanel;
    public GameObject CameraBG;

    public GameObject GameOverButtonsPanel;


    /// <summary>
    /// Values of Time.realtimeSinceStartup taken when each bonus was switched on; Update compares
    /// them with the current real time to show the countdown and to end the bonus.
    /// </summary>
    private float X2BonusActiveStart;
    private float SlowBonusActiveStart;
    private float OneCatBonusActiveStart;

    /// <summary>
    /// Score step captured in Start right after it is reset to 1; X2BonusOff restores this value
    /// when the multiplier ends.
    /// </summary>
    private int ScorePlusAmountDefault;

    /// <summary>
    /// Lives left, recomputed every frame from the allowed and lost counts and clamped to 0 for
    /// display.
    /// </summary>
    private int LifeScore;

    private Vector2 maxPausePanelSize;
    private Vector2 minPausePanelSize;


    /// <summary>
    /// Offset from the camera to the background quad and its depth along the camera's forward axis,
    /// set once in Start and used every frame to size the field of view.
    /// </summary>
    public Vector3 heading;
    public float distance;
    public Camera MainCamera;

    public Sprite BGImage;
    public float BGRatio;

    public Texture2D[] RandomGameBG;
    public int UsedCameraBG;


    private AudioSource[] SoundArray;


    private void Start()
    {


        // The indices listed below depend on the order of the AudioSource components on this
        // object, as returned by GetComponents.
        SoundArray = gameObject.GetComponents<AudioSource>();

        //0 Game Song 
        //1 Button Sound
        //2 Cat Died Sound
        //3 X2Bonus
        //4 Slow bonus
        //5 1 cat bonus

        if (GlobalControl.Instance.PlaySound)
        {
            SoundArray[0].Play();
        }
		
		
        // The integer overload of Random.Range excludes its upper bound, so the index stays inside
        // RandomGameBG, which needs at least one texture.
        UsedCameraBG = Random.Range(0,RandomGameBG.Length);
		
        CameraBG.GetComponent<MeshRenderer>().material.mainTexture = RandomGameBG[UsedCameraBG];
		
        
        heading = CameraBG.transform.position - MainCamera.transform.position;
        // Projecting onto the forward axis gives the perpendicular depth of the background rather
        // than the straight-line distance, and that depth is what the field-of-view formula in
        // Update needs.
        distance = Vector3.Dot(heading, MainCamera.transform.forward);

        // GlobalControl survives scene loads, so every value that a previous round changed is
        // reset here, including after PlayAgain.
        GlobalControl.Instance.SpawnCatSpeedCoeff = 3.5f;
        GlobalControl.Instance.SpawnCatSpeedEnlargeCoeff = 0.0001f;
        GlobalControl.Instance.SpawnCatAmountCoeff = 2.0f;
        GlobalControl.Instance.TargetCatLoosed = 0;
        GlobalControl.Instance.TotalScore = 0;
        GlobalControl.Instance.ScorePlusAmount = 1;

        maxPausePanelSize = new Vector2(1, 1);
        minPausePanelSize = new Vector2(0, 0);

        GlobalControl.Instance.GameIsRunning = false;
        GlobalControl.Instance.GameOver = false;
        GlobalControl.Instance.X2BonusActive = false;
        GlobalControl.Instance.SlowBonusActive = false;
        GlobalControl.Instance.OneCatBonusActive = false;

        ShowBonusButtonsByAmount();

        // Yields 1, 2 or 3; ShowTargetCatPanelOpen shows the CatToClick entry at that value minus
        // one.
        GlobalControl.Instance.TargetCatType = Random.Range(1, 4);

        ScorePlusAmountDefault = GlobalControl.Instance.ScorePlusAmount;
        LifeCounter.text = GlobalControl.Instance.MaxCatLooseAllowed.ToString();
        ShowTargetCatPanelOpen();

       

    }

    private void Update()
    {


        // Sets the vertical field of view so the background's height exactly fills the view at its
        // depth: with a y scale of 10 and a distance of 5, 2 * atan(5 / 5) gives 90 degrees.
        MainCamera.fieldOfView = 2 * Mathf.Atan(CameraBG.transform.localScale.y * 0.5f / distance) * Mathf.Rad2Deg;


        if (GlobalControl.Instance.GameIsRunning)
        {
            // Difficulty changes per rendered frame, not per second: with the values set in Start,
            // at 60 frames a second both coefficients shift by 0.006 each second.
            GlobalControl.Instance.SpawnCatAmountCoeff += 0.0001f;
            GlobalControl.Instance.SpawnCatSpeedCoeff -= GlobalControl.Instance.SpawnCatSpeedEnlargeCoeff;

        }

        LifeScore = GlobalControl.Instance.MaxCatLooseAllowed - GlobalControl.Instance.TargetCatLoosed;

        // Once lives run out, this block repeats every frame because nothing here clears the
        // condition; setting GameOver also stops OnGUI from pausing on Escape.
        if (LifeScore <= 0)
        {
            GlobalControl.Instance.GameOver = true;
            LifeScore = 0;
            GameOverResultText.text = GlobalControl.Instance.TotalScore + "!";
            GameOverPanel.SetActive(true);
            CatSpawnerPanel.SetActive(false);
            print("LOOSE!!!");
        }

        // The timers use real time, so they keep counting while the pause panel is open.
        if (GlobalControl.Instance.X2BonusActive)
        {
            // The cast truncates toward zero: after 3.7 seconds, start minus now is -3.7, which
            // becomes -3, so the counter shows 12.
            X2BonusCounter.text = (15 + (int)(X2BonusActiveStart - Time.realtimeSinceStartup)).ToString();
            // The bonus ends on the first frame with more than 15 seconds elapsed, so the counter
            // can show 0 for a moment.
            if (Time.realtimeSinceStartup - X2BonusActiveStart > 15)
            {
                X2BonusOff();
            }
        }

        // Same countdown as the X2 bonus above, with a length of 45 seconds.
        if (GlobalControl.Instance.SlowBonusActive)
        {
            SlowBonusCounter.text = (45 + (int)(SlowBonusActiveStart - Time.realtimeSinceStartup)).ToString();
            if (Time.realtimeSinceStartup - SlowBonusActiveStart > 45)
            {
                SlowBonusOff();
            }
        }

        // Same countdown again, with a length of 10 seconds.
        if (GlobalControl.Instance.OneCatBonusActive)
        {
            OneCatBonusCounter.text = (10 + (int)(OneCatBonusActiveStart - Time.realtimeSinceStartup)).ToString();
            if (Time.realtimeSinceStartup - OneCatBonusActiveStart > 10)
            {
                OneCatBonusOff();
            }
        }

        ScoreCounter.text = GlobalControl.Instance.TotalScore.ToString();
        LifeCounter.text = LifeScore.ToString();

    }

    public void PlayAgain()
    {
        // Reloading the scene runs Start again, which resets the round state in GlobalControl.
        SceneManager.LoadScene("mainScene");
    }

    public void MainMenu()
    {
        SceneManager.LoadScene("mainMenuScene");
    }

    public void StartGame()
    {
        if (GlobalControl.Instance.PlaySound)
        {
            SoundArray[1].Play();
        }
        GlobalControl.Instance.GameIsRunning = true;
        ShowTargetCatPanel.SetActive(false);
        CatSpawnerPanel.SetActive(true);
    }

    public void PauseGame()
    {
        if (GlobalControl.Instance.PlaySound)
        {
            SoundArray[1].Play();
        }
        GlobalControl.Instance.GameIsRunning = false;
        ShowPausePanel(true);
        CatSpawnerPanel.SetActive(false);

        // Removes every spawned object under the spawner, so resuming starts with an empty field;
        // Destroy is deferred to the end of the frame, so the children stay in place while the
        // loop walks them.
        foreach (Transform child in CatSpawnerPanel.transform)
        {
            Destroy(child.gameObject);

        }

    }
    public void ResumeGame()
    {
        if (GlobalControl.Instance.PlaySound)
        {
            SoundArray[1].Play();
        }
        GlobalControl.Instance.GameIsRunning = true;
        ShowPausePanel(false);
        CatSpawnerPanel.SetActive(true);
    }

    public void ShowPausePanel(bool showPanel)
    {


        if (showPanel)
        {
            PausePanel.SetActive(true);

            // The panel is activated before it grows, so it is visible while it scales up.
            StartCoroutine(PanelGrow(PausePanel, maxPausePanelSize, 0.2f, showPanel));
        }

        if (!showPanel)
        {
            // When hiding, the panel stays active while it shrinks, and PanelGrow deactivates it
            // afterwards.
            StartCoroutine(PanelGrow(PausePanel, minPausePanelSize, 0.2f, showPanel));
        }

    }

    /// <summary>
    /// Scales a panel from its current scale to targetSize over time seconds, advancing one step
    /// per frame, and then applies Visible.
    /// </summary>
    IEnumerator PanelGrow(GameObject scalePanel, Vector2 targetSize, float time, bool Visible)
    {
        Vector2 originalScale = scalePanel.transform.localScale;
        float currentTime = 0;
        do
        {
            // Vector2.Lerp clamps its factor to 0..1; with a time of 0.2 and 0.05 seconds elapsed,
            // the panel is a quarter of the way there. Assigning a Vector2 to localScale sets the
            // z scale to 0.
            scalePanel.transform.localScale = Vector2.Lerp(originalScale, targetSize, currentTime / time);
            currentTime += Time.deltaTime;
            yield return null;
        } while (currentTime <= time);
        // Snaps to the exact target, because the last lerp step ran with a factor below 1.
        scalePanel.transform.localScale = targetSize;

        // The loop exits only once currentTime exceeds time, so the visibility change is reached
        // after every completed scaling.
        if (time - currentTime < 0)
        {
            scalePanel.SetActive(Visible);
        }

    }

    public void ShowTargetCatPanelOpen()
    {
        ShowTargetCatPanel.SetActive(true);

        print(GlobalControl.Instance.TargetCatType);


        // Shows only the entry at TargetCatType minus one: for type 2, only CatToClick[1] is
        // active.
        for (int i = 0; i < CatToClick.Length; i++)
        {
            if (i == GlobalControl.Instance.TargetCatType - 1)
            {
                CatToClick[i].SetActive(true);
            }
            else
            {
                CatToClick[i].SetActive(false);
            }

        }



    }

    /// <summary>
    /// Spends one charge and multiplies the score step by XAmount until Update ends it after 15
    /// seconds. The button is disabled and tinted while the bonus is active, so it cannot be
    /// pressed again until X2BonusOff runs. With no charges left, nothing happens.
    /// </summary>
    public void X2BonusOn(int XAmount)
    {

        if (GlobalControl.Instance.X2BonusAmount > 0)
        {
            if (GlobalControl.Instance.PlaySound)
            {
                SoundArray[3].Play();
            }

            X2BonusButton.GetComponent<Button>().enabled = false;
            X2BonusButton.GetComponent<Image>().color = new Color32(23, 23, 23, 196);


            GlobalControl.Instance.X2BonusActive = true;
            X2BonusActiveStart = Time.realtimeSinceStartup;
            // Multiplies the current step: with an XAmount of 2 and a step of 1, the step becomes
            // 2 until X2BonusOff restores ScorePlusAmountDefault.
            GlobalControl.Instance.ScorePlusAmount = GlobalControl.Instance.ScorePlusAmount * XAmount;
            GlobalControl.Instance.X2BonusAmount--;
            X2BonusAmount.text = GlobalControl.Instance.X2BonusAmount.ToString();
        }

    }

    public void X2BonusOff()
    {
        // The button is re-enabled only while charges remain. With zero left it stays disabled,
        // and only the active flag, the score step and the countdown are reset.
        if (GlobalControl.Instance.X2BonusAmount > 0)
        {
            X2BonusButton.GetComponent<Button>().enabled = true;
            X2BonusButton.GetComponent<Image>().color = Color.white;


            GlobalControl.Instance.X2BonusActive = false;
            GlobalControl.Instance.ScorePlusAmount = ScorePlusAmountDefault;

            X2BonusCounter.text = string.Empty;
        }
        else
        {
            GlobalControl.Instance.X2BonusActive = false;
            GlobalControl.Instance.ScorePlusAmount = ScorePlusAmountDefault;
            X2BonusCounter.text = string.Empty;
        }
    }

    /// <summary>
    /// Spends one charge for 45 seconds. SlowBonusOff does not lower the coefficient again, so the
    /// raise wears off only through the per-frame decrease in Update.
    /// </summary>
    public void SlowBonusOn()
    {
        if (GlobalControl.Instance.SlowBonusAmount > 0)
        {
            if (GlobalControl.Instance.PlaySound)
            {
                SoundArray[4].Play();
            }
            SlowBonusButton.GetComponent<Button>().enabled = false;
            SlowBonusButton.GetComponent<Image>().color = new Color32(23, 23, 23, 196);


            GlobalControl.Instance.SlowBonusActive = true;
            SlowBonusActiveStart = Time.realtimeSinceStartup;

            // Raising the coefficient slows spawning, and the result is capped at 4.5, one more than
            // the starting value of 3.5, which the first use gives.
            GlobalControl.Instance.SpawnCatSpeedCoeff++;
            if (GlobalControl.Instance.SpawnCatSpeedCoeff > 4.5f)
            {
                GlobalControl.Instance.SpawnCatSpeedCoeff = 4.5f;
            }
            GlobalControl.Instance.SlowBonusAmount--;
            SlowBonusAmount.text = GlobalControl.Instance.SlowBonusAmount.ToString();
        }
    }

    public void SlowBonusOff()
    {
        // Re-enables the button only while charges remain, the same rule as in X2BonusOff.
        if (GlobalControl.Instance.SlowBonusAmount > 0)
        {
            SlowBonusButton.GetComponent<Button>().enabled = true;
            SlowBonusButton.GetComponent<Image>().color = Color.white;


            GlobalControl.Instance.SlowBonusActive = false;

            SlowBonusCounter.text = string.Empty;
        }
        else
        {
            GlobalControl.Instance.SlowBonusActive = false;
            SlowBonusCounter.text = string.Empty;
        }
    }

    /// <summary>
    /// Spends one charge and starts a 10 second timer; this method changes no spawn or score values
    /// and only sets the OneCatBonusActive flag in GlobalControl.
    /// </summary>
    public void OneCatBonusOn()
    {
        if (GlobalControl.Instance.OneCatBonusAmount > 0)
        {
            
            if (GlobalControl.Instance.PlaySound)
            {
                SoundArray[5].Play();
            }
            OneCatBonusButton.GetComponent<Button>().enabled = false;
            OneCatBonusButton.GetComponent<Image>().color = new Color32(23, 23, 23, 196);



            GlobalControl.Instance.OneCatBonusActive = true;
            OneCatBonusActiveStart = Time.realtimeSinceStartup;

            GlobalControl.Instance.OneCatBonusAmount--;
            OneCatBonusAmount.text = GlobalControl.Instance.OneCatBonusAmount.ToString();
        }
    }

    public void OneCatBonusOff()
    {
        if (GlobalControl.Instance.OneCatBonusAmount > 0)
        {
            OneCatBonusButton.GetComponent<Button>().enabled = true;
            OneCatBonusButton.GetComponent<Image>().color = Color.white;

            GlobalControl.Instance.OneCatBonusActive = false;

            OneCatBonusCounter.text = string.Empty;
        }
        else
        {
            GlobalControl.Instance.OneCatBonusActive = false;
            OneCatBonusCounter.text = string.Empty;
        }
    }

    /// <summary>
    /// Syncs the three bonus buttons and their charge labels with the stored counts. Buttons with
    /// charges are enabled and white; empty ones are disabled with a tint that differs from the one
    /// used while a bonus runs.
    /// </summary>
    public void ShowBonusButtonsByAmount()
    {
        if (GlobalControl.Instance.X2BonusAmount > 0)
        {
            X2BonusButton.GetComponent<Button>().enabled = true;
            X2BonusButton.GetComponent<Image>().color = Color.white;
        }
        else
        {
            X2BonusButton.GetComponent<Button>().enabled = false;
            X2BonusButton.GetComponent<Image>().color = new Color32(255, 156, 156, 189);
        }
        if (GlobalControl.Instance.SlowBonusAmount > 0)
        {
            SlowBonusButton.GetComponent<Button>().enabled = true;
            SlowBonusButton.GetComponent<Image>().color = Color.white;
        }
        else
        {
            SlowBonusButton.GetComponent<Button>().enabled = false;
            SlowBonusButton.GetComponent<Image>().color = new Color32(255, 156, 156, 189);
        }
        if (GlobalControl.Instance.OneCatBonusAmount > 0)
        {
            OneCatBonusButton.GetComponent<Button>().enabled = true;
            OneCatBonusButton.GetComponent<Image>().color = Color.white;
        }
        else
        {
            OneCatBonusButton.GetComponent<Button>().enabled = false;
            OneCatBonusButton.GetComponent<Image>().color = new Color32(255, 156, 156, 189);
        }
        X2BonusAmount.text = GlobalControl.Instance.X2BonusAmount.ToString();
        SlowBonusAmount.text = GlobalControl.Instance.SlowBonusAmount.ToString();
        OneCatBonusAmount.text = GlobalControl.Instance.OneCatBonusAmount.ToString();
    }


    public void ShareResult()
    {

        if (GlobalControl.Instance.PlaySound)
        {
            SoundArray[1].Play();
        }

        StartCoroutine(PhotoCapture());

    }


    /// <summary>
    /// Hides the game-over buttons and waits for the end of the frame, so the rendered frame no
    /// longer contains them and ReadPixels reads the finished buffer. It then copies the full
    /// screen into an RGB texture without mipmaps, restores the buttons and passes the texture to
    /// MobileNative.ShareImage.
    /// </summary>
    public IEnumerator PhotoCapture()
    {
        GameOverButtonsPanel.SetActive(false);
        yield return new WaitForEndOfFrame();

        Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();
        GameOverButtonsPanel.SetActive(true);
        MobileNative.ShareImage(screenshot, null);

        // The texture is destroyed as soon as ShareImage returns.
        Destroy(screenshot);
        screenshot = null;
    }





    void OnGUI()
    {
        // OnGUI can run several times in one frame while GetKeyDown stays true; PauseGame clears
        // GameIsRunning, so only the first call pauses.
        if (Input.GetKeyDown(KeyCode.Escape) && GlobalControl.Instance.GameIsRunning && !GlobalControl.Instance.GameOver)
        {
            PauseGame();
        }
    }

}
