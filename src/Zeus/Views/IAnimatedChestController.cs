/*
 * Drives an animated chest: bring it in, open it, dismiss it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zeus.Views
{
    public interface IAnimatedChestController
    {
        void BringIn(bool playIdleAnimation);

        void Open(bool lastCard);

        void Dismiss();
    }
}
