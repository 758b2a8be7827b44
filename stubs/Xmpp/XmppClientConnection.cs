// Stand-in for the XMPP client library's connection (the library itself is not served by any
// registry), written from the calls of XMPP/src only. A real client over TCP: stream and
// features, in-band registration (when RegisterAccount is set) or SASL PLAIN, resource bind,
// session, roster request, initial presence; then messages and presences in and out.
// Each Open() starts a session on a thread of its own; its events are raised on that thread, and
// only while it is the connection's current session (an Open() supersedes the one before).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using XMPP.protocol.client;
using XMPP.protocol.iq.register;
using XMPP.Xml.Dom;

namespace XMPP
{
    public delegate void ObjectHandler(object sender);

    public delegate void ErrorHandler(object sender, Exception ex);

    public delegate void XmppElementHandler(object sender, Element e);

    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);

    public delegate void RegisterEventHandler(object sender, RegisterEventArgs args);

    public enum XmppConnectionState { Disconnected, Connecting, Connected, Authenticating, Authenticated, Binding, Binded, SessionStarted, Registering }

    public class XmppClientConnection
    {
        public string Server;
        public int Port = 5222;
        public string Username;
        public string Password;
        public string Resource;
        /// <summary>When set, Open() registers the account (XEP-0077) instead of logging in.</summary>
        public bool RegisterAccount;

        public event ObjectHandler OnLogin, OnClose, OnRosterEnd, OnBinded, OnRegistered;
        public event RegisterEventHandler OnRegisterInformation;
        public event XmppConnectionStateHandler OnXmppConnectionStateChanged;
        public event MessageHandler OnMessage;
        public event PresenceHandler OnPresence;
        public event ErrorHandler OnError, OnSocketError;
        public event XmppElementHandler OnAuthError, OnBindError, OnStreamError, OnRegisterError;

        volatile Session current;

        public void Open()
        {
            Session old = current;
            current = new Session(this);
            if (old != null) old.Close();
            new Thread(current.Run) { IsBackground = true, Name = "xmpp" }.Start();
        }

        /// <summary>
        /// Ends the stream; OnClose follows once the server has closed it.
        /// </summary>
        public void Close()
        {
            Session s = current;
            if (s != null) s.Close();
        }

        public void Send(Element e)
        {
            Session s = current;
            if (s != null) s.Write(e.ToString());
        }

        class StreamClosed : Exception { }

        class Session
        {
            const string SASL = "urn:ietf:params:xml:ns:xmpp-sasl";
            readonly XmppClientConnection c;
            readonly object writeLock = new object();
            TcpClient tcp;
            NetworkStream stream;
            XmlReader reader;
            volatile bool closing;
            int seq;

            public Session(XmppClientConnection c)
            {
                this.c = c;
            }

            bool Current
            {
                get { return c.current == this; }
            }

            public void Run()
            {
                try
                {
                    State(XmppConnectionState.Connecting);
                    tcp = new TcpClient();
                    tcp.Connect(c.Server, c.Port);
                    lock (writeLock) stream = tcp.GetStream();
                    if (closing) throw new StreamClosed();
                    State(XmppConnectionState.Connected);
                    Element features = OpenStream();
                    if (c.RegisterAccount) Register(); else Login(features);
                    while (!closing) Dispatch(Next());
                }
                catch (Exception ex) when (!closing && (ex is IOException || ex is SocketException || ex is ObjectDisposedException))
                {
                    End();
                    if (Current && c.OnSocketError != null) c.OnSocketError(c, ex);
                    return;
                }
                catch (StreamClosed) { }
                catch (Exception ex) when (!closing)
                {
                    if (Current && c.OnError != null) c.OnError(c, ex);
                }
                catch (Exception) { }
                End();
                State(XmppConnectionState.Disconnected);
                if (Current && c.OnClose != null) c.OnClose(c);
            }

            public void Close()
            {
                if (closing) return;
                closing = true;
                try
                {
                    Write("</stream:stream>");
                    tcp.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception) { }
            }

            void End()
            {
                closing = true;
                if (tcp != null) tcp.Close();
            }

            public void Write(string xml)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                lock (writeLock)
                {
                    if (stream == null) return;
                    try
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        // The reading thread sees the broken connection and reports it.
                        try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                    }
                }
            }

            void State(XmppConnectionState state)
            {
                if (Current && c.OnXmppConnectionStateChanged != null) c.OnXmppConnectionStateChanged(c, state);
            }

            /// <summary>
            /// Sends a stream header and returns the server's stream features.
            /// </summary>
            Element OpenStream()
            {
                Write("<?xml version='1.0'?><stream:stream to='" + c.Server + "' version='1.0' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'>");
                reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false });
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "stream")
                    {
                        return Await(e => e.TagName == "features");
                    }
                }
                throw new StreamClosed();
            }

            /// <summary>
            /// The next top-level element of the stream; StreamClosed when the server ends it.
            /// </summary>
            Element Next()
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == 0) break;
                    if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1) return ReadElement();
                }
                throw new StreamClosed();
            }

            Element ReadElement()
            {
                Element e = reader.Depth > 1 ? new Element(reader.LocalName)
                    : reader.LocalName == "message" ? new Message()
                    : reader.LocalName == "presence" ? (Element)new Presence()
                    : new Element(reader.LocalName);
                e.Namespace = reader.NamespaceURI;
                bool empty = reader.IsEmptyElement;
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Prefix != "xmlns" && reader.Name != "xmlns") e.SetAttribute(reader.Name, reader.Value);
                }
                if (empty) return e;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            e.AddChild(ReadElement());
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            e.Value += reader.Value;
                            break;
                        case XmlNodeType.EndElement:
                            return e;
                    }
                }
                throw new StreamClosed();
            }

            /// <summary>
            /// Reads until an element matches, handing on the messages and presences that come first.
            /// </summary>
            Element Await(Func<Element, bool> match)
            {
                while (true)
                {
                    Element e = Next();
                    if (match(e)) return e;
                    Dispatch(e);
                }
            }

            Element Iq(string type, Element query)
            {
                string id = "c" + (++seq);
                Element iq = new Element("iq");
                iq.SetAttribute("type", type);
                iq.SetAttribute("id", id);
                iq.AddChild(query);
                Write(iq.ToString());
                return Await(e => e.TagName == "iq" && e.GetAttribute("id") == id);
            }

            void Dispatch(Element e)
            {
                if (!Current) return;
                if (e is Message)
                {
                    if (c.OnMessage != null) c.OnMessage(c, (Message)e);
                }
                else if (e is Presence)
                {
                    if (c.OnPresence != null) c.OnPresence(c, (Presence)e);
                }
                else if (e.TagName == "error" && e.Namespace == "http://etherx.jabber.org/streams")
                {
                    if (c.OnStreamError != null) c.OnStreamError(c, e);
                }
                else if (e.TagName == "iq" && (e.GetAttribute("type") == "get" || e.GetAttribute("type") == "set"))
                {
                    // Requests this client does not serve.
                    Element reply = new Element("iq");
                    reply.SetAttribute("type", "error");
                    reply.SetAttribute("id", e.GetAttribute("id"));
                    reply.SetAttribute("to", e.GetAttribute("from"));
                    reply.AddChild(new Element("error")).SetAttribute("type", "cancel");
                    reply.ChildNodes[0].AddChild(new Element("service-unavailable", "urn:ietf:params:xml:ns:xmpp-stanzas"));
                    Write(reply.ToString());
                }
            }

            void Register()
            {
                State(XmppConnectionState.Registering);
                Element form = Iq("get", new Element("query", "jabber:iq:register"));
                if (form.GetAttribute("type") != "result")
                {
                    if (Current && c.OnRegisterError != null) c.OnRegisterError(c, form);
                    return;
                }
                if (Current && c.OnRegisterInformation != null) c.OnRegisterInformation(c, new RegisterEventArgs(form.SelectSingleElement("query")));
                Element query = new Element("query", "jabber:iq:register");
                query.SetTag("username", c.Username);
                query.SetTag("password", c.Password);
                Element result = Iq("set", query);
                if (result.GetAttribute("type") == "result")
                {
                    if (Current && c.OnRegistered != null) c.OnRegistered(c);
                }
                else if (Current && c.OnRegisterError != null) c.OnRegisterError(c, result);
            }

            void Login(Element features)
            {
                State(XmppConnectionState.Authenticating);
                // This stub always offers PLAIN and never reads the mechanisms in the stream
                // features. The real library picks a SASL mechanism from those the server offers.
                Element auth = new Element("auth", SASL);
                auth.SetAttribute("mechanism", "PLAIN");
                auth.Value = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + c.Username + "\0" + c.Password));
                Write(auth.ToString());
                Element answer = Await(e => e.Namespace == SASL && (e.TagName == "success" || e.TagName == "failure"));
                if (answer.TagName == "failure")
                {
                    if (Current && c.OnAuthError != null) c.OnAuthError(c, answer);
                    return;
                }
                State(XmppConnectionState.Authenticated);
                features = OpenStream();

                State(XmppConnectionState.Binding);
                Element bind = new Element("bind", "urn:ietf:params:xml:ns:xmpp-bind");
                bind.SetTag("resource", c.Resource);
                Element bound = Iq("set", bind);
                if (bound.GetAttribute("type") != "result")
                {
                    if (Current && c.OnBindError != null) c.OnBindError(c, bound);
                    return;
                }
                State(XmppConnectionState.Binded);
                if (Current && c.OnBinded != null) c.OnBinded(c);

                if (features.SelectSingleElement("session") != null)
                {
                    Iq("set", new Element("session", "urn:ietf:params:xml:ns:xmpp-session"));
                }
                State(XmppConnectionState.SessionStarted);
                if (Current && c.OnLogin != null) c.OnLogin(c);

                // The roster result is awaited but never read. The real library reports each
                // roster item before OnRosterEnd.
                Iq("get", new Element("query", "jabber:iq:roster"));
                Write(new Presence().ToString());
                if (Current && c.OnRosterEnd != null) c.OnRosterEnd(c);
            }
        }
    }
}
