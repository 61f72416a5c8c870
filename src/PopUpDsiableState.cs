/*
 * Turns off the Animator's GameObject as soon as the state carrying this behaviour is entered.
 */
using UnityEngine;

public class PopUpDsiableState : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.gameObject.SetActive(false);
	}
}
