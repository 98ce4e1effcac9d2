/*
 * The profile kept between runs, and the rules it rests on (Parse, Normalize, the transient
 * profile, ImportProfile as a browser page calls it).
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    public class ProfileTests
    {
        static HorseGame Session { get { return Game.Current; } }
        const string Key = "Podkova.Profile.v1";

        /// <summary>
        /// Reads playerprefs.json from the data folder rather than from PlayerPrefs, so a test sees
        /// only what reached the disk. The file maps keys to strings, and the profile is the JSON
        /// text under Key.
        /// </summary>
        static string Stored(string folder)
        {
            var file = Path.Combine(folder, "unity3d", "Podkova", "playerprefs.json");
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))[Key];
        }

        [Fact]
        public void RenamedHorseAndExperienceSurviveARestart()
        {
            var folder = Game.Start();
            // After the rename a ride starts, and gate 0 is completed until the riding page
            // closes. The jumping value checked after the restart, 35, is what this ride leaves.
            Game.Run("click Můj kůň", "type Blesk", "click Trénink", "click 24");
            while (Session.page == Page.Riding) Session.CompleteGate(0);
            Session.profile.bond = 77;
            // Six seconds of play must write bond 77 to disk with no explicit save, and quitting
            // must write the later 88.
            Game.Run("wait 6");
            Assert.Contains("\"bond\":77", Stored(folder));
            Session.profile.bond = 88;
            Game.Run("quit");
            Assert.Contains("\"bond\":88", Stored(folder));
            // Restarting on the same folder must bring back the name, jumping 35 and bond 88.
            Game.Start(folder);
            Assert.Contains("Blesk", Game.Show());
            Assert.Equal((35, 88f), (Session.profile.jumping, Session.profile.bond));
            // Next the stored text names both required fields but is not JSON. The restart must
            // then fall back to the default horse Amálka with jumping 0 rather than fail.
            File.WriteAllText(Path.Combine(folder, "unity3d", "Podkova", "playerprefs.json"), "{\"" + Key + "\": \"\\\"horseName\\\" \\\"dressage\\\" is not JSON\"}");
            Game.Start(folder);
            Assert.Contains("Amálka", Game.Show());
            Assert.Equal(0, Session.profile.jumping);
        }

        [Fact]
        public void ParseRefusesTextThatIsNotAUsableProfile()
        {
            // All of these are refused: empty or blank text, a name of 1,048,576 characters, a
            // missing dressage, energy 1e39 (beyond float's range of about 3.4e38), NaN, text that
            // is not JSON and a null name.
            Assert.Null(RiderProfile.Parse(""));
            Assert.Null(RiderProfile.Parse("   "));
            Assert.Null(RiderProfile.Parse("{\"horseName\":\"" + new string('a', 1048576) + "\",\"dressage\":1}"));
            Assert.Null(RiderProfile.Parse("{\"horseName\":\"Blesk\"}"));
            Assert.Null(RiderProfile.Parse("{\"horseName\":\"Blesk\",\"dressage\":1,\"energy\":1e39}"));
            Assert.Null(RiderProfile.Parse("{\"horseName\":\"Blesk\",\"dressage\":1,\"energy\":NaN}"));
            Assert.Null(RiderProfile.Parse("\"horseName\" \"dressage\" {"));
            Assert.Null(RiderProfile.Parse("{\"horseName\":null,\"dressage\":1}"));
            // A stored transient flag is read back as false, and a missing rider name becomes
            // Anna.
            var parsed = RiderProfile.Parse("{\"horseName\":\"Blesk\",\"dressage\":12,\"transient\":true}");
            Assert.Equal(("Blesk", "Anna", 12, false), (parsed.horseName, parsed.riderName, parsed.dressage, parsed.transient));
        }

        [Fact]
        public void NormalizeClampsIndicesAndMetersAndFallsBackOnNames()
        {
            // Breed 9 stops at 3, coat −3 at 0, braid 5 at 2, helmet 8 at 3 and wins −2 at 0.
            // Saddle 3 and boots 2 fall to 0 instead of a top index. Energy 140 becomes 100, bond
            // −5 becomes 0, weatherMode 7 becomes 4 and dayMode −1 becomes 0.
            var profile = new RiderProfile { breed = 9, coat = -3, braid = 5, helmet = 8, wins = -2, saddle = 3, boots = 2, energy = 140, bond = -5, weatherMode = 7, dayMode = -1, horseName = "  ", riderName = new string('x', 30) };
            profile.Normalize();
            Assert.Equal((3, 0, 2, 3, 0), (profile.breed, profile.coat, profile.braid, profile.helmet, profile.wins));
            Assert.Equal((0, 0, 100f, 0f, 4, 0), (profile.saddle, profile.boots, profile.energy, profile.bond, profile.weatherMode, profile.dayMode));
            // A blank horse name becomes Amálka, and thirty x's are cut to 24.
            Assert.Equal(("Amálka", 24), (profile.horseName, profile.riderName.Length));
        }

        [Fact]
        public void TransientProfileIsNeverSaved()
        {
            Game.Start();
            var before = PlayerPrefs.GetString(Key);
            // Saving a profile marked transient must leave the stored text exactly as the game
            // left it.
            new RiderProfile { transient = true, horseName = "Host" }.Save();
            Assert.Equal(before, PlayerPrefs.GetString(Key));
        }

        [Fact]
        public void ImportProfileReplacesTheProfileOnlyWhenTheTextParses()
        {
            Game.Start();
            var original = Session.profile;
            // A profile without dressage is refused: the same object stays in place and the player
            // is told the backup cannot be loaded.
            Session.ImportProfile("{\"horseName\":\"Blesk\"}");
            Assert.Same(original, Session.profile);
            Assert.Equal("Tuto zálohu nelze načíst.", Session.feedback);
            Game.Run("click Nastavení");
            // A valid import from the settings page replaces the profile, hands the same object to
            // the horse, saves it and returns to Page.Home. When the settings page is shown again,
            // it lacks the ULOŽENÝ POSTUP text.
            Session.ImportProfile("{\"horseName\":\"Blesk\",\"dressage\":40,\"coat\":2}");
            Assert.Same(Session.profile, Session.horse.profile);
            Assert.Equal(("Blesk", 40, Page.Home), (Session.profile.horseName, Session.profile.dressage, Session.page));
            Assert.Contains("\"horseName\":\"Blesk\"", PlayerPrefs.GetString(Key));
            Assert.DoesNotContain("ULOŽENÝ POSTUP", Game.Run("click Nastavení", "show"));
        }
    }
}
