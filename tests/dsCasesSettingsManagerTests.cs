/*
 * Loads the case settings from src/App_Data and checks three things: the status settings of each
 * case type, mail routing by keywords, and the defaults kept when no settings file is found.
 */
using System.IO;
using Xunit;

public class dsCasesSettingsManagerTests
{
    private static dsCasesSettingsManager Load()
    {
        dsCasesSettingsManager manager = new dsCasesSettingsManager(Path.Combine(Site.Root, "App_Data"));
        manager.LoadFromFile();
        return manager;
    }

    [Fact]
    public void LoadsStatusSettingsByCaseType()
    {
        dsCasesSettingsManager manager = Load();
        Assert.False(manager.DefaultEmailForNewCases);
        dsCaseStatus waiting = manager.GetSettingsByCaseType((int)CaseType.DS_CASE_TYPE_SUPPORT)[2];
        Assert.True(waiting.Mail);
        Assert.False(waiting.Show);
        Assert.Equal("SupportWaiting", waiting.Template);
        Assert.False(waiting.Log);
        Assert.True(waiting.Web);
        // A case type with no settings of its own, here 42, gets the general settings list object
        // itself, not a copy.
        Assert.Same(manager.GeneralCasesSettings, manager.GetSettingsByCaseType(42));
        Assert.Equal("GeneralOpen", manager.GetSettingsByCaseType(42)[0].Template);
    }

    [Fact]
    public void RoutesMailByKeywords()
    {
        dsCasesSettingsManager manager = Load();
        Assert.Equal(1, manager.GetCaseSettings("Printer out of PAPER", "").CaseType);
        Assert.Equal(1, manager.GetCaseSettings("printer", "it is jammed again").CaseType);
        Assert.Equal(2, manager.GetCaseSettings("New orders", "one more licence please").CaseType);
        // Neither mail matches a keyword entry, so the last entry, whose Keywords is empty, serves
        // as the fallback.
        Assert.Equal("", manager.GetCaseSettings("printers", "paper").Keywords);
        Assert.Equal("", manager.GetCaseSettings("Hello", "nothing to see").Keywords);

        // Once that catch-all entry is removed, unmatched mail gets null.
        manager.IncomingCasesSettings.RemoveAt(manager.IncomingCasesSettings.Count - 1);
        Assert.Null(manager.GetCaseSettings("Hello", "nothing to see"));
    }

    [Fact]
    public void MissingFileLeavesDefaults()
    {
        // The src folder holds no settings file, and LoadFromFile then keeps the defaults without
        // throwing.
        dsCasesSettingsManager manager = new dsCasesSettingsManager(Site.Root);
        manager.LoadFromFile();
        Assert.True(manager.DefaultEmailForNewCases);
        Assert.Empty(manager.SupportCasesSettings);
        Assert.Empty(manager.IncomingCasesSettings);
    }
}
