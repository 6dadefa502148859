/*
 * Holds the camera tuning values as a ScriptableObject asset. Designers edit the serialized fields
 * in the inspector, and callers read them back only through the read-only properties at the end of
 * the class. Each float property clamps its field again to the bounds the inspector attributes
 * show. A few properties also set limits between fields, so a reader gets a usable value even from
 * an asset edited outside the inspector. The impulse profiles are returned as stored, with no
 * checks.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Adds a Create menu entry for making instances of this asset; the settings live on that
    /// asset, not on a scene object.
    /// </summary>
    [CreateAssetMenu(menuName = "EVTATOR/Presentation/Camera Presentation", fileName = "CameraPresentation")]
    /// <summary>
    /// Designer-tunable projection, zoom, pan, follow and impulse settings for the official player camera.
    /// </summary>
    public sealed class CameraPresentationDefinition : ScriptableObject
    {
        /// <summary>
        /// This Range bound matches the 1 to 179 degree clamp in CameraProjectionMath and in the
        /// VerticalFieldOfView property, so all three agree on the allowed angle.
        /// </summary>
        [Tooltip("Вертикальный угол обзора перспективной gameplay-камеры в градусах; применяется только при старте сессии.")]
        [SerializeField]
        [Range(1f, 179f)]
        private float verticalFieldOfView = 40f;

        [Header("Zoom")]
        [Tooltip("Минимальная доля ShipViewSize, видимая при максимальном приближении.")]
        [SerializeField]
        [Range(0.05f, 1f)]
        private float minimumViewportFactor = 0.4f;

        /// <summary>
        /// MinimumViewportFactor is capped by this value, so raising the minimum above it has no
        /// effect until this one is raised too.
        /// </summary>
        [Tooltip("Максимальная доля ShipViewSize без cursor pan; 0,7 оставляет запас до прежней границы обзора.")]
        [SerializeField]
        [Range(0.05f, 1f)]
        private float maximumViewportFactor = 0.7f;

        [Tooltip("Изменение нормализованного zoom за один шаг колеса мыши.")]
        [SerializeField]
        [Min(0f)]
        private float zoomStep = 1f;

        [Tooltip("Время сглаживания изменения zoom в секундах.")]
        [SerializeField]
        [Min(0f)]
        private float zoomSmoothTime = 0.2f;

        [Header("Follow and pan")]
        [Tooltip("Cinemachine damping следования за кораблём в секундах.")]
        [SerializeField]
        [Min(0f)]
        private float followDamping = 0.75f;

        [Tooltip("Радиус мёртвой зоны курсора от центра экрана в нормализованных координатах.")]
        [SerializeField]
        [Range(0f, 0.95f)]
        private float panDeadZone = 0.15f;

        [Tooltip("Степень response curve cursor pan; больше единицы смягчает движение возле центра.")]
        [SerializeField]
        [Min(0.01f)]
        private float panResponseExponent = 1.5f;

        [Tooltip("Нормализованная дистанция курсора от центра, на которой pan достигает максимума; 0,5 соответствует примерно 3/4 ширины или высоты экрана.")]
        [SerializeField]
        [Range(0.05f, 1f)]
        private float panFullResponseDistance = 0.5f;

        [Tooltip("Время сглаживания cursor pan в секундах.")]
        [SerializeField]
        [Min(0f)]
        private float panSmoothTime = 0.18f;

        [Tooltip("Максимальная скорость cursor pan в мировых единицах в секунду.")]
        [SerializeField]
        [Min(0f)]
        private float panMaximumSpeed = 80f;

        [Tooltip("Минимальный запас между кораблём и краем экрана как доля половины видимой области; 0,15 оставляет 15% с каждой стороны.")]
        [SerializeField]
        [Range(0f, 0.5f)]
        private float shipScreenEdgeMargin = 0.15f;

        [Tooltip("Мягкость торможения cursor pan перед границей safe zone; ноль даёт жёсткое ограничение, единица начинает торможение раньше.")]
        [SerializeField]
        [Range(0f, 1f)]
        private float panEdgeSoftness = 0.25f;

        [Header("Camera impulses")]
        [Tooltip("Общий множитель силы всех camera impulses; ноль полностью отключает shake.")]
        [SerializeField]
        [Range(0f, 1f)]
        private float impulseStrength = 1f;

        [Tooltip("Максимальное суммарное позиционное смещение shake в мировых единицах.")]
        [SerializeField]
        [Min(0f)]
        private float maximumImpulsePosition = 0.6f;

        [Tooltip("Максимальный суммарный наклон shake в градусах.")]
        [SerializeField]
        [Min(0f)]
        private float maximumImpulseRotation = 1.5f;

        /// <summary>
        /// Target-typed new gives each profile a default value when the asset is first created; the
        /// matching properties return it unchanged, so its own fields are not clamped here.
        /// </summary>
        [Tooltip("Короткий толчок при старте локального варпа.")]
        [SerializeField]
        private CameraImpulseProfile warpStartImpulse = new();

        [Tooltip("Непрерывная вибрация локального варпа на фазах Travel и Synchronization.")]
        [SerializeField]
        private CameraImpulseProfile warpRumbleImpulse = new();

        [Tooltip("Короткий толчок при выходе локального корабля из варпа.")]
        [SerializeField]
        private CameraImpulseProfile warpExitImpulse = new();

        [Tooltip("Импульс уничтожения корабля до масштабирования по размеру и расстоянию.")]
        [SerializeField]
        private CameraImpulseProfile shipExplosionImpulse = new();

        /// <summary>
        /// Kept at or above 0.01 both here and in ShipExplosionReferenceRadius, so the reference
        /// radius is never zero.
        /// </summary>
        [Tooltip("Радиус корабля, при котором explosion impulse использует единичную силу.")]
        [SerializeField]
        [Min(0.01f)]
        private float shipExplosionReferenceRadius = 1f;

        [Tooltip("Максимальная дистанция слышимости explosion impulse в мировых единицах.")]
        [SerializeField]
        [Min(0f)]
        private float shipExplosionMaximumDistance = 40f;

        /// <summary>
        /// ShipExplosionMaximumScale is raised to at least this value, so with a minimum of 0.4 and
        /// a maximum set to 0.3, both scales read as 0.4.
        /// </summary>
        [Tooltip("Минимальный множитель explosion impulse после масштабирования по радиусу корабля.")]
        [SerializeField]
        [Min(0f)]
        private float shipExplosionMinimumScale = 0.4f;

        [Tooltip("Максимальный множитель explosion impulse после масштабирования по радиусу корабля.")]
        [SerializeField]
        [Min(0f)]
        private float shipExplosionMaximumScale = 2f;

        [Tooltip("Короткий импульс камеры при ударе локального корабля с максимальной настроенной силой.")]
        [SerializeField]
        private CameraImpulseProfile collisionImpulse = new();

        /// <summary>
        /// CollisionFullImpact always reads as at least this value plus 0.001, which keeps the span
        /// from minimum to full impact above zero.
        /// </summary>
        [Tooltip("Безразмерная сила контактного удара, ниже которой камера не трясётся.")]
        [SerializeField]
        [Min(0f)]
        private float collisionMinimumImpact = 0.25f;

        [Tooltip("Безразмерная сила контактного удара, при которой тряска достигает максимума.")]
        [SerializeField]
        [Min(0f)]
        private float collisionFullImpact = 8f;

        [Tooltip("Степень нелинейного нарастания тряски от силы удара; больше единицы делает слабые столкновения тише при прежнем максимуме сильного удара.")]
        [SerializeField]
        [Min(1f)]
        private float collisionImpactExponent = 2f;

        /// <summary>
        /// Range and Min attributes only restrict inspector editing; values written by scripts or
        /// in the asset file can fall outside them, so every getter clamps again on each read.
        /// </summary>
        public float VerticalFieldOfView => Mathf.Clamp(verticalFieldOfView, 1f, 179f);
        /// <summary>
        /// Clamps first, then caps at the maximum: with a minimum of 0.9 and a maximum of 0.7 the
        /// property returns 0.7, so the minimum never exceeds the maximum.
        /// </summary>
        public float MinimumViewportFactor => Mathf.Min(Mathf.Clamp(minimumViewportFactor, 0.05f, 1f), MaximumViewportFactor);

        public float MaximumViewportFactor => Mathf.Clamp(maximumViewportFactor, 0.05f, 1f);

        public float ZoomStep => Mathf.Max(0f, zoomStep);

        public float ZoomSmoothTime => Mathf.Max(0f, zoomSmoothTime);

        public float FollowDamping => Mathf.Max(0f, followDamping);

        public float PanDeadZone => Mathf.Clamp(panDeadZone, 0f, 0.95f);

        /// <summary>
        /// Floored at 0.01 rather than 0, so the exponent stays strictly positive.
        /// </summary>
        public float PanResponseExponent => Mathf.Max(0.01f, panResponseExponent);

        public float PanFullResponseDistance => Mathf.Clamp(panFullResponseDistance, 0.05f, 1f);

        public float PanSmoothTime => Mathf.Max(0f, panSmoothTime);

        public float PanMaximumSpeed => Mathf.Max(0f, panMaximumSpeed);

        public float ShipScreenEdgeMargin => Mathf.Clamp(shipScreenEdgeMargin, 0f, 0.5f);

        public float PanEdgeSoftness => Mathf.Clamp01(panEdgeSoftness);

        public float ImpulseStrength => Mathf.Clamp01(impulseStrength);

        public float MaximumImpulsePosition => Mathf.Max(0f, maximumImpulsePosition);

        public float MaximumImpulseRotation => Mathf.Max(0f, maximumImpulseRotation);

        public CameraImpulseProfile WarpStartImpulse => warpStartImpulse;

        public CameraImpulseProfile WarpRumbleImpulse => warpRumbleImpulse;

        public CameraImpulseProfile WarpExitImpulse => warpExitImpulse;

        public CameraImpulseProfile ShipExplosionImpulse => shipExplosionImpulse;

        public float ShipExplosionReferenceRadius => Mathf.Max(0.01f, shipExplosionReferenceRadius);

        public float ShipExplosionMaximumDistance => Mathf.Max(0f, shipExplosionMaximumDistance);

        public float ShipExplosionMinimumScale => Mathf.Max(0f, shipExplosionMinimumScale);

        /// <summary>
        /// Reads ShipExplosionMinimumScale, not the raw field, so a negative minimum is lifted to 0
        /// before it bounds the maximum.
        /// </summary>
        public float ShipExplosionMaximumScale => Mathf.Max(ShipExplosionMinimumScale, shipExplosionMaximumScale);

        public CameraImpulseProfile CollisionImpulse => collisionImpulse;

        public float CollisionMinimumImpact => Mathf.Max(0f, collisionMinimumImpact);

        /// <summary>
        /// Example: a minimum of 0.25 and a full impact of 0.1 read as 0.251; with the defaults of
        /// 0.25 and 8, full impact stays 8.
        /// </summary>
        public float CollisionFullImpact => Mathf.Max(CollisionMinimumImpact + 0.001f, collisionFullImpact);

        /// <summary>
        /// The floor of 1 matches the Min attribute, so the exponent never reads below 1 even if
        /// the field holds less.
        /// </summary>
        public float CollisionImpactExponent => Mathf.Max(1f, collisionImpactExponent);
    }
}
