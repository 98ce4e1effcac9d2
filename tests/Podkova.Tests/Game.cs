/*
 * Starts the game for a test as the player does, with its own empty persistent data folder, and
 * sends the player's commands. The stand-in has one scene per process, so tests run one at a time.
 */
using System;
using System.IO;
using Podkova;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Podkova.Tests
{
    public static class Game
    {
        /// <summary>Starts a new game in a fresh data folder (or the one given, to restart) and returns it.</summary>
        public static string Start(string dataFolder = null)
        {
            dataFolder ??= Path.Combine(Path.GetTempPath(), "podkova-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataFolder);
            StandInPlayer.Start();
            return dataFolder;
        }

        /// <summary>Runs the commands, one a line, and returns what the last one printed.</summary>
        public static string Run(params string[] commands)
        {
            var output = "";
            foreach (var command in commands) output = StandInPlayer.Execute(command);
            return output;
        }

        public static string Show() { return StandInPlayer.Execute("show"); }
        public static HorseGame Current { get { return HorseGame.Instance; } }
    }
}
