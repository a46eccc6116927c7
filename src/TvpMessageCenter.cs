using System;
using System.Collections.Generic;
using System.Linq;

namespace zenvaRex
{
    /// <summary>
    /// Passes a named message with a text payload to every action subscribed to that name.
    /// The multi-file download walks its list through "DownloadFile".
    /// </summary>
    public sealed class TvpMessageCenter
    {
        public static readonly TvpMessageCenter instance = new TvpMessageCenter();
        private readonly Dictionary<string, Dictionary<string, Action<string>>> vpSubscriptions = new Dictionary<string, Dictionary<string, Action<string>>>();

        static TvpMessageCenter()
        {

        }
        private TvpMessageCenter()
        {

        }
        public static TvpMessageCenter Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A subscriber holds one action per message; subscribing again replaces it.
        /// </summary>
        public void Subscribe(string sSubscriber, string sMessage, Action<string> theAction)
        {
            lock (vpSubscriptions)
            {
                if (!vpSubscriptions.ContainsKey(sMessage))
                {
                    vpSubscriptions[sMessage] = new Dictionary<string, Action<string>>();
                }
                vpSubscriptions[sMessage][sSubscriber] = theAction;
            }
        }

        public void Unsubscribe(string sSubscriber, string sMessage)
        {
            lock (vpSubscriptions)
            {
                if (vpSubscriptions.ContainsKey(sMessage))
                {
                    vpSubscriptions[sMessage].Remove(sSubscriber);
                }
            }
        }

        /// <summary>
        /// Runs every action subscribed to the message; nothing happens when none is.
        /// </summary>
        public void Send(string sMessage, string sPayload)
        {
            List<Action<string>> theActions;
            lock (vpSubscriptions)
            {
                if (!vpSubscriptions.ContainsKey(sMessage))
                {
                    return;
                }
                theActions = vpSubscriptions[sMessage].Values.ToList();
            }
            foreach (var theAction in theActions)
            {
                theAction(sPayload);
            }
        }
    }
}
