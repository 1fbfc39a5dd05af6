/*
 * Animates a boomerang spell: during the charge the throw origin follows the weapon, then the
 * trail flies out to the destination and back along straight lines. ellapsedDuration is reset to
 * zero at the throw, so both legs are timed from that point and each lasts turnTime. A turn effect
 * can play at the far end, and a catch effect at the weapon ends the effect and notifies the base
 * class. Weapon must be assigned before Init, which reads its position.
 */
using UnityEngine;
using log4net;

namespace Zeus
{
    public class BoomerangSpellView : TargetedSpellView
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BoomerangSpellView));

        [SerializeField] private GameObject ThrowEffectPrefab;
        [SerializeField] private GameObject CatchEffectPrefab;
        [SerializeField] private GameObject TurnEffectPrefab;
        [SerializeField] private GameObject TrailEffectPrefab;

        private bool playedThrowEffect;

        private SpellViewTarget boomerang;

        public UnityEngine.Transform Weapon
        {
            get;
            set;
        }

        private float turnTime;
        private bool shownTurnEffect;
        private bool effectEnded = false;

        protected override float GetLerpValue(SpellViewTarget t)
        {
            // The outbound leg uses elapsed / turnTime and the return leg subtracts turnTime
            // first; both are shifted by positionOffset and clamped to 0..1, so with turnTime 0.5
            // and 0.75 elapsed, t is 0.5 on the way back.
            if (this.ellapsedDuration <= this.turnTime)
                return Mathf.Clamp01(this.ellapsedDuration / this.turnTime + t.positionOffset);
            else
                return Mathf.Clamp01((this.ellapsedDuration - this.turnTime) / this.turnTime + t.positionOffset);
        }

        private Vector3 GetPositionAtTimeT(float t, Vector3 start, Vector3 end)
        {
            return Vector3.Lerp(start, end, t);
        }

        public override void Init()
        {
            this.boomerang = new SpellViewTarget();
            this.boomerang.origin = Weapon.position;
            this.boomerang.target = this.DestinationPosition;

            GameObject trail = GameObject.Instantiate(TrailEffectPrefab);
            trail.transform.SetParent(this.transform);

            this.boomerang.trail = trail.transform;
            ToggleChildParticles(this.boomerang.trail.gameObject, false);
            // Travel time in milliseconds is the impact time minus the charge; multiplying by
            // 0.0005 converts it to seconds and halves it, so 1500 ms with a 0.5 s charge gives
            // 1000 ms and a turnTime of 0.5 s per leg.
            float totalTravelDistance = (this.TimeToImpactMillis - this.ChargeDuration * 1000.0f);
            this.turnTime = totalTravelDistance * 0.0005f;
        }

        public override void TriggerEffect()
        {
            //Boomerang continues on with out impacting on the way back.  Need to remove during the turn
            ToggleChildParticles(this.boomerang.trail.gameObject, false);
        }

        private void Update()
        {
            if (this.effectEnded == true)
                return;

            CountDuration();

            if (this.ellapsedDuration > this.ChargeDuration && !this.playedThrowEffect)
            {
                this.playedThrowEffect = true;

                this.ellapsedDuration = 0;
                if (this.ThrowEffectPrefab != null)
                {
                    GameObject effectGameObject = GameObject.Instantiate(this.ThrowEffectPrefab);
                    effectGameObject.transform.SetParent(this.transform);
                    effectGameObject.transform.position = Weapon.transform.position;
                }

                ToggleChildParticles(this.boomerang.trail.gameObject, true);
            }

            if (!this.playedThrowEffect)
            {
                // Until the throw, origin tracks the weapon; after that it stays fixed, so the
                // return leg ends at the throw point while the catch effect appears at the
                // weapon's current position.
                this.boomerang.origin = Weapon.position;
                return;
            }
            var t = GetLerpValue(this.boomerang);

            if (this.boomerang.trail != null)
            {
                if (this.ellapsedDuration <= this.turnTime)
                {
                    Vector3 pos = this.GetPositionAtTimeT(t, this.boomerang.origin, this.boomerang.target);
                    this.boomerang.trail.transform.position = pos;
                }
                else
                {
                    Vector3 pos = this.GetPositionAtTimeT(t, this.boomerang.target, this.boomerang.origin);
                    this.boomerang.trail.transform.position = pos;
                }
            }

            // Ending requires the return leg to be finished; effectEnded then stops all further
            // Update work.
            if (this.ellapsedDuration >= this.turnTime && t >= 1.0f)
            {
                var vfx = GameObject.Instantiate(this.CatchEffectPrefab);
                vfx.transform.SetParent(this.transform);
                vfx.transform.position = Weapon.transform.position;

                if (this.boomerang.trail != null)
                {
                    ToggleChildParticles(this.boomerang.trail.gameObject, false);
                }

                effectEnded = true;
                NotifyEffectEnded(this, 0f);
            }
            else if (t >= 1.0f && this.TurnEffectPrefab != null && !this.shownTurnEffect)
            {
                var vfx = GameObject.Instantiate(TurnEffectPrefab);
                vfx.transform.SetParent(transform);
                vfx.transform.position = this.GetPositionAtTimeT(t, this.boomerang.origin, this.boomerang.target);
                this.shownTurnEffect = true;
            }
        }
    }
}
