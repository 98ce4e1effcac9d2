/*
 * The rules the rides rest on: gate crossing, penalties per discipline, the halt target, the
 * training experience, the event placing bands and the order of an event's phases.
 */
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    /// <summary>
    /// Each test calls Game.Start first and then reaches the running game through Session, so no
    /// state is carried over between tests.
    /// </summary>
    public class RideRuleTests
    {
        /// <summary>
        /// Read afresh on every use, so after Game.Start it returns whatever Game.Current then
        /// holds rather than an earlier game.
        /// </summary>
        static HorseGame Session { get { return Game.Current; } }

        /// <summary>Moves the still horse from one point to another over one frame; true when a gate counted.</summary>
        static bool Cross(Vector3 from, Vector3 to)
        {
            // The index is read before the move so that any rise afterwards can only come from
            // this one crossing.
            var before = Session.gateIndex;
            // With controls off, input cannot move the horse, so the only motion the game sees is
            // the jump from one point to the other.
            Session.horse.controls = false;
            // Teleport sets the start point and keeps the current heading, and the plain position
            // write then sets the end point, so the next frame sees a single step from `from` to
            // `to`.
            Session.horse.Teleport(from, Session.horse.yaw);
            Session.horse.transform.position = to;
            // 0.0167 seconds is about one frame at sixty frames a second, which gives the game
            // exactly one update in which to judge the crossing.
            Game.Run("wait 0.0167");
            return Session.gateIndex > before;
        }

        /// <summary>
        /// The horse never takes off in these crossings, so a counted jump gate must charge the
        /// discipline's cost for a knocked fence.
        /// </summary>
        [Fact]
        public void GatesCountOnlyForwardsWithinTheWidthAndKnockedJumpsCostByDiscipline()
        {
            Game.Start();
            // Discipline 1 charges 20 for a knocked jump and discipline 2 charges 4.
            foreach (var (discipline, cost) in new[] { (1, 20f), (2, 4f) })
            {
                Session.StartLesson(discipline, 0);
                var gate = Session.world.gates[0];
                // Crossing up with the gate's forward gives a sideways vector across the gate,
                // scaled to half its width, so position plus side lies on the gate's edge when
                // forward is a horizontal unit vector.
                var side = Vector3.Cross(Vector3.up, gate.forward) * (gate.width * .5f);
                // Riding from one unit ahead to one unit behind goes against forward, so the gate
                // must not count.
                Assert.False(Cross(gate.position + gate.forward, gate.position - gate.forward));
                // At 1.2 times the half-width the line passes 20% outside the edge and misses.
                Assert.False(Cross(gate.position - gate.forward + side * 1.2f, gate.position + gate.forward + side * 1.2f));
                // A line right on the edge counts, so the width test includes its boundary.
                Assert.True(Cross(gate.position - gate.forward + side, gate.position + gate.forward + side));
                Assert.True(gate.jump);
                Assert.Equal(cost, Session.penalties);
            }
        }

        [Fact]
        public void NewApproachCostsByDisciplineAndStartsNineMetresBeforeTheGate()
        {
            Game.Start();
            foreach (var (discipline, cost) in new[] { (0, 2f), (1, 20f), (2, 4f) })
            {
                Session.StartLesson(discipline, 0);
                // The flag is cleared by hand so that the ride is under way when R is pressed.
                Session.lessonBriefing = false;
                Game.Run("press R");
                var gate = Session.world.gates[0];
                Assert.Equal(cost, Session.penalties);
                // Only x and z are compared, so the ground height at the start point cannot fail
                // the check; the restart point must lie within a centimetre of nine units behind
                // the gate.
                var offset = gate.position - gate.forward * 9 - Session.horse.transform.position;
                Assert.True(new Vector2(offset.x, offset.z).magnitude < .01f);
            }
        }

        [Fact]
        public void HaltTargetNeedsAnUnbrokenStandInsideItsRadius()
        {
            Game.Start();
            Session.StartLesson(0, 0);
            // The button dismisses the briefing, and the loop below then completes every gate but
            // the last one.
            Game.Run("wait 0.05", "click Rozumím, jedeme  →");
            while (Session.gateIndex < Session.world.gates.Count - 1) Session.CompleteGate(0);
            // After the loop the index points at the last gate, which must be the halt target.
            var gate = Session.world.gates[Session.gateIndex];
            Assert.True(gate.halt);
            Session.horse.Teleport(gate.position, 0);
            Game.Run("wait 1");
            // A full second standing still at the centre builds up more than 0.9 seconds of halt
            // time.
            Assert.True(Session.haltTime > .9f);
            // Placing the horse 0.4 beyond the radius puts it outside the target, and a tenth of a
            // second there resets the halt time to zero, so the stand has to be unbroken.
            Session.horse.Teleport(gate.position + Vector3.right * (gate.radius + .4f), 0);
            Game.Run("wait 0.1");
            Assert.Equal(0, Session.haltTime);
            Session.horse.Teleport(gate.position, 0);
            Game.Run("wait 1");
            // After the reset, one second of standing is still not enough to finish.
            Assert.Equal(Page.Riding, Session.page);
            Game.Run("wait 0.6");
            // By 1.6 seconds of standing the results page is shown, so the required stand lies
            // somewhere between 1 and 1.6 seconds.
            Assert.Equal(Page.Results, Session.page);
            Assert.Equal("Krásné zastavení a pozdrav.", Session.feedback);
        }

        [Fact]
        public void TrainingExperienceFollowsPenaltiesLatenessAndTier()
        {
            Game.Start();
            // Each row is discipline, tier, penalties, seconds late and experience earned. At
            // discipline 2 and tier 2, both 40 penalties and 100 seconds late give 39, and a
            // tier-0 run in discipline 1 with 200 penalties still earns 20.
            foreach (var (discipline, tier, penalties, late, earned) in new[] { (2, 2, 40f, 0f, 39), (2, 2, 0f, 100f, 39), (0, 0, 0f, 100f, 34), (1, 0, 200f, 0f, 20) })
            {
                Session.StartLesson(discipline, tier);
                var before = Session.profile.Skill(discipline);
                Session.penalties = penalties;
                // The time is set against IdealTime, so `late` is the number of seconds over the
                // ideal time.
                Session.elapsed = Session.IdealTime + late;
                // The phase is finished directly without riding, so only the penalties and time
                // set above decide the score.
                Session.FinishPhase();
                Assert.Equal(earned, Session.profile.Skill(discipline) - before);
            }
        }

        [Fact]
        public void EventPlacingBandsBelowTheWinAndALessonEndsAtHome()
        {
            Game.Start();
            var profile = Session.profile;
            // Skills of 100 in all three disciplines let StartEvent begin; with no experience it
            // refuses, as RideTests shows.
            profile.dressage = profile.cross = profile.jumping = 100;
            // Totals of 25, 45 and 70 fall in the bands for second, third and fourth place, all
            // below the win.
            foreach (var (total, title) in new[] { (25f, "2. místo · Klubová všestrannost"), (45f, "3. místo · Klubová všestrannost"), (70f, "4. místo · Klubová všestrannost") })
            {
                Session.StartEvent(0);
                // Setting discipline 2 makes FinishPhase end the event and give a placing instead
                // of moving on to another phase.
                Session.discipline = 2;
                Session.penalties = total;
                Session.elapsed = 0;
                Session.FinishPhase();
                Assert.Equal(title, Session.resultTitle);
            }
            // These are the profile's counts after the three event runs; starts rise once per
            // event.
            Assert.Equal((3, 2, 2), (profile.starts, profile.medals, profile.wins));
            Session.StartLesson(1, 0);
            // After a lesson, NextPhase returns to the home page rather than starting another
            // phase.
            Session.NextPhase();
            Assert.Equal(Page.Home, Session.page);
        }
    }
}
