using UnityEngine;
using System.Collections.Generic;

/*
 * 상수와 수식을 
 * 이 파일 하나만 수정하면 점수 계산식을 수정할 수 있음.
 * 반드시 수정 시에 라인에 대한 설명 주석 달기.
 * */

public class ScoreCalculator : PelbeLor.Library.TMonoSingleton< ScoreCalculator>
{
	int m_additionalCount = 0;

	public override void Initialize ()
	{

	}

	public override void Destroy ()
	{
		
	}

    public void AddBrokenBlock(TileKind kind)
    {
        ++m_additionalCount;
    }

    public int GetScore()
    {
        // Reading the count and then zeroing it means each call consumes the pending broken
        // blocks; calling twice gives 30 points, then the zero-count result.
        int count = m_additionalCount;
        int valByCount = 30;
        int score = 0;

        m_additionalCount = 0;

        if (count == 1)
        {
            // 1부서지면 30점
            score = valByCount;
        }
        else if (count > 1)
        {
            // (( 연결된갯수 )*30 + (( 연결된갯수 ) - 2 ) * 2 * 30
            score = count * valByCount + (count - 2) * 2 * 30;
        }

        return score;
    }

	// tiles는 current playing 으로 바뀐 타일 갯수
    public int GetScore(Tile destroyedBy, List<Tile> tiles)
    {
        // 실제 부서진 블럭 갯수(tiles) + 다른 색이 컴보에 물렸다가 풀어진경우
        int count = tiles.Count + m_additionalCount;
        int valByCount = 30;
        int score = 0;
		// The logged figure uses (count-2) squared and differs from the returned score; for count
		// 5 it logs 420 while 330 is returned.
		Logger.Log ( tiles.Count +  " , " + m_additionalCount + " 획득 점수:" + ( count * valByCount + (count - 2) * (count - 2) * valByCount ).ToString(), "#000000"  );

        m_additionalCount = 0;

        if (count == 1)
        {
			// 1부서지면 30점
            score = valByCount;
        }
        else
		{
			// ( 연결된갯수 + ( 연결된갯수 - 2 ) * 2 ) 곱하기 valByCount
            score = count * valByCount + (count - 2) * valByCount * 2;
        }

        return score;
    }

    public int GetScore(List<Tile> tiles)
    {
        // destroyedBy is null when no tile is an item; it is passed on but the score does not
        // depend on it.
        Tile destroyedBy = tiles.Find(t => t.IsItem());

        int score = GetScore(destroyedBy, tiles);

        return score;
    }

    public int GetRemainChangeScore()
    {
        return 500;
    }

}
