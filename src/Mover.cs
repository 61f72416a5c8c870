/*
 * Moves this object's local position in a straight line from moveFrom to moveTo over moveTime
 * seconds. Update drives the motion each frame once a Move call sets IsMoving. The overloads that
 * take overrideTime save the current moveTime in m_originalTime and swap in the override. Update
 * restores the saved value when the move completes, then runs the completion callback.
 */
using UnityEngine;

public class Mover : MonoBehaviour {
	public Vector3 moveFrom; //이동을 시작하는 위치
	public Vector3 moveTo; //이동을 끝내는 위치

	public bool IsMoving = false;

	public float moveTime = 0.5f;
	public float remainTime = 0;

	private float m_originalTime;
	private System.Action callback;

	// Use this for initialization
	void Start () {
		m_originalTime = moveTime;
	}
	
	// Update is called once per frame
	void Update () {
		if (!IsMoving)
			return;

		remainTime -= Time.deltaTime;

		// Example: moveTime 0.5 and remainTime 0.2 give a fraction of 0.6, so the object is 60% of
		// the way. On the final frame the fraction can pass 1, which Lerp clamps, and the snap
		// below lands exactly on moveTo.
		gameObject.transform.localPosition = Vector3.Lerp (moveFrom, moveTo, (moveTime - remainTime) / moveTime);

		if(remainTime <= 0) {
			IsMoving = false;
			gameObject.transform.localPosition = moveTo;
			// Restores the duration that an overrideTime overload replaced; after a plain Move it
			// just writes back the same value.
			moveTime = m_originalTime;
			if(callback != null)
				callback();
		}
	}

	/// <summary>
	/// 특정 곳에서 다른 곳으로 이동한다.
	/// </summary>
	/// <param name="from">시작 위치.</param>
	/// <param name="to">목표 위치.</param>
	/// <param name="newCallback">이동이 끝나면 불리는 콜백</param>
	public void Move(Vector3 from, Vector3 to, System.Action startAction, System.Action newCallback) {
		gameObject.transform.localPosition = from;

		//저장하기
		IsMoving = true;
		remainTime = moveTime;

		moveFrom = from;
		moveTo = to;

		if(startAction != null)
			startAction();
		// The callback is stored after startAction runs, so if startAction starts another Move,
		// that Move's callback is replaced by this one.
		callback = newCallback;
	}

	/// <summary>
	/// 현재 위치에서 다른 곳으로 이동한다.
	/// </summary>
	/// <param name="to">목표 위치.</param>
	/// <param name="newCallback">이동이 끝나면 불리는 콜백</param>
	public void Move(Vector3 to, System.Action startAction, System.Action newCallback) {
		IsMoving = true;
		remainTime = moveTime;

		// Unlike the overload that takes from, the object is not placed first; the move starts
		// from wherever it is now.
		moveFrom = gameObject.transform.localPosition;
		moveTo = to;

		if(startAction != null)
			startAction();
		callback = newCallback;
	}

	/// <summary>
	/// 특정 곳에서 다른 곳으로 이동한다.
	/// </summary>
	/// <param name="from">시작 위치.</param>
	/// <param name="to">목표 위치.</param>
	/// <param name="newCallback">이동이 끝나면 불리는 콜백</param>
	public void Move(Vector3 from, Vector3 to, System.Action startAction, System.Action newCallback, float overrideTime) {
		m_originalTime = moveTime;
		moveTime = overrideTime;

		Move(from, to, startAction, newCallback);
	}

	/// <summary>
	/// 현재 위치에서 다른 곳으로 이동한다.
	/// </summary>
	/// <param name="to">목표 위치.</param>
	/// <param name="newCallback">이동이 끝나면 불리는 콜백</param>
	public void Move(Vector3 to, System.Action startAction, System.Action newCallback, float overrideTime) {
		m_originalTime = moveTime;
		moveTime = overrideTime;

		Move(to, startAction, newCallback);
	}

	/// <summary>
	/// 현재 위치에서 상대적인 다른 곳으로 이동한다.
	/// </summary>
	/// <param name="to">상대적인 목표 위치.</param>
	/// <param name="newCallback">이동이 끝나면 불리는 콜백.</param>
	/// <param name="overrideTime">오버라이드 시간.</param>
	public void MoveBy(Vector3 to, System.Action startAction, System.Action newCallback, float overrideTime) {
		m_originalTime = moveTime;
		moveTime = overrideTime;

		// The offset is added to the current local position, so an offset of (0,1,0) applied at
		// (2,0,0) targets (2,1,0).
		Move(to + gameObject.transform.localPosition, startAction, newCallback);
	}

	/// <summary>
	/// 제멋대로 움직이는 것을 중지시킨다.
	/// </summary>
	public void Stop() {
		// Halts the motion where it is, without running the callback.
		IsMoving = false;
	}
}
