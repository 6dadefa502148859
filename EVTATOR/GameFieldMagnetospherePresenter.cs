/*
 * Draws the combat field boundary on client worlds as three looping rectangular contours, plus
 * particles near the local ship. Start checks the catalog and field definition, creates a query
 * for the locally owned ship and builds the lines. Each LateUpdate pulses line colours. When the
 * ship is near a contour, it bends the affected contours around the nearest reaction point and
 * moves the particle emitter there. Every contour keeps base points, base normals and a reused
 * position buffer, indexed by line, which the distort and restore paths overwrite.
 */
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Renders the invisible active combat field through instantaneous ambient lines and local particles.
    /// </summary>
    public sealed class GameFieldMagnetospherePresenter : MonoBehaviour
    {
        /// <summary>
        /// Line k is the field rectangle grown outward by k × RippleSpacing, and every per-line
        /// array below is sized by this count.
        /// </summary>
        private const int AmbientLineCount = 3;
        /// <summary>
        /// A contour has at least 96 points, and more on large fields at 1.25 points per world unit
        /// of perimeter (see BuildContour).
        /// </summary>
        private const int MinimumContourPointCount = 96;
        private const float ContourPointsPerWorldUnit = 1.25f;

        [SerializeField] private GameBalanceCatalog catalog;

        /// <summary>
        /// Parallel per-line arrays. BuildContour fills the base points and normals once and
        /// nothing changes them afterwards. The positions buffer is rewritten each frame by
        /// DistortContour or RestoreContour and then handed to SetPositions.
        /// </summary>
        private readonly LineRenderer[] ambientLines = new LineRenderer[AmbientLineCount];
        private readonly float2[][] ambientBasePoints = new float2[AmbientLineCount][];
        private readonly float2[][] ambientBaseNormals = new float2[AmbientLineCount][];
        private readonly Vector3[][] ambientPositions = new Vector3[AmbientLineCount][];
        /// <summary>
        /// Assigned in Start only after validation succeeds, and every visual parameter below is
        /// read from it.
        /// </summary>
        private GameFieldDefinition definition;
        private GameObject visualRoot;
        private ParticleSystem boundaryParticles;
        private World world;
        private EntityManager entityManager;
        private EntityQuery localShipQuery;
        /// <summary>
        /// Lets OnDestroy skip disposal when Start returned before creating the query, since
        /// OnDestroy still runs on a disabled component.
        /// </summary>
        private bool queryCreated;

        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            // Outside a client world the component disables itself before it touches the catalog,
            // so LateUpdate never runs there.
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                enabled = false;
                return;
            }

            if (catalog == null)
            {
                Debug.LogError("GameFieldMagnetospherePresenter cannot start: the catalog reference is missing.", this);
                enabled = false;
                return;
            }

            definition = catalog.GameField;
            if (definition == null)
            {
                Debug.LogError($"GameFieldMagnetospherePresenter cannot start: catalog '{catalog.name}' does not reference a GameFieldDefinition.", this);
                enabled = false;
                return;
            }

            if (!definition.TryValidate(out string validationError))
            {
                Debug.LogError(
                    $"GameFieldMagnetospherePresenter cannot start: game field definition '{definition.name}' from catalog '{catalog.name}' is invalid. {validationError}",
                    this);
                enabled = false;
                return;
            }

            entityManager = world.EntityManager;
            // Matches ships owned by this client; UpdateLocalReaction works with a single such
            // entity.
            localShipQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<GhostOwnerIsLocal>(),
                ComponentType.ReadOnly<LocalTransform>());
            queryCreated = true;
            CreateVisuals();
        }

        private void LateUpdate()
        {
            // visualRoot stays null until CreateVisuals runs, and the world can be torn down
            // before this object, so both are checked before any query or renderer access.
            if (world == null || !world.IsCreated || visualRoot == null)
            {
                return;
            }

            AnimateAmbientLines();
            UpdateLocalReaction();
        }

        private void OnDestroy()
        {
            // Disposal needs a live world; once the world is gone, only the flag is reset.
            if (queryCreated && world != null && world.IsCreated)
            {
                localShipQuery.Dispose();
            }

            queryCreated = false;
            if (visualRoot != null)
            {
                Destroy(visualRoot);
            }
        }

        private void CreateVisuals()
        {
            visualRoot = new GameObject("Game Field Magnetosphere");
            visualRoot.transform.SetParent(transform, false);
            ClientSceneFlowController.AttachArenaVisual(visualRoot);
            // Set after the arena attachment call; z = 5 is the same depth written for every
            // contour point.
            visualRoot.transform.position = new Vector3(0f, 0f, 5f);

            for (int lineIndex = 0; lineIndex < AmbientLineCount; lineIndex++)
            {
                // With spacing 0.5 the three rectangles are offset by 0, 0.5 and 1.0. Outer lines
                // are also drawn wider, at LineWidth × 1, 1.35 and 1.7.
                float offset = lineIndex * definition.RippleSpacing;
                LineRenderer line = CreateLine($"Magnetosphere Ripple {lineIndex + 1}");
                BuildContour(lineIndex, line, definition.FieldSize, offset);
                line.widthMultiplier = definition.LineWidth * (1f + lineIndex * 0.35f);
                ambientLines[lineIndex] = line;
            }

            GameObject particlesObject = new("Magnetosphere Particles");
            particlesObject.transform.SetParent(visualRoot.transform, false);
            boundaryParticles = particlesObject.AddComponent<ParticleSystem>();
            ConfigureParticles(boundaryParticles);
        }

        private LineRenderer CreateLine(string lineName)
        {
            GameObject lineObject = new(lineName);
            lineObject.transform.SetParent(visualRoot.transform, false);
            LineRenderer line = lineObject.AddComponent<LineRenderer>();
            // Contour points are written in world coordinates regardless of the parent transform,
            // and loop joins the last point back to the first to close the rectangle.
            line.useWorldSpace = true;
            line.loop = true;
            line.numCapVertices = 2;
            line.numCornerVertices = 2;
            // TransformZ faces the line along the object's Z axis, so the strip lies flat in the
            // XY plane of the field.
            line.alignment = LineAlignment.TransformZ;
            line.textureMode = LineTextureMode.Tile;
            line.sharedMaterial = definition.MagnetosphereMaterial;
            // −25 sorts the lines just behind the particles at −24.
            line.sortingOrder = -25;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            line.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            return line;
        }

        private void ConfigureParticles(ParticleSystem particles)
        {
            ParticleSystem.MainModule main = particles.main;
            main.loop = true;
            main.startLifetime = 0.9f;
            main.startSpeed = 0.35f;
            main.startSize = definition.LineWidth * 0.75f;
            main.startColor = new Color(0.25f, 0.8f, 1f, 0.7f);
            main.maxParticles = 64;
            // World simulation keeps particles that were already emitted in place while the
            // emitter moves along the boundary.
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            ParticleSystem.EmissionModule emission = particles.emission;
            // Emission starts at zero, and SetParticlesActive raises it only while some contour
            // reacts to the local ship.
            emission.rateOverTime = 0f;
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // A thin box ActivationDistance long on its local X axis; SetParticlesActive rotates
            // that axis onto the contour tangent.
            shape.scale = new Vector3(definition.ActivationDistance, 0.08f, 0.08f);

            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = definition.MagnetosphereMaterial;
            renderer.sortingOrder = -24;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            particles.Play();
        }

        private void AnimateAmbientLines()
        {
            for (int lineIndex = 0; lineIndex < ambientLines.Length; lineIndex++)
            {
                // Each line pulses between 0.44 and 1.0 (0.72 ± 0.28), with its own frequency and
                // phase so the three do not move in step.
                float pulse = 0.72f + 0.28f * Mathf.Sin((Time.time * (0.7f + lineIndex * 0.17f)) + lineIndex * 1.9f);
                float strength = Mathf.Clamp01(definition.IdleVisualIntensity * pulse / (1f + lineIndex * 0.45f));
                Color color = new(0.12f, 0.62f + lineIndex * 0.08f, 1f, strength);
                ambientLines[lineIndex].startColor = color;
                ambientLines[lineIndex].endColor = color;
            }
        }

        private void UpdateLocalReaction()
        {
            // When no single local ship is found, every contour returns to its base shape and
            // emission drops to zero.
            if (!EntityQuerySelection.TryGetSingleEntity(localShipQuery, out Entity ship))
            {
                RestoreContours();
                SetParticlesActive(false, 0f, float2.zero, new float2(0f, 1f));
                return;
            }

            float3 position = entityManager.GetComponentData<LocalTransform>(ship).Position;
            float maximumInfluence = 0f;
            // The reacting contour whose reaction point lies closest to the ship decides where
            // particles spawn. The (0, 1) normal is only the default for when no contour reacts,
            // and in that case particles are off.
            float bestBoundaryDistance = float.MaxValue;
            float2 bestBoundaryPoint = float2.zero;
            float2 bestBoundaryNormal = new(0f, 1f);

            for (int lineIndex = 0; lineIndex < ambientLines.Length; lineIndex++)
            {
                float offset = lineIndex * definition.RippleSpacing;
                MagnetospherePresentationMath.GetContourReaction(
                    position.xy,
                    new float2(definition.FieldSize.x, definition.FieldSize.y),
                    offset,
                    definition.ActivationDistance,
                    out float2 reactionCenter,
                    out float2 outwardNormal,
                    out float influence);

                // Contours with no influence are reset every frame, so a line the ship has moved
                // away from does not keep its last bent shape.
                if (influence > 0f)
                {
                    DistortContour(lineIndex, reactionCenter, outwardNormal, influence);
                    float distance = math.distance(position.xy, reactionCenter);
                    if (distance < bestBoundaryDistance)
                    {
                        bestBoundaryDistance = distance;
                        bestBoundaryPoint = reactionCenter;
                        bestBoundaryNormal = outwardNormal;
                    }
                }
                else
                {
                    RestoreContour(lineIndex);
                }

                // The emission rate follows the strongest influence across all lines, not the
                // influence of the closest line.
                maximumInfluence = math.max(maximumInfluence, influence);
            }

            SetParticlesActive(maximumInfluence > 0f, maximumInfluence, bestBoundaryPoint, bestBoundaryNormal);
        }

        private void DistortContour(int lineIndex, float2 reactionCenter, float2 outwardNormal, float influence)
        {
            // The normal rotated 90° counter-clockwise; for example, normal (0, 1) gives tangent
            // (−1, 0).
            float2 tangent = new(-outwardNormal.y, outwardNormal.x);
            // The 0.08 floor keeps thin lines visibly bending. For example, LineWidth 0.02 gives
            // max(0.08, 0.12) = 0.12 before ActiveVisualIntensity is applied.
            float amplitude = math.max(0.08f, definition.LineWidth * 6f) * definition.ActiveVisualIntensity;
            float time = (Time.time * (4.2f + lineIndex * 0.25f)) + lineIndex * 1.7f;
            // The affected radius grows per outer line, at 0.8, 0.9 and 1.0 × ActivationDistance.
            float radius = definition.ActivationDistance * (0.8f + lineIndex * 0.1f);
            float2[] basePoints = ambientBasePoints[lineIndex];
            float2[] baseNormals = ambientBaseNormals[lineIndex];
            Vector3[] positions = ambientPositions[lineIndex];

            for (int pointIndex = 0; pointIndex < basePoints.Length; pointIndex++)
            {
                float2 distortedPoint = MagnetospherePresentationMath.CalculateDistortedPoint(
                    basePoints[pointIndex],
                    baseNormals[pointIndex],
                    reactionCenter,
                    tangent,
                    influence,
                    radius,
                    amplitude,
                    time);
                positions[pointIndex] = new Vector3(distortedPoint.x, distortedPoint.y, 5f);
            }

            // The buffer is fully rewritten before SetPositions, and its length equals the
            // positionCount set in BuildContour.
            ambientLines[lineIndex].SetPositions(positions);
        }

        private void RestoreContours()
        {
            for (int lineIndex = 0; lineIndex < ambientLines.Length; lineIndex++)
            {
                RestoreContour(lineIndex);
            }
        }

        private void RestoreContour(int lineIndex)
        {
            float2[] basePoints = ambientBasePoints[lineIndex];
            Vector3[] positions = ambientPositions[lineIndex];
            for (int pointIndex = 0; pointIndex < basePoints.Length; pointIndex++)
            {
                float2 point = basePoints[pointIndex];
                positions[pointIndex] = new Vector3(point.x, point.y, 5f);
            }

            ambientLines[lineIndex].SetPositions(positions);
        }

        private void SetParticlesActive(
            bool active,
            float influence,
            float2 boundaryPoint,
            float2 outwardNormal)
        {
            ParticleSystem.EmissionModule emission = boundaryParticles.emission;
            // The rate is ActiveParticleRate × ActiveVisualIntensity × influence; for example, 40
            // × 1 × 0.5 = 20 particles per second.
            emission.rateOverTime = active
                ? definition.ActiveParticleRate * definition.ActiveVisualIntensity * influence
                : 0f;

            // When inactive, only the rate changes. The emitter stays where it was and existing
            // particles live out their lifetime.
            if (!active)
            {
                return;
            }

            float2 tangent = new(-outwardNormal.y, outwardNormal.x);
            Transform particleTransform = boundaryParticles.transform;
            // z = 4.8 places the emitter just off the contour plane at z = 5.
            particleTransform.position = new Vector3(
                boundaryPoint.x,
                boundaryPoint.y,
                4.8f);
            // Aligns the box's long X axis with the contour. For example, normal (1, 0) gives
            // tangent (0, 1), which gives 90°.
            float tangentAngle = Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg;
            particleTransform.rotation = Quaternion.Euler(0f, 0f, tangentAngle);
        }

        private void BuildContour(int lineIndex, LineRenderer line, Vector2 size, float offset)
        {
            // The perimeter of the rectangle grown by offset on every side. A 40 × 20 field at
            // offset 1 gives (40 + 20 + 4) × 2 = 128 units, so ceil(128 × 1.25) = 160 points,
            // which is above the 96 minimum.
            float contourLength = ((size.x + size.y + (offset * 4f)) * 2f);
            int pointCount = Mathf.Max(
                MinimumContourPointCount,
                Mathf.CeilToInt(contourLength * ContourPointsPerWorldUnit));
            float2[] basePoints = new float2[pointCount];
            float2[] baseNormals = new float2[pointCount];
            Vector3[] positions = new Vector3[pointCount];

            for (int index = 0; index < pointCount; index++)
            {
                // t = index / pointCount runs over [0, 1) and never reaches 1, because the looping
                // line closes the gap back to the first point.
                MagnetospherePresentationMath.GetRectanglePoint(
                    new float2(size.x, size.y),
                    offset,
                    (float)index / pointCount,
                    out float2 point,
                    out float2 normal);

                basePoints[index] = point;
                baseNormals[index] = normal;
                positions[index] = new Vector3(point.x, point.y, 5f);
            }

            ambientBasePoints[lineIndex] = basePoints;
            ambientBaseNormals[lineIndex] = baseNormals;
            ambientPositions[lineIndex] = positions;
            // positionCount is set before SetPositions so the line takes the whole buffer; the
            // same length is reused every frame afterwards.
            line.positionCount = pointCount;
            line.SetPositions(positions);
        }
    }
}
