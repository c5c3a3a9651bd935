// Stand-in for Unity Netcode (Unity.Netcode): no network. Every object is owned here, as on the
// host that owns the enemies, unless the host says otherwise.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; set; } = true;
    }

    public sealed class NetworkObject : MonoBehaviour { }
}
