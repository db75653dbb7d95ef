/*
 * Keeps the state shared during a session and a single manager that survives scene loads and owns
 * the ServerConnection. The first enabled manager becomes Instance and creates the connection and
 * an empty Persistence. The connection is dropped on pause, restored on resume, and disposed on
 * quit.
 */
using System;
using com.zenmerix.@async;
using System.Collections.Generic;
using UnityEngine;
using TorsaNix.Utils;
using com.zenmerix;
using TorsaNix.Network;

namespace TorsaNix.Network.ScalableServer
{
    /// <summary>
    /// Fields start null; CurrentGameDetails is the game whose id the gameplay component compares
    /// with each incoming game_id.
    /// </summary>
    [Serializable]
    public class Persistence
    {
        public Player ConnectedPlayer;
        public Session Session;
        public IGameDetails CurrentGameDetails;
        public GameType GameType;
        public List<IPlayerSeat> PlayerSeats;
        public List<int> InvitationAcceptedByPlayers;
        public GameStateBase GameState;

        public Persistence() { }
    }

    public class PlayRealManager : MonoBehaviour
    {
        public static PlayRealManager Instance;
        public ServerConnection ServerConnection;
        [HideInInspector]
        public Persistence Persistence;
        public NetworkParameters NetworkParameters;
        public Boolean LogServerConnectionEnabled = true;
        public Boolean LogLogicEnabled = true;

        /// <summary>
        /// Any later manager destroys its own GameObject, so the first instance and its connection
        /// are kept when a scene brings another.
        /// </summary>
        void OnEnable()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);

                ServerConnection = new ServerConnection(NetworkParameters);
                Persistence = new Persistence();
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        void OnApplicationQuit()
        {
            if (ServerConnection != null)
            {
                ServerConnection.Disconnect();
                ServerConnection.Dispose();
                ServerConnection = null;
            }
        }

        void OnDestroy()
        {
            GalterixLogger.Debug(nameof(PlayRealManager), "Destroying the PlayRealManager", null);
        }

        /// <summary>
        /// Relies on ConnectionState ordering: pausing disconnects only at Connecting or later, and
        /// resuming reconnects only below Connecting.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (ServerConnection.ConnectionState != ConnectionState.NotInitialized)
            {
                if (pauseStatus && ServerConnection.ConnectionState >= ConnectionState.Connecting)
                {
                    ServerConnection.Disconnect();
                }
                else if (!pauseStatus && ServerConnection.ConnectionState < ConnectionState.Connecting)
                {
                    ServerConnection.Reconnect();
                }
            }
        }
    }
}
