using System;
using System.Threading;
using XMPP.protocol.client;
using XMPP.protocol.x.muc;

namespace XMPP
{
    /// <summary>
    /// A chat room (multi-user chat) on the chat server, joined through an XMPPClient. The nickname
    /// in the room is the client's username.
    /// </summary>
    public class XMPPRoom
    {
        /// <summary>
        /// Like XMPPClient.Config, every string setter lowercases its value.
        /// </summary>
        public struct Config
        {
            private string proomname;
            public string roomname
            {
                get
                {
                    return proomname;
                }
                set
                {
                    proomname = value.ToLower();
                }
            }
            //房间服务器，例如 conference.localhost
            private string proomserver;
            public string roomserver
            {
                get
                {
                    return proomserver;
                }
                set
                {
                    proomserver = value.ToLower();
                }
            }
        }

        /// <summary>
        /// 加入房间成功
        /// </summary>
        public delegate void XMPPRoomJoinCallback(XMPPRoom room, Affiliation affiliation, Role role);

        /// <summary>
        /// 加入房间失败
        /// </summary>
        public delegate void XMPPRoomJoinFailCallback(XMPPRoom room, ErrorType type, ErrorCode code);

        /// <summary>
        /// 离开房间
        /// </summary>
        public delegate void XMPPRoomLeaveCallback(XMPPRoom room);

        /// <summary>
        /// 房间消息接收回调
        /// </summary>
        public delegate void XMPPRoomReceivedMessageCallback(XMPPRoom room, string nickname, string message);

        Config pconfig;
        public Config config
        {
            get
            {
                return pconfig;
            }
            private set
            {
                pconfig = value;
            }
        }

        /// <summary>
        /// The room's address, roomname@roomserver.
        /// </summary>
        public Jid xlRoom;

        XMPPClient client;
        string nickname;

        public XMPPRoomJoinCallback joinCallback;
        public XMPPRoomJoinFailCallback joinFailCallback;
        public XMPPRoomLeaveCallback leaveCallback;
        public XMPPRoomReceivedMessageCallback receivedMessageCallback;

        public XMPPRoom(Config config)
        {
            this.config = config;
            xlRoom = new Jid(config.roomname + "@" + config.roomserver);
        }

        /// <summary>
        /// Registers the room with the client, so that its messages reach receivedMessageCallback, and
        /// enters it. The room is made if it does not exist yet.
        /// </summary>
        public void join(XMPPClient client)
        {
            this.client = client;
            nickname = client.config.username;
            client.mConn.OnPresence += new PresenceHandler(OnPresence);
            client.registerRoomMessageCallback(this);
            client.mucManager.JoinRoom(xlRoom, nickname);
        }

        /// <summary>
        /// Leaves the room; leaveCallback follows when the server confirms it.
        /// </summary>
        public void leave()
        {
            if (client == null)
            {
                return;
            }
            client.unRegisterRoomMessageCallback(this);
            client.mucManager.LeaveRoom(xlRoom, nickname);
        }

        /// <summary>
        /// Only presences from this room count: an error is a failed join, and the room's presence
        /// about this user (status 110) is the join or, when unavailable, the leave.
        /// </summary>
        internal void OnPresence(object sender, Presence pres)
        {
            if ((pres.From == null) || !xlRoom.Bare.Equals(pres.From.Bare))
            {
                return;
            }
            if (pres.Type == PresenceType.error)
            {
                Error error = pres.Error;
                if (joinFailCallback != null)
                {
                    callback(delegate { joinFailCallback(this, error.Type, error.Code); });
                }
                return;
            }
            User user = pres.MucUser;
            if ((user == null) || !user.StatusCodes.Contains(110))
            {
                return;
            }
            if (pres.Type == PresenceType.unavailable)
            {
                client.mConn.OnPresence -= new PresenceHandler(OnPresence);
                if (leaveCallback != null)
                {
                    callback(delegate { leaveCallback(this); });
                }
            }
            else if (joinCallback != null)
            {
                callback(delegate { joinCallback(this, user.Affiliation, user.Role); });
            }
        }

        //和XMPPClient一样：不在主线程时，有uiContext则切换到ui线程
        private void callback(SendOrPostCallback cb)
        {
            if (XMPPClient.IsMainThread || (client.uiContext == null))
            {
                cb(null);
            }
            else
            {
                client.uiContext.Send(cb, null);
            }
        }
    }
}
