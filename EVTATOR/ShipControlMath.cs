using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Ship steering helpers. Outside Course mode movement input is taken in
    /// world axes; in Course mode it is rotated into the ship's own frame.
    /// </summary>
    public static class ShipControlMath
    {
        public static float2 ResolveWorldMovement(float2 move, quaternion rotation, ShipControlMode mode)
        {
            if (mode != ShipControlMode.Course) return move;
            return math.mul(rotation, new float3(move, 0f)).xy;
        }

        public static quaternion Turn(quaternion rotation, float turn, float radiansPerSecond, float deltaTime)
        {
            var angle = math.clamp(turn, -1f, 1f) * math.max(0f, radiansPerSecond) *
                math.max(0f, deltaTime);
            return math.mul(rotation, quaternion.RotateZ(angle));
        }
    }
}
