/*
 * Receives the banner's unrolled callback and forwards it to the game-over controller's
 * BannerUnrolled method.
 */
using UnityEngine;
using Zeus.UI;

public class BannerEventReceiver : MonoBehaviour
{
    public GameOverUI mainController;

    public void Update()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
        }
    }
    public void Unfolded()
    {
        mainController.BannerUnrolled();
    }
}
