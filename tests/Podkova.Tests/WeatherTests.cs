/*
 * The day clock and the weather as the game runs, the rules they rest on, and the verification runs
 * started from the player with a --verify argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    /// <summary>
    /// The first four tests read the running game's weather; the last one starts separate player
    /// processes.
    /// </summary>
    public class WeatherTests
    {
        static EnvironmentWeather Weather { get { return Game.Current.weather; } }

        [Fact]
        public void ClockRunsAndChosenRainFallsWetsAndFogThickensButNotIndoors()
        {
            Game.Start();
            var hour = Weather.Hour;
            Game.Run("wait 30");
            // 30 seconds move the clock forward 0.4 hours; Mathf.Repeat keeps the difference right
            // when the clock passes midnight.
            Assert.InRange(Mathf.Repeat(Weather.Hour - hour, 24), .39f, .41f);
            // Weather mode 3 selects rain, which must take hold within five seconds and put rain
            // particles on screen.
            Game.Current.profile.weatherMode = 3;
            Game.Run("wait 5");
            Assert.Equal(WeatherKind.Rain, Weather.Kind);
            Assert.True(Weather.RainParticles > 0);
            Game.Run("wait 65");
            // After 65 more seconds of rain, the wetness and the shader's global wetness are both
            // above 0.9.
            Assert.True(Weather.Wetness > .9f);
            Assert.True(Shader.GetGlobalFloat("_PodkovaWetness") > .9f);
            Assert.True(RenderSettings.fog);
            var rainFog = RenderSettings.fogDensity;
            Game.Current.profile.weatherMode = 4;
            Game.Run("wait 30");
            Assert.Equal(WeatherKind.Fog, Weather.Kind);
            // Switching to mode 4 brings fog more than twice as dense as the rain fog and stops
            // the rain particles.
            Assert.True(RenderSettings.fogDensity > rainFog * 2);
            Assert.Equal(0, Weather.RainParticles);
            Game.Run("click Trénink", "click Krytá jezdecká hala", "click 14", "wait 1");
            Assert.True(Game.Current.inHall);
            // Inside the covered hall the scene fog is turned off.
            Assert.False(RenderSettings.fog);
        }

        [Fact]
        public void EveryRollChangesTheWeather()
        {
            Game.Start();
            var seen = new bool[4];
            // Over 200 rolls, each one must pick a kind different from the current one and add one
            // to the change count.
            for (var i = 0; i < 200; i++)
            {
                var (kind, changes) = (Weather.Kind, Weather.WeatherChanges);
                Weather.ResumeAutomatic();
                Assert.NotEqual(kind, Weather.Kind);
                Assert.Equal(changes + 1, Weather.WeatherChanges);
                seen[(int)Weather.Kind] = true;
            }
            // Each of the four kinds, indexed by its enum value, has to turn up at least once.
            Assert.All(seen, Assert.True);
        }

        [Fact]
        public void TimeModesFixTheHourAndTheFlowingDayKeepsIt()
        {
            Game.Start();
            var profile = Game.Current.profile;
            profile.dayMode = 1;
            Game.Run("wait 2");
            // Day mode 1 pins the clock at eight o'clock.
            Assert.Equal(8f, Weather.Hour);
            profile.dayMode = 0;
            Game.Run("wait 0.1");
            // Back in the flowing mode, the clock resumes from eight instead of jumping; 0.1
            // seconds at 0.8 hours a minute moves it only about 0.0013 hours.
            Assert.InRange(Weather.Hour, 8f, 8.01f);
        }

        [Fact]
        public void SummaryShowsTheClockAndTheWeatherName()
        {
            Game.Start();
            // An hour of 32.25 wraps around 24 to 8.25, which shows as 08:15.
            Weather.Preview(32.25f, WeatherKind.Clear);
            Assert.Equal("08:15 · Slunečno", Weather.Summary);
        }

        /// <summary>Runs the player with the argument in a copy of the project's Assets and returns its exit code and output.</summary>
        static (int, string, string) Verify(string argument)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory);
            // The repository root lies five directories above the test output directory.
            var root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            // Each run gets a fresh directory under the temporary path, so runs cannot see each
            // other's files.
            var project = Path.Combine(Path.GetTempPath(), "podkova-verify", Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Path.Combine(root, "Assets"), "*", SearchOption.AllDirectories))
            {
                // Paths stay relative to the root, so the copy keeps an Assets folder at its top.
                var copy = Path.Combine(project, Path.GetRelativePath(root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = project, RedirectStandardOutput = true, RedirectStandardError = true };
            // The player is taken from the same configuration and framework folders as the tests
            // themselves.
            start.ArgumentList.Add(Path.Combine(root, "stubs", "Player", "bin", bin.Parent.Name, bin.Name, "Player.dll"));
            start.ArgumentList.Add(argument);
            // Pointing the configuration home at the copy keeps the player's settings inside that
            // copy.
            start.Environment["XDG_CONFIG_HOME"] = project;
            using var player = Process.Start(start);
            // Output is read to its end before waiting, so the player cannot block on a full
            // output pipe.
            var output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            // The copy's path is returned so that callers can inspect the files the run wrote.
            return (player.ExitCode, output, project);
        }

        [Fact]
        public void VerificationRunsEndWithTheirExitCode()
        {
            var (code, output, project) = Verify("--verify-weather");
            Assert.Equal(0, code);
            Assert.Contains("WEATHER_VERIFY_OK", output);
            // A successful weather check writes a rain screenshot larger than 1000 bytes.
            Assert.True(new FileInfo(Path.Combine(project, "weather-rain-world.png")).Length > 1000);
            (code, output, _) = Verify("--verify-tack");
            // A failed check ends with exit code 2 and prints its exception.
            Assert.Equal(2, code);
            Assert.Contains("System.Exception: Expected two reins.", output);
        }
    }
}
