/*
 * Turns a disabled PolygonCollider2D into a Unity Physics compound collider for a hull. TryCreate
 * first rejects missing inputs, an enabled source or any non-convex path. It then maps each path's
 * vertices into the body root's local space and extrudes them along Z into a slab as thick as the
 * hull's largest radius from the body origin. Each slab becomes a convex collider, and the parts
 * are joined into one compound. The temporary convex blobs and native arrays are disposed whether
 * or not creation succeeds, and only the compound is returned.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Collider = Unity.Physics.Collider;
using Material = Unity.Physics.Material;

namespace EVTATOR
{
    /// <summary>
    /// Adds no members; it is a distinct GameplayHullAuthoring type for ship hulls.
    /// </summary>
    public sealed class ShipHullAuthoring : GameplayHullAuthoring
    {
    }

    public static class ShipHullColliderBuilder
    {
        /// <summary>
        /// Floor for the slab half-thickness: a hull whose vertices all lie at the body origin
        /// still gets slabs 0.05 units thick.
        /// </summary>
        private const float MinimumHalfThickness = 0.025f;
        /// <summary>
        /// Turns whose cross product has a magnitude of at most this are treated as collinear and
        /// ignored by the convexity check.
        /// </summary>
        private const float ConvexityTolerance = 1e-5f;

        /// <summary>
        /// On failure, collider is default and error says why; on success, error is null and the
        /// caller holds the only reference to the compound blob.
        /// </summary>
        public static bool TryCreate(
            PolygonCollider2D source,
            Transform bodyRoot,
            out BlobAssetReference<Collider> collider,
            out string error)
        {
            collider = default;
            if (source == null || bodyRoot == null)
            {
                error = "Gameplay hull source and body root are required.";
                return false;
            }

            if (source.enabled)
            {
                error = "Gameplay hull PolygonCollider2D must be disabled and used only for authoring.";
                return false;
            }

            int pathCount = source.pathCount;
            if (pathCount <= 0)
            {
                error = "Gameplay hull requires at least one convex path.";
                return false;
            }

            // Every path is checked before any native memory is allocated, so a bad path returns
            // with nothing to dispose.
            var paths = new List<Vector2[]>(pathCount);
            for (int pathIndex = 0; pathIndex < pathCount; pathIndex++)
            {
                Vector2[] path = source.GetPath(pathIndex);
                if (!IsConvex(path))
                {
                    error = $"Gameplay hull path {pathIndex} must contain at least three vertices and be convex.";
                    return false;
                }

                paths.Add(path);
            }

            // A farthest vertex at (3, 4) in body space gives radius 5, so each slab spans z from
            // -5 to 5.
            float halfThickness = math.max(
                MinimumHalfThickness,
                CalculateConservativeRadius(source, bodyRoot));
            NativeArray<CompoundCollider.ColliderBlobInstance> instances =
                new NativeArray<CompoundCollider.ColliderBlobInstance>(
                    pathCount,
                    Allocator.Temp,
                    NativeArrayOptions.ClearMemory);
            var convexParts = new List<BlobAssetReference<Collider>>(pathCount);

            try
            {
                for (int pathIndex = 0; pathIndex < pathCount; pathIndex++)
                {
                    Vector2[] path = paths[pathIndex];
                    // The first half of the array holds the back face and the second half the
                    // front face, so a triangle path yields a six-point prism.
                    var vertices = new NativeArray<float3>(path.Length * 2, Allocator.Temp, NativeArrayOptions.ClearMemory);
                    try
                    {
                        for (int vertexIndex = 0; vertexIndex < path.Length; vertexIndex++)
                        {
                            // The offset is applied in the source's local space, and the point
                            // then goes through world space into the body root's space, so a hull
                            // on a child object lines up with the body.
                            Vector3 localPoint = bodyRoot.InverseTransformPoint(
                                source.transform.TransformPoint(path[vertexIndex] + source.offset));
                            vertices[vertexIndex] = new float3(localPoint.x, localPoint.y, -halfThickness);
                            vertices[vertexIndex + path.Length] = new float3(localPoint.x, localPoint.y, halfThickness);
                        }

                        BlobAssetReference<Collider> convex = ConvexCollider.Create(
                            vertices,
                            ConvexHullGenerationParameters.Default,
                            CollisionFilter.Default,
                            CreateMaterial());
                        convexParts.Add(convex);
                        // The vertices are already in body space, so each child sits at the
                        // compound's origin.
                        instances[pathIndex] = new CompoundCollider.ColliderBlobInstance
                        {
                            CompoundFromChild = RigidTransform.identity,
                            Collider = convex
                        };
                    }
                    finally
                    {
                        vertices.Dispose();
                    }
                }

                collider = CompoundCollider.Create(instances);
                error = null;
                return true;
            }
            catch (Exception exception)
            {
                // The compound exists here only if CompoundCollider.Create returned before the
                // exception; otherwise it is still default.
                if (collider.IsCreated)
                {
                    collider.Dispose();
                }

                collider = default;
                error = "Failed to create gameplay hull collider: " + exception.Message;
                return false;
            }
            finally
            {
                // Runs on success and failure alike, freeing each convex part that was created and
                // the instance array.
                for (int index = 0; index < convexParts.Count; index++)
                {
                    if (convexParts[index].IsCreated)
                    {
                        convexParts[index].Dispose();
                    }
                }

                instances.Dispose();
            }
        }

        /// <summary>
        /// Returns the largest XY distance from the body origin over every vertex of every path,
        /// ignoring Z. It returns 0 for null input or a source with no vertices.
        /// </summary>
        public static float CalculateConservativeRadius(PolygonCollider2D source, Transform bodyRoot)
        {
            if (source == null || bodyRoot == null)
            {
                return 0f;
            }

            float radius = 0f;
            for (int pathIndex = 0; pathIndex < source.pathCount; pathIndex++)
            {
                Vector2[] path = source.GetPath(pathIndex);
                for (int vertexIndex = 0; vertexIndex < path.Length; vertexIndex++)
                {
                    Vector3 localPoint = bodyRoot.InverseTransformPoint(
                        source.transform.TransformPoint(path[vertexIndex] + source.offset));
                    radius = math.max(radius, math.length(new float2(localPoint.x, localPoint.y)));
                }
            }

            return radius;
        }

        /// <summary>
        /// Walks each consecutive triple with wraparound and requires every non-negligible turn to
        /// share the sign of the first one, so either winding order passes. For the square (0,0),
        /// (1,0), (1,1), (0,1), each cross product is 1, so it is convex. Fewer than three points,
        /// or points that are all collinear, give false.
        /// </summary>
        private static bool IsConvex(IReadOnlyList<Vector2> path)
        {
            if (path == null || path.Count < 3)
            {
                return false;
            }

            float orientation = 0f;
            for (int index = 0; index < path.Count; index++)
            {
                Vector2 previous = path[index];
                Vector2 current = path[(index + 1) % path.Count];
                Vector2 next = path[(index + 2) % path.Count];
                float cross = (current.x - previous.x) * (next.y - current.y)
                    - (current.y - previous.y) * (next.x - current.x);
                if (math.abs(cross) <= ConvexityTolerance)
                {
                    continue;
                }

                float sign = math.sign(cross);
                if (orientation == 0f)
                {
                    orientation = sign;
                }
                else if (sign != orientation)
                {
                    return false;
                }
            }

            return orientation != 0f;
        }

        /// <summary>
        /// With no friction or restitution, hulls collide without bounce and raise the collision
        /// events CollisionSystem turns into contact damage.
        /// </summary>
        private static Material CreateMaterial()
        {
            return new Material
            {
                Friction = 0f,
                Restitution = 0f,
                CollisionResponse = CollisionResponsePolicy.CollideRaiseCollisionEvents
            };
        }
    }
}
