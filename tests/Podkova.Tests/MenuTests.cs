/*
 * The menus, the horse, rider, stable and settings pages, the screen keys and the camera, each
 * played through the player's commands.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    public class MenuTests
    {
        static RiderProfile Profile { get { return Game.Current.profile; } }
        /// <summary>
        /// The profile as saved text under the key Podkova.Profile.v1. Tests look for fields such
        /// as "coat":1 in it, so they check what was written and not only the object in memory.
        /// </summary>
        static string Saved { get { return PlayerPrefs.GetString("Podkova.Profile.v1"); } }

        /// <summary>
        /// Each header button must land on a page showing its own line. The Podkova logo returns to
        /// the home text, and Escape from the stable goes back to Page.Home.
        /// </summary>
        [Fact]
        public void HeaderSectionsLogoAndEscapeNavigate()
        {
            Game.Start();
            Assert.Contains("Chvíle jen pro vás.", Game.Run("click Stáj", "show"));
            Assert.Contains("Seznamte se.", Game.Run("click Můj kůň", "show"));
            Assert.Contains("Připravená do sedla.", Game.Run("click Jezdkyně", "show"));
            Assert.Contains("Každý krok se počítá.", Game.Run("click Trénink", "show"));
            Assert.Contains("Tři disciplíny. Jeden tým.", Game.Run("click Závody", "show"));
            Assert.Contains("Pohodlí v sedle.", Game.Run("click Nastavení", "show"));
            Assert.Contains("Tvůj kůň. / Vaše cesta.", Game.Run("click Podkova", "show"));
            Game.Run("click Stáj", "press Escape");
            Assert.Equal(Page.Home, Game.Current.page);
        }

        /// <summary>
        /// The first press creates the profile and opens the horse page. Once the profile exists,
        /// the home page's main button reads Pokračovat ve stáji and leads to training instead.
        /// </summary>
        [Fact]
        public void HomeMainButtonFirstMeetsTheHorseThenGoesTraining()
        {
            Game.Start();
            Game.Run("click Seznámit se s koněm  →");
            Assert.True(Profile.created);
            Assert.Equal(Page.Horse, Game.Current.page);
            Game.Run("click Podkova", "click Pokračovat ve stáji  →");
            Assert.Equal(Page.Training, Game.Current.page);
        }

        [Fact]
        public void HorsePageRenamesRebuildsTheLookSavesAndTurnsThePreview()
        {
            Game.Start();
            // The 35-character name is cut to its first 24 characters, ending at Zlatéh; Normalize
            // applies the same limit of 24 to rider names.
            Game.Run("click Můj kůň", "type Blesk z Podkovy a Zlatého Kopce");
            Assert.Equal("Blesk z Podkovy a Zlatéh", Profile.horseName);
            var scale = Game.Current.horse.visual.transform.localScale;
            // Button 12 here steps the coat to the one labelled Tmavý hnědák, and button 10 steps
            // the breed. A breed change must rebuild the visual with a new scale, and both choices
            // land in the saved text as index 1.
            Assert.Contains("Tmavý hnědák", Game.Run("click 12", "show"));
            Game.Run("click 10");
            Assert.NotEqual(scale, Game.Current.horse.visual.transform.localScale);
            Assert.Contains("\"coat\":1", Saved);
            Assert.Contains("\"breed\":1", Saved);
            var yaw = Game.Current.horse.yaw;
            // Otočit adds 30 degrees and the 100-pixel drag over half a second adds 40 more, so
            // the yaw ends 70 past its start. That value is wrapped into 0 to 360 by Mathf.Repeat
            // and compared to three decimals.
            Game.Run("click Otočit ›");
            Assert.Equal(Mathf.Repeat(yaw + 30, 360), Game.Current.horse.yaw, 3);
            Game.Run("drag 1000 500 1100 500 0.5");
            Assert.Equal(Mathf.Repeat(yaw + 70, 360), Game.Current.horse.yaw, 3);
            Assert.Contains("Blesk z Podkovy a Zlatéh", Game.Run("click Podkova", "show"));
        }

        [Fact]
        public void RiderPageDressesTheRiderAndCyclesOnlyUnlockedTack()
        {
            Game.Start();
            Game.Run("click Jezdkyně", "type Eliška");
            // Button 12 on this page sets the skin to index 1, shown as Střední, and the typed
            // name is kept whole.
            Assert.Contains("Střední", Game.Run("click 12", "show"));
            Assert.Equal("Eliška", Profile.riderName);
            Assert.Contains("\"skin\":1", Saved);
            // With no wins, button 11 on the tack tab stays on the basic saddle. After one win it
            // reaches Lesní kolekce, and the next press wraps back to 0, so only two saddles are
            // offered.
            Assert.Contains("Základní", Game.Run("click Výstroj koně", "click 11", "show"));
            Assert.Equal(0, Profile.saddle);
            Profile.wins = 1;
            Assert.Contains("Lesní kolekce", Game.Run("click 11", "show"));
            Game.Run("click 11");
            Assert.Equal(0, Profile.saddle);
            // Hotovo leaves the rider page for the stable.
            Game.Run("click Hotovo  →");
            Assert.Equal(Page.Stable, Game.Current.page);
        }

        [Fact]
        public void StableFeedingAndRestRestoreEnergyAndBond()
        {
            Game.Start();
            Game.Run("click Stáj");
            // Feeding from 50 gives energy 85 and bond 32. A second feeding would reach 120 but is
            // capped at 100. Rest from 10 also ends at exactly 100, and bond is 34 after the
            // second feeding and the rest.
            Profile.energy = 50;
            Game.Run("click Seno a voda");
            Assert.Equal(85, Profile.energy);
            Assert.Equal(32, Profile.bond);
            Game.Run("click Seno a voda");
            Assert.Equal(100, Profile.energy);
            Profile.energy = 10;
            Game.Run("click Odpočinek");
            Assert.Equal(100, Profile.energy);
            Assert.Equal(34, Profile.bond);
        }

        [Fact]
        public void SettingsReachTheGameAndTheWeatherAtOnce()
        {
            Game.Start();
            // The slider sets volume to 0.8, and each toggle button turns its setting off: quality
            // drops, with anti-aliasing at 0, and the guide is disabled.
            Game.Run("click Nastavení", "slide 0.8", "click Grafika: vyšší", "click Vodicí kruhy: zapnuté");
            Assert.Equal(.8f, Profile.volume, 3);
            Assert.False(Profile.highQuality);
            Assert.Equal(0, QualitySettings.antiAliasing);
            Assert.False(Profile.guide);
            // Three presses of button 11 select rain, saved as weatherMode 3, and four presses of
            // button 12 move the hour to 23. The status line must show both straight away, with no
            // wait.
            Game.Run("click 11", "click 11", "click 11");
            Assert.Equal(WeatherKind.Rain, Game.Current.weather.Kind);
            Game.Run("click 12", "click 12", "click 12", "click 12");
            Assert.Equal(23, Game.Current.weather.Hour);
            Assert.Contains("23:00 · Déšť", Game.Show());
            Assert.Contains("\"weatherMode\":3", Saved);
        }

        [Fact]
        public void F2HidesTheInterfaceAndF12SavesAPicture()
        {
            var folder = Game.Start();
            // With the interface hidden, show prints nothing; a second F2 brings the home text
            // back.
            Assert.Equal("", Game.Run("press F2", "show"));
            Assert.Contains("Tvůj kůň.", Game.Run("press F2", "show"));
            Game.Run("press F12");
            // The picture lands in unity3d/Podkova inside this test's own data folder, which
            // Game.Start sets through XDG_CONFIG_HOME. That is why exactly one podkova-*.png file
            // can be expected there.
            var shots = Directory.GetFiles(Path.Combine(folder, "unity3d", "Podkova"), "podkova-*.png");
            Assert.Single(shots);
        }

        [Fact]
        public void RightDragTurnsTheViewAndTheWheelZoomsWhileRiding()
        {
            Game.Start();
            // The first wait lets the camera settle. The 200-pixel right-button drag over one
            // second must then turn the camera's heading around the horse by 55 to 69 degrees.
            Game.Run("wait 3");
            var before = Heading();
            Game.Run("drag 800 400 1000 400 1 right", "wait 3");
            Assert.InRange(Mathf.DeltaAngle(before, Heading()), 55, 69);
            Game.Run("click Trénink", "click 24", "wait 3");
            var far = Vector3.Distance(Game.Current.cameraRig.transform.position, Game.Current.horse.transform.position);
            // Three wheel steps while riding must bring the settled camera to between 0.7 and 0.82
            // of its former distance from the horse.
            Game.Run("scroll 3", "wait 3");
            var near = Vector3.Distance(Game.Current.cameraRig.transform.position, Game.Current.horse.transform.position);
            Assert.InRange(near / far, .7f, .82f);
        }

        /// <summary>
        /// Compass heading of the camera from the horse, in degrees. Atan2(x, z) gives 0 with the
        /// camera straight along +z and 90 along +x, so an offset of (1, 0, 1) gives 45. DeltaAngle
        /// in the caller handles the wrap at ±180.
        /// </summary>
        static float Heading()
        {
            var offset = Game.Current.cameraRig.transform.position - Game.Current.horse.transform.position;
            return Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg;
        }
    }
}
