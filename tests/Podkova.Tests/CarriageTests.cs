/*
 * The carriage drive from the player, then the tour's stops and the poses the hitch refuses.
 */
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    public class CarriageTests
    {
        /// <summary>
        /// Reads Game.Current on every access, so after each Game.Start a test sees that start's
        /// session, not one held over from an earlier test.
        /// </summary>
        static HorseGame Session { get { return Game.Current; } }

        /// <summary>
        /// Uses only x and z, so height differences on the terrain do not count. The drive test
        /// expects this gap to stay between 2.99 and 3.11.
        /// </summary>
        static float Gap()
        {
            Vector3 horse = Session.horse.transform.position, carriage = Session.carriage.transform.position;
            return Vector2.Distance(new Vector2(horse.x, horse.z), new Vector2(carriage.x, carriage.z));
        }

        [Fact]
        public void DriveStartsMovesTogetherResetsAndEndsBackOnTheFarm()
        {
            Game.Start();
            Game.Run("click Vyjížďka kočárem  →", "click Zapřáhnout a vyrazit  →");
            Assert.True(Session.horse.Driving);
            var start = Session.horse.transform.position;
            // Three seconds on W, then one second with D held as well, must cover more than 8
            // units. That holds both for the horse and for the carriage's own distance counter,
            // and the gap must stay in range through the turn.
            Game.Run("hold W 3", "hold W+D 1");
            Assert.True(Vector3.Distance(start, Session.horse.transform.position) > 8);
            Assert.True(Session.carriage.DistanceTravelled > 8);
            Assert.InRange(Gap(), 2.99f, 3.11f);
            Assert.Contains(" km/h · energie", Game.Show());
            // After R the distance counter falls under 0.1 and the horse lands within 0.5 of where
            // the drive started. The carriage is again about 3 away.
            Game.Run("press R");
            Assert.True(Session.carriage.DistanceTravelled < .1f);
            Assert.True(Vector3.Distance(start, Session.horse.transform.position) < .5f);
            Assert.InRange(Gap(), 2.99f, 3.11f);
            // Leaving the drive must hide the carriage and end driving. The ride that follows must
            // then mount and pass speed 3 within two seconds, so no driving state is left over.
            Game.Run("click Zpět na statek");
            Assert.Equal(Page.Home, Session.page);
            Assert.False(Session.carriage.gameObject.activeSelf);
            Assert.False(Session.horse.Driving);
            Game.Run("click Trénink", "click 24", "press Alpha3", "wait 2");
            Assert.True(Session.horse.mounted);
            Assert.True(Session.horse.speed > 3);
        }

        [Fact]
        public void TourStopsComeInOrderAndWrapBackToTheFirst()
        {
            Game.Start();
            Game.Run("click Vyjížďka kočárem  →", "click Zapřáhnout a vyrazit  →");
            // Puts the horse on a stop with its yaw unchanged and re-seats the carriage with
            // ResetBehindHorse after the jump. It then lets 0.05 seconds run so the game registers
            // the horse there.
            void DriveTo(int stop)
            {
                var p = CarriageTrails.Stops[stop];
                Session.horse.Teleport(Countryside.At(p.x, p.y), Session.horse.yaw);
                Session.carriage.ResetBehindHorse();
                Game.Run("wait 0.05");
            }
            // Stop 2 is reached here before stop 1. The panel must show the same text it shows
            // again after the tour wraps at the end, so a stop taken out of order moves nothing
            // on.
            DriveTo(2);
            Assert.Contains("POLNÍ CESTA / Za pastvinami", Game.Show().Replace("\n", " / "));
            // Stops 1 through the one before last each set the feedback to their own name in turn.
            // The last stop instead reports the return to the farm, and stop 0 is never driven to.
            for (var stop = 1; stop < CarriageTrails.Stops.Length - 1; stop++)
            {
                DriveTo(stop);
                Assert.Equal(CarriageTrails.Names[stop], Session.feedback);
            }
            DriveTo(CarriageTrails.Stops.Length - 1);
            Assert.StartsWith("Zpátky u statku.", Session.feedback);
            Assert.Contains("POLNÍ CESTA / Za pastvinami", Game.Show().Replace("\n", " / "));
        }

        [Fact]
        public void HitchRefusesAFoldedHeadingAndAnObstructedPose()
        {
            Game.Start();
            Game.Run("click Vyjížďka kočárem  →", "click Zapřáhnout a vyrazit  →");
            var horse = Session.horse;
            var carriage = Session.carriage;
            // The current pose passes; the same position with the heading turned 90 degrees is
            // refused as a folded hitch.
            Assert.True(carriage.CanFollow(horse.transform.position, horse.yaw));
            Assert.False(carriage.CanFollow(horse.transform.position, horse.yaw + 90));
            Assert.Equal("Zápřah je zalomený · srovnej koně s kočárem", carriage.BlockReason);
            // A 0.4 by 2 by 0.5 block, placed 0.9 to the carriage's right and 1 up, is enough to
            // refuse the unchanged pose for lack of room.
            var block = Countryside.Shape("Překážka", PrimitiveType.Cube, carriage.transform.position + carriage.transform.right * .9f + Vector3.up, new Vector3(.4f, 2, .5f), Session.world.stone, Session.world.transform, true);
            Assert.False(carriage.CanFollow(horse.transform.position, horse.yaw));
            Assert.Equal("Kočár potřebuje více místa", carriage.BlockReason);
            // Holding W for half a second while refused leaves the horse at speed 0 and the reason
            // on screen.
            Game.Run("hold W 0.5");
            Assert.Contains("Kočár potřebuje více místa", Game.Show());
            Assert.Equal(0, horse.speed);
            // Once the block is destroyed and 0.05 seconds have run, the same pose is allowed
            // again.
            Object.Destroy(block);
            Game.Run("wait 0.05");
            Assert.True(carriage.CanFollow(horse.transform.position, horse.yaw));
        }
    }
}
