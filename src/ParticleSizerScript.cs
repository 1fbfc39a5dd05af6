/*
 * While running, and also in the editor, draws an outline of Width by Height each frame with
 * Debug.DrawLine, after converting the size through MapHelper.GridToWorld. The outline is centred
 * on the world origin.
 */
using UnityEngine;
using Zeus.Gameplay;


[ExecuteInEditMode]
public class ParticleSizerScript : MonoBehaviour
{
    public float Width = 100f;
    public float Height = 80f;

    public void Update()
    {
        this.DrawDebugCircle();
    }

    private void DrawDebugCircle()
    {
        var center = Vector3.zero;
        var isoRadius = MapHelper.GridToWorld(new Vector3(this.Width, this.Height));
        var angle = 0f;
        // Taking 100 steps of this angle adds up to about 6.283 radians, so the loop from 1 to 100
        // closes the outline with 100 line segments.
        var angleSegment = 0.06283185307179586476925286766559f;
        var angleSegments = 101;
        var x = isoRadius.x * Mathf.Cos(angle);
        var y = isoRadius.y * Mathf.Sin(angle);

        for (var theta = 1; theta < angleSegments; theta++)
        {
            angle += angleSegment;

            var prevX = isoRadius.x * Mathf.Cos(angle);
            var prevY = isoRadius.y * Mathf.Sin(angle);
            var pos = new Vector3(prevX + center.x, prevY + center.y, 0f);
            var prevPos = new Vector3(x + center.x, y + center.y, 0f);

            Debug.DrawLine(pos, prevPos, Color.black);

            x = prevX;
            y = prevY;
        }
    }
}
