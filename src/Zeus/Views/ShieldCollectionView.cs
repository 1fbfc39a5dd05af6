/*
 * Animates a collected shield flying to a target, then returns it to the pool. BringIn pops the
 * object in at a fixed z depth while rotating it. After a wait, it moves, shrinks and rotates the
 * object toward the target together.
 */
using DG.Tweening;
using UnityEngine;
using Dravetor.Patterns;

namespace Zeus.Views
{
    public class ShieldCollectionView : MonoBehaviour
    {
        [SerializeField]
        private Vector3 targetScale;
        [SerializeField]
        private Vector3 targetRotation;
        [SerializeField]
        private float bringInTime = 1.2f;
        [SerializeField]
        private float zPosition = -5;
        [SerializeField]
        private float idleWaitTime = 1.0f;
        [SerializeField]
        private float dismissTime = 1.2f;

        public void BringIn(Vector3 targetWorldPosition)
        {
            this.transform.localScale = Vector3.zero;
            // Only z changes; the spawn x and y are kept.
            this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, zPosition);
            DOTween.To(() => this.transform.localScale, x => this.transform.localScale = x, targetScale, bringInTime).SetEase(Ease.OutBack).OnComplete(() =>
            {
                // Move, scale and rotate share dismissTime and idleWaitTime so they end together,
                // but only the move's completion destroys the object. With the default values the
                // shield lives about 1.2 + 1.0 + 1.2 = 3.4 s.
                this.transform.DOMove(targetWorldPosition, dismissTime).SetDelay(idleWaitTime).SetEase(Ease.InOutSine).OnComplete(() =>
                {
                    UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(this.gameObject);
                });
                this.transform.DOScale(Vector3.zero, dismissTime).SetDelay(idleWaitTime).SetEase(Ease.InOutSine);
                this.transform.DORotate(targetRotation, dismissTime, RotateMode.FastBeyond360).SetDelay(idleWaitTime).SetEase(Ease.InOutSine);
            });
            // Rotates during the pop-in, running alongside the scale tween.
            this.transform.DORotate(targetRotation, bringInTime, RotateMode.FastBeyond360);
        }
    }
}
