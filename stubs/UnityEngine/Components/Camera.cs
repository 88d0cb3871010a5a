// Stand-in of the Unity engine for headless runs: Camera (a perspective projection as plain maths, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // Enabled cameras on active objects, in the order they were enabled (the engine keeps such a list too).
        static readonly List<Camera> enabledCameras = new List<Camera>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        void OnEnable()
        {
            if (!enabledCameras.Contains(this)) enabledCameras.Add(this);
        }

        void OnDisable()
        {
            enabledCameras.Remove(this);
        }

        static List<Camera> Live()
        {
            enabledCameras.RemoveAll(c => c == null);
            return enabledCameras;
        }

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var live = Live();
                foreach (var c in live)
                    if (c.isActiveAndEnabled && c.tag == "MainCamera") return c;
                foreach (var c in live)
                    if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public static Camera[] allCameras => Live().FindAll(c => c.isActiveAndEnabled).ToArray();

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        public void Render() { }

        static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        /// <summary>Screen pixels (x, y from the bottom left) and z = distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float cx = Dot(d, t.right), cy = Dot(d, t.up), cz = Dot(d, t.forward);
            float halfH = cz * TanHalfFov;
            float halfW = halfH * aspect;
            float sx = (cx / halfW + 1f) * 0.5f * pixelWidth;
            float sy = (cy / halfH + 1f) * 0.5f * pixelHeight;
            return new Vector3(sx, sy, cz);
        }

        /// <summary>The ray from the near plane through the given screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float nx = pixelWidth == 0 ? 0f : 2f * pos.x / pixelWidth - 1f;
            float ny = pixelHeight == 0 ? 0f : 2f * pos.y / pixelHeight - 1f;
            float tan = TanHalfFov;
            Vector3 dir = t.forward + t.right * (nx * tan * aspect) + t.up * (ny * tan);
            return new Ray(t.position + dir * nearClipPlane, dir);
        }
    }
}
