// The start: the person's commands (click, key, wait, show, tas, quit) and the real-time frame loop they run in.
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Reversi.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
    // Set once Application.quitting was raised (Program subscribes); frame loops stop then.
    public static volatile bool Ended;

    /// <summary>
    /// Starts when the class is first used, so it reads above zero by the first Frame; Frame, Wait
    /// and Tas all measure real time on it.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Start of the previous frame in seconds on clock; 0 means no frame has run yet.
    /// </summary>
    static double lastFrame;

    // Runs one frame with the real time passed since the previous one, then waits out a 1/60 s slot.
    public static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds;
        // The first frame gets 1/60 s; later frames get the real gap, capped at 1/3 s, so a 2 s
        // stall spent in a command reaches the game as one 0.333 s step.
        float delta = lastFrame == 0 ? 1f / 60 : (float)Math.Min(now - lastFrame, 1.0 / 3);
        lastFrame = now;
        UnityHost.RunFrame(delta);
        // Time left in this frame's 1/60 s slot, counted from its start: work taking 10 ms sleeps
        // about 6.7 ms, work over 16.7 ms sleeps not at all.
        double left = lastFrame + 1.0 / 60 - clock.Elapsed.TotalSeconds;
        if (left > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(left));
        }
    }

    /// <summary>
    /// Runs frames until the real time has passed or the game has quit; zero or a negative value
    /// runs none, and the wait may end up to one frame late.
    /// </summary>
    public static void Wait(float seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        while (!Ended && clock.Elapsed.TotalSeconds < end)
        {
            Frame();
        }
    }

    /// <summary>
    /// Invokes onClick directly, so the listeners run inside this call with no pointer event;
    /// inactive or non-interactable buttons are passed over, and among duplicate names whichever
    /// FindObjectsOfType yields first wins.
    /// </summary>
    public static string Click(string name)
    {
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Button)))
        {
            Button b = (Button)o;
            if (b.name == name && b.gameObject.activeInHierarchy && b.interactable)
            {
                b.onClick.Invoke();
                return "clicked " + name;
            }
        }
        return "no active, interactable button " + name;
    }

    public static string Key(string key)
    {
        if (key != "escape")
        {
            return "unknown key " + key;
        }
        UnityHost.PressKey(KeyCode.Escape);
        return "pressed escape";
    }

    /// <summary>
    /// Keeps the game running frame by frame while the request is pending, for up to 5 s of real
    /// time or until quit; a fault is reported by its inner exception's message.
    /// </summary>
    public static string Tas(int type, string message, string arg = null)
    {
        Task<string> reply = TasService.Request(type, message, arg);
        double end = clock.Elapsed.TotalSeconds + 5;
        while (!reply.IsCompleted && !Ended && clock.Elapsed.TotalSeconds < end)
        {
            Frame();
        }
        if (!reply.IsCompleted)
        {
            return "no reply";
        }
        return reply.IsFaulted ? "failed: " + reply.Exception.InnerException.Message : reply.Result;
    }

    /// <summary>
    /// Every loaded scene with its active labels and buttons, then, when a square named Surface0
    /// exists, the board as eight rows of eight characters.
    /// </summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            sb.Append("scene ").AppendLine(scene.name);
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                Describe(root.transform, sb);
            }
        }
        if (GameObject.Find("Surface0") != null)
        {
            sb.AppendLine("board");
            for (int row = 0; row < 8; row++)
            {
                sb.Append("  ");
                for (int col = 0; col < 8; col++)
                {
                    // Squares are numbered row by row from 0, so row 2, column 3 is Surface19.
                    sb.Append(Square(GameObject.Find("Surface" + (row * 8 + col))));
                }
                sb.AppendLine();
            }
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Depth first; an inactive object ends the walk for its whole subtree.
    /// </summary>
    static void Describe(Transform t, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        Text text = t.GetComponent<Text>();
        if (text != null)
        {
            sb.Append("  ").Append(t.name).Append(": ").Append(text.text);
            sb.AppendLine(text.fontStyle == FontStyle.Bold ? " (bold)" : string.Empty);
        }
        Button button = t.GetComponent<Button>();
        // Board squares carry both a Button and a Surface; they are left out here and drawn in the
        // board grid instead.
        if (button != null && t.GetComponent<Surface>() == null)
        {
            sb.Append("  [").Append(t.name).AppendLine(button.interactable ? "] on" : "] off");
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Describe(t.GetChild(i), sb);
        }
    }

    /// <summary>
    /// The first active child decides: Black gives B, White W, either valid-move sign +; a missing
    /// square gives '?' and none active '.'.
    /// </summary>
    static char Square(GameObject square)
    {
        if (square == null)
        {
            return '?';
        }
        foreach (Transform child in square.transform)
        {
            if (child.gameObject.activeSelf)
            {
                switch (child.name)
                {
                    case "Black": return 'B';
                    case "White": return 'W';
                    case "ValidSignBlack":
                    case "ValidSingWhite": return '+';
                }
            }
        }
        return '.';
    }

    // One command line; returns its output (empty for none).
    public static string Execute(string line)
    {
        // At most four words, so the fourth keeps the rest of the line: 'tas 2 hi a b' gives the
        // argument 'a b'.
        string[] words = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return string.Empty;
        }
        switch (words[0])
        {
            case "click":
                return words.Length > 1 ? Click(words[1]) : "usage: click NAME";
            case "key":
                return words.Length > 1 ? Key(words[1]) : "usage: key escape";
            case "wait":
                float seconds;
                // Invariant culture, so '0.5' parses the same on every locale.
                if (words.Length < 2 || !float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                {
                    return "usage: wait SECONDS";
                }
                Wait(seconds);
                return string.Empty;
            case "show":
                return Show();
            case "tas":
                int type;
                if (words.Length < 3 || !int.TryParse(words[1], out type))
                {
                    return "usage: tas TYPE MESSAGE [ARG]";
                }
                return Tas(type, words[2], words.Length > 3 ? words[3] : null);
            case "quit":
                Application.Quit();
                return string.Empty;
        }
        return "unknown command: " + words[0];
    }
}
