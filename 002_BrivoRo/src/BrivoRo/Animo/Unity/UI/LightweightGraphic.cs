/*
 * Invisible raycast target: it builds no mesh, yet reports every raycast it receives as a hit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class LightweightGraphic : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        public override bool Raycast(Vector2 sp, Camera eventCamera) => true;
    }
}
