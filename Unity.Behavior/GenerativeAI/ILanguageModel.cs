/*
 * Declares one chat call that sends input and delivers typed messages through a callback.
 */
using System;
using Unity.Behavior.GenerativeAI;

namespace Unity.Behavior.GenerativeAI
{
    internal interface ILanguageModel
    {
        public void Chat(string input, Action<(string type, string message)> onResponseReceived, string origin, string conversationId = null);
    }
}
