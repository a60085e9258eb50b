// The host's part, in place of the game and its mod loader: builds the game's settings screen with
// the stand-in game's builder, loads the plug-in as the loader does, runs frames, and passes on the
// player's actions read from standard input, one a line. The plug-in's log prints as it comes.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

const float FrameSeconds = 0.1f;

ZInput.instance = new ZInput();
SettingsScreen screen = SettingsScreen.Build();
new GameObject("BepInEx_Manager").AddComponent<RadialRebind>();
Engine.RunFrame(FrameSeconds);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2);
    string argument = words.Length == 2 ? words[1].Trim() : null;
    switch (words[0])
    {
        case "open":
            screen.ShowPage("Radial");
            break;
        case "close":
            screen.ShowPage(null);
            break;
        case "wait" when float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
            for (int frame = 0; frame < Math.Round(seconds / FrameSeconds); frame++)
                Engine.RunFrame(FrameSeconds);
            break;
        case "click" when argument == null || argument == "attack":
            Click(argument == null ? "Radial/OpenRadialVisual/Button" : "KeyboardMouse/Attack/Button");
            break;
        case "key" when argument != null:
            ZInput.instance.PressKey(argument);
            break;
        case "show":
            Show(screen.transform, 0);
            break;
        default:
            Console.WriteLine("unknown action: " + line + " (open, close, wait <seconds>, click, click attack, key <key>, show)");
            break;
    }
}

void Click(string path)
{
    Transform button = screen.transform.Find(path);
    if (button == null)
        Console.WriteLine("no button at " + path);
    else
        button.GetComponent<Button>().onClick.Invoke();
}

// The stand-in for what the game draws: each object under the Panel, indented, with its name,
// whether it is shown, its world position and its text.
void Show(Transform transform, int depth)
{
    Text text = transform.GetComponent<Text>();
    Console.WriteLine(
        new string(' ', depth * 2) + transform.name
        + (transform.gameObject.activeInHierarchy ? " [shown]" : " [hidden]")
        + string.Format(CultureInfo.InvariantCulture, " at ({0:0.##}, {1:0.##})", transform.position.x, transform.position.y)
        + (text != null ? " \"" + text.text + "\"" : "")
    );
    foreach (Transform child in transform)
        Show(child, depth + 1);
}
