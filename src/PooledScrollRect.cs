using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;

/// <summary>
/// Vertical scroll list that keeps only as many row objects as the view shows and binds them to
/// the rows of its data list as the list scrolls. It sits on the ScrollRect object, whose rows go
/// under "Viewport/Content"; a row is an instance of the prefab "Prefabs/UI/" + the row class name.
/// Row n is placed n * (m_elementHeight + m_spacing) below the top of the content.
/// </summary>
public abstract class PooledScrollRect<TData, TElem> : MonoBehaviour where TElem : PooledScrollRectElement<TData>
{
	private const string m_kElementPrefabPath = "Prefabs/UI/";

	[SerializeField]
	private float m_elementHeight = 100.0f;
	[SerializeField]
	private float m_spacing = 0.0f;

	/// <summary>
	/// The rows taken from the pool, in list order; element i shows data row m_firstIndex + i.
	/// </summary>
	protected List<TElem> _activeElements = new List<TElem>();

	private Stack<TElem> m_pooledElements = new Stack<TElem>();
	private List<TData> m_dataList = new List<TData>();

	private ScrollRect m_scrollRect;
	private RectTransform m_viewport;
	private RectTransform m_content;
	private int m_firstIndex;
	private bool m_isInitialized = false;

	private float elementStep
	{
		get { return m_elementHeight + m_spacing; }
	}

	#region Unity
	protected virtual void OnEnable()
	{
		initialize();
		m_scrollRect.onValueChanged.AddListener(onScrollMoved);
	}

	protected virtual void OnDisable()
	{
		m_scrollRect.onValueChanged.RemoveListener(onScrollMoved);
	}
	#endregion

	#region Public
	/// <summary>
	/// Takes a new data list, sizes the content to hold all its rows and binds the rows in view.
	/// The list is kept by reference, so changes to its entries show on the next UpdateCurrentMoved.
	/// </summary>
	public void SetScrollListData(List<TData> dataList)
	{
		initialize();
		m_dataList = dataList;

		float contentHeight = Mathf.Max(0.0f, m_dataList.Count * elementStep - m_spacing);
		m_content.sizeDelta = new Vector2(m_content.sizeDelta.x, contentHeight);

		UpdateCurrentMoved();
	}

	/// <summary>
	/// Binds the rows in view at the current scroll position again: the pool grows or shrinks to
	/// the number of rows that fit in the view, and every active row is set up from the data.
	/// </summary>
	public void UpdateCurrentMoved()
	{
		initialize();

		int visibleCount = getVisibleCount();
		m_firstIndex = getFirstIndex(visibleCount);

		while (_activeElements.Count > visibleCount)
		{
			TElem element = _activeElements[_activeElements.Count - 1];
			_activeElements.RemoveAt(_activeElements.Count - 1);
			element.gameObject.SetActive(false);
			m_pooledElements.Push(element);
		}

		while (_activeElements.Count < visibleCount)
		{
			_activeElements.Add(takeElement());
		}

		for (int i = 0; i < _activeElements.Count; i++)
		{
			int placement = m_firstIndex + i;
			RectTransform elementRect = _activeElements[i].GetComponent<RectTransform>();
			elementRect.anchoredPosition = new Vector2(elementRect.anchoredPosition.x, -placement * elementStep);
			_activeElements[i].Setup(placement, m_dataList);
		}
	}

	/// <summary>
	/// Scrolls so that the given row is at the top of the view (as far as the content allows) and
	/// binds the rows in view.
	/// </summary>
	public void SetScrollMove(int index)
	{
		initialize();

		float maxPosY = Mathf.Max(0.0f, m_content.sizeDelta.y - m_viewport.rect.height);
		float posY = Mathf.Clamp(index * elementStep, 0.0f, maxPosY);
		m_content.anchoredPosition = new Vector2(m_content.anchoredPosition.x, posY);

		UpdateCurrentMoved();
	}

	/// <summary>
	/// Called after the rows in view changed by scrolling; lists override it to refresh what
	/// depends on the shown rows.
	/// </summary>
	public virtual void RefreshFucnction()
	{
	}
	#endregion

	#region Private
	private void initialize()
	{
		if (m_isInitialized)
			return;

		m_isInitialized = true;
		m_scrollRect = GetComponent<ScrollRect>();
		m_viewport = transform.Find("Viewport").GetComponent<RectTransform>();
		m_content = transform.Find("Viewport/Content").GetComponent<RectTransform>();
	}

	/// <summary>
	/// The rows that fit in the view, plus one for a row cut at the edges, but no more than the
	/// data has.
	/// </summary>
	private int getVisibleCount()
	{
		return Mathf.Min(Mathf.CeilToInt(m_viewport.rect.height / elementStep) + 1, m_dataList.Count);
	}

	/// <summary>
	/// The data row shown at the top of the view: the content moves up by one step per row
	/// scrolled. Near the end it stays where the last rows still fill the pool.
	/// </summary>
	private int getFirstIndex(int visibleCount)
	{
		int firstIndex = Mathf.FloorToInt(m_content.anchoredPosition.y / elementStep);
		return Mathf.Clamp(firstIndex, 0, Mathf.Max(0, m_dataList.Count - visibleCount));
	}

	private TElem takeElement()
	{
		TElem element;
		if (m_pooledElements.Count > 0)
		{
			element = m_pooledElements.Pop();
		}
		else
		{
			GameObject elementGo = Instantiate(TMonoSingleton<ResourceManager>.Instance.Load<GameObject>(m_kElementPrefabPath + typeof(TElem).Name));
			elementGo.transform.SetParent(m_content, false);
			elementGo.transform.localScale = Vector3.one;
			element = elementGo.GetComponent<TElem>();
		}

		element.gameObject.SetActive(true);
		return element;
	}

	private void onScrollMoved(Vector2 normalizedPosition)
	{
		if (getFirstIndex(getVisibleCount()) == m_firstIndex)
			return;

		UpdateCurrentMoved();
		RefreshFucnction();
	}
	#endregion
}
