/*
 * Leaving this animator state shows an interstitial ad through the game's ad controller.
 */
using UnityEngine;

public class ShowFacebookTransition : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Game.Instance.AdController.ShowInterstitial();
    }
}
