/*
 * Downloads an image with BestHTTP and turns the callback into an awaitable sprite that covers the
 * whole texture with a centred pivot.
 */
using System;
using System.IO;
using BestHTTP;
using UnityEngine;
using UniRx.Async;
using Debug = UnityEngine.Debug;


public static class ImageUtil
{
    /// <summary>
    ///     依Url抓取圖片資源
    /// </summary>
    public static UniTask<Sprite> GetSpriteFromUrl(string url)
    {
        var onCompletionSource = new UniTaskCompletionSource<Sprite>();
        var request = new HTTPRequest(new Uri(url), (req, response) =>
        {
            // A missing response, a failed status or undecodable data all fault the task with "No
            // image".
            if (response == null || !response.IsSuccess || response.DataAsTexture2D == null)
            {
                onCompletionSource.TrySetException(new Exception("No image"));
            }
            else
            {
                var texture = response.DataAsTexture2D;
                onCompletionSource.TrySetResult(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f)));
            }
        });
        // The request starts at once, and the task completes only when its callback runs.
        request.Send();

        return onCompletionSource.Task;
    }
}
