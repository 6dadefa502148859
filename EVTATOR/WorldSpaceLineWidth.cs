/*
 * Converts a width in screen pixels into world units by multiplying the pixels by the visible
 * world height per pixel row. For an orthographic camera the visible height is twice the
 * orthographic size. For a perspective camera it is the view height at the plane's distance.
 * Negative pixels and sizes are clamped to 0, and a pixel height below 1 is treated as 1.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Переводит ширину из пикселей экрана в текущую ширину мировой линии.
    /// Метод вычисляет видимую ширину плоскости на её расстоянии от камеры.
    /// </summary>
    public static class WorldSpaceLineWidth
    {
        public static float FromOrthographicCamera(
            float pixels,
            float orthographicSize,
            int pixelHeight)
        {
            // For example, 3 pixels with orthographic size 5 at a pixel height of 1000 gives 3 ×
            // 10 / 1000 = 0.03 world units.
            return Mathf.Max(0f, pixels)
                * (2f * Mathf.Max(0f, orthographicSize))
                / Mathf.Max(1, pixelHeight);
        }

        public static float FromPerspectiveCamera(
            float pixels,
            float verticalFieldOfView,
            float distance,
            int pixelHeight)
        {
            // The half-height is doubled to get the full visible height at that distance.
            float visibleHeight = CameraProjectionMath.CalculateViewHalfHeight(
                                      distance,
                                      verticalFieldOfView)
                * 2f;
            return Mathf.Max(0f, pixels) * visibleHeight
                / Mathf.Max(1, pixelHeight);
        }

        public static float FromCamera(Camera camera, float pixels, float planeZ)
        {
            if (camera == null)
            {
                // A null camera gives a width of 0.
                return 0f;
            }

            if (!camera.orthographic)
            {
                // The distance is measured only along world z, between the plane and the camera
                // position.
                float distance = Mathf.Abs(planeZ - camera.transform.position.z);
                return FromPerspectiveCamera(
                    pixels,
                    camera.fieldOfView,
                    distance,
                    camera.pixelHeight);
            }

            return FromOrthographicCamera(
                pixels,
                camera.orthographicSize,
                camera.pixelHeight);
        }
    }
}
