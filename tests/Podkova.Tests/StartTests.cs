/*
 * The game starts through its own start and shows the home page.
 */
using Xunit;

namespace Podkova.Tests
{
    public class StartTests
    {
        /// <summary>
        /// One second after the start, the home page must show its title, its three main buttons
        /// and the horse's name.
        /// </summary>
        [Fact]
        public void StartBuildsTheWorldAndShowsTheHomePage()
        {
            Game.Start();
            var page = Game.Run("wait 1", "show");
            Assert.Contains("Tvůj kůň. / Vaše cesta.", page);
            Assert.Contains("[Seznámit se s koněm  →]", page);
            Assert.Contains("[Vyrazit na trénink]", page);
            Assert.Contains("[Vyjížďka kočárem  →]", page);
            Assert.Contains("Amálka", page);
            var game = Game.Current;
            // Unity objects convert to true only when they exist and have not been destroyed, so
            // this checks that the start created all four.
            Assert.True(game.world && game.horse && game.cameraRig && game.weather);
            // The player's log must hold no exception from the start.
            Assert.DoesNotContain("Exception", UnityEngine.StandInPlayer.Log.ToString());
        }
    }
}
