/*
 * Models a push notification whose id and receivers are read-only fields and whose other fields
 * only subclasses can set, with title, message and data held as string dictionaries. Create picks
 * the single-receiver or multi-receiver form from the receiver list. The constructors store the
 * given dictionaries and list by reference, without copying them.
 */
#region Namespaces

using System;
using System.Collections.Generic;

#endregion

namespace SyleRex.TG
{
    public abstract class TGPushNotification
    {
        #region Contructors

        protected TGPushNotification(string id, DateTime time, Dictionary<string, string> title,
            Dictionary<string, string> message, Dictionary<string, string> data, string url)
        {
            Id = id;
            Time = time;
            Title = title;
            Message = message;
            Data = data;
            Url = url;
        }

        #endregion

        #region Create from

        /// <summary>
        /// More than one receiver yields TGGlobalPushNotification with the whole list, and exactly
        /// one yields TGSinglePushNotification with receivers[0]. The list must hold at least one
        /// entry, since an empty one makes the indexer throw ArgumentOutOfRangeException, and a
        /// null list throws on Count.
        /// </summary>
        public static TGPushNotification Create(string id, DateTime time, Dictionary<string, string> title, Dictionary<string, string> message,
            Dictionary<string, string> data, string url, List<string> receivers)
        {
            if (receivers.Count > 1)
                return new TGGlobalPushNotification(id, time, title, message, data, url, receivers);
            return new TGSinglePushNotification(id, time, title, message, data, url, receivers[0]);
        }

        #endregion

        #region Public properties

        public readonly string Id;

        public Dictionary<string, string> Title { get; protected set; }

        public Dictionary<string, string> Message { get; protected set; }

        public Dictionary<string, string> Data { get; protected set; }

        public string Url { get; protected set; }

        public DateTime Time { get; protected set; }

        #endregion
    }

    public class TGSinglePushNotification : TGPushNotification
    {
        #region Constructors

        public TGSinglePushNotification(string id, DateTime time, Dictionary<string, string> title, Dictionary<string, string> message, Dictionary<string, string> data, string url, string receiver) : base(id, time, title, message, data, url)
        {
            Receiver = receiver;
        }

        #endregion

        #region Public properties

        public readonly string Receiver;

        #endregion
    }

    /// <summary>
    /// Keeps the caller's list itself, so later changes to that list show through Receivers.
    /// </summary>
    public class TGGlobalPushNotification : TGPushNotification
    {
        #region Constructors

        public TGGlobalPushNotification(string id, DateTime time, Dictionary<string, string> title, Dictionary<string, string> message, Dictionary<string, string> data, string url, List<string> receivers) : base(id, time, title, message, data, url)
        {
            Receivers = receivers;
        }

        #endregion

        #region Public properties

        public readonly List<string> Receivers;

        #endregion
    }
}
