/*
 * Turns a ship's health into shader parameters and, near death, spark bursts on a hull sprite. The
 * constructor seeds a per-instance xorshift generator and picks three damage points from the
 * sprite mesh once. When the mesh has outer edges, two points go on those edges; the third sits
 * deep inside the hull collider and also anchors the sparks. Update writes damage amount, pattern
 * seed and the three points into the hull's property block whenever damage changes. While damage
 * is in the critical band, it emits a few sparks at randomized intervals from a child particle
 * system created on first use, which Dispose destroys.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EVTATOR
{
    /// <summary>
    /// Derives a composite visible-damage scar from the authoritative hull health.
    /// </summary>
    public sealed class ShipHullDamageView
    {
        /// <summary>
        /// Sparks run only while damage is at least 1 minus this value; for example Current 30 of
        /// Maximum 100 gives damage 0.7, which reaches the band.
        /// </summary>
        private const float CriticalHealthFraction = 0.3f;

        private static readonly int DamageAmountId = Shader.PropertyToID("_DamageAmount");
        private static readonly int PatternSeedId = Shader.PropertyToID("_DamagePatternSeed");
        private static readonly int PointAId = Shader.PropertyToID("_DamagePointA");
        private static readonly int PointBId = Shader.PropertyToID("_DamagePointB");
        private static readonly int PointCId = Shader.PropertyToID("_DamagePointC");
        /// <summary>
        /// Process-wide counter shared by every instance; each constructor increments it, so two
        /// ships built from the same entity at the same tick still get different seeds.
        /// </summary>
        private static uint spawnSequence;

        private readonly SpriteRenderer hull;
        private readonly Material sparkMaterial;
        /// <summary>
        /// Sprite-local positions of the three damage points; index 2 is where sparks are emitted.
        /// </summary>
        private readonly Vector3[] localPoints = new Vector3[3];
        /// <summary>
        /// For each point, xy is its sprite UV and zw are extents scaled from the sprite's UV span,
        /// sent in order as shader points A, B and C.
        /// </summary>
        private readonly Vector4[] shaderPoints = new Vector4[3];
        private readonly float patternSeed;
        private ParticleSystem? sparks;
        private float nextSparkTime;
        /// <summary>
        /// Starts at -1, which no damage value in 0..1 matches, so the first Update always writes
        /// the property block.
        /// </summary>
        private float lastDamage = -1f;
        /// <summary>
        /// Current xorshift32 state, advanced by NextRandom.
        /// </summary>
        private uint randomState;
        private bool hasSparkAnchor;

        public ShipHullDamageView(SpriteRenderer hull, Entity ship, Material sparkMaterial)
        {
            this.hull = hull;
            this.sparkMaterial = sparkMaterial;

            // Entity indices are reused after despawn. The process-unique spawn order keeps a fast
            // replacement ship from inheriting the destroyed ship's exact damage ports.
            uint entitySeed = unchecked((uint)(ship.Index * 73856093) ^ (uint)(ship.Version * 19349663));
            uint processSeed = unchecked((++spawnSequence) * 2654435761u);
            randomState = entitySeed ^ (uint)Environment.TickCount ^ processSeed;
            // Xorshift maps zero to zero, so a zero seed would make every later call return zero.
            if (randomState == 0u)
            {
                randomState = 1u;
            }
            // Pattern seed lies from 1 up to just under 4096, drawn from the freshly seeded
            // generator.
            patternSeed = 1f + NextUnit() * 4095f;
            // Point sampling runs once here and draws further random values, so the points stay
            // fixed for the life of the view.
            SampleHullPoints(hull.sprite, hull.GetComponent<PolygonCollider2D>());
        }

        /// <summary>
        /// Full health gives 0 and empty gives 1, with current values outside 0..Maximum clamped; a
        /// non-positive maximum counts as undamaged.
        /// </summary>
        public static float DamageFromHealth(Health health)
        {
            if (health.Maximum <= 0f)
            {
                return 0f;
            }

            return 1f - Mathf.Clamp01(health.Current / health.Maximum);
        }

        public void Update(Health health, MaterialPropertyBlock propertyBlock)
        {
            float damage = DamageFromHealth(health);
            // The block is rewritten only when damage changes; seed and points are sent along with
            // it each time.
            if (!Mathf.Approximately(damage, lastDamage))
            {
                // Reading the existing block first keeps any other per-renderer properties already
                // set on the hull.
                hull.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat(DamageAmountId, damage);
                propertyBlock.SetFloat(PatternSeedId, patternSeed);
                propertyBlock.SetVector(PointAId, shaderPoints[0]);
                propertyBlock.SetVector(PointBId, shaderPoints[1]);
                propertyBlock.SetVector(PointCId, shaderPoints[2]);
                hull.SetPropertyBlock(propertyBlock);
                lastDamage = damage;
            }

            // Below the critical band, or with no spark material, any running sparks are stopped
            // and their live particles cleared.
            if (damage < 1f - CriticalHealthFraction || sparkMaterial == null)
            {
                if (sparks != null && sparks.isPlaying)
                {
                    sparks.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                return;
            }

            // Core-puncture sample can fall back to the body if its clearance constraint cannot be
            // satisfied; sparks use that separate guaranteed anchor rather than either puncture.
            if (!hasSparkAnchor)
            {
                if (sparks != null && sparks.isPlaying)
                {
                    sparks.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                return;
            }

            // Sparks come in bursts timed by nextSparkTime rather than every frame.
            if (Time.time < nextSparkTime)
            {
                return;
            }

            EnsureSparks();
            if (!sparks.isPlaying)
            {
                sparks.Play();
            }

            // Six to eight sparks per burst.
            int count = 6 + (int)(NextRandom() % 3u);
            for (int i = 0; i < count; i++)
            {
                // Direction comes from a random point in the -1..1 square, normalized; speed is
                // 0.7 to 1.2, and colour, size and lifetime are also drawn per spark.
                Vector2 random = new Vector2(RandomSigned(), RandomSigned());
                Vector2 direction = random.normalized;
                ParticleSystem.EmitParams emit = new ParticleSystem.EmitParams
                {
                    position = localPoints[2],
                    velocity = direction * (0.7f + NextUnit() * 0.5f),
                    startColor = Color.Lerp(new Color(1f, 0.55f, 0.2f, 1f), new Color(1f, 0.95f, 0.7f, 1f), NextUnit()),
                    startSize = 0.016f + NextUnit() * 0.01f,
                    startLifetime = 0.24f + NextUnit() * 0.14f
                };
                sparks.Emit(emit, 1);
            }

            // The interval shrinks as damage grows: at damage 0.7 the base is 0.55 + (0.28 - 0.55)
            // * 0.7, about 0.36 s, and at full damage 0.28 s, plus up to 0.08 s of jitter.
            nextSparkTime = Time.time + Mathf.Lerp(0.55f, 0.28f, damage) + NextUnit() * 0.08f;
        }

        public void Dispose()
        {
            if (sparks != null)
            {
                // Destroy is the play-mode call; outside play mode Unity requires
                // DestroyImmediate.
                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(sparks.gameObject);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(sparks.gameObject);
                }
            }
        }

        /// <summary>
        /// Chooses the three damage points from the sprite mesh and, when present, the polygon
        /// collider paths, drawing only from the seeded generator.
        /// </summary>
        private void SampleHullPoints(Sprite sprite, PolygonCollider2D collider)
        {
            Vector2[] vertices = sprite.vertices;
            Vector2[] uvs = sprite.uv;
            ushort[] triangles = sprite.triangles;
            Vector2[][]? hullPaths = null;
            if (collider != null && collider.pathCount > 0)
            {
                hullPaths = new Vector2[collider.pathCount][];
                for (int path = 0; path < hullPaths.Length; path++)
                {
                    hullPaths[path] = collider.GetPath(path);
                }
            }

            // UV bounds of the sprite; their span scales the zw extents, and their centre is used
            // when the mesh has no area.
            float minU = 1f;
            float minV = 1f;
            float maxU = 0f;
            float maxV = 0f;
            for (int vertex = 0; vertex < uvs.Length; vertex++)
            {
                minU = Mathf.Min(minU, uvs[vertex].x);
                minV = Mathf.Min(minV, uvs[vertex].y);
                maxU = Mathf.Max(maxU, uvs[vertex].x);
                maxV = Mathf.Max(maxV, uvs[vertex].y);
            }

            float shellWidth = maxU - minU;
            float shellHeight = maxV - minV;
            // Edges are counted under an order-independent key, and an edge used by exactly one
            // triangle lies on the mesh outline; two triangles sharing the edge between vertices 0
            // and 2 give it a count of 2, so it is not exposed.
            var edgeUseCounts = new Dictionary<ulong, int>(triangles.Length);
            float shellArea = 0f;
            for (int triangle = 0; triangle + 2 < triangles.Length; triangle += 3)
            {
                shellArea += TriangleArea(
                    vertices[triangles[triangle]],
                    vertices[triangles[triangle + 1]],
                    vertices[triangles[triangle + 2]]);
                CountEdge(edgeUseCounts, triangles[triangle], triangles[triangle + 1]);
                CountEdge(edgeUseCounts, triangles[triangle + 1], triangles[triangle + 2]);
                CountEdge(edgeUseCounts, triangles[triangle + 2], triangles[triangle]);
            }

            var exposedEdges = new List<ulong>();
            float exposedPerimeter = 0f;
            foreach (KeyValuePair<ulong, int> edge in edgeUseCounts)
            {
                if (edge.Value != 1)
                {
                    continue;
                }
                exposedEdges.Add(edge.Key);
                // The key holds the smaller vertex index in the high 32 bits and the larger in the
                // low bits, as built by CountEdge.
                int first = (int)(edge.Key >> 32);
                int second = (int)(edge.Key & 0xffffffffUL);
                exposedPerimeter += Vector2.Distance(vertices[first], vertices[second]);
            }

            // Put both ports on a real outside edge when one exists; otherwise sample the interior.
            for (int puncture = 0; puncture < 2 && exposedPerimeter > Mathf.Epsilon; puncture++)
            {
                Vector2 boundaryPoint = Vector2.zero;
                Vector2 boundaryUv = Vector2.zero;
                // The second outline point should sit at least 24% of the sprite's bounds diagonal
                // away from the first.
                float minimumSpacing = sprite.bounds.size.magnitude * 0.24f;
                for (int attempt = 0; attempt < 12; attempt++)
                {
                    // Picks a length uniformly along the outline and walks the exposed edges
                    // subtracting their lengths, so longer edges are chosen more often; the last
                    // edge is the default if rounding leaves target above zero.
                    float target = NextUnit() * exposedPerimeter;
                    ulong selectedEdge = exposedEdges[exposedEdges.Count - 1];
                    for (int edgeIndex = 0; edgeIndex < exposedEdges.Count; edgeIndex++)
                    {
                        ulong edge = exposedEdges[edgeIndex];
                        target -= Vector2.Distance(
                            vertices[(int)(edge >> 32)],
                            vertices[(int)(edge & 0xffffffffUL)]);
                        if (target <= 0f)
                        {
                            selectedEdge = edge;
                            break;
                        }
                    }

                    int first = (int)(selectedEdge >> 32);
                    int second = (int)(selectedEdge & 0xffffffffUL);
                    // A value in 0.25..0.75 keeps the point off the edge's end vertices.
                    float along = 0.25f + NextUnit() * 0.5f;
                    boundaryPoint = Vector2.Lerp(vertices[first], vertices[second], along);
                    boundaryUv = Vector2.Lerp(uvs[first], uvs[second], along);
                    // The first point takes the first sample; the second retries up to 12 times
                    // for one far enough away, otherwise keeping its last attempt.
                    if (puncture == 0 || Vector2.Distance(boundaryPoint, localPoints[0]) >= minimumSpacing)
                    {
                        break;
                    }
                }

                localPoints[puncture] = boundaryPoint;
                shaderPoints[puncture] = new Vector4(
                    boundaryUv.x,
                    boundaryUv.y,
                    shellWidth * 0.14f,
                    shellHeight * 0.11f);
            }

            // Starts at index 2 when outline points were placed, otherwise fills all three points
            // from the interior.
            for (int puncture = exposedPerimeter > Mathf.Epsilon ? 2 : 0; puncture < localPoints.Length; puncture++)
            {
                // A mesh with no area gets the origin and the UV centre; continue skips the anchor
                // assignment below, so hasSparkAnchor stays false and no sparks are shown.
                if (shellArea <= Mathf.Epsilon)
                {
                    localPoints[puncture] = Vector3.zero;
                    shaderPoints[puncture] = new Vector4(
                        (minU + maxU) * 0.5f,
                        (minV + maxV) * 0.5f,
                        shellWidth * 0.2f,
                        shellHeight * 0.2f);
                    continue;
                }

                Vector2 selectedPoint = Vector2.zero;
                Vector2 selectedUv = Vector2.zero;
                Vector2 fallbackPoint = Vector2.zero;
                Vector2 fallbackUv = Vector2.zero;
                float selectedScore = -1f;
                // Interior points prefer a spacing of 28% of the bounds diagonal from earlier
                // points.
                float minimumSpacing = sprite.bounds.size.magnitude * 0.28f;

                for (int attempt = 0; attempt < 48; attempt++)
                {
                    // Chooses a triangle weighted by area; the + 5 bound stops the walk on the
                    // last triangle, so selectedTriangle always names a whole triangle.
                    float target = NextUnit() * shellArea;
                    int selectedTriangle = 0;
                    for (; selectedTriangle + 5 < triangles.Length; selectedTriangle += 3)
                    {
                        target -= TriangleArea(
                            vertices[triangles[selectedTriangle]],
                            vertices[triangles[selectedTriangle + 1]],
                            vertices[triangles[selectedTriangle + 2]]);
                        if (target <= 0f)
                        {
                            break;
                        }
                    }

                    int ia = triangles[selectedTriangle];
                    int ib = triangles[selectedTriangle + 1];
                    int ic = triangles[selectedTriangle + 2];
                    float first = NextUnit();
                    float second = NextUnit();
                    // Folding pairs whose sum exceeds 1 keeps the barycentric weights inside the
                    // triangle; remapping each to 0.12..0.76 then keeps every weight at least
                    // 0.12, since the sum is at most 0.24 + 0.64 = 0.88, so the point stays off
                    // the triangle's edges.
                    if (first + second > 1f)
                    {
                        first = 1f - first;
                        second = 1f - second;
                    }
                    first = Mathf.Lerp(0.12f, 0.76f, first);
                    second = Mathf.Lerp(0.12f, 0.76f, second);

                    Vector2 candidate = vertices[ia] * (1f - first - second)
                        + vertices[ib] * first
                        + vertices[ic] * second;
                    Vector2 uv = uvs[ia] * (1f - first - second)
                        + uvs[ib] * first
                        + uvs[ic] * second;
                    // The first candidate is kept as a fallback in case none lands inside the
                    // collider.
                    if (attempt == 0)
                    {
                        fallbackPoint = candidate;
                        fallbackUv = uv;
                    }

                    // Candidates outside every collider path are skipped; with no collider, every
                    // candidate passes.
                    if (!IsInsideHull(
                        candidate,
                        hullPaths,
                        collider != null ? collider.offset : Vector2.zero))
                    {
                        continue;
                    }

                    // The score is the squared distance to the nearest outline edge, so deeper
                    // points win; with no exposed edges every score is infinity, and the first
                    // passing candidate is kept because later ones are not strictly greater.
                    float score = float.PositiveInfinity;
                    for (int edge = 0; edge < exposedEdges.Count; edge++)
                    {
                        ulong edgeKey = exposedEdges[edge];
                        int edgeIndex = (int)(edgeKey >> 32);
                        int edgeEnd = (int)(edgeKey & 0xffffffffUL);
                        score = Mathf.Min(
                            score,
                            DistanceToSegmentSquared(candidate, vertices[edgeIndex], vertices[edgeEnd]));
                    }

                    for (int previous = 0; previous < puncture; previous++)
                    {
                        if (Vector2.Distance(candidate, localPoints[previous]) < minimumSpacing)
                        {
                            // Each earlier point that is too close cuts the score to a quarter.
                            score *= 0.25f;
                        }
                    }

                    if (score > selectedScore)
                    {
                        selectedScore = score;
                        selectedPoint = candidate;
                        selectedUv = uv;
                    }
                }

                // selectedScore stays -1 only when no candidate passed the collider test.
                if (selectedScore < 0f)
                {
                    selectedPoint = fallbackPoint;
                    selectedUv = fallbackUv;
                }

                if (puncture == 2)
                {
                    // Sparks get an anchor only if this point passed the collider test or there
                    // was no collider to test against.
                    hasSparkAnchor = hullPaths == null || selectedScore >= 0f;
                }

                localPoints[puncture] = selectedPoint;
                shaderPoints[puncture] = new Vector4(
                    selectedUv.x,
                    selectedUv.y,
                    shellWidth * 0.22f,
                    shellHeight * 0.16f);
            }
        }

        /// <summary>
        /// Edge (a, b) and edge (b, a) produce the same key and so share one count.
        /// </summary>
        private static void CountEdge(Dictionary<ulong, int> counts, ushort first, ushort second)
        {
            ulong key = ((ulong)Math.Min(first, second) << 32) | Math.Max(first, second);
            counts[key] = counts.TryGetValue(key, out int count) ? count + 1 : 1;
        }

        /// <summary>
        /// Creates the spark particle system once, as a child of the hull, and reuses it
        /// afterwards.
        /// </summary>
        private void EnsureSparks()
        {
            if (sparks != null)
            {
                return;
            }

            GameObject sparkObject = new GameObject("Hull Damage Sparks");
            sparkObject.transform.SetParent(hull.transform, false);
            sparks = sparkObject.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = sparks.main;
            main.playOnAwake = false;
            main.loop = true;
            // Local simulation, on a child placed at the hull's origin, makes emit positions
            // hull-local, matching localPoints.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.maxParticles = 48;
            main.startSpeed = 0f;

            // Emission and shape are off because every particle comes from Emit with its own
            // position and velocity, which is also why start speed is zero.
            ParticleSystem.EmissionModule emission = sparks.emission;
            emission.enabled = false;
            ParticleSystem.ShapeModule shape = sparks.shape;
            shape.enabled = false;

            ParticleSystem.ColorOverLifetimeModule colorLifetime = sparks.colorOverLifetime;
            colorLifetime.enabled = true;
            // Alpha fades from 1 to 0 over each particle's life while the colour keys stay white,
            // so each spark keeps its startColor.
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colorLifetime.color = gradient;

            ParticleSystem.TrailModule trails = sparks.trails;
            trails.enabled = true;
            trails.mode = ParticleSystemTrailMode.PerParticle;
            trails.ratio = 1f;
            trails.lifetime = 0.28f;
            trails.widthOverTrail = new ParticleSystem.MinMaxCurve(0.35f);
            trails.inheritParticleColor = true;

            ParticleSystemRenderer renderer = sparkObject.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = sparkMaterial;
            renderer.trailMaterial = sparkMaterial;
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.lengthScale = 1.4f;
            renderer.velocityScale = 0.12f;
            renderer.sortingLayerID = hull.sortingLayerID;
            // One sorting step above the hull, so sparks draw over it.
            renderer.sortingOrder = hull.sortingOrder + 1;
        }

        private static float TriangleArea(Vector2 a, Vector2 b, Vector2 c)
        {
            Vector2 ab = b - a;
            Vector2 ac = c - a;
            // Half the absolute cross product, so vertex winding does not matter.
            return Mathf.Abs(ab.x * ac.y - ab.y * ac.x) * 0.5f;
        }

        /// <summary>
        /// Projects the point onto the segment, clamps the projection to the ends and returns the
        /// squared distance; a zero-length segment measures to its start.
        /// </summary>
        private static float DistanceToSegmentSquared(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 segment = b - a;
            float lengthSquared = segment.sqrMagnitude;
            float along = lengthSquared <= Mathf.Epsilon
                ? 0f
                : Mathf.Clamp01(Vector2.Dot(point - a, segment) / lengthSquared);
            return (point - (a + segment * along)).sqrMagnitude;
        }

        /// <summary>
        /// Even-odd ray test against each path with the collider offset applied, and a point inside
        /// any path counts as inside. The division runs only when the edge straddles the point's y,
        /// so b.y - a.y is never zero there.
        /// </summary>
        private static bool IsInsideHull(Vector2 point, Vector2[][]? paths, Vector2 offset)
        {
            if (paths == null)
            {
                return true;
            }

            for (int pathIndex = 0; pathIndex < paths.Length; pathIndex++)
            {
                Vector2[] path = paths[pathIndex];
                bool inside = false;
                for (int current = 0, previous = path.Length - 1; current < path.Length; previous = current, current++)
                {
                    Vector2 a = path[previous] + offset;
                    Vector2 b = path[current] + offset;
                    if ((a.y > point.y) != (b.y > point.y)
                        && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }

                if (inside)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Xorshift32 with shifts 13, 17 and 5.
        /// </summary>
        private uint NextRandom()
        {
            uint value = randomState;
            value ^= value << 13;
            value ^= value >> 17;
            value ^= value << 5;
            randomState = value;
            return value;
        }

        private float NextUnit()
        {
            // Keeps the low 24 bits and divides by 2^24, giving values from 0 up to just under 1.
            return (NextRandom() & 0x00ffffffu) / 16777216f;
        }

        private float RandomSigned()
        {
            return NextUnit() * 2f - 1f;
        }
    }
}
