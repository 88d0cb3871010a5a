// Stand-in of the Unity engine for headless runs: navigation. The whole world counts as walkable, paths are straight lines,
// and an agent moves its transform straight toward its destination at its speed each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];

        public NavMeshPath() { }

        /// <summary>A copy of the path's corner points, start first.</summary>
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        static readonly HashSet<int> added = new HashSet<int>();
        static int nextId = 1;

        public static int pathfindingIterationsPerFrame { get; set; } = 100;

        /// <summary>Every point lies on the mesh, so the nearest mesh point is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        /// <summary>The engine's default agent settings (humanoid).</summary>
        public static NavMeshBuildSettings GetSettingsByIndex(int index)
        {
            return new NavMeshBuildSettings
            {
                agentTypeID = 0,
                agentRadius = 0.5f,
                agentHeight = 2f,
                agentSlope = 45f,
                agentClimb = 0.75f,
                voxelSize = 0.1666667f,
            };
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            int id = nextId++;
            added.Add(id);
            return new NavMeshDataInstance(id);
        }

        internal static bool IsAdded(int id) => added.Contains(id);
        internal static void Remove(int id) => added.Remove(id);
    }

    public struct NavMeshDataInstance
    {
        readonly int id;

        internal NavMeshDataInstance(int id) { this.id = id; }

        public bool valid => id != 0 && NavMesh.IsAdded(id);

        public void Remove() => NavMesh.Remove(id);
    }

    public class NavMeshData : Object
    {
        public NavMeshData() { }

        public Bounds sourceBounds { get; internal set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
    }

    public enum NavMeshCollectGeometry
    {
        RenderMeshes = 0,
        PhysicsColliders = 1,
    }

    public struct NavMeshBuildSource
    {
        public Object sourceObject { get; set; }
        public int area { get; set; }
    }

    public struct NavMeshBuildMarkup { }

    public static class NavMeshBuilder
    {
        /// <summary>The meshes under root (of objects on a layer in the mask), each with the default area.</summary>
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea,
            List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
            if (root == null || geometry != NavMeshCollectGeometry.RenderMeshes) return;
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>())
                if (filter.mesh != null && (includedLayerMask & (1 << filter.gameObject.layer)) != 0)
                    results.Add(new NavMeshBuildSource { sourceObject = filter.mesh, area = defaultArea });
        }

        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.sourceBounds = localBounds;
            return true;
        }
    }

    /// <summary>Moves its transform straight toward the destination at speed (scaled time), facing the way it goes,
    /// and stops stoppingDistance short of it.</summary>
    public class NavMeshAgent : Behaviour
    {
        // Runtime state, not copied by Instantiate.
        [NonSerialized] bool m_HasPath;
        [NonSerialized] Vector3 m_Destination;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        [field: NonSerialized] public Vector3 velocity { get; private set; }
        [field: NonSerialized] public Vector3 desiredVelocity { get; private set; }

        public bool hasPath => m_HasPath;
        public bool pathPending => false;
        public bool isOnNavMesh => isActiveAndEnabled;

        public Vector3 destination
        {
            get => m_HasPath ? m_Destination : transform.position;
            set => SetDestination(value);
        }

        public float remainingDistance => m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;

        /// <summary>The current path: from the agent straight to its destination.</summary>
        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (m_HasPath) p.m_Corners = new[] { transform.position, m_Destination };
                return p;
            }
        }

        /// <summary>Only an active agent (on the mesh) can take a destination, as in the engine.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.m_Corners = new[] { transform.position, targetPosition };
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ClearPath();
            return true;
        }

        void ClearPath()
        {
            m_HasPath = false;
            velocity = Vector3.zero;
            desiredVelocity = Vector3.zero;
        }

        void OnDisable() => ClearPath();

        void Update()
        {
            velocity = Vector3.zero;
            desiredVelocity = Vector3.zero;
            if (!m_HasPath || isStopped) return;
            Transform t = transform;
            Vector3 to = m_Destination - t.position;
            float dist = to.magnitude;
            if (dist <= stoppingDistance)
            {
                if (dist < 1e-4f) { t.position = m_Destination; m_HasPath = false; } // arrived: the path is used up
                return;
            }
            // Stops a hair inside the stopping distance so that remainingDistance <= stoppingDistance holds despite rounding.
            float stopAt = Math.Max(0f, stoppingDistance - Math.Max(1e-3f, stoppingDistance * 1e-4f));
            Vector3 dir = to / dist;
            float step = Math.Min(speed * Time.deltaTime, dist - stopAt);
            if (step >= dist) { t.position = m_Destination; m_HasPath = false; }
            else t.position = t.position + dir * step;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 1e-8f) t.rotation = Quaternion.LookRotation(flat, Vector3.up);
            if (dist - step > stoppingDistance)
            {
                desiredVelocity = dir * speed;
                velocity = desiredVelocity;
            }
        }
    }
}
