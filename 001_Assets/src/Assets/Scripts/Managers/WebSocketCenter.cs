using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Tells the other players on the map (through the web socket at ServerDef.WebSocektHost) that a land was attacked
/// or must be refreshed. When the host does not answer, the notice is dropped as on a lost connection.
/// </summary>
public class WebSocketCenter
{
    private const int ConnectTimeoutMilliseconds = 5000;

    public static WebSocketCenter Instance { get; } = new WebSocketCenter();

    private ClientWebSocket _socket;
    private Task _sending = Task.CompletedTask;

    public void EmitMapRefresh(int x, int y)
    {
        Emit($"{{\"event\":\"map_refresh\",\"x\":{x},\"y\":{y}}}");
    }

    public void EmitAttack(int orgOwnerGcId, int x, int y)
    {
        Emit($"{{\"event\":\"attack\",\"org_owner_gc_id\":{orgOwnerGcId},\"x\":{x},\"y\":{y}}}");
    }

    private void Emit(string message)
    {
        _sending = Send(_sending, ServerDef.WebSocektHost, message);
    }

    private async Task Send(Task previous, string host, string message)
    {
        await previous;
        try
        {
            if (_socket == null || _socket.State != WebSocketState.Open)
            {
                _socket?.Dispose();
                _socket = new ClientWebSocket();
                using (var timeout = new CancellationTokenSource(ConnectTimeoutMilliseconds))
                {
                    await _socket.ConnectAsync(new Uri(host), timeout.Token);
                }
            }

            var bytes = Encoding.UTF8.GetBytes(message);
            await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"WebSocketCenter: connection lost ({e.Message})");
        }
    }
}
