/*
 * A training lesson ridden with the keys, the dressage briefing and first target, an event through
 * its three phases, the pause menu, and a fence that stops the horse.
 */
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    /// <summary>
    /// The tests drive the game through text commands such as click, press, hold and wait, and read
    /// the screen back with show.
    /// </summary>
    public class RideTests
    {
        static HorseGame Session { get { return Game.Current; } }

        /// <summary>Waits in small steps until the condition holds; false when the seconds run out.</summary>
        internal static bool WaitFor(System.Func<bool> condition, float seconds)
        {
            // The condition is polled every 0.05 seconds of game time, so ten seconds allows up to
            // 200 checks.
            for (var t = 0f; t < seconds; t += .05f)
            {
                if (condition()) return true;
                Game.Run("wait 0.05");
            }
            // One last check after the final wait lets a condition met on that last step still
            // count.
            return condition();
        }

        [Fact]
        public void JumpingLessonIsRiddenCleanOverTheFirstFenceAndEndsWithExperience()
        {
            Game.Start();
            Game.Run("click Trénink", "click 24", "press Alpha3");
            // The take-off prompt is awaited so that Space is pressed in the window it announces.
            Assert.True(WaitFor(() => Game.Show().Contains("MEZERNÍK  ·  ODRAZ TEĎ"), 10));
            Game.Run("press Space");
            Assert.True(WaitFor(() => Session.gateIndex == 1, 5));
            Assert.Equal(0, Session.penalties);
            // Taking off on the prompt clears the fence with no penalty.
            Assert.Equal("Čistý skok!", Session.feedback);
            while (Session.page == Page.Riding) Session.CompleteGate(0);
            // The remaining gates are completed with no penalty, so the lesson earns 35, and from
            // zero that is the whole jumping skill.
            Assert.Contains("Parkur · +35 zkušeností", Game.Run("wait 0.05", "show"));
            Assert.Equal(35, Session.profile.jumping);
            Game.Run("click Ještě jeden trénink");
            Assert.Equal(Page.Riding, Session.page);
            // A repeated lesson starts again from the first gate.
            Assert.Equal(0, Session.gateIndex);
            while (Session.page == Page.Riding) Session.CompleteGate(0);
            Game.Run("wait 0.05", "click Zpět na statek  →");
            Assert.Equal(Page.Home, Session.page);
        }

        [Fact]
        public void DressageBriefingIsDismissedAndTheFirstTargetScored()
        {
            Game.Start();
            Game.Run("click Trénink", "click 14");
            // While the briefing is shown the horse cannot be controlled; the button below
            // dismisses it.
            Assert.True(Session.lessonBriefing);
            Assert.False(Session.horse.controls);
            Game.Run("click Rozumím, jedeme  →", "press Alpha1");
            Assert.True(WaitFor(() => Session.gateIndex == 1, 10));
            Assert.Equal(0, Session.penalties);
            Assert.Equal("Správný chod i přesná značka. Výborně!", Session.feedback);
        }

        [Fact]
        public void EventIsLockedWithoutExperienceThenRunThroughThreePhasesToAPlacing()
        {
            Game.Start();
            // The event button is shown as locked and switched off while no discipline has been
            // trained.
            Assert.Contains("[Zamčeno] (off)", Game.Run("click Závody", "show"));
            Game.Run("click Zamčeno");
            Assert.Equal(Page.Events, Session.page);
            Session.StartEvent(0);
            // StartEvent refuses, leaves a message and does not start a competition.
            Assert.Equal("Nejdřív natrénuj všechny tři disciplíny.", Session.feedback);
            Assert.False(Session.competition);
            var profile = Session.profile;
            // With 20 in each discipline the event can be started.
            profile.dressage = profile.cross = profile.jumping = 20;
            Game.Run("wait 0.05", "click Start  →", "click Rozumím, jedeme  →");
            // These are the button labels for continuing after the first and second phases; the
            // empty label marks the last phase, which has no button to go on.
            foreach (var phase in new[] { "Pokračovat: Cross country  →", "Pokračovat: Parkur  →", "" })
            {
                Assert.Equal(Page.Riding, Session.page);
                Assert.True(Session.competition);
                while (Session.page == Page.Riding) Session.CompleteGate(0);
                if (phase != "") Game.Run("wait 0.05", "click " + phase);
            }
            var results = Game.Run("wait 0.05", "show");
            Assert.Contains("Vítězství patří vám!", results);
            Assert.Contains("Odměna: Lesní kolekce", results);
            // A win counts a start, a medal and a win, and moves the profile up to tier 1.
            Assert.Equal((1, 1, 1, 1), (profile.starts, profile.medals, profile.wins, profile.tier));
            // Cross-country experience rises by 10 from the 20 set above.
            Assert.Equal(30, profile.cross);
            Assert.Equal(2, profile.UnlockedEquipment);
        }

        [Fact]
        public void PauseMenuAndLostFocusStopTheRide()
        {
            Game.Start();
            Game.Run("click Trénink", "click 24", "press Alpha3", "wait 1", "press Escape");
            Assert.True(Session.paused);
            // Pausing stops game time, so the horse stays where it is through the next second.
            Assert.Equal(0, Time.timeScale);
            var position = Session.horse.transform.position;
            Game.Run("wait 1");
            Assert.Equal(position, Session.horse.transform.position);
            Game.Run("click Pokračovat v jízdě");
            Assert.False(Session.paused);
            Assert.Equal(1, Time.timeScale);
            Game.Run("wait 1", "press Escape", "click Zopakovat fázi");
            Assert.False(Session.paused);
            // Repeating the phase resets the elapsed time and unpauses the ride.
            Assert.True(Session.elapsed < .1f);
            Assert.Equal(Page.Riding, Session.page);
            Game.Run("focus off");
            // Losing window focus pauses the ride in the same way as Escape does.
            Assert.True(Session.paused);
            Game.Run("focus on", "click Ukončit jízdu a vrátit se");
            Assert.Equal(Page.Home, Session.page);
        }

        [Fact]
        public void GallopingHorseStopsBeforeTheDressageArenaFence()
        {
            Game.Start();
            // Holding A turns the horse before the key press, and the six seconds that follow give
            // it time to reach the fence.
            Game.Run("click Trénink", "click 14", "click Rozumím, jedeme  →", "hold A 0.69", "press Alpha4", "wait 6");
            var horse = Session.horse;
            // Mathf.Repeat folds the yaw into 0 to 360, so the heading is checked however many
            // turns were made.
            Assert.InRange(Mathf.Repeat(horse.yaw, 360), 260, 280);
            Assert.Equal(0, horse.speed);
            // The horse has stopped, and its x lies in the narrow band just before the fence.
            Assert.InRange(horse.transform.position.x, -77.6f, -77f);
        }
    }
}
