/*
 * Tests of a round, which the constructor opens from the menu after the base class has started the
 * game. Cats appear as clones named Cat1 to Cat3 under the spawner panel. The helpers find them by
 * name and wait in quarter-second steps for one to appear. The tests click cats, use bonuses,
 * pause and end the round, then check GlobalControl and the UI.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoundTests : GameTest
{
    public RoundTests()
    {
        // The base constructor has already started the game, so this runs on the menu it opened.
        Do("MainMenuManager StartPlay", "wait 0.1");
    }

    static string Cat(int type)
    {
        // For example, type 2 gives "Cat2(Clone)", the name Unity gives an instantiated prefab.
        return "Cat" + type + "(Clone)";
    }

    static string TargetCat
    {
        get { return Cat(GlobalControl.Instance.TargetCatType); }
    }

    static string[] CatsShown()
    {
        // Names of the spawner panel's direct children, in hierarchy order.
        return Manager.CatSpawnerPanel.transform.Cast<Transform>().Select(c => c.gameObject.name).ToArray();
    }

    // Runs the round until a cat of that name is there.
    static void WaitFor(string cat)
    {
        // At most 200 steps of 0.25 seconds, so about 50 seconds of game time before the assert
        // fails.
        for (int i = 0; i < 200 && !Shown(cat); i++)
        {
            Do("wait 0.25");
        }
        Assert.True(Shown(cat));
    }

    static Color ColorOf(string button)
    {
        return GameObject.Find(button).GetComponent<Image>().color;
    }

    static GameManager Manager
    {
        get { return GameObject.Find("GameManager").GetComponent<GameManager>(); }
    }

    [Fact]
    public void TheRoundOpensWithTheTargetCatShown()
    {
        // The background is one of the RandomGameBG textures, and only the CatToClick picture of
        // the target type is active.
        Assert.Contains(GameObject.Find("CameraBG").GetComponent<MeshRenderer>().material.mainTexture, Manager.RandomGameBG);
        Assert.InRange(Manager.MainCamera.fieldOfView, 48f, 49f);
        Assert.Equal("0", TextOf("ScoreCounter"));
        Assert.Equal("10", TextOf("LifeCounter"));
        Assert.InRange(Game.TargetCatType, 1, 3);
        Assert.Equal(new[] { "CatToClick" + Game.TargetCatType }, Manager.CatToClick.Where(c => c.activeInHierarchy).Select(c => c.name));
        Assert.True(GameObject.Find("X2BonusButton").GetComponent<Button>().enabled);
        Assert.True(Manager.gameObject.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void ClickedTargetCatsScoreAndMissedOnesCostLives()
    {
        // StartGame hides the target panel, and 3.6 seconds later two cats are on screen.
        Do("GameManager StartGame");
        Assert.False(Shown("ShowTargetCatPanel"));
        Do("wait 3.6");
        Assert.Equal(2, CatsShown().Length);

        WaitFor(TargetCat);
        // Clicking a target cat scores 1.
        Do(TargetCat + " OnCatClick");
        Assert.Equal(1, Game.TotalScore);
        Assert.Equal("1", TextOf("ScoreCounter"));

        WaitFor(TargetCat);
        // A target cat left unclicked for 3.6 seconds raises the lost count, and the life counter
        // shows 10 minus that count.
        int lost = Game.TargetCatLoosed;
        Do("wait 3.6");
        Assert.True(Game.TargetCatLoosed > lost);
        Assert.Equal((10 - Game.TargetCatLoosed).ToString(), TextOf("LifeCounter"));
        Assert.True(Game.SpawnCatAmountCoeff > 2);
    }

    [Fact]
    public void ACatOfAnotherTypeScoresNothing()
    {
        Do("GameManager StartGame");
        // TargetCatType % 3 + 1 always gives another type in 1 to 3: 1 gives 2, 2 gives 3 and 3
        // gives 1.
        string other = Cat(Game.TargetCatType % 3 + 1);
        WaitFor(other);
        int lost = Game.TargetCatLoosed;
        Do(other + " OnCatClick");
        Assert.Equal(0, Game.TotalScore);
        Assert.Equal(lost, Game.TargetCatLoosed);
    }

    [Fact]
    public void TheRoundEndsAtNoLivesLeft()
    {
        Do("GameManager StartGame");
        // Up to 60 waits of 5 seconds with no clicks. The round ends with score "0!", lives "0"
        // and the spawner hidden.
        for (int i = 0; i < 60 && !Game.GameOver; i++)
        {
            Do("wait 5");
        }
        Assert.True(Shown("GameOverPanel"));
        Assert.Equal("0!", TextOf("GameOverResultText"));
        Assert.Equal("0", TextOf("LifeCounter"));
        Assert.False(Shown("CatSpawnerPanel"));
    }

    [Fact]
    public void BonusesTakeAChargeAndCountDown()
    {
        // X2BonusOn takes one charge (5 to 4) and disables its button. The one-cat bonus greys its
        // button and makes both cats the target type. After 4 seconds the X2 counter reads 11, so
        // it counts down from 15.
        Do("GameManager StartGame", "GameManager X2BonusOn 2", "GameManager OneCatBonusOn", "wait 4");
        Assert.Equal(4, Game.X2BonusAmount);
        Assert.False(GameObject.Find("X2BonusButton").GetComponent<Button>().enabled);
        Assert.Equal((Color)new Color32(23, 23, 23, 196), ColorOf("OneCatBonusButton"));
        Assert.Equal("11", TextOf("X2BonusCounter"));
        Assert.Equal(new[] { TargetCat, TargetCat }, CatsShown());

        Do(TargetCat + " OnCatClick");
        // Under X2 one click scores 2.
        Assert.Equal(2, Game.TotalScore);

        // At 15.5 seconds X2 has ended: the button is enabled again, the score step is back to 1,
        // the counter is empty, and the one-cat bonus is off too.
        Do("wait 11.5");
        Assert.True(GameObject.Find("X2BonusButton").GetComponent<Button>().enabled);
        Assert.Equal(1, Game.ScorePlusAmount);
        Assert.Equal("", TextOf("X2BonusCounter"));
        Assert.False(Game.OneCatBonusActive);

        float speed = Game.SpawnCatSpeedCoeff;
        Do("GameManager SlowBonusOn");
        // The slow bonus adds 1 to the speed factor, with the range allowing for float error. It
        // is still on at 44 seconds and off by 45.1.
        Assert.InRange(Game.SpawnCatSpeedCoeff, speed + 0.99f, speed + 1);
        Do("wait 44");
        Assert.True(Game.SlowBonusActive);
        Do("wait 1.1");
        Assert.False(Game.SlowBonusActive);
        Assert.Equal(Color.white, ColorOf("SlowBonusButton"));
    }

    [Fact]
    public void ABonusWithoutChargesDoesNothingAndTheLastOneStaysOff()
    {
        Game.X2BonusAmount = 1;
        Game.SlowBonusAmount = 0;
        // PlayAgain starts a new round with these counts. With no slow charges its button is
        // tinted and pressing it does nothing.
        Do("GameManager PlayAgain", "wait 0.1", "GameManager StartGame");
        Assert.Equal((Color)new Color32(255, 156, 156, 189), ColorOf("SlowBonusButton"));
        Do("GameManager SlowBonusOn");
        Assert.False(Game.SlowBonusActive);

        // The last X2 charge still works and ends after 15 seconds. Its button then stays disabled
        // because no charges remain.
        Do("GameManager X2BonusOn 2", "wait 15.1");
        Assert.False(Game.X2BonusActive);
        Assert.Equal(1, Game.ScorePlusAmount);
        Assert.False(GameObject.Find("X2BonusButton").GetComponent<Button>().enabled);
    }

    [Fact]
    public void PauseClearsTheCatsAndResumeGoesOn()
    {
        // Escape during a round pauses it and removes every cat. After resuming, two cats are back
        // 3.6 seconds later.
        Do("GameManager StartGame", "wait 3.6", "key Escape");
        Assert.True(Shown("PausePanel"));
        Assert.False(Game.GameIsRunning);
        Assert.Empty(CatsShown());

        Do("GameManager ResumeGame", "wait 0.3");
        Assert.False(Shown("PausePanel"));
        Do("wait 3.6");
        Assert.Equal(2, CatsShown().Length);
    }

    [Fact]
    public void AfterGameOverShareAgainAndBackToTheMenu()
    {
        // Reaching the allowed losses ends the round on the next frame.
        Game.TargetCatLoosed = Game.MaxCatLooseAllowed;
        Do("wait 0.1");
        Assert.True(Shown("GameOverPanel"));

        // The buttons are hidden while the 1080x1920 picture is taken and come back once the share
        // sheet is printed a frame later.
        Manager.ShareResult();
        Assert.False(Shown("GameOverButtonsPanel"));
        Assert.Contains("Share sheet: picture 1080x1920", Output("wait 0"));
        Assert.True(Shown("GameOverButtonsPanel"));

        // PlayAgain resets the score step to 1 and the lives to 10 even with X2 just turned on.
        Do("GameManager X2BonusOn 2", "GameManager PlayAgain", "wait 0.1");
        Assert.False(Game.GameOver);
        Assert.Equal(1, Game.ScorePlusAmount);
        Assert.Equal("10", TextOf("LifeCounter"));

        // The menu shows the X2 count set here and the 15 coins, so it reads the values held in
        // GlobalControl.
        Game.X2BonusAmount = 3;
        Do("GameManager MainMenu", "wait 0.1");
        Assert.Equal("15", TextOf("CoinsAmount"));
        Assert.Equal("3", TextOf("X2BonusAmount"));
    }
}
