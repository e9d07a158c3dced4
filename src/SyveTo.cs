/*
 * Translates game text by loading one language file at start-up and rewriting each string assigned
 * to a UI text component. Awake reads the config, then LoadLanguageFiles picks a folder and one
 * .txt or .tsv file, and ParseFile fills the static Exact dictionary and Regexes list. Harmony
 * patches are applied only when at least one entry loaded. After that, TextPatches passes each
 * value assigned to a text property through Translate before the setter stores it. The lookup
 * tables and the Ready flag are static and shared with the patch, so they are filled before
 * patching begins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SyveTo
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class SyveToPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake. Translate reads it only for the LogMissing setting, so while it is null no
        /// missing text is logged.
        /// </summary>
        public static SyveToPlugin Instance;
        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// True only when the chosen file gave at least one exact or regex entry. While it is
        /// false, Translate returns its input unchanged.
        /// </summary>
        static bool Ready;
        ConfigEntry<bool> Enabled;
        ConfigEntry<string> FolderName;
        ConfigEntry<bool> LogMissing;
        ConfigEntry<string> PreferredFile;

        /// <summary>
        /// Keys are compared ordinally and ignore case, so "Start" and "START" share one entry. A
        /// later line with the same key overwrites the earlier one.
        /// </summary>
        static Dictionary<string, string> Exact = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Kept in file order, because Translate uses the first pattern that matches.
        /// </summary>
        static List<RegexReplacement> Regexes = new List<RegexReplacement>();
        static string ActiveFile = "";

        /// <summary>
        /// Pairs a compiled pattern with its replacement string, which Regex.Replace handles with
        /// its substitution syntax, such as $1.
        /// </summary>
        class RegexReplacement
        {
            public Regex Pattern;
            public string Replacement;
            public RegexReplacement(Regex p, string r) { Pattern = p; Replacement = r; }
        }

        void Awake()
        {
            Instance = this;
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Enable SyveTo translations");
            FolderName = Config.Bind("General", "FolderName", "SyveTo", "Name of the language folder (you create this folder yourself)");
            LogMissing = Config.Bind("Debug", "LogMissing", false, "Log texts that have no translation");
            PreferredFile = Config.Bind("General", "PreferredFile", "", "When multiple language files exist, use this exact filename");

            PrintBanner();

            // When disabled, no file is loaded and no patches are applied, so game text stays
            // untouched.
            if (!Enabled.Value) { Log.LogInfo("SyveTo disabled by config."); return; }

            LoadLanguageFiles();
            // With no usable entries, patching is skipped and the text setters are never
            // intercepted.
            if (!Ready) return;

            var harmony = new Harmony(PluginInfo.PLUGIN_GUID);
            // Scans this assembly for HarmonyPatch classes, which includes TextPatches.
            harmony.PatchAll(typeof(SyveToPlugin).Assembly);
            Log.LogInfo("SyveTo 1.0.1 ready | File: " + ActiveFile + " | Entries: " + Exact.Count);
        }

        void PrintBanner()
        {
            Log.LogInfo("+=============================================================+");
            Log.LogInfo("|                                                             |");
            Log.LogInfo("|      ███████╗██████╗ ██╗      █████╗ ███╗   ██╗ ██████╗     |");
            Log.LogInfo("|      ██╔════╝██╔══██╗██║     ██╔══██╗████╗  ██║██╔════╝     |");
            Log.LogInfo("|      █████╗  ██████╔╝██║     ███████║██╔██╗ ██║██║  ███╗    |");
            Log.LogInfo("|      ██╔══╝  ██╔═══╝ ██║     ██╔══██║██║╚██╗██║██║   ██║    |");
            Log.LogInfo("|      ███████╗██║     ███████╗██║  ██║██║ ╚████║╚██████╔╝    |");
            Log.LogInfo("|      ╚══════╝╚═╝     ╚══════╝╚═╝  ╚═╝╚═╝  ╚═══╝ ╚═════╝     |");
            Log.LogInfo("|                                                             |");
            Log.LogInfo("|          Independent Language System  v1.0.1              |");
            Log.LogInfo("|                                                             |");
            Log.LogInfo("|          Author : PrinoRel                               |");
            Log.LogInfo("|          Studio : GarriRen                                  |");
            Log.LogInfo("|                                                             |");
            Log.LogInfo("+=============================================================+");
        }

        void LoadLanguageFiles()
        {
            // Empties the shared state first so that a repeated call does not mix entries from two
            // files.
            Exact.Clear(); Regexes.Clear(); Ready = false; ActiveFile = "";

            // These roots are searched in this order. The first folder that exists wins even if it
            // holds no language files, and later roots are not checked.
            string[] searchRoots = {
                Path.Combine(Paths.BepInExRootPath, FolderName.Value),
                Path.Combine(Paths.ConfigPath, FolderName.Value),
                Path.Combine(Paths.PluginPath, FolderName.Value),
                Path.Combine(Paths.GameRootPath, FolderName.Value)
            };

            string root = null;
            for (int i = 0; i < searchRoots.Length; i++)
                if (Directory.Exists(searchRoots[i])) { root = searchRoots[i]; break; }

            if (root == null)
            {
                Log.LogWarning("SyveTo folder not found. Create a folder named \"" + FolderName.Value + "\" and place .txt / .tsv files inside it.");
                return;
            }

            var candidates = new List<string>();
            // Looks only at top-level files. Extensions are lower-cased, so ".TXT" also counts.
            string[] all = Directory.GetFiles(root, "*.*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < all.Length; i++)
            {
                string ext = Path.GetExtension(all[i]).ToLowerInvariant();
                if (ext == ".txt" || ext == ".tsv") candidates.Add(all[i]);
            }

            if (candidates.Count == 0)
            {
                Log.LogWarning("SyveTo folder exists but contains no .txt or .tsv files.");
                return;
            }

            // Example: with a.txt and B.tsv present, a PreferredFile of "b" matches B.tsv by its
            // name without extension. With PreferredFile empty, the sort picks a.txt.
            if (candidates.Count > 1)
            {
                string pref = PreferredFile.Value;
                if (!string.IsNullOrEmpty(pref))
                {
                    string matched = null;
                    for (int i = 0; i < candidates.Count; i++)
                    {
                        string name = Path.GetFileName(candidates[i]);
                        string nameNoExt = Path.GetFileNameWithoutExtension(candidates[i]);
                        if (string.Equals(name, pref, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(nameNoExt, pref, StringComparison.OrdinalIgnoreCase))
                        { matched = candidates[i]; break; }
                    }
                    if (matched != null)
                    {
                        Log.LogWarning("Multiple language files found. Using preferred: " + Path.GetFileName(matched));
                        candidates.Clear(); candidates.Add(matched);
                    }
                    else
                    {
                        Log.LogError("Multiple language files detected and PreferredFile does not match any:");
                        for (int i = 0; i < candidates.Count; i++) Log.LogError("  - " + Path.GetFileName(candidates[i]));
                        Log.LogError("Set PreferredFile in config or keep only one file.");
                        // Returning here leaves Ready false, so Awake applies no patches.
                        return;
                    }
                }
                else
                {
                    // The case-insensitive sort makes the pick independent of the order
                    // Directory.GetFiles returns files in.
                    candidates.Sort(StringComparer.OrdinalIgnoreCase);
                    Log.LogWarning("Multiple language files (" + candidates.Count + "). Auto-selecting: " + Path.GetFileName(candidates[0]));
                    for (int i = 1; i < candidates.Count; i++)
                        Log.LogWarning("  ignored: " + Path.GetFileName(candidates[i]));
                    string only = candidates[0];
                    candidates.Clear(); candidates.Add(only);
                }
            }

            string path = candidates[0];
            ParseFile(path);
            ActiveFile = Path.GetFileName(path);
            // A file whose entries were all invalid still counts as the active file but leaves the
            // plugin unpatched.
            Ready = (Exact.Count > 0 || Regexes.Count > 0);

            if (!Ready)
                Log.LogWarning("Language file contained no usable entries: " + ActiveFile);
            else
                Log.LogInfo("Loaded " + Exact.Count + " entries from " + ActiveFile);
        }

        /// <summary>
        /// Each trimmed line is skipped if blank or starting with # or //. Otherwise a tab after
        /// position 0 splits key and value, and if there is none, an = does. Tab is checked first,
        /// so "a=b&lt;TAB&gt;c" gives key "a=b". A line starting with its separator is ignored.
        /// Example: sr:"Level (\d+)" = Stufe $1 gives the pattern Level (\d+) with the replacement
        /// "Stufe $1".
        /// </summary>
        void ParseFile(string path)
        {
            // A read error is logged and leaves the tables as they were, so Ready is computed from
            // whatever was added.
            try
            {
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    string l = lines[i].Trim();
                    if (l.Length == 0 || l[0] == '#' || (l.Length > 1 && l[0] == '/' && l[1] == '/')) continue;

                    int tab = l.IndexOf('\t');
                    if (tab > 0) { AddExact(l.Substring(0, tab).Trim(), l.Substring(tab + 1).Trim()); continue; }

                    int eq = l.IndexOf('=');
                    if (eq > 0)
                    {
                        string key = l.Substring(0, eq).Trim();
                        string val = l.Substring(eq + 1).Trim();
                        if (key.StartsWith("sr:", StringComparison.OrdinalIgnoreCase))
                        {
                            string pat = key.Substring(3).Trim().Trim('"');
                            // A bad pattern is logged and skipped, and the remaining lines are
                            // still parsed.
                            try { Regexes.Add(new RegexReplacement(new Regex(pat, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant), val)); }
                            catch (Exception e) { Log.LogWarning("Invalid regex: " + e.Message); }
                        }
                        else AddExact(key, val);
                    }
                }
            }
            catch (Exception e) { Log.LogError("Could not read language file: " + e.Message); }
        }

        static void AddExact(string key, string value)
        {
            // An empty key or value is dropped, so the line "Hello=" adds nothing.
            if (key == null || key.Length == 0 || value == null || value.Length == 0) return;
            Exact[key] = value;
        }

        internal static string Translate(string original)
        {
            // Exact lookups come first, then lookups on tag-stripped text, then regexes. The first
            // hit returns.
            if (!Ready || original == null || original.Length == 0) return original;
            string t;
            if (Exact.TryGetValue(original, out t)) return t;

            // Removes rich-text tags: "<b>Start</b>" becomes "Start" and is looked up. The
            // translated value is returned without the tags.
            string noTag = Regex.Replace(original, "<[^>]+>", "").Trim();
            // The noTag != original check avoids repeating the lookup already made on the same
            // text.
            if (noTag.Length > 0 && noTag != original && Exact.TryGetValue(noTag, out t)) return t;

            // Patterns are tested against the original text, tags included. The first matching
            // pattern wins, and Replace rewrites every match in the string.
            for (int i = 0; i < Regexes.Count; i++)
                if (Regexes[i].Pattern.IsMatch(original))
                    return Regexes[i].Pattern.Replace(original, Regexes[i].Replacement);

            // LogDebug output appears only if BepInEx's log level lets debug messages through.
            if (Instance != null && Instance.LogMissing.Value)
                Log.LogDebug("[Missing] " + original);
            return original;
        }
    }

    [HarmonyPatch]
    static class TextPatches
    {
        /// <summary>
        /// Harmony patches every setter yielded here. Types are looked up by name, so a type whose
        /// assembly is not loaded, such as TextMeshPro's, is skipped without an error.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            string[] typeNames = { "UnityEngine.UI.Text", "TMPro.TMP_Text", "UnityEngine.TextMesh" };
            for (int i = 0; i < typeNames.Length; i++)
            {
                var t = AccessTools.TypeByName(typeNames[i]);
                if (t == null) continue;
                var setter = AccessTools.PropertySetter(t, "text");
                if (setter != null) yield return setter;
            }
        }

        /// <summary>
        /// Harmony binds the ref parameter by the setter's parameter name, value, so reassigning it
        /// changes what the setter stores.
        /// </summary>
        static void Prefix(ref string value)
        {
            // Null values are passed through as they are. Translate returns empty strings
            // unchanged.
            if (value != null) value = SyveToPlugin.Translate(value);
        }
    }
}
