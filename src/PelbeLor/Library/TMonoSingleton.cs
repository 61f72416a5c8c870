namespace PelbeLor.Library
{
    using UnityEngine;

    /// <summary>
    ///  유니티 인스펙터로 연결하는 싱글톤으로 오직 하나만 존재해야하는 순간에 사용한다.
    /// </summary>
    public abstract class TMonoSingleton<T> : MonoBehaviour
        where T : TMonoSingleton<T>
    {
        /// <summary>
        /// 생성되어 있는 객체.
        /// </summary>
        protected static T m_instance;

        /// <summary>
        /// Awake에서 호출됨.
        /// 초기화 루틴.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// 삭제루틴.
        /// </summary>
        public abstract void Destroy();

        /// <summary>
        /// 인스턴스 구함.
        /// 직접 사용하지 말 것.
        /// </summary>
        public static T Create()
        {
            if (null != m_instance)
            {
                return m_instance;
            }

            // Creating the component triggers Awake, which registers the instance and runs
            // Initialize.
            m_instance = new GameObject().AddComponent<T>();
            m_instance.gameObject.name = m_instance.GetType().Name;
            return m_instance;
        }

        /// <summary>
        /// 인스턴스.
        /// </summary>
        public static T Instance
        {
            get
            {
                // 익셉션 던질까말까 고민하다가 익셉션 던지지 않기로 결정함.
                if (m_instance == null)
                {
                    return null;
                }
                return m_instance;
            }
        }

        /// <summary>
        /// 인스턴스가 이미 존재한다면 파괴하고 그렇지 않다면
        /// 초기화 루틴을 수행해야함.
        /// </summary>
        void Awake()
        {
            // Only the first instance survives; later copies destroy their own GameObject before
            // Initialize runs.
            if (null == m_instance)
            {
                // Instance에 연결.
                m_instance = this as T;
            }
            else if (m_instance != (this as T))
            {
                Destroy(gameObject);
                return;
            }

            // Keeps the instance across scene loads so its state lives for the whole session.
            DontDestroyOnLoad(this); // 파괴 방지.
            Initialize();
        }
    }
}
