// Stand-in for Unity's navigation (UnityEngine.AI): there is no navmesh, so the agent walks its
// transform in a straight line, on level ground, when the host steps it.
namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance,
        LowQualityObstacleAvoidance,
        MedQualityObstacleAvoidance,
        GoodQualityObstacleAvoidance,
        HighQualityObstacleAvoidance
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public float radius;
        public float height;
        public float speed;
        public float acceleration;
        public float angularSpeed;
        public float stoppingDistance;
        public bool autoBraking;
        public ObstacleAvoidanceType obstacleAvoidanceType;

        private bool hasPath;
        private Vector3 destination;

        public bool isOnNavMesh => true;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return hasPath = true;
        }

        public void ResetPath() => hasPath = false;

        /// <summary>The host's step of one frame: at most speed × deltaTime towards the destination, facing where it walks.</summary>
        public void Step(float deltaTime)
        {
            Vector3 toDestination = destination - transform.position;
            toDestination.y = 0f;
            if (!hasPath || speed <= 0f || toDestination.sqrMagnitude < 1e-6f)
            {
                return;
            }

            float stepLength = speed * deltaTime;
            transform.rotation = Quaternion.LookRotation(toDestination);
            transform.position += stepLength >= toDestination.magnitude ? toDestination : toDestination.normalized * stepLength;
        }
    }
}
