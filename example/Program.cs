// The host's part, and no more: plays BepInEx starting SyveTo in a game folder (the argument, else
// the current folder) and the game setting each line of standard input as a text.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using SyveTo;

Paths.GameRootPath = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
var plugin = new SyveToPlugin();
// Unity calls the plug-in's private Awake once it is created.
typeof(SyveToPlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

var uiText = new UnityEngine.UI.Text();
var tmpText = new TMPro.TMP_Text();
var textMesh = new UnityEngine.TextMesh();
string line;
while ((line = Console.ReadLine()) != null)
{
    uiText.text = line;
    tmpText.text = line;
    textMesh.text = line;
    Console.WriteLine(uiText.text + " | " + tmpText.text + " | " + textMesh.text);
}
