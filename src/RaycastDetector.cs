/*
 * A Graphic that builds no vertices and ignores dirty marking, so it can take part in UI raycasts
 * while drawing nothing.
 */
using UnityEngine;
using UnityEngine.UI;


public class RaycastDetector : Graphic
{
    public override void SetMaterialDirty()
    {
        return;
    }

    public override void SetVerticesDirty()
    {
        return;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
