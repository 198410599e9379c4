// Stand-in for the engine (Unity): Camera — a perspective camera looking along its transform's
// forward (+Z), vertical field of view, aspect from the Screen; rays from screen/viewport points
// and world-to-viewport/screen projection. Camera.main is the camera tagged "MainCamera".
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get; set; } = 0.3f;

        public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in EngineCore.FindLive(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        private float TanHalfFov { get { return (float)Math.Tan(m_FieldOfView * 0.5f * Math.PI / 180.0); } }

        /// <summary>A ray from the near plane through a viewport point (0..1 each way, origin bottom-left).</summary>
        public Ray ViewportPointToRay(Vector3 viewport)
        {
            Transform tr = transform;
            float nx = viewport.x * 2f - 1f, ny = viewport.y * 2f - 1f;
            Vector3 local = new Vector3(nx * TanHalfFov * aspect, ny * TanHalfFov, 1f);
            Vector3 dir = tr.TransformDirection(local).normalized;
            Vector3 origin = tr.TransformPoint(local * nearClipPlane);
            return new Ray(origin, dir);
        }

        /// <summary>A ray through a screen pixel (origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>x, y in viewport units (0..1 on screen), z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float z = local.z;
            float w = Math.Abs(z) < 1e-7f ? 1e-7f : z;
            float x = local.x / (w * TanHalfFov * aspect);
            float y = local.y / (w * TanHalfFov);
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }
    }
}
