// Stand-in for Unity's navigation agent: it keeps its stop flag; an enabled agent on an active object stands on the NavMesh.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public bool isOnNavMesh => isActiveAndEnabled;
        public bool isStopped { get; set; }
    }
}
