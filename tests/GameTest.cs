/*
 * Base class for tests that drive the game through text commands. Each test object gets a new
 * temporary data folder, sets the test switches of the ads and purchasing libraries, and starts
 * the game on that folder. Subclasses then send commands with Do, capture console text with
 * Output, and look up scene objects by name.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The tests share the engine's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the start does, on a new data folder.
public abstract class GameTest
{
    /// <summary>
    /// A new temporary subdirectory per test object, so each test reads and writes its own save
    /// file.
    /// </summary>
    protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;

    protected GameTest()
    {
        // Purchases are refused and ads are supported, ready and watched to the end unless a test
        // changes this. The switches are set before Program.Start so the started game sees them.
        UnityPurchasing.TestApprovesPurchases = false;
        Advertisement.TestAdSupported = true;
        Advertisement.TestAdInitialized = true;
        Advertisement.TestAdReady = true;
        Advertisement.TestAdResult = ShowResult.Finished;
        Program.Start(Folder);
    }

    protected static GlobalControl Game
    {
        get { return GlobalControl.Instance; }
    }

    protected static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Execute(line);
        }
    }

    protected static string Output(params string[] lines)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Do(lines);
        }
        finally
        {
            // Restored in finally so that a command that throws does not leave the console
            // redirected for later tests.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    protected static bool Shown(string name)
    {
        // GameObject.Find only returns active objects, so a hidden panel counts as not shown.
        return GameObject.Find(name) != null;
    }

    protected static string TextOf(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    protected static string SpriteOf(string name)
    {
        return GameObject.Find(name).GetComponent<Image>().sprite.name;
    }
}
