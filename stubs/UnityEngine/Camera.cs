// Stand-in for UnityEngine.Camera (the Unity engine's camera component): nothing is rendered here. It keeps its
// settings and converts between world, viewport and screen points for real from its transform, field of view
// (or orthographic size), viewport rectangle and the Screen's size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Fixed in this stub and used only as the start of the ray in ScreenPointToRay, while in
        /// Unity the near plane is a setting of each camera.
        /// </summary>
        private const float NearClipPlane = 0.3f; // the engine's default
        private float m_Aspect = -1f;

        public Camera()
        {
            fieldOfView = 60f;
            orthographicSize = 5f;
            rect = new Rect(0f, 0f, 1f, 1f);
            clearFlags = CameraClearFlags.Skybox;
            backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        }

        public float fieldOfView { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public Rect rect { get; set; }
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                float h = Screen.height * rect.height;
                return h > 0f ? Screen.width * rect.width / h : 1f;
            }
            set { m_Aspect = value; }
        }

        // The enabled camera tagged MainCamera, as in the engine.
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled) list.Add(c);
                return list.ToArray();
            }
        }

        private float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            if (halfH == 0f || halfW == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2f * halfW) + 0.5f, local.y / (2f * halfH) + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float vx = rect.width > 0f ? (position.x / Screen.width - rect.x) / rect.width : 0.5f;
            float vy = rect.height > 0f ? (position.y / Screen.height - rect.y) / rect.height : 0.5f;
            Vector3 origin = ViewportToWorldPoint(new Vector3(vx, vy, NearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
