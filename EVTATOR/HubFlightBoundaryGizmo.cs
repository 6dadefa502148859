/*
 * Draws two ellipses in Scene View: the outer flight area and, inside it, the line where the soft
 * return starts. Both use the radii from the definition and this object's transform.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Отображает допустимую полётную область Хаба и начало зоны мягкого возврата.</summary>
    [DisallowMultipleComponent]
    public sealed class HubFlightBoundaryGizmo : MonoBehaviour
    {
        const int SegmentCount = 64;

        [SerializeField, Tooltip("Источник радиусов области полёта и ширины мягкой полосы возврата.")]
        ClientStartHubDefinition definition;
        [SerializeField, Tooltip("Цвет внешней границы доступной области в Scene View.")]
        Color boundaryColor = new(0.2f, 0.85f, 1f, 0.85f);
        [SerializeField, Tooltip("Цвет линии, с которой начинается мягкий возврат корабля.")]
        Color returnBandColor = new(1f, 0.7f, 0.15f, 0.65f);

        void OnDrawGizmos()
        {
            if (definition == null) return;
            DrawEllipse(definition.FlightRadii, boundaryColor);
            // The return line is the flight ellipse scaled by ReturnBandStart. For example, radii
            // (40, 25) with 0.8 give (32, 20).
            DrawEllipse(definition.FlightRadii * definition.ReturnBandStart, returnBandColor);
        }

        void DrawEllipse(Vector2 radii, Color color)
        {
            Gizmos.color = color;
            // Points are built in local XY and passed through TransformPoint, so this object's
            // position, rotation and scale shape the ellipse. The loop runs from 1 to
            // SegmentCount, and its last angle of 2π closes the shape back at the start point.
            var previous = transform.TransformPoint(new Vector3(radii.x, 0f, 0f));
            for (var i = 1; i <= SegmentCount; i++)
            {
                var angle = i * Mathf.PI * 2f / SegmentCount;
                var next = transform.TransformPoint(new Vector3(Mathf.Cos(angle) * radii.x, Mathf.Sin(angle) * radii.y, 0f));
                Gizmos.DrawLine(previous, next);
                previous = next;
            }
        }
    }
}
