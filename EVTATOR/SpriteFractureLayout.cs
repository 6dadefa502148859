/*
 * Builds one fragment of a unit square split into 2 to 5 pieces, as a Voronoi cell: the square is
 * clipped against the perpendicular bisector to every other fragment's site. Sites come from a
 * fixed pattern for each count, mirrored and rotated by one of eight seed variants, so equal
 * count, seed and index always give the same piece. Each call rebuilds only the requested fragment
 * and returns its vertices, area centroid and farthest-vertex radius.
 */
using Unity.Collections;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class SpriteFractureLayout
    {
        private const float HalfExtent = 0.5f;
        private const float ClipTolerance = 1e-6f;
        private const uint LayoutVariantCount = 8u;

        /// <summary>
        /// Only the seed mod 8 affects the layout. For example, seeds 3 and 11 both give variant 3.
        /// </summary>
        public static uint CanonicalizeLayoutSeed(uint layoutSeed)
        {
            return layoutSeed % LayoutVariantCount;
        }

        public static bool TryBuildFragment(
            byte fragmentCount,
            uint layoutSeed,
            byte fragmentIndex,
            out SpriteFragmentGeometry fragment)
        {
            fragment = default;
            // A count outside 2..5 or an index past the count returns false with default geometry.
            if (fragmentCount < 2 || fragmentCount > 5 ||
                fragmentIndex >= fragmentCount)
            {
                return false;
            }

            var center = TransformSite(GetBaseSite(fragmentCount, fragmentIndex), layoutSeed);
            var polygon = CreateRectangle();
            for (byte otherIndex = 0; otherIndex < fragmentCount; ++otherIndex)
            {
                if (otherIndex == fragmentIndex)
                {
                    continue;
                }

                // Every site is transformed with the same seed, so the whole layout turns together
                // and the cells still tile the square.
                var other = TransformSite(GetBaseSite(fragmentCount, otherIndex), layoutSeed);
                ClipCloserToSite(ref polygon, center, other);
                // Fewer than three vertices means the cell has vanished, so the fragment is
                // rejected.
                if (polygon.Length < 3)
                {
                    return false;
                }
            }

            var centroid = CalculateCentroid(polygon);
            var radius = 0f;
            for (var index = 0; index < polygon.Length; ++index)
            {
                radius = math.max(radius, math.distance(centroid, polygon[index]));
            }

            fragment = new SpriteFragmentGeometry
            {
                Vertices = polygon,
                Center = centroid,
                Radius = radius,
            };
            // A zero radius still returns false, even though the fragment has been filled in.
            return radius > 0f;
        }

        /// <summary>
        /// Corners run counterclockwise from (-0.5,-0.5), so the square spans [-0.5,0.5] on both
        /// axes.
        /// </summary>
        private static FixedList128Bytes<float2> CreateRectangle()
        {
            var polygon = default(FixedList128Bytes<float2>);
            var vertex = new float2(-HalfExtent, -HalfExtent);
            polygon.Add(vertex);
            vertex = new float2(HalfExtent, -HalfExtent);
            polygon.Add(vertex);
            vertex = new float2(HalfExtent, HalfExtent);
            polygon.Add(vertex);
            vertex = new float2(-HalfExtent, HalfExtent);
            polygon.Add(vertex);
            return polygon;
        }

        /// <summary>
        /// One Sutherland-Hodgman pass keeps the part of the polygon at least as close to site as
        /// to other. A point p is kept when dot(p, other-site) &lt;= (|other|²-|site|²)/2. For
        /// example, site (-0.22,0) and other (0.22,0) give normal (0.44,0) and offset 0, which
        /// keeps x &lt;= 0.
        /// </summary>
        private static void ClipCloserToSite(ref FixedList128Bytes<float2> polygon, float2 site, float2 other)
        {
            var clipped = default(FixedList128Bytes<float2>);
            var normal = other - site;
            var offset = (math.lengthsq(other) - math.lengthsq(site)) * 0.5f;
            var previous = polygon[polygon.Length - 1];
            var previousValue = math.dot(previous, normal) - offset;
            // The tolerance counts points lying on the bisector as inside, so shared edges are not
            // dropped.
            var previousInside = previousValue <= ClipTolerance;
            for (var index = 0; index < polygon.Length; ++index)
            {
                var current = polygon[index];
                var currentValue = math.dot(current, normal) - offset;
                var currentInside = currentValue <= ClipTolerance;
                if (currentInside != previousInside)
                {
                    // The crossing is at t = previousValue/(previousValue-currentValue), where the
                    // signed value reaches zero. A near-zero denominator uses the previous vertex,
                    // and saturate keeps t in [0,1].
                    var denominator = previousValue - currentValue;
                    var interpolation = math.abs(denominator) > ClipTolerance
                        ? previousValue / denominator
                        : 0f;
                    var intersection = math.lerp(previous, current, math.saturate(interpolation));
                    clipped.Add(intersection);
                }

                if (currentInside)
                {
                    clipped.Add(current);
                }

                previous = current;
                previousValue = currentValue;
                previousInside = currentInside;
            }

            polygon = clipped;
        }

        /// <summary>
        /// Uses the shoelace formula. The sum of the cross terms is twice the signed area, and the
        /// centroid is the weighted sum divided by three times that sum.
        /// </summary>
        private static float2 CalculateCentroid(FixedList128Bytes<float2> polygon)
        {
            var signedArea = 0f;
            var weightedCentroid = float2.zero;
            for (var index = 0; index < polygon.Length; ++index)
            {
                var current = polygon[index];
                var next = polygon[(index + 1) % polygon.Length];
                var cross = current.x * next.y - next.x * current.y;
                signedArea += cross;
                weightedCentroid += (current + next) * cross;
            }

            // A degenerate polygon with almost no area returns its first vertex.
            return math.abs(signedArea) > ClipTolerance
                ? weightedCentroid / (3f * signedArea)
                : polygon[0];
        }

        /// <summary>
        /// Bit 2 mirrors x first. Bits 0-1 then rotate by 0, 90, 180 or 270 degrees
        /// counterclockwise. For example, variant 5 takes (0.22,0) to (-0.22,0) and then to
        /// (0,-0.22).
        /// </summary>
        private static float2 TransformSite(float2 site, uint seed)
        {
            var layoutSeed = CanonicalizeLayoutSeed(seed);
            if ((layoutSeed & 4u) != 0u)
            {
                site.x = -site.x;
            }

            switch (layoutSeed & 3u)
            {
                case 1u: return new float2(-site.y, site.x);
                case 2u: return -site;
                case 3u: return new float2(site.y, -site.x);
                default: return site;
            }
        }

        /// <summary>
        /// The patterns are a left/right pair for 2, a triangle for 3, a 2x2 grid for 4, and a
        /// centre with four axis points for 5.
        /// </summary>
        private static float2 GetBaseSite(byte count, byte index)
        {
            switch (count)
            {
                case 2:
                    return index == 0 ? new float2(-0.22f, 0f) : new float2(0.22f, 0f);
                case 3:
                    switch (index)
                    {
                        case 0: return new float2(0f, 0.24f);
                        case 1: return new float2(-0.22f, -0.20f);
                        default: return new float2(0.22f, -0.20f);
                    }
                case 4:
                    // Index bit 0 picks the x sign and bit 1 the y sign, so index 3 gives
                    // (0.20,0.20).
                    return new float2((index & 1) == 0 ? -0.20f : 0.20f, (index & 2) == 0 ? -0.20f : 0.20f);
                // Only a count of 5 reaches this branch, because other counts are rejected before
                // sites are requested.
                default:
                    switch (index)
                    {
                        case 0: return float2.zero;
                        case 1: return new float2(0f, 0.31f);
                        case 2: return new float2(0.31f, 0f);
                        case 3: return new float2(0f, -0.31f);
                        default: return new float2(-0.31f, 0f);
                    }
            }
        }
    }
}
