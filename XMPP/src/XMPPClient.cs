/*
 * Wraps an XMPP connection for a Unity client. The constructor copies a Config into the connection
 * and subscribes private handlers to its events. Those handlers turn login, close, error and
 * message events into the public connect, reconnecting, disconnect and message callbacks. A
 * session counts as connected only when the roster ends, and each close either reopens the
 * connection or reports a disconnect, depending on autoReconnect and the last recorded
 * DisConnType. Registered rooms receive their group chat here, are rejoined after a reconnect that
 * finishes within five seconds, and otherwise get their leave callback; user callbacks run
 * directly on the main thread, through the context captured by connect when raised elsewhere, or
 * on the raising thread when no context was captured.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using XMPP.protocol.x.muc;
using XMPP;
using System.Timers;
using UnityEngine;
using System.Linq;
using XMPP.protocol.iq.register;

namespace XMPP
{
    /// <summary>
    /// Call connect from the thread whose SynchronizationContext should run the callbacks. Call
    /// disConnect to mark the next close as requested by the user, so that no reconnect follows it.
    /// </summary>
    public class XMPPClient
    {
        /// <summary>
        /// 断线类型
        /// </summary>
        public enum DisConnType
        {
            /// <summary>
            /// None is the value after connect, after a finished roster or after a registration.
            /// OnClose reopens the connection for every value except UserDisConnect and
            /// StreamError.
            /// </summary>
            None,
            //用户名或密码错误
            AuthError,
            //绑定错误
            BindError,
            //网络异常
            SocketError,
            //聊天服务器配置错误
            StreamError,
            //注册错误
            RegisterError,
            //正常断开
            UserDisConnect
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Each member is a distinct bit. OnMessage maps the library's message type onto these
            /// values and uses Invalid for anything it does not match.
            /// </summary>
            Chat = 1,
            Error = 2,
            Groupchat = 4,
            Headline = 8,
            Normal = 16,
            Invalid = 32
        }

        /// <summary>
        /// The setters for host, username and resource store the lowercased value, so a name read
        /// back may differ in case from what was assigned. Assigning null throws at ToLower. A
        /// default Config holds null in every string and 0 in port.
        /// </summary>
        public struct Config
        {
            private string phost;
            public string host
            {
                get
                {
                    return phost;
                }
                set
                {
                    phost = value.ToLower();
                }
            }
            public int port;
            private string pusername;
            public string username
            {
                get
                {
                    return pusername;
                }
                set
                {
                    pusername = value.ToLower();
                }
            }
            /// <summary>
            /// Unlike the other strings, the password is kept exactly as given.
            /// </summary>
            public string password;
            private string presource;
            public string resource
            {
                get
                {
                    return presource;
                }
                set
                {
                    presource = value.ToLower();
                }
            }
        }

        /// <summary>
        /// 连接事件
        /// </summary>
        public delegate void XMPPClientConnectCallback(XMPPClient client);

        /// <summary>
        /// 断开事件
        /// </summary>
        public delegate void XMPPClientDisConnectCallback(XMPPClient client, DisConnType disConnType);

        /// <summary>
        /// 重连事件
        /// </summary>
        public delegate void XMPPClientReConnectingCallback(XMPPClient client);

        /// <summary>
        /// 消息接收回调
        /// </summary>
        public delegate void XMPPClientReceivedMessageCallback(XMPPClient client, string message, string username, MessageType type);

        /// <summary>
        /// Set by the static constructor to the id of the thread that first uses the class.
        /// IsMainThread compares against it, so the class should first be touched from the Unity
        /// main thread for dispatch to pick that thread.
        /// </summary>
        private static int mainThreadId;

        internal static bool IsMainThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == mainThreadId;
            }
        }

        /// <summary>
        /// Reason recorded for the next close. The error handlers and disConnect set it; connect,
        /// OnRosterEnd and OnRegistered reset it to None; OnClose and the disconnect callbacks read
        /// it.
        /// </summary>
        private DisConnType currentDisConnType;

        static XMPPClient () 
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        internal XmppClientConnection mConn;
        MucManager pmucManager;
        /// <summary>
        /// Created around mConn the first time it is read; later reads return the same manager.
        /// </summary>
        internal MucManager mucManager
        {
            get
            {
                if (pmucManager == null)
                {
                    pmucManager = new MucManager(mConn);
                }
                return pmucManager;
            }
            private set
            {
                pmucManager = value;
            }
        }
        

        bool pisReconnecting;
        /// <summary>
        /// True from the first close that starts a reconnect until the roster ends or a disconnect
        /// is reported. While it is true, further closes reopen the connection without starting
        /// another timer.
        /// </summary>
        public bool isReconnecting
        {
            get
            {
                return pisReconnecting;
            }
            private set
            {
                pisReconnecting = value;
            }
        }

        bool pisconnected;
        /// <summary>
        /// Set true only when a roster ends and set false on every close. The send methods do
        /// nothing while it is false.
        /// </summary>
        public bool isconnected
        {
            get
            {
                return pisconnected;
            }
            private set
            {
                pisconnected = value;
            }
        }

        /// <summary>
        /// When false, every close is reported through disConnectCallback and the connection is not
        /// reopened.
        /// </summary>
        public bool autoReconnect = true;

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

        bool pdebug;
        public bool debug
        {
            get
            {
                return pdebug;
            }
            set
            {
                pdebug = value;
            }
        }



        /// <summary>
        /// Rooms that receive group chat messages and that are rejoined or sent leave callbacks
        /// around reconnects. The register methods keep each room in this list at most once.
        /// </summary>
        List<XMPPRoom> roomMessageFilter = new List<XMPPRoom>();

        /// <summary>
        /// Captured in connect. It is null when the calling thread has no SynchronizationContext;
        /// callbacks raised on other threads then run on those threads.
        /// </summary>
        internal SynchronizationContext uiContext;
        //connect success
        public XMPPClientConnectCallback connectCallback;
        //reconnecting
        public XMPPClientReConnectingCallback reConnectingCallback;
        //receive server message
        public XMPPClientReceivedMessageCallback receivedMessageCallback;
        //disconnect
        public XMPPClientDisConnectCallback disConnectCallback;

        /// <summary>
        /// Only copies settings and opens nothing until connect is called. config has a private
        /// setter, and its values are copied into mConn here, so the connection settings are fixed
        /// for the life of the instance.
        /// </summary>
        public XMPPClient(Config config)
        {
            this.config = config;
            mConn = new XmppClientConnection();
            mConn.Resource = config.resource;
            mConn.Username = config.username;
            mConn.Server = config.host;
            mConn.Port = config.port;
            mConn.Password = config.password;

            // Each handler is attached once per instance and never detached.
            mConn.OnLogin += new ObjectHandler(OnLogin);
            mConn.OnClose += new ObjectHandler(OnClose);
            mConn.OnRosterEnd += new ObjectHandler(OnRosterEnd);
            mConn.OnBinded += new ObjectHandler(OnBinded);
            mConn.OnRegistered += new ObjectHandler(OnRegistered);
            mConn.OnRegisterInformation += new RegisterEventHandler(OnRegisterInformation);

            mConn.OnXmppConnectionStateChanged += new XmppConnectionStateHandler(OnXmppConnectionStateChanged);
            mConn.OnMessage += new XMPP.protocol.client.MessageHandler(OnMessage);
            mConn.OnError += new ErrorHandler(OnError);
            mConn.OnAuthError += new XmppElementHandler(OnAuthError);
            mConn.OnBindError += new XmppElementHandler(OnBindError);
            mConn.OnSocketError += new ErrorHandler(OnSocketError);
            mConn.OnStreamError += new XmppElementHandler(OnStreamError);
            mConn.OnRegisterError += new XmppElementHandler(OnRegisterError);
        }

        private void OnLogin(object sender) 
        {
            if (debug)
            {
                Debug.Log("OnLogin");
            }
        }

        private void OnError (object sender, Exception ex) 
        {
            if (debug)
            {
                Debug.Log("OnError:" + ex);
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the connection's close event, and is also called directly
        /// by OnSocketError. Example: after a socket error with autoReconnect on, the type is
        /// SocketError. The first close then starts the 5 s timer and reopens after 500 ms. If the
        /// roster ends before the timer fires, rooms are rejoined and no other callback is raised.
        /// </summary>
        private void OnClose(object sender) 
        {
            if (debug)
            {
                Debug.Log("OnClose");
            }
            isconnected = false;
            if (debug)
            {
                Debug.Log("autoReconnect:" + autoReconnect.ToString());
            }
            if (debug)
            {
                Debug.Log("currentDisConnType:" + currentDisConnType);
            }
            if (!autoReconnect)
            {
                OnDisConnect();
                return;
            }
            //如果不是用户主动断开连接，并且不是聊天服务器配置错误则重新连接
            if ((currentDisConnType != DisConnType.UserDisConnect) && (currentDisConnType != DisConnType.StreamError))
            {
                // Only the first close of a reconnect run starts the timer; later closes in the
                // same run just reopen.
                if (!isReconnecting)
                {
                    isReconnecting = true;
                    // One-shot timer of 5000 ms, since AutoReset is false. When it elapses on a
                    // thread-pool thread, reConnectTimeout treats the reconnect as slow unless
                    // OnRosterEnd has already cleared isReconnecting.
                    System.Timers.Timer timeoutTimer = new System.Timers.Timer() { Interval = 5000, };
                    timeoutTimer.Elapsed += new ElapsedEventHandler(reConnectTimeout);
                    timeoutTimer.AutoReset = false;
                    timeoutTimer.Enabled = true;
                    timeoutTimer.Start();
                }
                // Blocks the thread that raised the close for 500 ms before each reopen.
                Thread.Sleep(500);
                mConn.Open ();
            }
            else
            {
                // Reached for UserDisConnect and StreamError. It reports the recorded reason and
                // ends any reconnect run.
                OnDisConnect();
            }
        }

        // Specify what you want to happen when the Elapsed event is  
        // raised.
        private void reConnectTimeout(object source, ElapsedEventArgs e)
        {
            // isReconnecting is already false if the roster ended or a disconnect was reported
            // within the 5 s. In that case the timer does nothing.
            if (isReconnecting)
            {
                OnReConnecting();
            }
        }

        //重连回调
        private void OnReConnecting ()
        {
            // Every tracked room gets its leave callback and the list is emptied. A reconnect that
            // finishes after this point therefore rejoins no rooms; only rooms still listed when
            // the roster ends are rejoined. Each loop over the list walks a copy, so the timer and
            // network threads can clear or walk it at the same time.
            foreach (XMPPRoom room in roomMessageFilter.ToList())
            {
                // When already on the main thread, or when no context was captured, leave
                // callbacks run directly. Otherwise Send blocks the timer thread until the main
                // thread has run them.
                if (IsMainThread || (uiContext == null))
                {
                    room.leaveCallback(room);
                }
                else
                {
                    uiContext.Send(roomLeaveCallbackUI, room);
                }
            }
            roomMessageFilter.Clear();
            if (reConnectingCallback != null)
            {
                if (IsMainThread)
                {
                    reConnectingCallback(this);
                }
                else
                {
                    if (uiContext != null)
                    {
                        uiContext.Send(reConnectingCallbackUI, null);
                    }
                    else
                    {
                        reConnectingCallback(this);
                    }
                }
            }
        }

        /// <summary>
        /// Send targets take a single object argument. These wrappers adapt each callback to that
        /// shape and ignore the argument when the callback needs none.
        /// </summary>
        private void reConnectingCallbackUI(object obj)
        {
            reConnectingCallback(this);
        }

        private void roomLeaveCallbackUI(object obj)
        {
            XMPPRoom room = (XMPPRoom)obj;
            room.leaveCallback(room);
        }

        //断开连接回调
        private void OnDisConnect()
        {
            // Clearing the flag here stops a pending reconnect timer from raising the reconnecting
            // callback after the disconnect has been reported.
            if (isReconnecting)
            {
                isReconnecting = false;
            }
            if (disConnectCallback != null)
            {
                if (IsMainThread)
                {
                    disConnectCallback(this, currentDisConnType);
                }
                else
                {
                    //不会强制切换到ui线程，所以需要检查
                    if (uiContext != null)
                    {
                        // disConnectCallbackUI reads currentDisConnType at the moment the main
                        // thread runs it, rather than receiving the value as an argument.
                        uiContext.Send(disConnectCallbackUI, null);
                    }
                    else
                    {
                        disConnectCallback(this, currentDisConnType);
                    }
                }
            }
        }

        private void disConnectCallbackUI(object obj)
        {
            disConnectCallback(this, currentDisConnType);
        }

        /// <summary>
        /// The roster ending is the point at which this class treats the session as fully
        /// connected, both for the first connect and for every reconnect.
        /// </summary>
        private void OnRosterEnd (object sender) {
            if (isReconnecting)
            {
                isReconnecting = false;
                foreach (XMPPRoom room in roomMessageFilter.ToList())
                {
                    // Removing a newly created delegate works because delegates compare equal when
                    // their target and method match. The room's existing OnPresence subscription
                    // is therefore dropped before join runs again.
                    mConn.OnPresence -= new XMPP.protocol.client.PresenceHandler(room.OnPresence);
                    room.join(this);
                }
            }
            // Resetting to None means a later close with no recorded error is treated as
            // reconnectable.
            currentDisConnType = DisConnType.None;
            if (debug)
            {
                Debug.Log("OnRosterEnd");
            }
            // connectCallback fires once per change from disconnected to connected. Because
            // OnClose clears isconnected, this includes every successful reconnect.
            if (!isconnected)
            {
                isconnected = true;
                OnConnect();
            }

        }

        //连接成功回调
        private void OnConnect()
        {
            if (connectCallback != null)
            {
                if (IsMainThread)
                {
                    connectCallback(this);
                }
                else
                {
                    //不会强制切换到ui线程，所以需要检查
                    if (uiContext != null)
                    {
                        uiContext.Send(connectCallbackUI, null);
                    }
                    else
                    {
                        connectCallback(this);
                    }
                }
            }
        }

        private void connectCallbackUI(object obj)
        {
            connectCallback(this);
        }

        private void OnBinded(object sender)
        {
            if (debug)
            {
                Debug.Log("OnBinded");
            }
        }

        /// <summary>
        /// After registration the connection is closed and reopened with RegisterAccount off,
        /// undoing what OnAuthError set.
        /// </summary>
        private void OnRegistered(object sender)
        {
            currentDisConnType = DisConnType.None;
            mConn.Close();
            mConn.RegisterAccount = false;
            mConn.Open();
        }

        /// <summary>
        /// An authentication failure is answered by reopening with RegisterAccount set. The outcome
        /// then arrives through OnRegistered or OnRegisterError.
        /// </summary>
        private void OnAuthError(object sender, XMPP.Xml.Dom.Element ex) 
        {
            if (debug)
            {
                Debug.Log("OnAuthError:" + ex);
            }
            currentDisConnType = DisConnType.AuthError;
            mConn.Close();
            mConn.RegisterAccount = true;
            mConn.Open();
        }

        /// <summary>
        /// Only records the reason. Any close that follows still reconnects, because OnClose does
        /// not exclude BindError.
        /// </summary>
        void OnBindError(object sender, XMPP.Xml.Dom.Element ex)
        {
            if (debug)
            {
                Debug.Log("OnBindError:" + ex);
            }
            currentDisConnType = DisConnType.BindError;
        }

        /// <summary>
        /// Calls OnClose directly instead of waiting for the connection's close event, whether or
        /// not isconnected was true.
        /// </summary>
        private void OnSocketError(object sender, Exception ex) 
        {
            if (debug)
            {
                Debug.Log("OnSocketError:" + ex);
            }
            if (debug)
            {
                Debug.Log("isconnected:" + isconnected.ToString());
            }
            currentDisConnType = DisConnType.SocketError;
            //强制调用connect，不管之前是不是已经连接好了
            OnClose(sender);
        }

        /// <summary>
        /// Records StreamError so that the next close reports a disconnect instead of reconnecting.
        /// </summary>
        private void OnStreamError(object sender, XMPP.Xml.Dom.Element ex) 
        {
            if (debug)
            {
                Debug.Log("OnStreamError:" + ex);
            }
            currentDisConnType = DisConnType.StreamError;
        }

        /// <summary>
        /// Reports RegisterError straight through disConnectCallback. It neither closes the
        /// connection nor goes through OnDisConnect, so isReconnecting keeps its value.
        /// </summary>
        private void OnRegisterError(object sender, XMPP.Xml.Dom.Element ex)
        {
            if (debug)
            {
                Debug.Log("OnRegisterError:" + ex);
            }
            currentDisConnType = DisConnType.RegisterError;
            if (disConnectCallback != null)
            {
                if (IsMainThread)
                {
                    disConnectCallback(this, currentDisConnType);
                }
                else
                {
                    //不会强制切换到ui线程，所以需要检查
                    if (uiContext != null)
                    {
                        uiContext.Send(disConnectCallbackUI, null);
                    }
                    else
                    {
                        disConnectCallback(this, currentDisConnType);
                    }
                }
            }
        }

        void OnRegisterInformation(object sender, XMPP.protocol.iq.register.RegisterEventArgs registerEventArgs)
        {
            if (debug)
            {
                Debug.Log("OnRegisterInformation:" + registerEventArgs);
            }
        }

        private void OnXmppConnectionStateChanged(object sender, XmppConnectionState state) 
        {
            if (debug)
            {
                Debug.Log("OnXmppConnectionStateChanged:" + state);
            }
        }

        /// <summary>
        /// Group chat goes to a matching registered room. Error messages are only logged. Every
        /// other type goes to the client-wide receivedMessageCallback.
        /// </summary>
        private void OnMessage(object sender, XMPP.protocol.client.Message message) 
        {
            if (debug)
            {
                Debug.Log("OnMessage:" + message);
            }
            if (message.Type == XMPP.protocol.client.MessageType.groupchat)
            {
                // Group chat messages without a body are dropped before any room matching.
                if (message.Body == null)
                {
                    return;
                }
                if ((roomMessageFilter != null) && (roomMessageFilter.Count > 0))
                {
                    string roomname = message.From.User;
                    string roomDomain = message.From.Server;
                    foreach (XMPPRoom room in roomMessageFilter.ToList())
                    {
                        // The sender's user part must equal the room name and its server part the
                        // room's server, compared with case-sensitive string.Equals. Because of
                        // the break, only the first matching room gets the message, even when that
                        // room has no callback.
                        if (roomname.Equals(room.config.roomname) && roomDomain.Equals(room.xlRoom.Server))
                        {
                            if (room.receivedMessageCallback != null)
                            {
                                // For group chat the sender's resource is passed as the username;
                                // direct messages pass From.User instead.
                                String username = message.From.Resource;
                                if (IsMainThread)
                                {
                                    room.receivedMessageCallback(room, username, message.Body);
                                }
                                else
                                {
                                    if (uiContext != null)
                                    {
                                        // Packed in the order room, username, body, which
                                        // roomReceivedMessageCallbackUI unpacks by index.
                                        uiContext.Send(roomReceivedMessageCallbackUI, new List<object>() { room, username, message.Body });
                                    }
                                    else
                                    {
                                        room.receivedMessageCallback(room, username, message.Body);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
            else if (message.Type == XMPP.protocol.client.MessageType.error)
            {
                if (debug)
                {
                    Debug.Log("OnMessageError:" + message);
                }
            }
            else
            {
                // Direct messages reach receivedMessageCallback with the body, the sender's user
                // part and the mapped type. Example: a chat message from u1@s/r arrives as (this,
                // body, "u1", MessageType.Chat).
                if (receivedMessageCallback != null)
                {
                    MessageType msgType;
                    switch (message.Type)
                    {
                        case XMPP.protocol.client.MessageType.chat:
                            msgType = MessageType.Chat;
                            break;
                        case XMPP.protocol.client.MessageType.error:
                            msgType = MessageType.Error;
                            break;
                        case XMPP.protocol.client.MessageType.groupchat:
                            msgType = MessageType.Groupchat;
                            break;
                        case XMPP.protocol.client.MessageType.headline:
                            msgType = MessageType.Headline;
                            break;
                        case XMPP.protocol.client.MessageType.normal:
                            msgType = MessageType.Normal;
                            break;
                        default:
                            msgType = MessageType.Invalid;
                            break;
                    }
                    if (IsMainThread)
                    {
                        receivedMessageCallback(this, message.Body, message.From.User, msgType);
                    }
                    else
                    {
                        if (uiContext != null)
                        {
                            // Packs the client, the whole message and the type.
                            // receivedMessageCallbackUI reads Body and From.User only when the
                            // main thread runs it.
                            uiContext.Send(receivedMessageCallbackUI, new List<object>() { this, message, msgType });
                        }
                        else
                        {
                            receivedMessageCallback(this, message.Body, message.From.User, msgType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks by index in the order client, message, type, matching the list built in
        /// OnMessage.
        /// </summary>
        private void receivedMessageCallbackUI(object obj)
        {
            List<object> objList = (List<object>)obj;
            XMPPClient client = (XMPPClient)objList[0];
            XMPP.protocol.client.Message message = (XMPP.protocol.client.Message)objList[1];
            MessageType messageType = (MessageType)objList[2];
            receivedMessageCallback(client, message.Body, message.From.User, messageType);
        }

        private void roomReceivedMessageCallbackUI(object obj)
        {
            List<object> objList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)objList[0];
            String username = (String)objList[1];
            String body = (String)objList[2];
            room.receivedMessageCallback(room, username, body);
        }

        /// <summary>
        /// Call from the thread whose context should run the callbacks. Calling again replaces the
        /// captured context and opens the same connection again.
        /// </summary>
        public void connect()
        {
            uiContext = SynchronizationContext.Current;
            currentDisConnType = DisConnType.None;
            mConn.Open();
        }


        /// <summary>
        /// Setting UserDisConnect before Close makes OnClose report a disconnect instead of
        /// reopening, even when autoReconnect is on.
        /// </summary>
        public void disConnect()
        {
            currentDisConnType = DisConnType.UserDisConnect;
            mConn.Close();
        }

        /// <summary>
        /// Membership decides which rooms OnMessage routes group chat to, and which rooms the
        /// reconnect handling rejoins or sends leave callbacks to. Duplicates are ignored through
        /// Contains.
        /// </summary>
        internal void registerRoomMessageCallback(XMPPRoom room)
        {
            if (!roomMessageFilter.Contains(room))
            {
                roomMessageFilter.Add(room);
            }
        }

        /// <summary>
        /// Removing a room that is not listed does nothing.
        /// </summary>
        internal void unRegisterRoomMessageCallback(XMPPRoom room)
        {
            if (roomMessageFilter.Contains(room))
            {
                roomMessageFilter.Remove(room);
            }
        }

        public void sendBroadcastMessage(String message)
        {
            if (isconnected)
            {
                XMPP.protocol.client.Message chatMessage = new XMPP.protocol.client.Message();
                chatMessage.Body = message;
                chatMessage.Type = XMPP.protocol.client.MessageType.chat;
                chatMessage.To = "all@broadcast." + mConn.Server;
                mConn.Send(chatMessage);
            }
        }

        /// <summary>
        /// Addresses username@server/resource using this client's own resource. For example,
        /// username u1 with server s and resource r gives u1@s/r. The username is used as given and
        /// is not lowercased like Config values.
        /// </summary>
        public void sendMessage(String username, String message)
        {
            if (isconnected)
            {
                XMPP.protocol.client.Message chatMessage = new XMPP.protocol.client.Message();
                chatMessage.Body = message;
                chatMessage.Type = XMPP.protocol.client.MessageType.chat;
                chatMessage.To = username + "@" + mConn.Server + "/" + config.resource;
                mConn.Send(chatMessage);
            }
        }

        /// <summary>
        /// Same as the two-argument overload, except that the caller supplies the recipient's
        /// resource.
        /// </summary>
        public void sendMessage(String username, String message, String resource)
        {
            if (isconnected)
            {
                XMPP.protocol.client.Message chatMessage = new XMPP.protocol.client.Message();
                chatMessage.Body = message;
                chatMessage.Type = XMPP.protocol.client.MessageType.chat;
                chatMessage.To = username + "@" + mConn.Server + "/" + resource;
                mConn.Send(chatMessage);
            }
        }
    }
}
