using System;
using UnityEngine;

namespace Host
{
    /// <summary>The game's start: plays Unity's part for the two scenes and reads commands from standard input.</summary>
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Scenes.RegisterAll();
            EngineHost.LoadScene(Scenes.MenuScene);
            // The first frame runs the Starts, as Unity does before anything is seen.
            Commands.Wait(0f);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Commands.Run(line, Console.Out))
                {
                    break;
                }
            }
        }
    }
}
