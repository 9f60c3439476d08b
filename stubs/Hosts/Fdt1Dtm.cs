// Stand-in for an FDT 1.2 DTM that the frame hands in: it takes the answers of its channel on its
// IFdtCommunicationEvents callback and keeps them, in order, for whoever waits for them.
using System;
using System.Collections.Concurrent;
using Jigfdt.Fdt100;

namespace Hosts
{
    /// <summary>
    /// An FDT 1.2 DTM recording the callbacks of its channel.
    /// </summary>
    public class Fdt1Dtm : IDtm, IFdtCommunicationEvents
    {
        private readonly BlockingCollection<string[]> mCallbacks = new BlockingCollection<string[]>();

        /// <summary>
        /// Waits for the next callback and returns its name, invoke id (or communication reference) and document.
        /// </summary>
        public string[] NextCallback()
        {
            string[] callback;
            if (!mCallbacks.TryTake(out callback, TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("No callback from the channel.");
            }
            return callback;
        }

        /// <summary>Records an abort.</summary>
        public void OnAbort(string communicationReference)
        {
            mCallbacks.Add(new[] { "OnAbort", communicationReference, null });
        }

        /// <summary>Records a connect response.</summary>
        public void OnConnectResponse(string invokeId, string response)
        {
            mCallbacks.Add(new[] { "OnConnectResponse", invokeId, response });
        }

        /// <summary>Records a disconnect response.</summary>
        public void OnDisconnectResponse(string invokeId, string response)
        {
            mCallbacks.Add(new[] { "OnDisconnectResponse", invokeId, response });
        }

        /// <summary>Records a transaction response.</summary>
        public void OnTransactionResponse(string invokeId, string response)
        {
            mCallbacks.Add(new[] { "OnTransactionResponse", invokeId, response });
        }
    }
}
