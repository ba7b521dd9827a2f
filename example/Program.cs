// The start. It does the engine's part and no more: it builds each scene's objects as the scene
// would, loads "mainMenuScene" and turns typed lines into input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Program
{
    // The objects that the scenes hold inside a panel.
    static readonly Dictionary<string, string> Parents = new Dictionary<string, string>
    {
        { "BonusImage", "BuyBonusConfirmPanel" },
        { "SuccessBonusImage", "BonusBuySuccessPanel" },
        { "AdsSuccessMessage", "CoinsByAdsSuccessPanel" },
        { "AdsErrorMessage", "CoinsByAdsErrorPanel" },
        { "PurchaseAmountText", "SuccessPurchasePanel" },
        { "EverydayBonusAmountText", "EverydayBonusPanel" },
        { "CatToClick", "ShowTargetCatPanel" },
        { "GameOverResultText", "GameOverPanel" },
        { "GameOverButtonsPanel", "GameOverPanel" },
    };

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cats"));
        string line;
        while (!EngineLoop.quit && (line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    public static void Start(string dataFolder)
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(dataFolder);
        Application.persistentDataPath = dataFolder;
        EngineLoop.Scenes["mainMenuScene"] = BuildMainMenu;
        EngineLoop.Scenes["mainScene"] = BuildRound;
        SceneManager.LoadScene("mainMenuScene");
        EngineLoop.Frame();
    }

    // One typed line, then one frame.
    public static void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        if (words[0] == "wait")
        {
            EngineLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
        }
        else if (words[0] == "key")
        {
            EngineLoop.PressKey(Enum.Parse<KeyCode>(words[1]));
        }
        else if (words[0] == "show")
        {
            Show();
        }
        else
        {
            Press(words);
        }
        EngineLoop.Frame();
    }

    // A button press: a public method on a component of the named active object.
    static void Press(string[] words)
    {
        GameObject target = GameObject.Find(words[0]);
        foreach (MonoBehaviour component in target == null || words.Length < 2 ? new MonoBehaviour[0] : target.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = component.GetType().GetMethod(words[1]);
            if (method != null)
            {
                ParameterInfo[] parameters = method.GetParameters();
                method.Invoke(component, parameters.Length == 0 ? null : new[] { Argument(parameters[0].ParameterType, words.Length > 2 ? words[2] : "") });
                return;
            }
        }
        Console.WriteLine("No active object '" + words[0] + "' with a method '" + (words.Length > 1 ? words[1] : "") + "'.");
    }

    static object Argument(Type type, string text)
    {
        if (type == typeof(GameObject))
        {
            return EngineLoop.Objects.FirstOrDefault(o => o.name == text);
        }
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // Each active object, with its text or its image's sprite; "(off)" for a disabled button.
    static void Show()
    {
        foreach (GameObject o in EngineLoop.Objects.Where(o => o.activeInHierarchy))
        {
            Text text = o.GetComponent<Text>();
            Image image = o.GetComponent<Image>();
            Button button = o.GetComponent<Button>();
            string shown = text != null ? ": " + text.text : image != null && image.sprite != null ? ": " + image.sprite.name : "";
            Console.WriteLine(o.name + shown + (button != null && !button.enabled ? " (off)" : ""));
        }
    }

    static void BuildMainMenu()
    {
        new GameObject("GlobalControl").AddComponent<GlobalControl>();
        GameObject manager = new GameObject("MainMenuManager");
        Wire(manager.AddComponent<MainMenuManager>());
        PurchaseManager purchases = manager.AddComponent<PurchaseManager>();
        purchases.IAPConsumableNames = new[] { "com.dp.papandapanda.250coins", "com.dp.papandapanda.500coins", "com.dp.papandapanda.1000coins", "com.dp.papandapanda.2500coins" };
        purchases.IAPNonConsumableNames = new[] { "infinitelife" };
        // Music, button, error.
        for (int i = 0; i < 3; i++)
        {
            manager.AddComponent<AudioSource>();
        }
    }

    static void BuildRound()
    {
        GameObject manager = new GameObject("GameManager");
        Wire(manager.AddComponent<GameManager>());
        // Game song, button, cat died, X2, slow, one cat.
        for (int i = 0; i < 6; i++)
        {
            manager.AddComponent<AudioSource>();
        }
        // Hidden cat templates, one a type, named Cat1 to Cat3; the spawned ones are "Cat1(Clone)".
        Make("CatSpawnerPanel").AddComponent<CatSpawner>().Cats = Enumerable.Range(1, 3).Select(type =>
        {
            GameObject cat = new GameObject("Cat" + type);
            cat.AddComponent<Image>();
            cat.AddComponent<Button>();
            cat.AddComponent<Cat>().CatType = type;
            cat.SetActive(false);
            return cat;
        }).ToArray();
    }

    // Each public field of a manager gets an object named after it.
    static void Wire(MonoBehaviour manager)
    {
        foreach (FieldInfo field in manager.GetType().GetFields())
        {
            object value = null;
            if (field.FieldType == typeof(GameObject))
            {
                value = Panel(field.Name);
            }
            else if (field.FieldType == typeof(GameObject[]))
            {
                value = new[] { Panel(field.Name + "1"), Panel(field.Name + "2"), Panel(field.Name + "3") };
            }
            else if (field.FieldType == typeof(Text))
            {
                value = Make(field.Name).AddComponent<Text>();
            }
            else if (field.FieldType == typeof(Sprite))
            {
                value = new Sprite { name = field.Name };
            }
            else if (field.FieldType == typeof(Camera))
            {
                value = Make(field.Name).AddComponent<Camera>();
            }
            else if (field.FieldType == typeof(Texture2D[]))
            {
                value = Enumerable.Range(1, 3).Select(i => new Texture2D(1, 1, TextureFormat.RGB24, false) { name = "Background" + i }).ToArray();
            }
            if (value != null)
            {
                field.SetValue(manager, value);
            }
        }
    }

    // An object with an image; a button when its name says so; a popup panel stays hidden until opened.
    static GameObject Panel(string name)
    {
        GameObject made = Make(name);
        made.AddComponent<Image>();
        if (name.EndsWith("Button"))
        {
            made.AddComponent<Button>();
        }
        if (name == "CameraBG")
        {
            made.AddComponent<MeshRenderer>();
            made.transform.position = new Vector3(0, 0, 10);
            made.transform.localScale = new Vector3(16, 9, 1);
        }
        return made;
    }

    // The object of that name in the scene being built, made (inside its panel) when it is not there yet.
    static GameObject Make(string name)
    {
        GameObject made = EngineLoop.Objects.FirstOrDefault(o => o.name == name);
        if (made == null)
        {
            made = new GameObject(name);
            if (Parents.TryGetValue(name.TrimEnd('1', '2', '3'), out string parent))
            {
                made.transform.parent = Make(parent).transform;
            }
            else if (name.EndsWith("Panel"))
            {
                made.SetActive(false);
            }
        }
        return made;
    }
}
