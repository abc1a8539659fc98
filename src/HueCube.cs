/*
 * Creates a ProBuilder cube on start and colours it with hues spread evenly round the colour
 * wheel. Start makes one colour per shared-index group, copies it into every vertex index in that
 * group, and writes the array back before Refresh rebuilds the mesh. HSVtoRGB is the standard
 * six-sector HSV conversion.
 */
using UnityEngine;

/**
 * Example showing how to bake a hue into each vertex color of a cube.
 */
public class HueCube : MonoBehaviour
{
    // Reference the pb_Object so we may get the default MeshRenderer
    pb_Object pb;

    void Start()
    {
        // Build our cube, rebuild it's mesh
        pb = pb_Shape_Generator.CubeGenerator(Vector3.one);

        // Get the sharedIndices count so we may create a color for each face
        int faceColorsCount = pb.sharedIndices.Length;

        // Create a list of colors based on number of faces in the mesh.
        Color[] colors = new Color[faceColorsCount];
        // Hue i is i/count of 360 degrees, so with 8 groups the hues are 0, 45 and so on up to
        // 315, and 360 itself is never reached.
        for (int i = 0; i < faceColorsCount; i++)
        {
            // HSVtoRGB takes the defined hue, saturation, and value, and
            // returns a Color;
            colors[i] = HSVtoRGB((float)i / faceColorsCount * 360f, 1, 1);
        }

        // We have all our new colors, but now we must transform them into per vertex.
        // First get the current colors. This is the color value of each vertex.
        Color[] meshColors = pb.colors;

        // Sharedindices are vertices that share the same position.  We expand them out
        // here to get - in head first - foreach subgroup (in this case face) in the colors
        // array assign all sharedindices the face color.
        for (int i = 0; i < pb.sharedIndices.Length; i++)
        {
            // Every index in a group's array is overwritten with that group's colour, so all
            // vertices in a group end up identical.
            foreach (int j in pb.sharedIndices[i].array)
                meshColors[j] = colors[i];
        }

        // Now save meshColors back into the pb_Mesh
        pb.SetColors(meshColors);

        // Regenerate the mesh UV2 and colors arrays
        pb.Refresh();
    }

    /**
     *  h = 0 - 360
     *  s = 0 - 1
     *  v = 0 - 1 
     */
    private static Color HSVtoRGB(float h, float s, float v)
    {
        // Zero saturation gives grey at brightness v, whatever the hue.
        if (s == 0)
            return new Color(v, v, v, 1);

        // Worked example: h = 135 with s = v = 1 gives 2.25, so i = 2 and f = 0.25. Then p = 0, q
        // = 0.75 and t = 0.25, and case 2 returns (0, 1, 0.25).
        h /= 60; // sector 0 to 5
        float r, g, b;
        int i = (int)Mathf.Floor(h);
        float f = h - i; // fractional part of h
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));
        switch (i)
        {
            case 0:
                r = v;
                g = t;
                b = p;
                break;

            case 1:
                r = q;
                g = v;
                b = p;
                break;

            case 2:
                r = p;
                g = v;
                b = t;
                break;

            case 3:
                r = p;
                g = q;
                b = v;
                break;

            case 4:
                r = t;
                g = p;
                b = v;
                break;

            // Covers sector 5 and any other value, such as i = 6 when h is exactly 360.
            default:
                r = v;
                g = p;
                b = q;
                break;
        }
        return new Color(r, g, b, 1);
    }
}
