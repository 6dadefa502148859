/*
 * Builds a mesh for one polygonal fragment of a sprite, whose vertices are given in units
 * normalized to the sprite's local bounds. Positions are shifted so the mesh origin sits at the
 * fragment's center. UVs map the same points into the sprite's area of the texture, and vertex
 * colours are white.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
  public static class SpriteFragmentMeshFactory
  {
    public static Mesh Create(Sprite source, in SpriteFragmentGeometry fragment)
    {
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }
      if (fragment.Vertices.Length < 3)
      {
        throw new ArgumentException("Fragment requires at least three vertices.", nameof(fragment));
      }

      Bounds localBounds = ShipSpriteGeometry.ResolveLocalBounds(source);
      Vector2 spriteSize = localBounds.size;
      Vector2 spriteCenter = localBounds.center;
      // For example, a normalized center of (0.5, 0) on a sprite 2 units wide moves the center 1
      // unit right of the sprite's center.
      Vector2 fragmentCenter = spriteCenter + new Vector2(
        fragment.Center.x * spriteSize.x,
        fragment.Center.y * spriteSize.y);

      var vertices = new Vector3[fragment.Vertices.Length];
      var uv = new Vector2[fragment.Vertices.Length];
      var colors = new Color[fragment.Vertices.Length];
      for (int index = 0; index < vertices.Length; index++)
      {
        Vector2 normalized = new Vector2(fragment.Vertices[index].x, fragment.Vertices[index].y);
        vertices[index] = (Vector3)(spriteCenter + new Vector2(
          fragment.Vertices[index].x * spriteSize.x,
          fragment.Vertices[index].y * spriteSize.y) - fragmentCenter);

        Vector2 localPixel = spriteCenter + Vector2.Scale(normalized, spriteSize);
        // The local point is converted to texture pixels through pixels per unit, the pivot and
        // the rect origin, then divided by the texture size to get UVs.
        Vector2 texturePixel = source.rect.position + source.pivot + localPixel * source.pixelsPerUnit;
        uv[index] = new Vector2(
          texturePixel.x / source.texture.width,
          texturePixel.y / source.texture.height);
        colors[index] = Color.white;
      }

      // The polygon is triangulated as a fan from vertex 0. For example, 5 vertices give the
      // triangles (0,1,2), (0,2,3) and (0,3,4).
      int[] triangles = new int[(vertices.Length - 2) * 3];
      for (int index = 0; index < vertices.Length - 2; index++)
      {
        int output = index * 3;
        triangles[output] = 0;
        triangles[output + 1] = index + 1;
        triangles[output + 2] = index + 2;
      }

      var mesh = new Mesh
      {
        name = source.name + "_fragment",
        vertices = vertices,
        uv = uv,
        colors = colors,
        triangles = triangles
      };
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }
  }
}
