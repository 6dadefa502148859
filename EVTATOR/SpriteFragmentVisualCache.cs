/*
 * Builds and caches the render data for debris fragments cut from a ship or asteroid prefab's
 * sprite. TryGet turns a DebrisVisual into a Key and returns the cached Asset if one exists.
 * Otherwise it looks up the prefab through the catalog and asks SpriteFractureLayout for the
 * fragment's geometry. It then reads the hull's SpriteRenderer and stores a new Asset holding a
 * generated mesh, textures, tint, root-relative transform and sorting data. The dictionary owns
 * every generated mesh until Dispose destroys them, so Meshes in Assets handed out earlier point
 * at destroyed objects after Dispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVTATOR
{
    public sealed class SpriteFragmentVisualCache : IDisposable
    {
        /// <summary>
        /// Keys use value equality, so visuals with the same kind, id, canonical seed, count and
        /// index share one Asset and one mesh.
        /// </summary>
        private readonly Dictionary<Key, Asset> assets = new Dictionary<Key, Asset>();

        /// <summary>
        /// A source scale at or below Mathf.Epsilon, zero or negative, counts as 1, so the
        /// root-relative scale is kept rather than collapsed. For example (2,2,1) with 0 gives
        /// (2,2,1), and with 0.5 gives (1,1,0.5).
        /// </summary>
        public static Vector3 ResolveVisualScale(Vector3 rootRelativeScale, float sourceScale)
        {
            float visualScale = sourceScale > Mathf.Epsilon ? sourceScale : 1f;
            return rootRelativeScale * visualScale;
        }

        public bool TryGet(
            GameBalanceCatalog catalog,
            in DebrisVisual visual,
            out Key key,
            out Asset asset)
        {
            // The Key constructor canonicalizes the seed, so the lookup and the layout call below
            // both use the canonical seed, not the raw one from the visual.
            key = new Key(
                visual.SourceKind,
                visual.DefinitionId.ToString(),
                visual.LayoutSeed,
                visual.FragmentCount,
                visual.FragmentIndex);
            if (assets.TryGetValue(key, out asset))
            {
                return true;
            }

            SpriteFragmentGeometry geometry = default;
            // Either failure returns false without caching anything, so a later call with the same
            // key repeats the catalog lookup and the layout build.
            if (!TryResolvePrefab(catalog, key.SourceKind, key.DefinitionId, out GameObject prefab)
                || !SpriteFractureLayout.TryBuildFragment(
                    key.Count,
                    key.Seed,
                    key.Index,
                    out geometry))
            {
                return false;
            }

            // Only the SpriteRenderer on the same object as the first GameplayHullAuthoring found
            // (inactive ones included) supplies the art. A prefab with no such renderer, or a
            // renderer with no sprite, yields false and nothing is cached.
            GameplayHullAuthoring authoring = prefab.GetComponentInChildren<GameplayHullAuthoring>(true);
            SpriteRenderer renderer = authoring != null
                ? authoring.GetComponent<SpriteRenderer>()
                : null;
            if (renderer == null || renderer.sprite == null)
            {
                return false;
            }

            // Maps the renderer's local space into the prefab root's space, so the stored rotation
            // and lossy scale are relative to the root and don't depend on where the prefab itself
            // sits in the world.
            Matrix4x4 sourceToRoot = prefab.transform.worldToLocalMatrix
                                     * renderer.transform.localToWorldMatrix;
            // The surface color is the material's _Color multiplied channel by channel with the
            // renderer tint. White is used when there is no material or it has no _Color property.
            asset = new Asset
            {
                Mesh = SpriteFragmentMeshFactory.Create(renderer.sprite, in geometry),
                Diffuse = renderer.sprite.texture,
                SurfaceColor = MultiplyColor(
                    renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty("_Color")
                        ? renderer.sharedMaterial.GetColor("_Color")
                        : Color.white,
                    renderer.color),
                LocalRotation = sourceToRoot.rotation,
                LocalScale = sourceToRoot.lossyScale,
                SortingLayerId = renderer.sortingLayerID,
                SortingOrder = renderer.sortingOrder,
            };
            // Secondary maps are filled in after construction; any the sprite lacks stay null.
            ReadSecondaryTextures(renderer.sprite, asset);
            // The cache hit returned earlier, so the key is absent here and Add does not collide.
            assets.Add(key, asset);
            return true;
        }

        /// <summary>
        /// Player looks up a ship definition and Asteroid an asteroid definition. Any other kind, a
        /// null catalog, an unknown id or a definition with a null prefab returns false.
        /// </summary>
        private static bool TryResolvePrefab(
            GameBalanceCatalog catalog,
            DestructionTargetKind sourceKind,
            string definitionId,
            out GameObject prefab)
        {
            prefab = null;
            if (catalog == null)
            {
                return false;
            }

            if (sourceKind == DestructionTargetKind.Player
                && catalog.TryGetShip(definitionId, out ShipDefinition ship))
            {
                prefab = ship.Prefab;
            }
            else if (sourceKind == DestructionTargetKind.Asteroid
                     && catalog.TryGetAsteroid(definitionId, out AsteroidDefinition asteroid))
            {
                prefab = asteroid.Prefab;
            }

            return prefab != null;
        }

        /// <summary>
        /// Destroy only works in play mode, so edit-mode disposal uses DestroyImmediate. Only the
        /// generated meshes are destroyed, because the textures are the source sprite's own.
        /// </summary>
        public void Dispose()
        {
            foreach (Asset asset in assets.Values)
            {
                if (asset.Mesh != null)
                {
                    if (Application.isPlaying)
                    {
                        UnityEngine.Object.Destroy(asset.Mesh);
                    }
                    else
                    {
                        UnityEngine.Object.DestroyImmediate(asset.Mesh);
                    }
                }
            }
            assets.Clear();
        }

        /// <summary>
        /// Reads up to eight secondary textures into a fixed buffer and keeps only _NormalMap,
        /// _EmissionMap and _TeamMask. Other names are ignored, and a repeated name keeps the last
        /// one.
        /// </summary>
        private static void ReadSecondaryTextures(Sprite sprite, Asset asset)
        {
            var buffer = new SecondarySpriteTexture[8];
            int count = sprite.GetSecondaryTextures(buffer);
            for (int i = 0; i < count; i++)
            {
                if (buffer[i].name == "_NormalMap")
                {
                    asset.Normal = buffer[i].texture;
                }
                else if (buffer[i].name == "_EmissionMap")
                {
                    asset.Emission = buffer[i].texture;
                }
                else if (buffer[i].name == "_TeamMask")
                {
                    asset.TeamMask = buffer[i].texture;
                }
            }
        }

        /// <summary>
        /// Component-wise product, e.g. (1, 0.5, 1, 1) times (0.5, 1, 1, 0.8) gives (0.5, 0.5, 1,
        /// 0.8).
        /// </summary>
        private static Color MultiplyColor(Color first, Color second)
        {
            return new Color(
                first.r * second.r,
                first.g * second.g,
                first.b * second.b,
                first.a * second.a);
        }

        /// <summary>
        /// Identifies one fragment in the cache. Equality and the hash use all five fields, and
        /// DefinitionId is compared by string value.
        /// </summary>
        public readonly struct Key : IEquatable<Key>
        {
            public Key(
                DestructionTargetKind sourceKind,
                string definitionId,
                uint seed,
                byte count,
                byte index)
            {
                SourceKind = sourceKind;
                DefinitionId = definitionId;
                // The seed is stored in canonical form, so equality and hashing compare the
                // canonical value rather than the raw seed.
                Seed = SpriteFractureLayout.CanonicalizeLayoutSeed(seed);
                Count = count;
                Index = index;
            }

            public DestructionTargetKind SourceKind { get; }
            public string DefinitionId { get; }
            public uint Seed { get; }
            public byte Count { get; }
            public byte Index { get; }

            public bool Equals(Key other)
            {
                return SourceKind == other.SourceKind
                       && DefinitionId == other.DefinitionId
                       && Seed == other.Seed
                       && Count == other.Count
                       && Index == other.Index;
            }

            public override bool Equals(object obj)
            {
                return obj is Key key && Equals(key);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(SourceKind, DefinitionId, Seed, Count, Index);
            }
        }

        /// <summary>
        /// A reference type, so the cache and every view configured from it share the same
        /// instance. The Mesh stays owned by the cache.
        /// </summary>
        public sealed class Asset
        {
            public Mesh Mesh;
            public Texture Diffuse;
            public Texture TeamMask;
            public Texture Normal;
            public Texture Emission;
            public Color SurfaceColor;
            public Quaternion LocalRotation;
            public Vector3 LocalScale;
            public int SortingLayerId;
            public int SortingOrder;
        }
    }
}
