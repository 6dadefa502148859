/*
 * Checks the shared pure rules by calling them directly with hand-picked numbers: ship movement,
 * resource loss on death and its transfer, the public status document, the carrier's stand-off
 * point, and an RPC that writes and reads itself. Each expected value follows from the fixed
 * configs at the top, so changing those numbers changes the expectations.
 */
using System;
using EVTATOR;
using Unity.Collections;
using Unity.Mathematics;
using Unity.NetCode;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>The shared rules that the server's and client's jobs rest on.</summary>
    public class SharedRulesTests
    {
        /// <summary>
        /// With these values a half-second step at full forward thrust gives 4 × 0.5 = 2, and the
        /// reverse cap is 10 × 0.5 = 5.
        /// </summary>
        private static readonly ShipMovementConfig Ship = new ShipMovementConfig
        {
            Acceleration = 4f, MaxSpeed = 10f, VelocityResponsiveness = 2f, Braking = 3f
        };

        private static readonly ShipMovementGlobalConfig Global = new ShipMovementGlobalConfig
        {
            StrafeEfficiency = 0.8f, ReverseEfficiency = 0.5f, ExhaustInitialPower = 0.2f
        };

        [Fact]
        public void ShipMovementStepAcceleratesCapsByDirectionAndBrakes()
        {
            quaternion facingUp = quaternion.identity;
            ShipMovementStep forward = ShipMovementMath.CalculateStep(float2.zero, new float2(0f, 1f), facingUp, Ship, Global, 0.5f);
            Assert.Equal(0f, forward.Velocity.x, 4);
            Assert.Equal(2f, forward.Velocity.y, 4);
            Assert.Equal(1f, forward.LocalThrust.y, 4);

            // Backing up caps at MaxSpeed times the reverse efficiency.
            ShipMovementStep reverse = ShipMovementMath.CalculateStep(new float2(0f, -4.9f), new float2(0f, -1f), facingUp, Ship, Global, 1f);
            // Adding 4 × 1 to a speed of -4.9 would exceed the cap, so the result is held at -5.
            Assert.Equal(-5f, reverse.Velocity.y, 4);

            // With no input the ship brakes toward rest at the braking rate.
            ShipMovementStep coasting = ShipMovementMath.CalculateStep(new float2(5f, 0f), float2.zero, facingUp, Ship, Global, 1f);
            // With no input the ship brakes at 3 per second, so 5 - 3 × 1 = 2.
            Assert.Equal(2f, coasting.Velocity.x, 4);
            Assert.Equal(float2.zero, coasting.LocalThrust);

            // The input is taken in the ship's frame: a ship turned a quarter left sees world +x as reverse.
            quaternion turnedLeft = quaternion.RotateZ(math.PI / 2f);
            ShipMovementStep turned = ShipMovementMath.CalculateStep(float2.zero, new float2(1f, 0f), turnedLeft, Ship, Global, 0.5f);
            Assert.Equal(-0.5f, turned.LocalThrust.y, 4);
            // The thrust is scaled by the reverse efficiency (-0.5), and the velocity works out to
            // 4 × 0.5 × 0.5 = 1 along world +x.
            Assert.Equal(1f, turned.Velocity.x, 4);
        }

        [Fact]
        public void DeathResourceLossFollowsTheCurveWithItsFloorAndTransfer()
        {
            // A balance of 500 loses 50, 5000 loses 2000, 20 is held to the floor of 10, and 7,
            // which is below the floor, loses all 7.
            Assert.Equal(50, PlayerDeathResourceMath.CalculateLoss(500, 40f, 1000, 2f, 10));
            Assert.Equal(2000, PlayerDeathResourceMath.CalculateLoss(5000, 40f, 1000, 2f, 10));
            Assert.Equal(10, PlayerDeathResourceMath.CalculateLoss(20, 40f, 1000, 2f, 10));
            Assert.Equal(7, PlayerDeathResourceMath.CalculateLoss(7, 40f, 1000, 2f, 10));
            // A NaN percentage, or a last argument of 0, means no loss at all.
            Assert.Equal(0, PlayerDeathResourceMath.CalculateLoss(500, float.NaN, 1000, 2f, 10));
            Assert.Equal(0, PlayerDeathResourceMath.CalculateLoss(500, 40f, 1000, 2f, 0));

            // 25% of 50 is 12.5, which rounds down to 12; 250% is capped at the whole 50; and 10%
            // of 3 gives 0.
            Assert.Equal(12, PlayerDeathResourceMath.CalculateTransfer(50, 25f));
            Assert.Equal(50, PlayerDeathResourceMath.CalculateTransfer(50, 250f));
            Assert.Equal(0, PlayerDeathResourceMath.CalculateTransfer(3, 10f));
        }

        [Fact]
        public void PublicStatusJsonRoundTripsAndRejectsStaleOrFutureDocuments()
        {
            DateTimeOffset now = new DateTimeOffset(2026, 12, 18, 12, 0, 0, TimeSpan.Zero);
            // Generated 400 ms before now; the parsed time comes back as one whole second earlier,
            // so the timestamp is stored rounded down to the second.
            string json = PublicServerStatusJson.Serialize(new PublicServerStatusSnapshot(
                "Arena", "READY", PublicServerAccessMode.Open, true, 3, 16, "1.2.3", now.AddMilliseconds(-400)));

            Assert.True(PublicServerStatusJson.TryParseFresh(json, now, TimeSpan.FromSeconds(30), out var parsed, out var error), error);
            Assert.Equal("Arena", parsed.ServerName);
            Assert.Equal(PublicServerAccessMode.Open, parsed.AccessMode);
            Assert.Equal(3, parsed.OnlinePlayers);
            Assert.Equal(now.AddSeconds(-1), parsed.GeneratedAtUtc);

            // Thirty-one seconds later the document is past the 30-second maximum age.
            Assert.False(PublicServerStatusJson.TryParseFresh(json, now.AddSeconds(31), TimeSpan.FromSeconds(30), out _, out error));
            Assert.Equal("public_status_stale", error);
            // A document timestamped 3 s ahead of the reader's clock passes with the 5 s
            // tolerance, but 7 s ahead fails and is also reported as stale.
            Assert.True(PublicServerStatusJson.TryParseFresh(json, now.AddSeconds(-3), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(5), out _, out _));
            Assert.False(PublicServerStatusJson.TryParseFresh(json, now.AddSeconds(-7), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(5), out _, out error));
            Assert.Equal("public_status_stale", error);

            // Renaming a known field makes an unknown one, and the document is refused rather than
            // read without it.
            Assert.False(PublicServerStatusJson.TryParseFresh(json.Replace("\"state\"", "\"status\""), now, TimeSpan.FromSeconds(30), out _, out error));
            Assert.Equal("public_status_unknown_field", error);
            Assert.False(PublicServerStatusJson.TryParseFresh(json + "{}", now, TimeSpan.FromSeconds(30), out _, out error));
            Assert.Equal("public_status_malformed", error);
            // A player count too large for its numeric type is reported as an invalid value under
            // that field's own code.
            Assert.False(PublicServerStatusJson.TryParseFresh(json.Replace("\"onlinePlayers\":3", "\"onlinePlayers\":99999999999999999999"), now, TimeSpan.FromSeconds(30), out _, out error));
            Assert.Equal("public_status_value_invalid_online_players", error);
        }

        [Fact]
        public void CarrierFocusDestinationStandsOffOnTheGroupsSideWhereverTheCursorIs()
        {
            // Target radius 1 at the origin, spacing 1.5, avoidance 2: the stand-off is 4.5 towards the group, and the
            // cursor shifts it by at most 4 (stationary target).
            void Check(float2 cursor, float2 expected) => Assert.True(math.distance(expected, CarrierCommandMath.FocusDestination(
                float2.zero, new float2(0f, -10f), cursor, 1f, 1.5f, 2f, 0f, 4f, 1.5f, 3f)) < 1e-4f);
            // With the cursor on the target, or on the far side from the group, the point stays at
            // the plain 4.5 stand-off on the group's side.
            Check(float2.zero, new float2(0f, -4.5f));
            Check(new float2(0f, 5f), new float2(0f, -4.5f));
            // This cursor moves the point by 2 in x and pulls it 4 further in y, from -4.5 to
            // -8.5, so the shift stays within the limit of 4.
            Check(new float2(2f, -20f), new float2(2f, -8.5f));
        }

        [Fact]
        public void SelfSerializingRpcReadsBackWhatItWrote()
        {
            // The z of 9 in Position does not come back (the read gives 0), so only its x and y
            // are carried.
            var sent = new CollisionVfxRpc
            {
                Position = new float3(1.5f, -2f, 9f), Normal = new float3(0f, 1f, 0f),
                FirstGhostId = 7, SecondGhostId = 300, ParticleCount = 200
            };
            // A 64-byte temporary buffer is enough for this message; HasFailedWrites would show an
            // overflow.
            var writer = new DataStreamWriter(64, Allocator.Temp);
            sent.Serialize(ref writer, default(RpcSerializerState), sent);
            Assert.False(writer.HasFailedWrites);

            var reader = new DataStreamReader(writer.AsNativeArray());
            var received = default(CollisionVfxRpc);
            received.Deserialize(ref reader, default(RpcDeserializerState), ref received);

            Assert.Equal(new float3(1.5f, -2f, 0f), received.Position);
            Assert.Equal(sent.Normal, received.Normal);
            Assert.Equal(300, received.SecondGhostId);
            Assert.Equal((byte)200, received.ParticleCount);
            // The reader finishes without failed reads, so the read consumed what was written and
            // never ran past its end.
            Assert.False(reader.HasFailedReads);
        }
    }
}
