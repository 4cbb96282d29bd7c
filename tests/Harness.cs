// Test harness: a clean engine with the host's scenes for each test, frames on game time, the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    private readonly List<string> log = new List<string>();
    private GameServer server;

    protected GameTest()
    {
        UnityHost.Reset();
        // Each test is a fresh launch of the app: Facebook starts uninitialized and logged out.
        typeof(Facebook.Unity.FB).GetProperty("IsInitialized").SetValue(null, false);
        typeof(Facebook.Unity.AccessToken).GetProperty("CurrentAccessToken").SetValue(null, null);
        NetworkComponent.ExecuteOnMainThread.Clear();
        TasService.Reset();
        TasService.Register();
        Scenes.Register();
        Application.logMessageReceived += (message, stackTrace, type) =>
        {
            lock (log)
            {
                log.Add(message);
            }
        };
    }

    protected void StartServer()
    {
        server = GameServer.Start();
    }

    protected void StopServer()
    {
        server.Stop();
        server = null;
    }

    /// <summary>
    /// Loads the lobby as the host does and runs its start-up to the end: the sign-in answered (or
    /// failed) and the last step cleared the progress text.
    /// </summary>
    protected void StartLobby()
    {
        SceneManager.LoadScene("Main");
        Assert.True(RunUntil(() => (Logged("www result") || Logged("www error")) && TextOf("ProgressText").text == string.Empty), "lobby start-up did not finish");
    }

    /// <summary>
    /// Runs frames of deltaTime game seconds until the condition holds; false after the given real
    /// seconds.
    /// </summary>
    protected static bool RunUntil(Func<bool> condition, double seconds = 20, float deltaTime = 0.1f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            UnityHost.RunFrame(deltaTime);
            Thread.Sleep(1);
        }
        return true;
    }

    protected static void Frames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++)
        {
            UnityHost.RunFrame(deltaTime);
        }
    }

    protected bool Logged(string text)
    {
        lock (log)
        {
            return log.Any(line => line != null && line.Contains(text));
        }
    }

    protected int CountLogged(string text)
    {
        lock (log)
        {
            return log.Count(line => line != null && line.Contains(text));
        }
    }

    protected static Text TextOf(string name)
    {
        GameObject go = GameObject.Find(name);
        return go == null ? null : go.GetComponent<Text>();
    }

    protected static bool Shown(string name)
    {
        return GameObject.Find(name) != null;
    }

    protected static void Click(string name)
    {
        Assert.Equal("clicked " + name, Commands.Click(name));
    }

    /// <summary>
    /// The board as the host's show command draws it: eight rows of B, W, + (hint) and '.'.
    /// </summary>
    protected static string[] Board()
    {
        string[] lines = Commands.Show().Split('\n');
        int start = Array.IndexOf(lines, "board");
        return start < 0 ? null : lines.Skip(start + 1).Take(8).Select(line => line.Trim()).ToArray();
    }

    protected static int Count(char piece)
    {
        string[] board = Board();
        return board == null ? 0 : board.Sum(row => row.Count(c => c == piece));
    }

    /// <summary>
    /// The name of the first hinted square, or null when there is none.
    /// </summary>
    protected static string FirstHint()
    {
        string[] board = Board();
        for (int row = 0; board != null && row < 8; row++)
        {
            int col = board[row].IndexOf('+');
            if (col >= 0)
            {
                return "Surface" + (row * 8 + col);
            }
        }
        return null;
    }

    public void Dispose()
    {
        if (server != null)
        {
            server.Stop();
        }
        UnityHost.Reset();
    }
}
