/*
 * When the animator leaves this state, game time resumes.
 */
using UnityEngine;

public class EnableGame: StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Game.Instance.UI.ResumeTime();
    }
}
