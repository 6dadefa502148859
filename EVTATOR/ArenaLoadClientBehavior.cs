/*
 * Produces deterministic input for a simulated load-test client from elapsed time and a per-client
 * seed. Sample first finds the phase from the cumulative warmup, load, recovery and margin
 * durations, and gives active input only during warmup and load. Directions come from hashing the
 * seed, a per-purpose channel constant and the current interval step. The same seed and time
 * therefore always give the same input, which changes only when an interval boundary is crossed.
 * Movement heads straight at an observed pickup when pickups are enabled, and otherwise follows
 * the hashed direction.
 */
using Unity.Mathematics;

namespace EVTATOR;

public readonly struct ArenaLoadClientInputSample
{
    public ArenaLoadClientInputSample(ArenaLoadClientPhase phase,
        float2 move,
        float2 aimWorldPosition,
        bool fire)
    {
        Phase = phase;
        Move = move;
        AimWorldPosition = aimWorldPosition;
        Fire = fire;
    }

    public ArenaLoadClientPhase Phase { get; }
    public float2 Move { get; }
    public float2 AimWorldPosition { get; }
    public bool Fire { get; }
}

public sealed class ArenaLoadClientBehavior
{
    /// <summary>
    /// Extra time after recovery during which the phase reads PostSummary before it becomes
    /// Complete.
    /// </summary>
    public const double PostSummaryMarginSeconds = 2.0d;

    private const float AimDistance = 100f;

    private readonly int seed;
    private readonly double warmupSeconds;
    private readonly double loadSeconds;
    private readonly double recoverySeconds;
    private readonly bool movementEnabled;
    private readonly bool fireEnabled;
    private readonly bool pickupEnabled;
    private readonly double directionInterval;
    private readonly double aimInterval;
    private readonly double fireInterval;

    public ArenaLoadClientBehavior(ArenaLoadTestConfig config, int seed)
        : this(seed,
            config.WarmupSeconds,
            config.LoadSeconds,
            config.RecoverySeconds,
            config.Actions.MovementEnabled,
            config.Actions.FireEnabled,
            config.Actions.PickupEnabled,
            config.Actions.DirectionChangeIntervalSeconds,
            config.Actions.AimChangeIntervalSeconds,
            config.Actions.FirePulseIntervalSeconds)
    {
    }

    public ArenaLoadClientBehavior(int seed,
        double warmupSeconds,
        double loadSeconds,
        double recoverySeconds,
        bool movementEnabled,
        bool fireEnabled,
        bool pickupEnabled,
        double directionInterval,
        double aimInterval,
        double fireInterval)
    {
        this.seed = seed;
        this.warmupSeconds = warmupSeconds;
        this.loadSeconds = loadSeconds;
        this.recoverySeconds = recoverySeconds;
        this.movementEnabled = movementEnabled;
        this.fireEnabled = fireEnabled;
        this.pickupEnabled = pickupEnabled;
        this.directionInterval = directionInterval;
        this.aimInterval = aimInterval;
        this.fireInterval = fireInterval;
    }

    public ArenaLoadClientInputSample Sample(double elapsedSeconds,
        float2 shipPosition,
        bool hasObservablePickup,
        float2 pickupPosition)
    {
        var phase = GetPhase(elapsedSeconds);
        // During recovery, post-summary and complete, the client stands still, aims at its own
        // position and does not fire.
        if (phase is not ArenaLoadClientPhase.Warmup and not ArenaLoadClientPhase.Load)
        {
            return new ArenaLoadClientInputSample(phase, float2.zero, shipPosition, false);
        }

        var move = float2.zero;
        if (movementEnabled)
        {
            var toPickup = pickupPosition - shipPosition;
            // The tiny length threshold keeps a ship that already sits on the pickup from
            // normalizing a near-zero vector; in that case it falls back to the hashed wandering
            // direction.
            move = pickupEnabled && hasObservablePickup && math.lengthsq(toPickup) > 1.1920929E-07f
                ? math.normalize(toPickup)
                : Direction(0xA341316Cu, Step(elapsedSeconds, directionInterval));
        }

        // Aim uses a different channel from movement, so the two directions vary independently;
        // the aim point is 100 units from the ship.
        var aim = shipPosition + Direction(0xC8013EA4u, Step(elapsedSeconds, aimInterval)) * AimDistance;
        // Firing alternates by interval: with fireInterval 0.5, elapsed 0.3 gives step 0 (fire),
        // 0.7 gives step 1 (no fire), and 1.2 gives step 2 (fire).
        var fire = fireEnabled && (Step(elapsedSeconds, fireInterval) & 1L) == 0L;
        return new ArenaLoadClientInputSample(phase, move, aim, fire);
    }

    private ArenaLoadClientPhase GetPhase(double elapsedSeconds)
    {
        // Phase bounds are cumulative: with warmup 5, load 30 and recovery 10, elapsed 4.9 is
        // Warmup, 5 is Load, 35 is Recovery, 45 is PostSummary and 47 is Complete.
        if (elapsedSeconds < warmupSeconds)
        {
            return ArenaLoadClientPhase.Warmup;
        }

        if (elapsedSeconds < warmupSeconds + loadSeconds)
        {
            return ArenaLoadClientPhase.Load;
        }

        if (elapsedSeconds < warmupSeconds + loadSeconds + recoverySeconds)
        {
            return ArenaLoadClientPhase.Recovery;
        }

        if (elapsedSeconds < warmupSeconds + loadSeconds + recoverySeconds + PostSummaryMarginSeconds)
        {
            return ArenaLoadClientPhase.PostSummary;
        }

        return ArenaLoadClientPhase.Complete;
    }

    private float2 Direction(uint channel, long step)
    {
        // Seed, channel and step are mixed in wrapping int arithmetic. The xor-shift and multiply
        // rounds below then scramble the bits, so neighbouring steps give unrelated directions.
        var x = seed ^ (int)channel ^ ((int)unchecked((uint)step) * unchecked((int)0x9E3779B9));
        x = (x ^ (int)((uint)x >> 16)) * unchecked((int)0x7FEB352D);
        x = (x ^ (int)((uint)x >> 15)) * unchecked((int)0x846CA68B);
        var hash = x ^ (int)((uint)x >> 16);
        // The hash is read as unsigned and scaled into an angle in radians; sincos then turns it
        // into a unit vector (cos, sin).
        var angle = unchecked((uint)hash) * 1.46291807E-09f;
        math.sincos(angle, out var sin, out var cos);
        return new float2(cos, sin);
    }

    private static long Step(double elapsedSeconds, double interval)
    {
        // Negative elapsed time is clamped to zero, and the step is the count of whole intervals
        // elapsed: elapsed 7.9 with interval 2 gives step 3.
        return (long)math.floor(math.max(0.0d, elapsedSeconds) / interval);
    }
}
