/*
 * Leaving this animator state starts the tutorial through the game.
 */
using UnityEngine;

public class SplashFinish : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Game.Instance.CallTutorial();
    }
}
