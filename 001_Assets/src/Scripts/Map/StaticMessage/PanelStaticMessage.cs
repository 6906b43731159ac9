/*
 * Cycles through a list of text messages in one Text field. Each message shows for showTime
 * seconds, with a fade out and fade in of fadeTime between messages. UpdateMessages sets the list,
 * StartShowing begins an unawaited loop from the first message, and StopShowing ends the loop at
 * its next check and clears the list.
 */
using System;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class PanelStaticMessage : MonoBehaviour
{
    public Text txtMessage;

    public float fadeTime = 0.25f;
    public float showTime = 4f;

    List<string> _messages;
    bool _isShowing;
    int _currentMessageIndex = -1;

    public void UpdateMessages(List<string> messages)
    {
        _messages = messages;
    }

    public void StartShowing()
    {
        // Starting does nothing if the loop is already running or if there are no messages to
        // show.
        if (_isShowing || _messages == null || _messages.Count == 0)
            return;

        _isShowing = true;
        _currentMessageIndex = 0;
        // ShowMessage is not awaited; it runs on its own until _isShowing turns false.
        ShowMessage();
    }

    public void StopShowing()
    {
        if (!_isShowing)
            return;

        _isShowing = false;
        // The list is cleared as well, so UpdateMessages must be called again before the next
        // StartShowing.
        _messages = null;
        _currentMessageIndex = -1;
    }

    async UniTask ShowMessage()
    {
        while (true)
        {
            if (!_isShowing)
                return;

            var message = _messages[_currentMessageIndex];
            // The fade is skipped only when the next index equals the current one. With one
            // message, index 0 gives next 0, so the single text is set once without blinking.
            var skipFade = _currentMessageIndex == GetNextMessageIndex();
            await SwitchMessage(message, skipFade);
            await UniTask.Delay(TimeSpan.FromSeconds(showTime));
            // This is checked again after the delay, since StopShowing may have cleared _messages
            // while the loop was waiting.
            if (!_isShowing)
                return;
            UpdateNextMessageIndex();
        }
    }

    async UniTask SwitchMessage(string newMessage, bool skipFade = false)
    {
        if (!skipFade)
        {
            await Singleton<EffectUtil>.Instance.Fade(txtMessage.gameObject, fadeTime);
            txtMessage.text = newMessage;
            await Singleton<EffectUtil>.Instance.Fade(txtMessage.gameObject, fadeTime, true);
        }
        else
            txtMessage.text = newMessage;
    }

    int GetNextMessageIndex()
    {
        // The index wraps to 0 after the last message: with 3 messages, index 2 is followed by 0.
        return _currentMessageIndex + 1 < _messages.Count ? _currentMessageIndex + 1 : 0;
    }

    void UpdateNextMessageIndex()
    {
        _currentMessageIndex = GetNextMessageIndex();
    }
}
