namespace PelbeLor.Library
{
    using System;
    using System.Collections.Generic;
    using System.Runtime;
    using UnityEngine;

    /// <summary>
    /// 스프라이트 렌더러 정렬을 총괄함.
    /// </summary>
    public class SpriteSortingManager : TMonoSingleton<SpriteSortingManager>
    {
        public enum SortingType
        {
            kSpriteOrder,
            kZ,
        }

        // {게임오브젝트, [<sprite, sortingOrder>] } 순서로 저장함.
        private List<Tuple<GameObject, List<Tuple<SpriteRenderer, int>>>> m_list;

        /// <summary>
        /// 초기화.
        /// </summary>
        public override void Initialize()
        {
            m_list = new List<Tuple<GameObject, List<Tuple<SpriteRenderer, int>>>>();
        }

        /// <summary>
        /// 파괴.
        /// </summary>
        public override void Destroy()
        {
            m_list.Clear();
        }

        /// <summary>
        /// 스프라이트 렌더러를 추가함.
        /// </summary>
        /// <param name="go">게임오브젝트.</param>
        /// <param name="sortingType">정렬 방식.</param>
        public void PushFront(GameObject go, SortingType sortingType = SortingType.kZ)
        {
            // An object already tracked is moved to the front instead of added twice.
            m_list.Insert(0, generateSortingInfo(go, sortingType));
            sort();
        }

        // 맨 뒤에다 삽입.
        public void PushEnd(GameObject go, SortingType sortingType = SortingType.kZ)
        {
            m_list.Add(generateSortingInfo(go, sortingType));
            sort();
        }

        private Tuple<GameObject, List<Tuple<SpriteRenderer, int>>> generateSortingInfo(GameObject go, SortingType sortingType)
        {
            // 찾음.
            var foundInfo = m_list.Find(x => x.First == go);

            // 찾은게 없다면 생성함.
            if (foundInfo == null)
            {
                // 자식을 포함해서 수집.
                foundInfo = new Tuple<GameObject, List<Tuple<SpriteRenderer, int>>>(go, findSpriteRendererReculsive(go));
            }
            else
            {
                // 이미 있었다면, 무조건 제거.
                m_list.Remove(foundInfo);
            }

            switch (sortingType)
            {
                case SortingType.kZ:
                    // Descending by z, so renderers farther away come first.
                    foundInfo.Second.Sort((x, y) =>
                    {
                        return y.First.transform.position.z.CompareTo(x.First.transform.position.z);
                    });
                    break;

                case SortingType.kSpriteOrder:
                    foundInfo.Second.Sort((x, y) =>
                    {
                        // Ascending by the sortingOrder saved when the object was first collected.
                        return x.Second - y.Second;
                    });
                    break;
            }

            return foundInfo;
        }

        // 팝.
        public void Pop(GameObject go)
        {
            var find = m_list.Find(x => x.First == go);
            if (find == null)
            {
                return;
            }

            // 그 객체의 소팅오더를 원복.
            recoverSortingOrder(find.Second);

            // 삭제.
            m_list.Remove(find);
        }

        /// <summary>
        /// 정렬 시작.
        /// </summary>
        private void sort()
        {
            if (m_list.Count == 0)
            {
                return;
            }

            // Numbering starts at the first renderer's saved order and rises by one across all
            // objects in list order; entries without renderers are skipped.
            var firstInfo = m_list.Find(x => x.Second.Count > 0);
            if (firstInfo == null)
            {
                return;
            }

            int softOrder = firstInfo.Second[0].Second;
            foreach (var value in m_list)
            {
                foreach (var sprite in value.Second)
                {
                    sprite.First.sortingOrder = softOrder;
                    softOrder += 1;
                }
            }
        }

        /// <summary>
        /// 스프라이트가 있다면 찾아서 반환.
        /// </summary>
        /// <param name="go">게임오브젝트.</param>
        private List<Tuple<SpriteRenderer, int>> findSpriteRendererReculsive(GameObject go)
        {
            List<Tuple<SpriteRenderer, int>> foundList = new List<Tuple<SpriteRenderer, int>>();

            // 자기 자신.
            var spriteRenderer = go.GetComponent<SpriteRenderer>();
            if (null != spriteRenderer)
            {
                // Stores the order as it was now, which Pop writes back.
                foundList.Add(new Tuple<SpriteRenderer, int>(spriteRenderer, spriteRenderer.sortingOrder));
            }

            // 계층.
            foreach (Transform child in go.transform)
            {
                foundList.AddRange(findSpriteRendererReculsive(child.gameObject));
            }

            return foundList;
        }

        private void recoverSortingOrder(List<Tuple<SpriteRenderer, int>> recover)
        {
            foreach (var value in recover)
            {
                value.First.sortingOrder = value.Second;
            }
        }
    }
}
