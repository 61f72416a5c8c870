/*
 * Draws an integer as a row of child Image objects using one sprite per digit. Refresh clamps the
 * digit count, splits the number into digits with GetSequenceNumbers, hides every child, and then
 * places child i for digit i. Each child is sized to the component's height at the sprite's aspect
 * ratio and positioned according to the alignment. The last child is used for the minus sign, so
 * the object needs child slots for the digits plus a separate last one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UISpriteNumber : MonoBehaviour 
{
	
	
	/// <summary>
	/// Selects which of the three layout branches Refresh runs.
	/// </summary>
	public Alignment m_alignment = Alignment.Center;
	/// <summary>
	/// Reused buffer of digits with the most significant first, refilled on every Refresh.
	/// </summary>
	private List<int> currentNumberList = new List<int>();
	/// <summary>
	/// Clamped to 1..9 by Refresh. Extra digits are dropped from the front, so 12345 with a count
	/// of 3 shows 345.
	/// </summary>
	public int m_digitCount;
	public int m_currentNumber;
		

	public Sprite m_minusSprite;
	/// <summary>
	/// Indexed by digit value, so it needs entries for 0 through 9.
	/// </summary>
	public List<Sprite> m_numberSprites;

	public enum Alignment {
		Left,
		Center,
		Right,
	}


	// Use this for initialization
	void Start () {
		// Draws the value set in the inspector when the component starts.
		Refresh();
	}

	/// <summary>
	/// Every branch sizes a child as width = sprite width / sprite height × this object's height; a
	/// 30×60 sprite with a height of 40 gets a width of 20.
	/// </summary>
	public void Refresh()
	{
		if( m_digitCount > 9 )
		{
			m_digitCount = 9;
		}

		if( m_digitCount <= 0 )
		{
			m_digitCount = 1;
		}

		bool isMinus = false;
		GetSequenceNumbers( m_currentNumber, out isMinus, ref currentNumberList );
		// Removing index 0 drops the most significant digits.
		while( currentNumberList.Count > m_digitCount )
		{
			currentNumberList.RemoveAt(0);
		}
		bool isEven = ( currentNumberList.Count % 2 == 0 );

		//init
		for (int i = 0; i < this.transform.childCount; i++) 
		{
			// Hiding all children first stops digits from a longer earlier number from staying
			// visible.
			this.transform.GetChild (i).gameObject.SetActive(false);
		}

		float pivot;
		float leftWidth = 0;
		float rightWidth = 0;
		// Index of the middle digit: 4 digits give 2, 3 digits give 1.
		int inputValueMiddle = currentNumberList.Count / 2;
		if( m_alignment == Alignment.Center )
		{
			if( isEven ) //짝수
			{
				for( int j = currentNumberList.Count - 1; j >= 0; j-- )
				{
					GameObject digitGo = this.transform.GetChild( j ).gameObject;
					digitGo.SetActive ( true );
					Sprite sprite = m_numberSprites[currentNumberList[j]];
					digitGo.GetComponent<Image>().sprite = sprite;
					float spriteResize = sprite.rect.width / sprite.rect.height;
					RectTransform rt = digitGo.GetComponent<RectTransform>();
					float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
					rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
				}



				for(int i = 0; i < inputValueMiddle; i++)
				{
					leftWidth = leftWidth + this.transform.GetChild(i).GetComponent<RectTransform>().rect.width;
				}

				// The right-half width is the starting x, and digits are placed right to left,
				// stepping left by each width. With four 10-wide digits, the positions are 20, 10,
				// 0, -10 and the minus sign lands at -20.
				for(int i = inputValueMiddle; i < currentNumberList.Count; i++)
				{
					rightWidth =  rightWidth + this.transform.GetChild(i).GetComponent<RectTransform>().rect.width;
				}
				pivot = rightWidth;

				for(int j = currentNumberList.Count - 1; j >= 0; j--)
				{
					GameObject child = this.transform.GetChild(j).gameObject;;
					child.GetComponent<RectTransform>().anchoredPosition = new Vector2(pivot, 0);
					pivot -= child.GetComponent<RectTransform>().rect.width;

					if(j == inputValueMiddle)
						pivot = 0;
				}

				// 음수 기호 추가
				if( isMinus )
				{
					// The minus sign takes the last child, placed at the x where the digit loop
					// stopped.
					var go = this.transform.GetChild( this.transform.childCount - 1).gameObject;
					go.SetActive(true);
					Sprite sprite = m_minusSprite;
					go.GetComponent<Image>().sprite = sprite;
					float spriteResize = sprite.rect.width / sprite.rect.height;
					RectTransform rt = go.GetComponent<RectTransform>();
					float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
					rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
					rt.anchoredPosition = new Vector2(pivot, 0);
				}
			}
			else // 홀수
			{
				for( int j = currentNumberList.Count - 1; j >= 0; j-- )
				{
					GameObject digitGo = this.transform.GetChild( j ).gameObject;
					digitGo.SetActive ( true );
					Sprite sprite = m_numberSprites[currentNumberList[j]];
					digitGo.GetComponent<Image>().sprite = sprite;
					float spriteResize = sprite.rect.width / sprite.rect.height;
					RectTransform rt = digitGo.GetComponent<RectTransform>();
					float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
					rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
				}

				for(int i = 0; i < inputValueMiddle; i++)
				{
					leftWidth = leftWidth + this.transform.GetChild(i).GetComponent<RectTransform>().rect.width;
				}

				// In the odd case the middle digit is split between the halves. With three 10-wide
				// digits, the pivot starts at 15, the positions are 15, 5, -5 and the minus sign
				// lands at -15.
				leftWidth = leftWidth + this.transform.GetChild(inputValueMiddle).GetComponent<RectTransform>().rect.width/2;
				for(int i = inputValueMiddle + 1; i < currentNumberList.Count; i++)
				{
					rightWidth =  rightWidth + this.transform.GetChild(i).GetComponent<RectTransform>().rect.width;
				}
				rightWidth = rightWidth + this.transform.GetChild(inputValueMiddle).GetComponent<RectTransform>().rect.width/2;
				pivot = rightWidth;

				for(int j = currentNumberList.Count - 1; j >= 0; j--)
				{
					this.transform.GetChild(j).GetComponent<RectTransform>().anchoredPosition = new Vector2(pivot, 0);
					pivot -= this.transform.GetChild(j).GetComponent<RectTransform>().rect.width;

					if(j == inputValueMiddle)
						pivot = -this.transform.GetChild(inputValueMiddle).GetComponent<RectTransform>().rect.width/2;
				}

				// 음수 기호 추가
				if( isMinus )
				{
					var go = this.transform.GetChild( this.transform.childCount - 1).gameObject;
					go.SetActive(true);
					Sprite sprite = m_minusSprite;
					go.GetComponent<Image>().sprite = sprite;
					float spriteResize = sprite.rect.width / sprite.rect.height;
					RectTransform rt = go.GetComponent<RectTransform>();
					float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
					rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
					rt.anchoredPosition = new Vector2(pivot, 0);
				}
			}
		}
		else if( m_alignment == Alignment.Right )
		{
			// Anchored at 0 for the last digit and grows leftward; for "-12" with 10-wide sprites,
			// 2 is at 0, 1 at -10 and the minus sign at -20.
			pivot = 0;
			for( int j = currentNumberList.Count - 1; j >= 0; j-- )
			{
				this.transform.GetChild(j).gameObject.SetActive ( true );
				Sprite sprite = m_numberSprites[currentNumberList[j]];
				this.transform.GetChild(j).GetComponent<Image>().sprite = sprite;
				float spriteResize = sprite.rect.width / sprite.rect.height;
				RectTransform rect = this.transform.GetChild(j).GetComponent<RectTransform>();
				float height = this.GetComponent<RectTransform>().sizeDelta.y;
				rect.sizeDelta = new Vector2(spriteResize * height, height);
				rect.anchoredPosition = new Vector2(pivot, 0);

				pivot -= rect.sizeDelta.x;
			}
			// 음수 기호 추가
			if( isMinus )
			{
				this.transform.GetChild( this.transform.childCount - 1).gameObject.SetActive(true);
				Sprite sprite = m_minusSprite;
				this.transform.GetChild( this.transform.childCount - 1).GetComponent<Image>().sprite = sprite;
				float spriteResize = sprite.rect.width / sprite.rect.height;
				RectTransform rt = this.transform.GetChild( this.transform.childCount - 1).GetComponent<RectTransform>();
				float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
				rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
				rt.anchoredPosition = new Vector2(pivot, 0);
			}
		}
		else if( m_alignment == Alignment.Left )
		{
			// The minus sign, if present, takes x 0 and the digits follow to its right, each
			// advancing by its own width.
			pivot = 0;
			// 음수 기호 추가
			if( isMinus )
			{
				this.transform.GetChild( this.transform.childCount - 1).gameObject.SetActive(true);
				Sprite sprite = m_minusSprite;
				this.transform.GetChild( this.transform.childCount - 1).GetComponent<Image>().sprite = sprite;
				float spriteResize = sprite.rect.width / sprite.rect.height;
				RectTransform rt = this.transform.GetChild( this.transform.childCount - 1).GetComponent<RectTransform>();
				float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
				rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
				rt.anchoredPosition = new Vector2(pivot, 0);

				pivot += rt.sizeDelta.x;
			}

			for( int j = 0; j < currentNumberList.Count; j++ )
			{
				this.transform.GetChild(j).gameObject.SetActive ( true );
				Sprite sprite = m_numberSprites[currentNumberList[j]];
				this.transform.GetChild(j).GetComponent<Image>().sprite = sprite;
				float spriteResize = sprite.rect.width / sprite.rect.height;
				RectTransform rt = this.transform.GetChild(j).GetComponent<RectTransform>();
				float spriteHeight = this.GetComponent<RectTransform>().sizeDelta.y;
				rt.sizeDelta = new Vector2(spriteResize * spriteHeight, spriteHeight);
				rt.anchoredPosition = new Vector2(pivot, 0);

				pivot += rt.sizeDelta.x;
			}
		}
	}

	/// <summary>
	/// Stores the value and redraws at once.
	/// </summary>
	public void SetNumber(int newNumber)
	{
		m_currentNumber = newNumber;
		Refresh ();
	}

	/// <summary>
	/// Digit count as floor(log10(num)) + 1; for 345, log10 is about 2.54, giving 3. Negative
	/// results map to -1. GetSequenceNumbers only calls this with positive values.
	/// </summary>
	public static int GetSequenceOfNumber( int num )
	{
		int len = FloatToInt( (float)Math.Log10( (float)num ) + 1 );
		return ( len >= 0 ) ? len : -1;
	}
	/// <summary>
	/// Zero yields [0]. For -305, isMinus is set and the loop runs with size 3: 305/100 gives 3 and
	/// leaves 5, then 5/10 gives 0, then 5/1 gives 5, so the list is [3, 0, 5].
	/// </summary>
	public static void GetSequenceNumbers( int num, out bool isMinus, ref List<int> list )
	{
		list.Clear();
		isMinus = false;

		if( num == 0 )
		{
			list.Add( 0 );
		}
		else
		{
			if( num < 0 )
			{
				isMinus = true;
				num = num * -1;
			}

			int size = GetSequenceOfNumber ( num );

			for( int i = size; i >= 1; i-- )
			{
				int value = FloatToInt( (float)Math.Pow( 10, (float)(i-1) ) );
				int answer = num / value;
				list.Add( answer );
				num -= value * answer;
			}
		}
	}

	/// <summary>
	/// Truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
	/// </summary>
	public static int FloatToInt( float val )
	{
		if( val >= 0 )
		{
			return Mathf.FloorToInt ( val );
		}
		else
		{
			return Mathf.CeilToInt ( val );
		}
	}
}
