// Stand-in for Photon PUN (Photon.Pun): the connection state that the host sets, a local PhotonView
// whose RPC runs the [PunRPC] method on its own object, and the rigidbody and transform views.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public static class PhotonNetwork
    {
        public static bool IsConnected { get; private set; }
        public static bool InRoom { get; private set; }

        /// <summary>Host: stands in for the lobby's server (connected, and in a room or not).</summary>
        public static void SetState(bool connected, bool inRoom)
        {
            IsConnected = connected;
            InRoom = connected && inRoom;
        }

        /// <summary>Ends the session and tells the scene's scripts.</summary>
        public static void Disconnect()
        {
            SetState(false, false);
            Debug.Log("PhotonNetwork: disconnected");
            Engine.Broadcast("OnDisconnectedFromPhoton");
        }
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>Host: false for a remote player's object.</summary>
        public bool IsMine { get; set; } = true;

        public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var script in gameObject.GetComponents<MonoBehaviour>())
            {
                var method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<PunRPC>() != null);
                method?.Invoke(script, parameters);
            }
        }
    }

    /// <summary>A remote player's body follows the velocity last received from its owner.</summary>
    public class PhotonRigidbodyView : MonoBehaviour
    {
        public Rigidbody m_Body;
        public Vector3 networkVelocity;

        void Awake() => m_Body = GetComponent<Rigidbody>();

        void FixedUpdate()
        {
            if (!GetComponent<PhotonView>().IsMine) m_Body.velocity = networkVelocity;
        }
    }

    public class PhotonTransformView : MonoBehaviour { }
}
