// The start: registers the TAS service and the scenes, loads the lobby and runs frames in real time, one stdin command at a time.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        TasService.Register();
        Scenes.Register();
        Application.quitting += () => Commands.Ended = true;
        SceneManager.LoadScene("Main");

        // Lines are read on their own thread and run on the main thread between frames; null marks
        // the end of input.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.Add(null);
        });
        reader.IsBackground = true;
        reader.Start();

        while (!Commands.Ended)
        {
            string line;
            if (lines.TryTake(out line))
            {
                if (line == null)
                {
                    Application.Quit();
                    break;
                }
                Console.WriteLine("> " + line);
                string output = Commands.Execute(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            if (!Commands.Ended)
            {
                Commands.Frame();
            }
        }
        Console.Out.Flush();
        // Sockets and timers the game left open must not keep the process alive after quitting.
        Environment.Exit(0);
        return 0;
    }
}
