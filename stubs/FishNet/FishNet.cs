// Stand-in for FishNet's networking: whether this machine hosts, and who owns a networked object.
namespace FishNet {
    public static class InstanceFinder {
        /// <summary>True on the host.</summary>
        public static bool IsServerStarted { get; set; }
    }
}

namespace FishNet.Connection {
    public class NetworkConnection {
        public NetworkConnection(bool isLocalClient) {
            IsLocalClient = isLocalClient;
        }

        public bool IsLocalClient { get; }
    }
}

namespace FishNet.Object {
    public class NetworkBehaviour : UnityEngine.MonoBehaviour {
        public FishNet.Connection.NetworkConnection Owner { get; set; }
    }
}
