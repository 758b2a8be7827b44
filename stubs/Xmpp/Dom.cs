// Stand-in for the XMPP client library's XML tree and address types (the library itself is not
// served by any registry). Written from the calls of XMPP/src: an element with its attributes,
// children and text, written out as XML; and a Jid (user@server/resource).
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace XMPP.Xml.Dom
{
    public class Element
    {
        public string TagName;
        public string Namespace;
        public string Value;
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public readonly List<Element> ChildNodes = new List<Element>();

        public Element(string tagName, string ns = null)
        {
            TagName = tagName;
            Namespace = ns;
        }

        public string GetAttribute(string name)
        {
            string value;
            return Attributes.TryGetValue(name, out value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            if (value == null) Attributes.Remove(name); else Attributes[name] = value;
        }

        public Element SelectSingleElement(string tagName)
        {
            return ChildNodes.Find(e => e.TagName == tagName);
        }

        public string GetTag(string tagName)
        {
            Element e = SelectSingleElement(tagName);
            return e == null ? null : (e.Value ?? "");
        }

        public void SetTag(string tagName, string value)
        {
            ChildNodes.RemoveAll(e => e.TagName == tagName);
            if (value != null) AddChild(new Element(tagName) { Value = value });
        }

        public Element AddChild(Element e)
        {
            ChildNodes.Add(e);
            return e;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("<").Append(TagName);
            if (Namespace != null) sb.Append(" xmlns='").Append(SecurityElement.Escape(Namespace)).Append('\'');
            foreach (KeyValuePair<string, string> a in Attributes)
            {
                sb.Append(' ').Append(a.Key).Append("='").Append(SecurityElement.Escape(a.Value)).Append('\'');
            }
            if (Value == null && ChildNodes.Count == 0) return sb.Append("/>").ToString();
            sb.Append('>');
            if (Value != null) sb.Append(SecurityElement.Escape(Value));
            foreach (Element child in ChildNodes) sb.Append(child);
            return sb.Append("</").Append(TagName).Append('>').ToString();
        }
    }
}

namespace XMPP
{
    /// <summary>
    /// An XMPP address: user@server/resource (user and resource may be missing).
    /// </summary>
    public class Jid
    {
        public readonly string User;
        public readonly string Server;
        public readonly string Resource;

        public Jid(string jid)
        {
            int slash = jid.IndexOf('/');
            if (slash >= 0)
            {
                Resource = jid.Substring(slash + 1);
                jid = jid.Substring(0, slash);
            }
            int at = jid.IndexOf('@');
            User = at >= 0 ? jid.Substring(0, at) : null;
            Server = jid.Substring(at + 1);
        }

        public string Bare
        {
            get { return User == null ? Server : User + "@" + Server; }
        }

        public override string ToString()
        {
            return Resource == null ? Bare : Bare + "/" + Resource;
        }

        public static implicit operator Jid(string jid)
        {
            return jid == null ? null : new Jid(jid);
        }
    }
}
