/*
 * Drives the 3D pack model. SetPack picks the pack texture by pack type. OnClicked fires the
 * "DrawCard" trigger and spawns a short-lived particle effect, and the skip reuses that trigger
 * without particles. CoEnter waits until the animator's object is active, fires Enter, and keeps
 * yielding while the animator is in a starting, delay, unfinished-enter or exit state. CoLeave
 * plays the exit animation and then deactivates the object.
 */
using System.Collections;
using TCG.ExtensionMethods;
using UnityEngine;

namespace TCG.UI
{
    public class PackPresenter : MonoBehaviour
    {
        private static readonly int ClickTriggerHash = Animator.StringToHash("DrawCard");
        private static readonly int ExitTriggerHash = Animator.StringToHash("Exit");
        private static readonly int EnterTriggerHash = Animator.StringToHash("Enter");

        private static readonly int DelayStateShortNameHash = Animator.StringToHash("CardPackDelay");
        private static readonly int EnterStateShortNameHash = Animator.StringToHash("enter");
        private static readonly int ExitStateShortNameHash = Animator.StringToHash("exit");
        private static readonly int InitialStateShortNameHash = Animator.StringToHash("Initial");
        
        [SerializeField] private Renderer meshRenderer;

        [SerializeField] private Animator animator;

        [SerializeField] private GameObject clickParticleFx;
        [SerializeField] private Transform clickParticleFxParent;

        [SerializeField, Space(8f)] private CardPackImages cardPackImages;

        private const float _clickParticleFxDestroyDelay = 1f;

        public void SetPack(CardPacks.CardPack pack)
        {
            // Renderer.material gives this renderer its own material instance, so changing the
            // texture affects only this pack.
            meshRenderer.material.mainTexture = cardPackImages.GetTexture(pack.Properties.PackType);
        }
        
        public void OnClicked(bool showVfx = true)
        {
            animator.SetTrigger(ClickTriggerHash);

            if (showVfx)
            {
                // Parented without keeping world position, then reset to local zero and unit
                // scale, so it appears at the parent's origin. It is destroyed after
                // _clickParticleFxDestroyDelay seconds.
                var instance = Instantiate(clickParticleFx);
                instance.transform.SetParent(clickParticleFxParent, false);
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localScale = Vector3.one;
                Destroy(instance, _clickParticleFxDestroyDelay);
            }
        }

        public void SkipEnterAnimation()
        {
            // A skip fires the same trigger as a click but spawns no particles.
            OnClicked(showVfx: false);
        }
        
        public IEnumerator CoEnter()
        {
            while (!animator.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            
            animator.SetTrigger(EnterTriggerHash);

            // Read right after the trigger, the state may still be the old one. The loop below
            // covers that by treating the starting states as "not yet entered".
            var currentState = animator.GetCurrentAnimatorStateInfo(0);

            // A hash of 0 covers frames with no usable state. The enter state counts as finished
            // only once normalizedTime passes 1. Reaching any other state ends the wait.
            while (currentState.shortNameHash == 0 ||
                   currentState.shortNameHash == InitialStateShortNameHash ||
                   currentState.shortNameHash == DelayStateShortNameHash ||
                   (currentState.shortNameHash == EnterStateShortNameHash && currentState.normalizedTime <= 1) ||
                   currentState.shortNameHash == ExitStateShortNameHash)
            {
                yield return null;

                currentState = animator.GetCurrentAnimatorStateInfo(0);
            }
        }

        public IEnumerator CoLeave()
        {
            // An inactive pack skips the exit animation and is simply deactivated.
            if (gameObject.activeInHierarchy)
            {
                animator.SetTrigger(ExitTriggerHash);

                while (!animator.IsInState(ExitStateShortNameHash, 0, true, 1f))
                {
                    yield return null;
                }
            }

            gameObject.SetActive(false);
        }
    }
}
