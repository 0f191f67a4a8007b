/*
 * Builds textured grid meshes as new GKObject children of a parent transform. The main method
 * picks a per-object copy of one of two shared template materials, alpha-blended or alpha-masked.
 * It then fills vertex, uv, color and triangle arrays for a dicex-by-dicey grid, sizing each
 * column and row from the scale arrays and shifting the grid by the anchor. It ends by adding a
 * MeshFilter and a MeshRenderer and calling ForceUpdateMesh. The other overloads build default
 * scale arrays, tiling or anchors and forward to it. One scale unit equals image pixels divided by
 * 100.
 */
using System;
using UnityEngine;

public class GameKitChild : GameKit
{
    /// <summary>
    /// Shared templates, each created the first time the main method runs and reused afterward;
    /// objects never use them directly, only copies.
    /// </summary>
    public static Material alphaBlendedMaterial;
    public static Material alphaMaskMaterial;
    /// <summary>
    /// Forwards with a null mask, so the plain alpha-blended material is chosen.
    /// </summary>
    public static GKObject CreateMobileDicedObjectWithTiling(Transform parent, string name, Texture2D image, GameKit.Anchor anchor, int dicex, int dicey, float[] diceXScale, float[] diceYScale, Vector2 imageOffset, Vector2 imageScale)
    {
        return GameKitChild.CreateMobileDicedObjectWithTiling(parent, name, image, anchor, dicex, dicey, diceXScale, diceYScale, imageOffset, imageScale, null);
    }
    /// <summary>
    /// The image must be non-null, since its size is read. diceXScale needs at least dicex entries
    /// and diceYScale at least dicey.
    /// </summary>
    public static GKObject CreateMobileDicedObjectWithTiling(Transform parent, string name, Texture2D image, GameKit.Anchor anchor, int dicex, int dicey, float[] diceXScale, float[] diceYScale, Vector2 imageOffset, Vector2 imageScale, Texture2D alphaMask)
    {
        if (GameKitChild.alphaBlendedMaterial == null)
            GameKitChild.alphaBlendedMaterial = new Material(Shader.Find("GameKit/Alpha Blended"));
        if (GameKitChild.alphaMaskMaterial == null)
            GameKitChild.alphaMaskMaterial = new Material(Shader.Find("Custom/AlphaMask"));
        GameObject gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        GKObject gkObject = gameObject.AddComponent<GKObject>();
        gkObject.mesh = null;
        int width = image.width;
        int height = image.height;
        Material material;
        if (alphaMask == null)
        {
            // A copy, so this object's texture, offset and scale do not change the shared template
            // or other objects.
            material = new Material(GameKitChild.alphaBlendedMaterial);
            material.mainTexture = image;
        }
        else
        {
            material = new Material(GameKitChild.alphaMaskMaterial);
            material.mainTexture = image;
            material.SetTexture("_AlphaTex", alphaMask);
        }
        // Tiling is set on the material rather than in the uvs, so the uvs always span 0 to 1
        // across the whole grid.
        material.mainTextureOffset = imageOffset;
        material.mainTextureScale = imageScale;
        gkObject.materials = new Material[1]
        {
            material
        };
        // Vertices are stored row by row with dicex+1 per row; a 2-by-1 grid has 3 × 2 = 6
        // vertices.
        gkObject.vertices = new Vector3[(dicex + 1) * (dicey + 1)];
        gkObject.uvs = new Vector2[gkObject.vertices.Length];
        gkObject.colors = new Color[gkObject.vertices.Length];
        // Two triangles (six indices) per cell, plus two extra slots at the start that are filled
        // just before the loop, so the cell indices begin at position 2.
        gkObject.triangles = new int[dicex * dicey * 3 * 2 + 2];
        // Each column adds its scale × image width / dicex / 100. For a 200-pixel image, dicex 2
        // and scales {1, 0.5}, that gives 1 + 0.5 = 1.5 units.
        float gridWidth = 0.0f;
        for (int index = 0; index < dicex; ++index)
            gridWidth += diceXScale[index] * width / dicex / 100f;
        float gridHeight = 0.0f;
        for (int index = 0; index < dicey; ++index)
            gridHeight += diceYScale[index] * height / dicey / 100f;
        // Centered by default, and this value is kept for any anchor not listed below.
        Vector3 offset = new Vector3(-gridWidth / 2f, -gridHeight / 2f);
        // The offset moves the grid so the chosen anchor point lands on the local origin; for
        // example, BottomRight shifts it left by the full width.
        switch (anchor)
        {
            case GameKit.Anchor.BottomLeft:
                offset = new Vector3(0.0f, 0.0f);
                break;
            case GameKit.Anchor.BottomCenter:
                offset = new Vector3(-gridWidth / 2f, 0.0f);
                break;
            case GameKit.Anchor.BottomRight:
                offset = new Vector3(-gridWidth, 0.0f);
                break;
            case GameKit.Anchor.CenterLeft:
                offset = new Vector3(0.0f, -gridHeight / 2f);
                break;
            case GameKit.Anchor.CenterCenter:
                offset = new Vector3(-gridWidth / 2f, -gridHeight / 2f);
                break;
            case GameKit.Anchor.CenterRight:
                offset = new Vector3(-gridWidth, -gridHeight / 2f);
                break;
            case GameKit.Anchor.TopLeft:
                offset = new Vector3(0.0f, -gridHeight);
                break;
            case GameKit.Anchor.TopCenter:
                offset = new Vector3(-gridWidth / 2f, -gridHeight);
                break;
            case GameKit.Anchor.TopRight:
                offset = new Vector3(-gridWidth, -gridHeight);
                break;
        }
        // Rounds to hundredths of a unit, so -1.234 becomes -1.23.
        offset.x = Mathf.Round(offset.x * 100f) / 100f;
        offset.y = Mathf.Round(offset.y * 100f) / 100f;
        int vertex = 0;
        int triangleIndex = 2;
        gkObject.triangles[0] = 1;
        gkObject.triangles[1] = gkObject.triangles.Length - 2;
        float y = 0.0f;
        float v = 0.0f;
        for (int row = 0; row <= dicey; ++row)
        {
            float x = 0.0f;
            float u = 0.0f;
            for (int column = 0; column <= dicex; ++column)
            {
                gkObject.vertices[vertex] = new Vector3(x, y) + offset;
                gkObject.colors[vertex] = Color.white;
                gkObject.uvs[vertex] = new Vector2(u, v);
                // Vertices in the last column or row close the cells but do not start one.
                if (column != dicex && row != dicey)
                {
                    // A cell joins vertex and vertex+1 on this row with vertex+dicex+1 and
                    // vertex+dicex+2 on the next row. With dicex 2, vertex 0 gives (1, 0, 3) and
                    // (4, 1, 3).
                    gkObject.triangles[triangleIndex++] = vertex + 1;
                    gkObject.triangles[triangleIndex++] = vertex;
                    gkObject.triangles[triangleIndex++] = vertex + dicex + 1;
                    gkObject.triangles[triangleIndex++] = vertex + dicex + 2;
                    gkObject.triangles[triangleIndex++] = vertex + 1;
                    gkObject.triangles[triangleIndex++] = vertex + dicex + 1;
                }
                ++vertex;
                if (column != dicex)
                {
                    // Position grows by each column's scaled width, but u grows by an even
                    // 1/dicex. A wider column therefore stretches its equal share of the texture;
                    // with dicex 2, u runs 0, 0.5, 1.
                    x += diceXScale[column] * width / dicex / 100f;
                    u += 1f / dicex;
                }
            }
            if (row != dicey)
            {
                y += diceYScale[row] * height / dicey / 100f;
                v += 1f / dicey;
            }
        }
        gkObject.gameObject.AddComponent<MeshFilter>();
        gkObject.gameObject.AddComponent<MeshRenderer>();
        gkObject.ForceUpdateMesh();
        return gkObject;
    }

    public static GKObject CreateMobileDicedObject(Transform parent, string name, Texture2D image, GameKit.Anchor anchor, int dicex, int dicey, float[] diceXScale, float[] diceYScale)
    {
        Vector2 imageOffset = new Vector2(0.0f, 0.0f);
        Vector2 imageScale = new Vector2(1f, 1f);
        return GameKitChild.CreateMobileDicedObjectWithTiling(parent, name, image, anchor, dicex, dicey, diceXScale, diceYScale, imageOffset, imageScale);
    }
    public static GKObject CreateMobileDicedObject(Transform parent, string name, Texture2D image, GameKit.Anchor anchor, float width, float height)
    {
        Vector2 imageOffset = new Vector2(0.0f, 0.0f);
        Vector2 imageScale = new Vector2(1f, 1f);
        // Turns a size in pixels into a scale. A 300-pixel width on a 150-pixel image gives scale
        // 2, so the grid is 2 × 150 / 1 / 100 = 3 units wide, which is width / 100.
        float[] diceXScale = new float[1] { width / image.width };
        float[] diceYScale = new float[1] { height / image.height };
        return GameKitChild.CreateMobileDicedObjectWithTiling(parent, name, image, anchor, 1, 1, diceXScale, diceYScale, imageOffset, imageScale);
    }
    public static GKObject CreateMobileDicedObject(Transform parent, string name, Texture2D image, GameKit.Anchor anchor, float width, float height, Texture2D alphaMask)
    {
        Vector2 imageOffset = new Vector2(0.0f, 0.0f);
        Vector2 imageScale = new Vector2(1f, 1f);
        float[] diceXScale = new float[1] { width / image.width };
        float[] diceYScale = new float[1] { height / image.height };
        return GameKitChild.CreateMobileDicedObjectWithTiling(parent, name, image, anchor, 1, 1, diceXScale, diceYScale, imageOffset, imageScale, alphaMask);
    }

    /// <summary>
    /// Native size as a single cell: a 256-pixel image becomes 2.56 units wide, placed by the given
    /// anchor.
    /// </summary>
    public static GKObject CreateMobileObject(Transform parent, string name, Texture2D image, GameKit.Anchor anchor)
    {
        float[] diceXScale = new float[1] { 1f };
        float[] diceYScale = new float[1] { 1f };
        return GameKitChild.CreateMobileDicedObject(parent, name, image, anchor, 1, 1, diceXScale, diceYScale);
    }
    /// <summary>
    /// Native size, always centered, with the texture tiled through the given material offset and
    /// scale.
    /// </summary>
    public static GKObject CreateMobileObjectWithTiling(Transform parent, string name, Texture2D image, Vector2 imageOffset, Vector2 imageScale)
    {
        float[] diceXScale = new float[1] { 1f };
        float[] diceYScale = new float[1] { 1f };
        return GameKitChild.CreateMobileDicedObjectWithTiling(parent, name, image, GameKit.Anchor.CenterCenter, 1, 1, diceXScale, diceYScale, imageOffset, imageScale);
    }
}
