// Stand-in for the Unity engine (UnityEngine): Camera (an orthographic main camera on a 750x1334
// screen, 100 px per unit) and Screen.

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        internal static Camera s_Main;

        float m_OrthographicSize = Screen.DefaultHeight / 200f;

        // The camera tagged MainCamera; made on first use after each scene load.
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.gameObject.activeInHierarchy && s_Main.enabled && s_Main.CompareTag("MainCamera")) return s_Main;
                s_Main = null;
                foreach (GameObject go in Host.AllSceneObjects())
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    Camera c = go.FindComponent(typeof(Camera)) as Camera;
                    if (c != null && c.enabled) { s_Main = c; return c; }
                }
                // Unity returns null when no camera is tagged MainCamera; here one is created
                // instead.
                GameObject cam = new GameObject("Main Camera");
                cam.tag = "MainCamera";
                cam.transform.position = new Vector3(0f, 0f, -10f);
                s_Main = cam.AddComponent<Camera>();
                return s_Main;
            }
        }

        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// The setter ignores its value here, whereas Unity changes the camera's viewport.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } set { } }

        float UnitsPerPixel { get { return 2f * m_OrthographicSize / Screen.height; } }

        /// <summary>
        /// Treats the camera as orthographic and unrotated here; Unity also applies perspective and
        /// the camera's rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * k, c.y + (position.y - Screen.height / 2f) * k, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3((position.x - c.x) / k + Screen.width / 2f, (position.y - c.y) / k + Screen.height / 2f, position.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
            return new Ray(origin, Vector3.forward);
        }

        /// <summary>
        /// Does nothing here; Unity renders the camera once into its target.
        /// </summary>
        public void Render() { }
    }

    public static partial class Screen
    {
        internal const int DefaultWidth = 750;
        internal const int DefaultHeight = 1334;
        internal static int s_Width = DefaultWidth;
        internal static int s_Height = DefaultHeight;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get { return 326f; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        Landscape = 3
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public partial struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        public static RenderTexture active { get; set; }

        public void Release() { }
    }
}
