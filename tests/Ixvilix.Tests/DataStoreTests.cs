/*
 * Checks that both stores keep their data in their files, with each reload made through a new
 * store on the same file.
 */
namespace Ixvilix.Tests;

public sealed class DataStoreTests : TempFolderTest
{
    [Fact]
    public void PairingCodeSurvivesRestartAndANewCodeReplacesIt()
    {
        var store = NewSettingsStore();
        Assert.Equal(string.Empty, store.Current.PairingSecret);

        string first = store.RegeneratePairingSecret();
        Assert.NotEmpty(first);
        Assert.Equal(first, NewSettingsStore().Current.PairingSecret);

        string second = store.RegeneratePairingSecret();
        // Each code is 8 characters from a 32-character alphabet, so two codes are equal with a
        // chance of 1 in 32^8.
        Assert.NotEqual(first, second);
        Assert.Equal(second, NewSettingsStore().Current.PairingSecret);
    }

    [Fact]
    public void BlockedListSurvivesRestartRemoveTakesAnEntryOutAndLookupIgnoresCase()
    {
        var store = NewBlockedAppStore();
        store.Add("Game.exe");
        store.Add("Microsoft.Game_8wekyb3d8bbwe!App");
        // Removal finds the entry even though the case differs.
        store.Remove("microsoft.game_8wekyb3d8bbwe!app");

        var reloaded = NewBlockedAppStore().All;
        Assert.Single(reloaded);
        Assert.Contains("GAME.EXE", reloaded);
    }
}
