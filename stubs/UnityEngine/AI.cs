// Stand-in for Unity's navigation (UnityEngine.AI): an agent walks straight to its destination at its
// speed on the engine clock, facing where it goes; there is no navmesh, so every path is complete.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent() { Engine.OnTick += Tick; }

        Vector3 _destination, _velocity;
        bool _hasPath;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        /// <summary>
        /// Always false, since a path here is ready at once; Unity can report true while it still
        /// computes one.
        /// </summary>
        public bool pathPending => false;
        public bool isPathStale => false;
        public bool hasPath => _hasPath;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public Vector3 velocity => _velocity;
        public Vector3 desiredVelocity => _velocity;
        public float remainingDistance => _hasPath ? Vector3.Distance(transform.position, _destination) : 0f;
        public Vector3 destination { get => _hasPath ? _destination : transform.position; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            _destination = target;
            _hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            _velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        static void Tick()
        {
            foreach (GameObject go in Engine.SceneObjects())
                foreach (NavMeshAgent a in go.GetComponents<NavMeshAgent>())
                    if (a.isActiveAndEnabled) a.Step();
        }

        void Step()
        {
            _velocity = Vector3.zero;
            if (!_hasPath || isStopped) return;
            Vector3 to = _destination - transform.position;
            float left = to.magnitude - stoppingDistance, step = speed * Time.deltaTime;
            Vector3 dir = to.normalized;
            // Faces its heading and moves at full speed at once, whereas Unity's agent turns and
            // speeds up gradually through angularSpeed and acceleration.
            if (new Vector3(dir.x, 0, dir.z).sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0, dir.z));
            if (left <= step)
            {
                transform.position += dir * Mathf.Max(left, 0f);
                _hasPath = false;
                return;
            }
            transform.position += dir * step;
            _velocity = dir * speed;
        }
    }

    /// <summary>Keeps its carving flag; agents walk straight regardless.</summary>
    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
    }
}
