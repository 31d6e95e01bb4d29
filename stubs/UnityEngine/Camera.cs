// Stand-in for Unity's Camera and Gizmos (headless engine): the main camera and orthographic screen/viewport/world conversions.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float Near = 0.3f, Far = 1000f;
        Matrix4x4? m_CullingMatrix;

        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// When no active camera is tagged MainCamera, this falls back to the first enabled one
        /// found, while Unity returns null in that case.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.s_GameObjects)
                {
                    foreach (Component c in go.m_Components)
                    {
                        if (c is Camera cam && cam.enabled && go.activeInHierarchy)
                        {
                            if (go.CompareTag("MainCamera"))
                            {
                                return cam;
                            }
                            first = first ?? cam;
                        }
                    }
                }
                return first;
            }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.Rotate(Quaternion.Inverse(transform.rotation)) * Matrix4x4.Translate(-transform.position); }
        }

        public Matrix4x4 cullingMatrix
        {
            get
            {
                float h = orthographicSize, w = h * aspect;
                return m_CullingMatrix ?? Matrix4x4.Ortho(-w, w, -h, h, Near, Far) * worldToCameraMatrix;
            }
            set { m_CullingMatrix = value; }
        }

        public void ResetCullingMatrix()
        {
            m_CullingMatrix = null;
        }

        /// <summary>
        /// All conversions assume an orthographic camera; Unity uses perspective math unless the
        /// camera is set to orthographic.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = orthographicSize, w = h * aspect;
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2f * w, (v.y - 0.5f) * 2f * h, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(l.x / (2f * w) + 0.5f, l.y / (2f * h) + 0.5f, l.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(p));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
