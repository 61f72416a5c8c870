/*
 * Scrolls the stage map vertically by touch and turns short taps into actions. Update drives all
 * of it: it applies leftover flick motion through Translating and follows the finger through
 * OnMouseDrag while a touch is held. It calls OnMouseDown when a touch starts and OnMouseUp when
 * it ends, ignoring touches over UI or while a popup is open. OnMouseUp either starts a flick or
 * dispatches the tap, and both scrolling paths clamp to the bounds set by setOrientationHeight.
 */
using UnityEngine;
using BPProtocol;
using PelbeLor.Library;
using DG.Tweening;

public class MainSceneInput : MonoBehaviour 
{
	public Transform StagePivotTrans;
	private Plane planeHit;
	private Vector3 v3StartPos = Vector3.zero; 
	private Vector3 v3LastPos = Vector3.zero;


	private Vector3 v3Delta = Vector3.zero; 
	private float fStartTime;
	public float fStopThreashold = 0.05f;

	const float fResistanceFactor = 0.8f; //Duration : 1sec
	bool m_isTouchBegan = false;
	bool bTranslating = false;
	Vector3 m_translatingVector;

	private float m_maxHeight;
	private float m_minHeight;

	int m_currentStageNum = 0;
	int m_currentBonusStageNum = 0;

	MapUserCharIcon m_currentOpenMapuserCharIcon = null;

	BPProtocol.FriendInfo m_currentClickFriendInfo = null;
	public float MaxHeight
	{
		get
		{
			return m_maxHeight;
		}
	}
	public float MinHeight	
	{
		get
		{
			return m_minHeight;
		}
	}

	void Start () 
	{
		StagePivotTrans = transform;
		// GetHitPoint projects the pointer onto this plane, fixed at the pivot's position when
		// Start runs.
		planeHit = new Plane(Vector3.forward, StagePivotTrans.position);
	}

	public void setOrientationHeight(bool isLandscape)
	{
		// Example: with orthographicSize 768 the margin is (2048 - 1536) / 2 = 256. With
		// MapMaxIndex 3, maxHeight is 2048 * 2 + 512 = 4608, and landscape adds 512 more for 5120,
		// while minHeight is 256. The pivot's y is kept between -maxHeight and minHeight.
		StageMapManager.Instance.LandscapeMarginPosY = (2048f - Camera.main.orthographicSize * 2f) / 2f;
		m_maxHeight = 2048f * (StageManager.Instance.MapMaxIndex - 1) + StageMapManager.Instance.LandscapeMarginPosY * 2f;
		m_minHeight = StageMapManager.Instance.LandscapeMarginPosY;

		if(isLandscape)
		{
			m_maxHeight += StageMapManager.Instance.LandscapeMarginPosY * 2f;
		}


	}

	void OnMouseDown () 
	{
		bTranslating = false;
		v3StartPos = GetHitPoint();
		v3LastPos = v3StartPos;
		fStartTime = Time.time;
		if( m_currentOpenMapuserCharIcon != null)
		{
			// Pressing anywhere except a friend icon closes the open overlapping-icon group.
			if( GetFriendInfoByCollider() == null)
			{

				m_currentOpenMapuserCharIcon.OnDisableIcons();
				m_currentOpenMapuserCharIcon = null;
			}
		}


		// Stored so OnMouseUp opens a stage only when the same stage is under the finger at
		// release.
		m_currentStageNum = GetStageColliderNumber();
		m_currentBonusStageNum = GetBonusStageCollierNumber();

	}

	void OnMouseDrag()
	{
		Vector3 v3Pos = GetHitPoint();

		//Check Height Limit
		m_translatingVector = StagePivotTrans.position;
		// The candidate position is the pivot moved by the finger's motion since the last frame.
		// It is applied only if it stays within bounds; otherwise the pivot snaps to the nearer
		// bound and the stage map is not notified.
		m_translatingVector += v3Pos - v3LastPos;
		if((m_translatingVector.y <= m_minHeight) 
		   && (m_translatingVector.y >= -m_maxHeight))
		{
			StagePivotTrans.Translate((v3Pos - v3LastPos));
			StageMapManager.Instance.SetTranslateStageMap( -m_translatingVector.y );
		}
		else
		{
			if(m_translatingVector.y >= m_minHeight)
			{
				StagePivotTrans.position = new Vector3(0, m_minHeight, 0);
			}
			else
			{
				StagePivotTrans.position = new Vector3(0, -m_maxHeight, 0);
			}
		}
	
		v3LastPos = v3Pos;
	}

	void OnMouseUp() 
	{
		v3Delta = GetHitPoint();
		// Average velocity over the whole touch, scaled to one frame. Example: 600 units in 0.5 s
		// is 1200 per second, or 20 per frame at 60 fps, which passes the threshold of 10 and
		// starts a flick; slower moves count as taps.
		v3Delta = ((v3Delta - v3StartPos) / (Time.time - fStartTime) ) * Time.deltaTime ;
		v3Delta.y = Mathf.Clamp(v3Delta.y, -120f, 120f);

		if(Mathf.Abs(v3Delta.y) > 10)
		{
			bTranslating = true;
		}
		else
		{
			// Tap targets are tried in order: friend icon, overlapping-icon group (only when none
			// is open), normal stage, then bonus stage.
			BPProtocol.FriendInfo friendInfo = GetFriendInfoByCollider();
			if(friendInfo != null)
			{
				// 일단 친구를 클릭했을 때 친구 프로필이 열리도록하자
				// 친구 프로필 Open

				UIFriendInfo uiScript = (UIFriendInfo)UIManager.Instance.GetUI(UIType.kFriendInfo);
				uiScript.SetFriendInfo(friendInfo);
				uiScript.Open();
				SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
				return;
			}

			MapUserCharIcon mapuserCharIcon = GetMapUserCharIconColider();
			if( mapuserCharIcon != null && m_currentOpenMapuserCharIcon == null)
			{
			
				m_currentOpenMapuserCharIcon = mapuserCharIcon;
				m_currentOpenMapuserCharIcon.OnClickOverlap();
				return;
			}

			if(m_currentStageNum != 0 && m_currentStageNum == GetStageColliderNumber())
			{
				// 단순히 스테이지 프로필띄우기
				if(StageManager.Instance.TotalStages >= m_currentStageNum)
				{
					StageManager.Instance.SetCurrentStageNum(PlayType.StageTypeNormal, m_currentStageNum);
					ClientDataManager.Instance.CurrentPlayingStage = m_currentStageNum;
					UIManager.Instance.Open(UIType.kStagePopup);
					SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
				}
				else
				{
					UIMessagePopUp uiScript = (UIMessagePopUp)UIManager.Instance.Open(UIType.kMessagePopUp);
					if(uiScript != null)
					{
						uiScript.SetMassegePopUp(BPMessageType.kOk, "Warning!", "Can not find stagedata..", "Ok", "Cancel", "No", false);
					}
				}

			}
			else if(m_currentBonusStageNum != 0 && m_currentBonusStageNum == GetBonusStageCollierNumber())
			{
				StageManager.Instance.SetCurrentStageNum(PlayType.StageTypeBonus, m_currentBonusStageNum);
				UIReward uiScript = (UIReward)UIManager.Instance.GetUI(UIType.kReward);
				if(uiScript != null)
				{
					uiScript.setRewardInfo(m_currentBonusStageNum);
				}
				UIManager.Instance.Open(UIType.kStagePopup);
				SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
			}

		}


	}

	int GetStageColliderNumber()
	{
		RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
		foreach(RaycastHit2D hit in hits)
		{
			if(hit.collider != null && hit.collider.CompareTag("Stage") == true )
			{
				// RaycastAll finds a stage collider even when other colliders are hit at the same
				// point; the helpers below use Raycast and check only the single hit it returns.
				return hit.collider.transform.parent.GetComponent<StageIcon>().StageNumber;
			}
		}
		return 0;
	}


	int GetBonusStageCollierNumber()
	{
		RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
		if(hit.collider != null && hit.collider.CompareTag("BonusStage") == true )
		{
			return hit.collider.GetComponent<BonusStageIcon>().BonusStageNum;
		}

		
		return 0;
	}

	BPProtocol.FriendInfo GetFriendInfoByCollider()
	{
		RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
		if(hit.collider != null && hit.collider.CompareTag("FriendIcon") == true )
		{
			return hit.collider.GetComponent<MapUserIconElement>().GetFriendInfo();
		}
	
		return null;
	}

	MapUserCharIcon GetMapUserCharIconColider()
	{
		RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
		if(hit.collider != null && hit.collider.CompareTag("FriendOverlapIcon") == true )
		{
			return hit.collider.transform.parent.parent.GetComponent<MapUserCharIcon>();
		}
		
		return null;
	}

	Vector3 GetHitPoint()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		float hitDistance;
		if(planeHit.Raycast(ray, out hitDistance))
		{
			Vector3 hitPoint = ray.GetPoint(hitDistance);
			// X is zeroed so drags move the map only vertically; a ray that misses the plane
			// yields Vector3.zero.
			hitPoint.x = 0f;
			return hitPoint;
		}
		else
		{
			return Vector3.zero;
		}
	}

	void Translating()
	{
		if(bTranslating)
		{
			// Decay is per frame: a flick clamped at 120 falls below fStopThreashold 0.05 after
			// about 35 frames, since 0.8^35 * 120 is about 0.049.
			v3Delta = v3Delta * fResistanceFactor;
			m_translatingVector = StagePivotTrans.position;
			m_translatingVector += v3Delta;

			if((m_translatingVector.y <= m_minHeight) 
			   && (m_translatingVector.y >= -m_maxHeight))
			{
				StagePivotTrans.position = m_translatingVector;
				StageMapManager.Instance.SetTranslateStageMap( -m_translatingVector.y );
			}
			else
			{
				if(m_translatingVector.y > m_minHeight)
				{
					StagePivotTrans.position = new Vector3(0, m_minHeight, 0);
				}
				else
				{
					StagePivotTrans.position = new Vector3(0, -m_maxHeight, 0);
				}
				bTranslating = false;
			}

			if(v3Delta.magnitude < fStopThreashold) 
			{
				bTranslating = false;
			}

		}
	}

	// 스테이지 컨트롤 가능 or 불가능에 따른 처리
	public void SetTranslating(bool isTranslating)	
	{
		// Only false has an effect: it drops the held touch and any flick and resets the recorded
		// positions.
		if(isTranslating == false)
		{
			m_isTouchBegan = false;
			bTranslating = false;
			v3StartPos = Vector3.zero; 
			v3LastPos = Vector3.zero;
			v3Delta = Vector3.zero;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		Translating();
		if(m_isTouchBegan)
			OnMouseDrag();

		// Translating and the drag step run before this check, so they still act in a frame where
		// a popup is open.
		if (Input.touchCount > 0)
		{
			Touch t = Input.GetTouch (0);
			// UI에 닿았는지를 체크함.
			// UI에 닿았으면 Stage를 터치할수 없음.
			if (BPUtillity.IsPointerOverUIObject())
			{
				SetTranslating(false);
			}
			else
			{
				// Popup가 하나라도 열려있으면 터치(드래그)하지 않도록함.
				if (UIManager.Instance.IsPopupOpened())
				{
					return;
				}
			
				if(t.phase == TouchPhase.Ended)
				{
					m_isTouchBegan = false;
					OnMouseUp();
				}
				
				if(t.phase == TouchPhase.Began)
				{
					m_isTouchBegan = true;
					OnMouseDown();
				}
			}
		}



	}

	// for Skip
	public void ExtraInput()
	{
		// Press and release run at the same pointer position in one frame, so no drag distance is
		// measured and the release falls to the tap handling.
		OnMouseDown ();
		OnMouseUp ();
	}
}
