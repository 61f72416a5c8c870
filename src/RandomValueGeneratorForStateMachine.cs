/*
 * Writes a random integer into an Animator parameter each time a chosen state is entered, so the
 * graph can branch on it.
 */
using UnityEngine;

public class RandomValueGeneratorForStateMachine : StateMachineBehaviour
{
	public int m_maxRandomValueNotIncluded;

	public string TargetState;

	private int TargetStateHash;

	public string TargetParameter;

	private int TargetParameterHash;

	private bool isInitialized;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Both hashes are computed once, on the first entry, so later edits to the names have no
		// effect.
		if (!this.isInitialized)
		{
			this.isInitialized = true;
			this.TargetStateHash = Animator.StringToHash(this.TargetState);
			this.TargetParameterHash = Animator.StringToHash(this.TargetParameter);
		}
		if (!stateInfo.IsName(this.TargetState))
		{
			return;
		}
		// The upper bound is exclusive: a value of 3 gives 0, 1 or 2, and 0 always gives 0.
		animator.SetInteger(this.TargetParameterHash, UnityEngine.Random.Range(0, this.m_maxRandomValueNotIncluded));
	}
}
