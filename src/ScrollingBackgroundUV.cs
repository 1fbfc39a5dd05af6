/*
 * Scrolls the renderer's main texture by adding rate times frame time to a UV offset after each
 * frame's updates.
 */
using UnityEngine;

public class ScrollingBackgroundUV : MonoBehaviour
{
    [SerializeField] private Renderer renderer;
    [SerializeField] private Vector2 uvAnimationRate = new Vector2 (0.0f, 0.0f);

    Vector2 uvOffset = Vector2.zero;

    private void LateUpdate ()
    {
        uvOffset += (uvAnimationRate * Time.deltaTime);
        // The % wraps each component into (-1, 1), so 1.25 becomes 0.25 and the offset stays
        // bounded.
        uvOffset = new Vector2 (uvOffset.x % 1.0f, uvOffset.y % 1.0f);
        renderer.material.SetTextureOffset("_MainTex", uvOffset);
    }
}
