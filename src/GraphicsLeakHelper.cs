/*
 * Destroys the static mesh inherited from Graphic, if present, and clears the reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsLeakHelper : Graphic
{
    public static void ClearLeakyMesh()
    {
        if (s_Mesh != null)
        {
            Destroy(s_Mesh);
            s_Mesh = null;
        }
    }
}
