/*
 * Each test starts the plug-in through its private Awake in a fresh temporary game folder, then
 * checks the captured console log and what the three text components store after a text is set.
 * The constructor sends Console.Out to a StringWriter so the logger's lines can be searched;
 * Dispose restores the console, removes the Harmony patches under the plug-in's GUID and deletes
 * the folder. Config and language files must be written before Start, because the settings file is
 * read when the plug-in is built and Awake runs right after.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using SyveTo;
using Xunit;

// The plug-in's state is static and Harmony patches are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SyveToTests : IDisposable
{
    /// <summary>
    /// Relative to the game folder; it must match the path the plug-in's base constructor builds
    /// from Paths.ConfigPath and its GUID.
    /// </summary>
    const string Cfg = "BepInEx/config/com.garriren.syveto.cfg";
    /// <summary>
    /// A random name gives each test its own folder; nothing creates it until Write or Start, and
    /// Dispose's delete expects it to exist.
    /// </summary>
    readonly string game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// Captured before the constructor redirects output, so Dispose can put it back.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public SyveToTests() { Console.SetOut(output); }

    public void Dispose()
    {
        Console.SetOut(console);
        // Each test's Awake patches the setters again; drop the patches so they never stack.
        new Harmony(PluginInfo.PLUGIN_GUID).UnpatchAll(PluginInfo.PLUGIN_GUID);
        Directory.Delete(game, true);
    }

    string Log => output.ToString();

    void Write(string path, string content)
    {
        path = Path.Combine(game, path);
        // Creates every missing parent, including the game folder itself.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
    }

    /// <summary>
    /// Starts the plug-in in the game folder as BepInEx and Unity do.
    /// </summary>
    void Start()
    {
        Directory.CreateDirectory(game);
        // Must come before new SyveToPlugin(), whose constructor combines this path into the
        // config file name.
        Paths.GameRootPath = game;
        typeof(SyveToPlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new SyveToPlugin(), null);
    }

    /// <summary>
    /// Sets the text on all three components and returns what they store, which must agree.
    /// </summary>
    static string Show(string text)
    {
        var uiText = new UnityEngine.UI.Text { text = text };
        var tmpText = new TMPro.TMP_Text { text = text };
        var textMesh = new UnityEngine.TextMesh { text = text };
        // All three setters are patched, so any disagreement means one patch translated
        // differently.
        Assert.Equal(uiText.text, tmpText.text);
        Assert.Equal(uiText.text, textMesh.text);
        return uiText.text;
    }

    [Fact]
    public void StartLoadsTheFileAndTranslatesTexts()
    {
        Write("BepInEx/SyveTo/de.txt", "Start = Begin");
        Start();
        Assert.Contains("|          Studio : GarriRen", Log);
        Assert.Contains("[Info:SyveTo] SyveTo 1.0.1 ready | File: de.txt | Entries: 1", Log);
        Assert.Equal("Begin", Show("Start"));
    }

    [Fact]
    public void EnabledFalseChangesNoText()
    {
        Write("BepInEx/SyveTo/de.txt", "Start = Begin");
        // The "##" and "#" lines are skipped as comments; "Enabled = false" is stored under
        // "General.Enabled" and converted to a Boolean by Bind.
        Write(Cfg, "## Settings\n[General]\n# Setting type: Boolean\nEnabled = false\n");
        Start();
        Assert.Contains("[Info:SyveTo] SyveTo disabled by config.", Log);
        Assert.Equal("Start", Show("Start"));
    }

    [Fact]
    public void FolderNameIsLookedForInBepInExConfigPluginsThenGameFolder()
    {
        Write(Cfg, "[General]\nFolderName = Lang");
        Write("Lang/a.txt", "Start = Game");
        Write("BepInEx/plugins/Lang/b.txt", "Start = Plugins");
        Write("BepInEx/config/Lang/c.txt", "Start = Config");
        Start();
        // With copies in the game folder, plugins and config, getting "Config" shows the config
        // folder is searched first.
        Assert.Equal("Config", Show("Start"));
    }

    [Fact]
    public void FirstFolderFoundIsUsedEvenWithoutLanguageFiles()
    {
        Write("BepInEx/SyveTo/notes.csv", "Start = Csv");
        // This file is never read: BepInEx/SyveTo is found first and holds only a .csv file, so
        // the search stops there.
        Write("SyveTo/de.txt", "Start = Begin");
        Start();
        Assert.Contains("[Warning:SyveTo] SyveTo folder exists but contains no .txt or .tsv files.", Log);
        Assert.Equal("Start", Show("Start"));
    }

    [Fact]
    public void NoFolderLogsWhereToCreateIt()
    {
        Start();
        Assert.Contains("[Warning:SyveTo] SyveTo folder not found. Create a folder named \"SyveTo\"", Log);
    }

    [Theory]
    [InlineData("de", "Begin")]
    [InlineData("EN.TSV", "Go")]
    public void PreferredFilePicksOneByNameWithOrWithoutExtension(string preferred, string expected)
    {
        // "de" matches de.txt without its extension; "EN.TSV" matches en.tsv ignoring case. The
        // .tsv line separates key and value with a tab.
        Write(Cfg, "[General]\nPreferredFile = " + preferred);
        Write("BepInEx/SyveTo/de.txt", "Start = Begin");
        Write("BepInEx/SyveTo/en.tsv", "Start\tGo");
        Start();
        Assert.Equal(expected, Show("Start"));
    }

    [Fact]
    public void UnmatchedPreferredFileListsTheFilesAndLoadsNothing()
    {
        Write(Cfg, "[General]\nPreferredFile = fr");
        Write("BepInEx/SyveTo/de.txt", "Start = Begin");
        Write("BepInEx/SyveTo/en.tsv", "Start\tGo");
        Start();
        Assert.Contains("[Error:SyveTo] Multiple language files detected and PreferredFile does not match any:", Log);
        Assert.Contains("[Error:SyveTo]   - en.tsv", Log);
        Assert.Equal("Start", Show("Start"));
    }

    [Fact]
    public void WithoutPreferredFileTheFirstNameIgnoringCaseIsUsed()
    {
        Write("BepInEx/SyveTo/B.txt", "Start = B");
        // An ordinal sort would put "B" before "a"; ignoring case, a.txt comes first and B.txt is
        // reported as ignored.
        Write("BepInEx/SyveTo/a.txt", "Start = A");
        Start();
        Assert.Contains("[Warning:SyveTo]   ignored: B.txt", Log);
        Assert.Equal("A", Show("Start"));
    }

    [Fact]
    public void EntriesFollowTheFileFormat()
    {
        // The tab in "Quit\tLeave = now" splits first, so the value keeps " = now"; "start = Go"
        // replaces "Start"; "= NoKey" and "Empty =" are dropped, which is why "Empty" comes back
        // unchanged.
        Write("BepInEx/SyveTo/de.txt", string.Join("\n",
            "# Note = comment", "// Note = comment", "", "Quit\tLeave = now", "Start = Begin", "start = Go",
            "sr:\"^Day (\\d+)$\" = Tag $1", "sr:\"(\" = Broken", "= NoKey", "Empty ="));
        Start();
        Assert.Contains("[Warning:SyveTo] Invalid regex", Log);
        Assert.Contains("Entries: 2", Log);
        Assert.Equal("Leave = now", Show("Quit"));
        Assert.Equal("Go", Show("Start"));
        Assert.Equal("Tag 12", Show("Day 12"));
        Assert.Equal("Empty", Show("Empty"));
    }

    [Fact]
    public void FileWithoutUsableEntriesPatchesNothing()
    {
        Write("BepInEx/SyveTo/de.txt", "# only a comment\nStart =");
        Start();
        Assert.Contains("[Warning:SyveTo] Language file contained no usable entries: de.txt", Log);
        Assert.DoesNotContain("ready", Log);
        Assert.Equal("Start", Show("Start"));
    }

    [Fact]
    public void TranslationTriesExactThenTagStrippedThenFirstPattern()
    {
        // "^Day" also matches "Day 7", but the earlier pattern wins.
        Write("BepInEx/SyveTo/de.txt", "Start = Begin\nsr:\"^Day (\\d+)$\" = Tag $1\nsr:\"^Day\" = Never");
        Start();
        Assert.Equal("Begin", Show("START"));
        Assert.Equal("Begin", Show("<b>Start</b>"));
        Assert.Equal("Tag 7", Show("Day 7"));
        Assert.Equal("Hello", Show("Hello"));
        Assert.Equal("", Show(""));
        // Null and empty texts pass through unchanged, and unmatched ones are not logged unless
        // LogMissing is on.
        Assert.Null(Show(null));
        Assert.DoesNotContain("[Missing]", Log);
    }

    [Fact]
    public void LogMissingLogsUntranslatedTexts()
    {
        Write("BepInEx/SyveTo/de.txt", "Start = Begin");
        // The setting sits under [Debug], so ConfigFile keys it as "Debug.LogMissing".
        Write(Cfg, "[Debug]\nLogMissing = true");
        Start();
        Show("Start");
        Show("Hello");
        Assert.Contains("[Debug:SyveTo] [Missing] Hello", Log);
        Assert.DoesNotContain("[Missing] Start", Log);
    }
}
