/*
 * Keeps one socket.io client per namespace, created lazily by GetChannel from Connect,
 * SubscribeAction or EmitAction. Each channel's Sending task is a chain that starts with the
 * connect attempt, and each emit awaits the one before it. Socket callbacks run off the frame
 * loop, so Post and the ack handler re-post the work through FrameLoop. There the subscribed
 * actions are matched by event name and namespace, and a null namespace matches every channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SimpleJSON;
using SocketIOClient;
using UnityEngine;

namespace DaltetoRealtime
{
    /// <summary>
    /// The socket.io hub: one SocketIOClient per namespace on ServerDef.RealtimeHostSocketIo, opened on first use (subscribe,
    /// emit or Connect). A namespace's emits are sent in order once it is connected; pushed events, acks and
    /// connect / disconnect / reconnecting are handed to the actions on the main thread.
    /// </summary>
    public class RealtimeCenter
    {
        /// <summary>
        /// Lifecycle events are posted under these names, so subscribers match them by EventName
        /// like any server event.
        /// </summary>
        private const string EventConnect = "connect";
        private const string EventDisconnect = "disconnect";
        private const string EventReconnecting = "reconnecting";

        /// <summary>
        /// Per-namespace state: Sending is the tail of the emit chain, and WasConnected turns true
        /// on the first successful connect.
        /// </summary>
        private class Channel
        {
            public SocketIO Socket;
            public Task Sending;
            public bool WasConnected;
        }

        public static RealtimeCenter Instance { get; } = new RealtimeCenter();

        private readonly Dictionary<string, Channel> _channels = new Dictionary<string, Channel>();
        private readonly List<RealtimeAction> _subscribedActions = new List<RealtimeAction>();

        public void Connect()
        {
            // Opens a socket for each distinct non-null namespace that has subscribers; GetChannel
            // reuses open channels, so repeated calls add none.
            foreach (var nsp in _subscribedActions.Select(a => a.Namespace).Where(n => n != null).Distinct().ToList())
            {
                GetChannel(nsp);
            }
        }

        public void Disconnect(string nsp = null)
        {
            // ToList snapshots the keys because entries are removed inside the loop; a null nsp
            // closes every channel.
            foreach (var key in _channels.Keys.Where(k => nsp == null || k == nsp).ToList())
            {
                var socket = _channels[key].Socket;
                // The entry is dropped before the disconnect finishes, so a later use opens a new
                // socket; ContinueWith disposes the old one whether the disconnect succeeded or
                // failed.
                _channels.Remove(key);
                socket.DisconnectAsync().ContinueWith(t => socket.Dispose());
            }
        }

        public bool IsOpen(string nsp)
        {
            // False for a null or never-opened namespace, and also while an existing channel has
            // not yet connected.
            return nsp != null && _channels.TryGetValue(nsp, out var channel) && channel.Socket.Connected;
        }

        public void EmitAction(RealtimeAction action)
        {
            // Namespace must be non-null here, because Dictionary lookups throw on a null key.
            var channel = GetChannel(action.Namespace);
            // The new emit awaits the old tail and becomes the new tail, so emits leave in call
            // order.
            channel.Sending = Emit(channel.Socket, action, channel.Sending);
        }

        public void SubscribeAction(RealtimeAction action)
        {
            _subscribedActions.Add(action);
            // An action with a null namespace listens on every channel but opens none.
            if (action.Namespace != null) GetChannel(action.Namespace);
        }

        public void UnsubscribeAction(RealtimeAction action)
        {
            // The channel stays open after its last subscriber leaves.
            _subscribedActions.Remove(action);
        }

        private Channel GetChannel(string nsp)
        {
            if (_channels.TryGetValue(nsp, out var channel)) return channel;

            var url = new Uri(ServerDef.RealtimeHostSocketIo);
            var socket = new SocketIO(new Uri(url, nsp), new SocketIOOptions { Path = url.AbsolutePath.TrimEnd('/') });
            channel = new Channel { Socket = socket };
            var connected = channel;
            socket.OnConnected += (sender, e) =>
            {
                connected.WasConnected = true;
                Post(nsp, EventConnect, null);
            };
            socket.OnDisconnected += (sender, reason) => Post(nsp, EventDisconnect, null);
            // the client counts its first connection as an attempt too: only a lost connection is "reconnecting"
            socket.OnReconnectAttempt += (sender, attempt) =>
            {
                if (connected.WasConnected) Post(nsp, EventReconnecting, null);
            };
            // RawText of an event: ["name", data...]
            socket.OnAny((eventName, context) =>
            {
                // Index 1 is the first data argument; any further arguments are dropped.
                Post(nsp, eventName, JSON.Parse(context.RawText)[1]);
                return Task.CompletedTask;
            });
            // The first emit waits for this connect attempt to end; Open catches failures, so the
            // chain goes on either way.
            channel.Sending = Open(socket, nsp);
            _channels[nsp] = channel;
            return channel;
        }

        private void Post(string nsp, string eventName, JSONNode data)
        {
            FrameLoop.Post(() =>
            {
                foreach (var action in _subscribedActions
                    .Where(a => a.EventName == eventName && (a.Namespace == null || a.Namespace == nsp)).ToList())
                {
                    action.OnGetData?.Invoke(new ActionResponse(data ?? JSON.Parse("")));
                }
            });
        }

        private static async Task Open(SocketIO socket, string nsp)
        {
            try
            {
                await socket.ConnectAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // A failed connect is only logged, and no retry is started here.
                FrameLoop.Post(() => Debug.LogWarning($"Realtime: cannot connect to {nsp}: {e.Message}"));
            }
        }

        private static async Task Emit(SocketIO socket, RealtimeAction action, Task previous)
        {
            // Waits for the connect attempt and every earlier emit on this namespace.
            await previous.ConfigureAwait(false);
            var args = action.ActionEmitData?.Args ?? new object[0];
            // Read once, so changing OnGetResponse later does not affect this emit.
            var onResponse = action.OnGetResponse;
            try
            {
                if (onResponse == null)
                {
                    await socket.EmitAsync(action.EventName, args).ConfigureAwait(false);
                    return;
                }
                // RawText of an ack: [data...]
                await socket.EmitAsync(action.EventName, args, message =>
                {
                    // Index 0 is the first ack argument.
                    var data = JSON.Parse(message.RawText)[0];
                    FrameLoop.Post(() => onResponse(new ActionResponse(data)));
                    return Task.CompletedTask;
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // A failed send is logged and the task completes, so later emits in the chain
                // still run.
                FrameLoop.Post(() => Debug.LogWarning($"Realtime: {action.Namespace} {action.EventName} not sent: {e.Message}"));
            }
        }
    }
}
