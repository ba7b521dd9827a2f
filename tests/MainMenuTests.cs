/*
 * Main-menu tests that call menu methods through commands naming an object and a method. They
 * restart the game on the same folder to check what was saved, and they set the test ad and store
 * switches to reach each branch. The "wait" commands let time pass so that delayed panel closes
 * and ad timeouts take place.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

public class MainMenuTests : GameTest
{
    static bool MusicPlays()
    {
        // The menu music is the AudioSource on the MainMenuManager object.
        return GameObject.Find("MainMenuManager").GetComponent<AudioSource>().isPlaying;
    }

    [Fact]
    public void OpeningTheGameShowsTheDefaultsAndPlaysMusic()
    {
        // A new folder gives 15 coins, 5 of each bonus and 10 allowed losses, and the save file
        // exists right after start.
        Assert.Equal("15", TextOf("CoinsAmount"));
        Assert.Equal(new[] { "5", "5", "5" }, new[] { TextOf("X2BonusAmount"), TextOf("SlowBonusAmount"), TextOf("OneCatBonusAmount") });
        Assert.Equal(10, Game.MaxCatLooseAllowed);
        Assert.True(File.Exists(Folder + "/playerinfo.dat"));
        Assert.True(Game.PlaySound);
        Assert.True(MusicPlays());
    }

    [Fact]
    public void DailyBonusGivesCoinsByDayCounterAndIsSaved()
    {
        // Both times are moved two days back and saved, so the restart finds the bonus due. 15
        // coins become 17 and the counter reads 2.
        Game.LastOpenedTime = Game.EverydayBonusActivatedTime = DateTime.Now.AddDays(-2);
        Game.SaveGameSettings();

        Program.Start(Folder);
        Assert.Equal("17", TextOf("CoinsAmount"));
        Assert.Equal("2", TextOf("EverydayBonusAmountText"));
        Do("wait 3");
        Assert.False(Shown("EverydayBonusPanel"));

        // A second restart on the same day gives nothing more: the coins stay 17 and the panel is
        // not shown.
        Program.Start(Folder);
        Assert.Equal("17", TextOf("CoinsAmount"));
        Assert.False(Shown("EverydayBonusPanel"));

        // Opened again the next day: the bonus is due once more.
        Game.EverydayBonusActivatedTime = DateTime.Now.AddDays(-1);
        Game.SaveGameSettings();
        Program.Start(Folder);
        // With the bonus due again, 17 becomes 19.
        Assert.Equal("19", TextOf("CoinsAmount"));
    }

    [Fact]
    public void SoundOffIsKeptAcrossRestarts()
    {
        // SetSoundManager toggles the sound. The first call turns it off, and the sprite and the
        // music follow. The off state survives a restart, and a second call turns the sound back
        // on.
        Do("MainMenuManager SetSoundManager");
        Assert.Equal("SoundOFF", SpriteOf("SoundButton"));
        Assert.False(MusicPlays());

        Program.Start(Folder);
        Assert.False(Game.PlaySound);
        Assert.Equal("SoundOFF", SpriteOf("SoundButton"));
        Assert.False(MusicPlays());

        Do("MainMenuManager SetSoundManager");
        Assert.Equal("SoundON", SpriteOf("SoundButton"));
        Assert.True(MusicPlays());
    }

    [Fact]
    public void BuyingABonusTakesItsPriceAndIsSaved()
    {
        // A slow bonus costs 9 coins and gives 5 charges: coins go from 15 to 6 and the count from
        // 5 to 10, and both are read back after a restart.
        Do("MainMenuManager OnBonusButtonPress SlowBonus");
        Assert.True(Shown("BuyBonusConfirmPanel"));
        Assert.Equal("SlowBonusImage", SpriteOf("BonusImage"));

        Do("MainMenuManager OnBuyBonusConfirm");
        Assert.True(Shown("BonusBuySuccessPanel"));
        // Three seconds are enough for both the confirm panel and the success panel to close.
        Do("wait 3");
        Assert.False(Shown("BuyBonusConfirmPanel"));
        Assert.False(Shown("BonusBuySuccessPanel"));

        Program.Start(Folder);
        Assert.Equal("6", TextOf("CoinsAmount"));
        Assert.Equal("10", TextOf("SlowBonusAmount"));
    }

    [Fact]
    public void TooFewCoinsShowTheErrorAndLaterClosesTheConfirmPanel()
    {
        // Six coins are fewer than the 9 the slow bonus cost above, so the confirm shows the error
        // panel and neither coins nor charges change. First, Later closes a confirm panel after a
        // short wait.
        Game.CoinsAmount = 6;
        Do("MainMenuManager OnBonusButtonPress X2Bonus", "MainMenuManager OnLaterButtonPress", "wait 1");
        Assert.False(Shown("BuyBonusConfirmPanel"));

        Do("MainMenuManager OnBonusButtonPress SlowBonus", "MainMenuManager OnBuyBonusConfirm");
        Assert.True(Shown("BonusBuyErrorPanel"));
        Assert.Equal(6, Game.CoinsAmount);
        Assert.Equal(5, Game.SlowBonusAmount);
    }

    [Fact]
    public void StorePurchasesAnswerUnpaidUnlessApproved()
    {
        // With approval off, consumable 0 opens the error panel and the coins stay at 15.
        Do("MainMenuManager BuyConsumable 0");
        Assert.True(Shown("ErrorPurchasePanel"));
        Assert.Equal(15, Game.CoinsAmount);

        UnityPurchasing.TestApprovesPurchases = true;
        // Consumable 2 adds 1000 coins: 15 becomes 1015, and the panel text shows the amount.
        Do("MainMenuManager BuyConsumable 2");
        Assert.Equal("1015", TextOf("CoinsAmount"));
        Assert.Equal("1000", TextOf("PurchaseAmountText"));

        // Non-consumable 0 is the infinite life. After a restart both it (100 allowed losses) and
        // the 1015 coins are kept.
        Do("wait 3", "MainMenuManager BuyNonConsumable 0");
        Assert.Equal("Infinite Life Activated!", TextOf("PurchaseAmountText"));
        Program.Start(Folder);
        Assert.Equal(1015, Game.CoinsAmount);
        Assert.Equal(100, Game.MaxCatLooseAllowed);
    }

    [Fact]
    public void AfterARoundPurchasesOpenTheirPanelInTheNewMenu()
    {
        // Playing a round and going back reloads the menu, so the purchase panels must be found in
        // the new menu.
        Do("MainMenuManager StartPlay", "wait 1", "GameManager MainMenu", "wait 1", "MainMenuManager BuyConsumable 1");
        Assert.True(Shown("ErrorPurchasePanel"));

        UnityPurchasing.TestApprovesPurchases = true;
        Do("wait 3", "MainMenuManager BuyNonConsumable 0");
        Assert.True(Shown("SuccessPurchasePanel"));
    }

    [Fact]
    public void RestoringPurchasesSaysWhyItCannot()
    {
        // The reason is printed to the console, and Output captures it.
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", Output("MainMenuManager RestorePurchases"));
    }

    [Fact]
    public void AFinishedAdGivesFiveCoins()
    {
        // A finished ad adds 5 coins, 15 to 20. The confirm and loading panels close within a
        // second, and the coins are saved.
        Do("MainMenuManager OpenNewMenuPanel WatchAdsConfirmPanel", "wait 1");
        Assert.True(Shown("WatchAdsConfirmPanel"));

        Do("MainMenuManager ShowRevardedVideo");
        Assert.Equal("20", TextOf("CoinsAmount"));
        Assert.True(Shown("CoinsByAdsSuccessPanel"));
        Do("wait 1");
        Assert.False(Shown("WatchAdsConfirmPanel"));
        Assert.False(Shown("LoadingPanel"));

        Program.Start(Folder);
        Assert.Equal("20", TextOf("CoinsAmount"));
    }

    [Theory]
    [InlineData(true, ShowResult.Skipped, "Please watch ads fully.")]
    [InlineData(true, ShowResult.Failed, "Check internet connection.")]
    [InlineData(false, ShowResult.Finished, "Check internet connection.")]
    public void AnAdNotWatchedToItsEndGivesNothing(bool ready, ShowResult result, string message)
    {
        // When the ad is ready, its result picks the message: a skipped ad asks to watch fully and
        // a failed one points to the connection. When it is not ready, the error is only checked
        // after 16 seconds.
        Advertisement.TestAdReady = ready;
        Advertisement.TestAdResult = result;
        Do("MainMenuManager ShowRevardedVideo", ready ? "wait 0.1" : "wait 16");
        Assert.True(Shown("CoinsByAdsErrorPanel"));
        Assert.Equal(message, TextOf("AdsErrorMessage"));
        Assert.Equal(15, Game.CoinsAmount);
    }

    [Theory]
    [InlineData(false, true, "wait 1")]
    [InlineData(true, false, "wait 17")]
    public void WithoutAdsTheLoadingPanelClosesWithTheError(bool supported, bool initialized, string wait)
    {
        // Ads that are not supported give the error within a second. Ads that are supported but
        // not initialized need 17 seconds before the loading panel closes with the error.
        Advertisement.TestAdSupported = supported;
        Advertisement.TestAdInitialized = initialized;
        Do("MainMenuManager ShowRevardedVideo", wait);
        Assert.False(Shown("LoadingPanel"));
        Assert.True(Shown("CoinsByAdsErrorPanel"));
        Assert.Equal("Check internet connection.", TextOf("AdsErrorMessage"));
    }

    [Fact]
    public void TheBackKeyQuits()
    {
        // Escape in the menu sets the engine loop's quit flag.
        Do("key Escape");
        Assert.True(EngineLoop.quit);
    }

    [Fact]
    public void PlayLoadsTheRound()
    {
        // StartPlay replaces the menu scene with the round scene.
        Do("MainMenuManager StartPlay", "wait 0.1");
        Assert.True(Shown("GameManager"));
        Assert.False(Shown("MainMenuManager"));
    }
}
