// Stand-in for the Unity engine: a projecting perspective camera, rays, box colliders and raycasts.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera of an active object named "Main Camera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Component c in Registry.components)
                {
                    if (c is Camera cam && cam.enabled && cam.name == "Main Camera" && Registry.IsLive(c.gameObject)) return cam;
                }
                return null;
            }
        }

        /// <summary>z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = p.x / Screen.width * 2 - 1, ny = p.y / Screen.height * 2 - 1;
            return transform.position + transform.rotation * new Vector3(nx * tan * aspect * p.z, ny * tan * p.z, p.z);
        }

        /// <summary>From the near clip plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component { }

    public sealed class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;

        /// <summary>Added beside a mesh, the box takes the mesh's bounds, as Unity does.</summary>
        internal override void OnAdded()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                center = filter.sharedMesh.bounds.center;
                size = filter.sharedMesh.bounds.size;
            }
        }

        /// <summary>Distance along the ray to the box (oriented by its transform), or -1.</summary>
        internal float Intersect(Ray ray)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center, d = transform.InverseTransformVector(ray.direction);
            Vector3 e = size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float ea = axis == 0 ? e.x : axis == 1 ? e.y : e.z;
                if (da == 0)
                {
                    if (oa < -ea || oa > ea) return -1;
                    continue;
                }
                float t1 = (-ea - oa) / da, t2 = (ea - oa) / da;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            // A ray starting inside a collider does not hit it, as in Unity.
            return enter <= exit && enter >= 0 ? enter : -1;
        }
    }

    public static class Physics
    {
        /// <summary>Nearest enabled box collider of an active scene object along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (Component c in Registry.components)
            {
                if (!(c is BoxCollider box) || !Registry.IsLive(c.gameObject)) continue;
                float t = box.Intersect(ray);
                if (t >= 0 && t < best)
                {
                    best = t;
                    hit = new RaycastHit { point = ray.GetPoint(t), collider = box };
                }
            }
            return hit.collider != null;
        }
    }
}
