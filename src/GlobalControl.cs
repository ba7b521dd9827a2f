/*
 * Holds the state shared by every scene in one persistent instance: round values that GameManager
 * resets and updates, settings, and bonus and coin counts. Awake keeps the first instance across
 * scene loads and destroys later copies. Start loads the save file or creates it with defaults,
 * reads the sound preference, classifies the device by memory and sets the allowed losses.
 * SaveGameSettings and ReadPlayerData write and read the same versioned binary layout.
 */
using System;
using System.IO;
using UnityEngine;

public class GlobalControl : MonoBehaviour
{

    public static GlobalControl Instance;

    public float SpawnCatSpeedCoeff;
    public float SpawnCatSpeedEnlargeCoeff;
    public float SpawnCatAmountCoeff;
    public string UsedDeviceLevel;
    public bool PlaySound;

    public int TargetCatType;
    public int TotalScore;
    public int ScorePlusAmount;
    public int TargetCatLoosed;
    public int MaxCatLooseAllowed;

    public bool X2BonusActive;
    public bool SlowBonusActive;
    public bool OneCatBonusActive;

    public bool GameIsRunning;
    public bool GameOver;

    public bool InfiniteLife;

    public int X2BonusAmount;
    public int SlowBonusAmount;
    public int OneCatBonusAmount;

    public int CoinsAmount;

    public int DayCounter;
    public int EverydayBonusActivatedCounter;

    public DateTime LastOpenedTime;
    public DateTime EverydayBonusActivatedTime;

    /// <summary>
    /// Written first in the save file; a file with any other value is ignored and replaced by
    /// defaults.
    /// </summary>
    private const int SaveFormatVersion = 2;



    void Awake()
    {
        if (Instance == null)
        {

            DontDestroyOnLoad(gameObject);
            // Instance is assigned in Awake, so it is set before any Start method runs among the
            // objects loaded with this scene.
            Instance = this;

        }
        else if (Instance != this)
        {
            // A copy brought in by reloading a scene removes itself, keeping the first instance
            // and its values.
            Destroy(gameObject);
        }

    }

    void Start()
    {
        GameSettingsLoad();

        SetGameSettings();

        DetectDeviceType();
        // Losses allowed per round; GameManager subtracts TargetCatLoosed from this number to get
        // the remaining lives.
        if (InfiniteLife)
        {
            MaxCatLooseAllowed = 100;
        }
        else
        {
            MaxCatLooseAllowed = 10;
        }



    }

    public void SetGameSettings()
    {
        ScorePlusAmount = 1;
        // A missing key means the first launch: sound defaults to on, and the key is written so
        // later launches find it.
        if (PlayerPrefs.HasKey("PlaySound"))
        {
            Debug.Log("Has Sound Key" + PlayerPrefs.GetInt("PlaySound"));
            if (PlayerPrefs.GetInt("PlaySound") == 0)
            {
                Debug.Log("Has Sound OFF");
                PlaySound = false;
            }
            else
            {
                Debug.Log("Has Sound ON");
                PlaySound = true;
            }
        }
        else
        {
            PlayerPrefs.SetInt("PlaySound", 1);
            PlaySound = true;
        }
        PlayerPrefs.Save();
    }

    public void DetectDeviceType()
    {
        // systemMemorySize is in megabytes, so devices below 600 MB count as LOW.
        if (SystemInfo.systemMemorySize < 600)
        {
            UsedDeviceLevel = "LOW";
        }
        else
        {
            UsedDeviceLevel = "HIGH";
        }
    }

    public void SaveGameSettings()
    {
        // File.Create truncates any existing file, so each save replaces the whole file.
        FileStream file = File.Create(Application.persistentDataPath + "/playerinfo.dat");
        PlayerData data = new PlayerData();

        data.InfiniteLife = InfiniteLife;
        data.X2BonusAmount = X2BonusAmount;
        data.SlowBonusAmount = SlowBonusAmount;
        data.OneCatBonusAmount = OneCatBonusAmount;

        data.CoinsAmount = CoinsAmount;

        data.LastOpenedTime = LastOpenedTime;
        data.EverydayBonusActivatedTime = EverydayBonusActivatedTime;

        BinaryWriter writer = new BinaryWriter(file);
        // The field order must match ReadPlayerData exactly, and adding or reordering fields needs
        // a new SaveFormatVersion. Dates go through ToBinary, which keeps their Kind.
        writer.Write(SaveFormatVersion);
        writer.Write(data.InfiniteLife);
        writer.Write(data.X2BonusAmount);
        writer.Write(data.SlowBonusAmount);
        writer.Write(data.OneCatBonusAmount);
        writer.Write(data.CoinsAmount);
        writer.Write(data.LastOpenedTime.ToBinary());
        writer.Write(data.EverydayBonusActivatedTime.ToBinary());
        writer.Flush();
        file.Close();
    }
    public void GameSettingsLoad()
    {
        PlayerData data = null;
        if (File.Exists(Application.persistentDataPath + "/playerinfo.dat"))
        {
            data = ReadPlayerData(Application.persistentDataPath + "/playerinfo.dat");
        }

        // Null covers a missing file, another format version, or a short or malformed file; in
        // each case the defaults are saved at once. InfiniteLife is not set on this path and keeps
        // its current value.
        if (data != null)
        {
            InfiniteLife = data.InfiniteLife;
            X2BonusAmount = data.X2BonusAmount;
            SlowBonusAmount = data.SlowBonusAmount;
            OneCatBonusAmount = data.OneCatBonusAmount;

            CoinsAmount = data.CoinsAmount;

            LastOpenedTime = data.LastOpenedTime;
            EverydayBonusActivatedTime = data.EverydayBonusActivatedTime;
        }
        else
        {
            X2BonusAmount = 5;
            SlowBonusAmount = 5;
            OneCatBonusAmount = 5;

            CoinsAmount = 15;

            LastOpenedTime = DateTime.Now;
            EverydayBonusActivatedTime = DateTime.Now;
            SaveGameSettings();
        }
    }

    private static PlayerData ReadPlayerData(string path)
    {
        // Only end-of-stream and argument errors become null; other IO errors reach the caller,
        // and the finally block closes the file on every path.
        FileStream file = File.Open(path, FileMode.Open);
        try
        {
            BinaryReader reader = new BinaryReader(file);
            if (reader.ReadInt32() != SaveFormatVersion)
            {
                return null;
            }

            PlayerData data = new PlayerData();
            data.InfiniteLife = reader.ReadBoolean();
            data.X2BonusAmount = reader.ReadInt32();
            data.SlowBonusAmount = reader.ReadInt32();
            data.OneCatBonusAmount = reader.ReadInt32();
            data.CoinsAmount = reader.ReadInt32();
            data.LastOpenedTime = DateTime.FromBinary(reader.ReadInt64());
            data.EverydayBonusActivatedTime = DateTime.FromBinary(reader.ReadInt64());
            return data;
        }
        catch (EndOfStreamException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            return null;
        }
        finally
        {
            file.Close();
        }
    }

}

/// <summary>
/// Container for the saved fields; the save code writes them one by one with BinaryWriter, so the
/// Serializable attribute plays no part in that format.
/// </summary>
[Serializable]
class PlayerData
{

    public int X2BonusAmount;
    public int SlowBonusAmount;
    public int OneCatBonusAmount;

    public int CoinsAmount;

    public bool InfiniteLife;
    public DateTime LastOpenedTime;
    public DateTime EverydayBonusActivatedTime;

}
