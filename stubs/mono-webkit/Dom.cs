// The DOM of the stand-in for Mono's WebKit browser engine (no HTML engine can be had here): elements,
// attributes and text, parsed from and serialized to plain HTML (tags, quoted attributes, text; no
// entities, no scripts, no styles). Parent, FirstChild and Next give elements only, as WinForms
// casts them to elements; offsets are 0, as nothing is laid out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	abstract class Node : INode
	{
		internal Document owner;
		internal Node parent;
		// Elements and text (strings), in document order.
		internal readonly List<object> children = new List<object>();
		private readonly Dictionary<string, EventHandler> handlers = new Dictionary<string, EventHandler>();

		public event NodeEventHandler Click;

		public INode Parent
		{
			get { return this.parent as Element; }
		}

		public INode FirstChild
		{
			get { return this.children.Find(c => c is Element) as Element; }
		}

		public INode Next
		{
			get
			{
				if (this.parent == null)
				{
					return null;
				}
				List<object> siblings = this.parent.children;
				for (int i = siblings.IndexOf(this) + 1; i < siblings.Count; i++)
				{
					if (siblings[i] is Element)
					{
						return (Element)siblings[i];
					}
				}
				return null;
			}
		}

		public IDocument Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// "onclick" raises Click; handlers attached under the name run after it.
		/// </summary>
		public void FireEvent(string eventName)
		{
			// Only this node's own handlers run: a browser engine dispatches a click through the
			// DOM, so it also reaches handlers on the node's ancestors, which are never called
			// here.
			if (eventName == "onclick" && this.Click != null)
			{
				this.Click(this, new NodeEventArgs(this));
			}
			EventHandler handler;
			if (this.handlers.TryGetValue(eventName, out handler) && handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void AttachEventHandler(string eventName, EventHandler handler)
		{
			EventHandler old;
			this.handlers.TryGetValue(eventName, out old);
			this.handlers[eventName] = old + handler;
		}

		public void DetachEventHandler(string eventName, EventHandler handler)
		{
			EventHandler old;
			if (this.handlers.TryGetValue(eventName, out old))
			{
				this.handlers[eventName] = old - handler;
			}
		}

		internal void Collect(Predicate<Element> match, List<Element> list)
		{
			foreach (object child in this.children)
			{
				Element element = child as Element;
				if (element != null)
				{
					if (match(element))
					{
						list.Add(element);
					}
					element.Collect(match, list);
				}
			}
		}

		IAttributeCollection INode.Attributes => throw new NotSupportedException();
		INodeList INode.ChildNodes => throw new NotSupportedException();
		INode INode.LastChild => throw new NotSupportedException();
		string INode.LocalName => throw new NotSupportedException();
		INode INode.Previous => throw new NotSupportedException();
		NodeType INode.Type => throw new NotSupportedException();
		string INode.Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IntPtr INode.AccessibleObject => throw new NotSupportedException();
		event NodeEventHandler INode.DoubleClick { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.KeyDown { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.KeyPress { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.KeyUp { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.MouseDown { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.MouseEnter { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.MouseLeave { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.MouseMove { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.MouseOver { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.MouseUp { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.OnFocus { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler INode.OnBlur { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		INode INode.InsertBefore(INode newChild, INode refChild) => throw new NotSupportedException();
		INode INode.ReplaceChild(INode newChild, INode oldChild) => throw new NotSupportedException();
		INode INode.RemoveChild(INode child) => throw new NotSupportedException();
		INode INode.AppendChild(INode child) => throw new NotSupportedException();
		void INode.AttachEventHandler(string eventName, Delegate handler) => throw new NotSupportedException();
		void INode.DetachEventHandler(string eventName, Delegate handler) => throw new NotSupportedException();
	}

	class Element : Node, IElement
	{
		private static readonly string[] blocks = { "div", "p", "h2", "ol", "li" };
		internal readonly string tag;
		// Name and value pairs; names are lower case.
		private readonly List<string[]> attributes = new List<string[]>();
		private int scrollTop;

		public Element(Document owner, string tag)
		{
			this.owner = owner;
			this.tag = tag.ToLowerInvariant();
		}

		public string InnerHTML
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				this.WriteChildren(builder);
				return builder.ToString();
			}
			set
			{
				foreach (object child in this.children)
				{
					Element element = child as Element;
					if (element != null)
					{
						element.parent = null;
					}
				}
				this.children.Clear();
				if (value != null)
				{
					this.Parse(value);
				}
				this.owner.OnChanged();
			}
		}

		public string OuterHTML
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				this.Write(builder);
				return builder.ToString();
			}
		}

		/// <summary>
		/// The text of all descendants; block elements (div, p, h2, ol, li) stand on lines of their own.
		/// </summary>
		public string InnerText
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				this.WriteText(builder);
				return builder.ToString().TrimEnd('\r', '\n');
			}
		}

		/// <summary>
		/// Mono passes "className" for the class attribute; a missing attribute gives "".
		/// </summary>
		public string GetAttribute(string name)
		{
			string[] attribute = this.Find(name);
			return attribute == null ? "" : attribute[1];
		}

		public bool HasAttribute(string name)
		{
			return this.Find(name) != null;
		}

		public void SetAttribute(string name, string value)
		{
			string[] attribute = this.Find(name);
			if (attribute == null)
			{
				this.attributes.Add(new string[] { name == "className" ? "class" : name.ToLowerInvariant(), value });
			}
			else
			{
				attribute[1] = value;
			}
		}

		private string[] Find(string name)
		{
			if (name == "className")
			{
				name = "class";
			}
			return this.attributes.Find(a => string.Equals(a[0], name, StringComparison.OrdinalIgnoreCase));
		}

		public IElementCollection GetElementsByTagName(string name)
		{
			List<Element> list = new List<Element>();
			this.Collect(e => string.Equals(e.tag, name, StringComparison.OrdinalIgnoreCase), list);
			return new ElementList(list);
		}

		/// <summary>
		/// Without layout every element is placed in the body.
		/// </summary>
		public IElement OffsetParent
		{
			get
			{
				Element body = (Element)this.owner.Body;
				return this == body || this.parent == null || this == this.owner.DocumentElement ? null : body;
			}
		}

		/// <summary>
		/// OffsetLeft, OffsetTop, OffsetWidth and OffsetHeight are fixed at 0, whereas a browser
		/// engine reports each element's laid-out position and size in pixels.
		/// </summary>
		public int OffsetLeft
		{
			get { return 0; }
		}

		public int OffsetTop
		{
			get { return 0; }
		}

		public int OffsetWidth
		{
			get { return 0; }
		}

		public int OffsetHeight
		{
			get { return 0; }
		}

		/// <summary>
		/// Any value is stored and read back as given. A browser engine clamps scrollTop to the
		/// element's scrollable range, so there it stays 0 on an element whose content does not
		/// overflow.
		/// </summary>
		public int ScrollTop
		{
			get { return this.scrollTop; }
			set { this.scrollTop = value; }
		}

		private void Write(StringBuilder builder)
		{
			builder.Append('<').Append(this.tag);
			foreach (string[] attribute in this.attributes)
			{
				// Values are written between double quotes without escaping, and only img is
				// written without an end tag. A browser's serializer escapes ampersands and quotes
				// in values and writes every void element, such as br or input, without an end
				// tag.
				builder.AppendFormat(" {0}=\"{1}\"", attribute[0], attribute[1]);
			}
			builder.Append('>');
			if (this.tag != "img")
			{
				this.WriteChildren(builder);
				builder.Append("</").Append(this.tag).Append('>');
			}
		}

		private void WriteChildren(StringBuilder builder)
		{
			foreach (object child in this.children)
			{
				Element element = child as Element;
				if (element != null)
				{
					element.Write(builder);
				}
				else
				{
					builder.Append((string)child);
				}
			}
		}

		private void WriteText(StringBuilder builder)
		{
			foreach (object child in this.children)
			{
				Element element = child as Element;
				if (element == null)
				{
					builder.Append((string)child);
					continue;
				}
				// Line breaks come from this fixed tag list. A browser's innerText follows each
				// element's computed display style, so tags such as ul or table, which are not in
				// the list, add no line breaks here.
				bool block = Array.IndexOf(Element.blocks, element.tag) != -1;
				if (block)
				{
					Element.NewLine(builder);
				}
				element.WriteText(builder);
				if (block)
				{
					Element.NewLine(builder);
				}
			}
		}

		private static void NewLine(StringBuilder builder)
		{
			if (builder.Length != 0 && builder[builder.Length - 1] != '\n')
			{
				builder.Append("\r\n");
			}
		}

		/// <summary>
		/// Appends the nodes of an HTML fragment: start tags with attributes (img and "/>" have no
		/// content), end tags closing the nearest open element of their name, and text.
		/// </summary>
		private void Parse(string html)
		{
			// Text is kept as written. Entity references such as &amp; are not decoded, and
			// comments and script or style content are read as ordinary text and tags, unlike an
			// HTML parser. Tags that a parser closes by itself, such as a p followed by another p,
			// stay open here until their end tag, so the second p is nested inside the first.
			Element current = this;
			int i = 0;
			while (i < html.Length)
			{
				int start = i;
				while (i < html.Length && !Element.IsTag(html, i))
				{
					i++;
				}
				if (start < i)
				{
					current.Add(html.Substring(start, i - start));
				}
				if (i == html.Length)
				{
					break;
				}
				bool end = html[i + 1] == '/';
				i += end ? 2 : 1;
				string name = Element.ReadName(html, ref i);
				if (end)
				{
					for (Element open = current; open != this; open = (Element)open.parent)
					{
						if (open.tag == name.ToLowerInvariant())
						{
							current = (Element)open.parent;
							break;
						}
					}
					i = html.IndexOf('>', i) + 1;
					if (i == 0)
					{
						break;
					}
					continue;
				}
				Element element = new Element(this.owner, name);
				current.Add(element);
				bool empty = element.tag == "img";
				while (i < html.Length && html[i] != '>')
				{
					if (html[i] == '/' || char.IsWhiteSpace(html[i]))
					{
						empty |= html[i] == '/';
						i++;
						continue;
					}
					string attribute = Element.ReadName(html, ref i);
					string value = "";
					if (i < html.Length && html[i] == '=')
					{
						i++;
						char quote = i < html.Length ? html[i] : '>';
						int valueEnd = quote == '"' || quote == '\'' ? html.IndexOf(quote, ++i) : html.IndexOfAny(new char[] { ' ', '>' }, i);
						if (valueEnd == -1)
						{
							valueEnd = html.Length;
						}
						value = html.Substring(i, valueEnd - i);
						i = valueEnd + (quote == '"' || quote == '\'' ? 1 : 0);
					}
					if (attribute.Length == 0)
					{
						i++;
					}
					else
					{
						element.SetAttribute(attribute, value);
					}
				}
				i++;
				if (!empty)
				{
					current = element;
				}
			}
		}

		private void Add(object child)
		{
			Element element = child as Element;
			if (element != null)
			{
				element.parent = this;
			}
			this.children.Add(child);
		}

		private static bool IsTag(string html, int i)
		{
			if (html[i] != '<' || i + 1 == html.Length)
			{
				return false;
			}
			char c = html[i + 1] == '/' && i + 2 < html.Length ? html[i + 2] : html[i + 1];
			return char.IsLetter(c);
		}

		private static string ReadName(string html, ref int i)
		{
			int start = i;
			while (i < html.Length && (char.IsLetterOrDigit(html[i]) || html[i] == '-' || html[i] == ':'))
			{
				i++;
			}
			return html.Substring(start, i - start);
		}

		IElementCollection IElement.All => throw new NotSupportedException();
		IElementCollection IElement.Children => throw new NotSupportedException();
		int IElement.ClientWidth => throw new NotSupportedException();
		int IElement.ClientHeight => throw new NotSupportedException();
		int IElement.ScrollHeight => throw new NotSupportedException();
		int IElement.ScrollWidth => throw new NotSupportedException();
		int IElement.ScrollLeft { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IElement.InnerText { get => this.InnerText; set => throw new NotSupportedException(); }
		string IElement.OuterText { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IElement.OuterHTML { get => this.OuterHTML; set => throw new NotSupportedException(); }
		string IElement.Style { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		int IElement.TabIndex { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IElement.TagName => throw new NotSupportedException();
		bool IElement.Disabled { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		Stream IElement.ContentStream => throw new NotSupportedException();
		IElement IElement.AppendChild(IElement child) => throw new NotSupportedException();
		void IElement.Blur() => throw new NotSupportedException();
		void IElement.Focus() => throw new NotSupportedException();
		void IElement.ScrollIntoView(bool alignWithTop) => throw new NotSupportedException();
	}

	class Document : Node, IDocument
	{
		private readonly string url;
		private readonly Element html;
		private readonly Element body;
		private readonly Action changed;

		/// <summary>
		/// An empty page: html with head and body. The action runs whenever the page's content
		/// changes.
		/// </summary>
		public Document(string url, Action changed)
		{
			this.url = url;
			this.changed = changed;
			this.html = new Element(this, "html");
			this.html.parent = this;
			this.children.Add(this.html);
			this.html.InnerHTML = "<head></head><body></body>";
			this.body = (Element)this.html.children[1];
		}

		public IElement DocumentElement
		{
			get { return this.html; }
		}

		public IElement Body
		{
			get { return this.body; }
		}

		public string Url
		{
			get { return this.url; }
		}

		internal void OnChanged()
		{
			if (this.body != null)
			{
				this.changed();
			}
		}

		public IElement GetElementById(string id)
		{
			List<Element> list = new List<Element>();
			this.Collect(e => e.GetAttribute("id") == id, list);
			return list.Count == 0 ? null : list[0];
		}

		public IElementCollection GetElementsByTagName(string name)
		{
			List<Element> list = new List<Element>();
			this.Collect(e => string.Equals(e.tag, name, StringComparison.OrdinalIgnoreCase), list);
			return new ElementList(list);
		}

		IElement IDocument.Active => throw new NotSupportedException();
		string IDocument.ActiveLinkColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IElementCollection IDocument.Anchors => throw new NotSupportedException();
		IElementCollection IDocument.Applets => throw new NotSupportedException();
		string IDocument.Background { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IDocument.BackColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IDocument.Charset { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IDocument.Cookie { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IDocumentType IDocument.DocType => throw new NotSupportedException();
		string IDocument.Domain => throw new NotSupportedException();
		string IDocument.ForeColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IElementCollection IDocument.Forms => throw new NotSupportedException();
		IElementCollection IDocument.Images => throw new NotSupportedException();
		IDOMImplementation IDocument.Implementation => throw new NotSupportedException();
		string IDocument.LinkColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IElementCollection IDocument.Links => throw new NotSupportedException();
		IStylesheetList IDocument.Stylesheets => throw new NotSupportedException();
		string IDocument.Title { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		string IDocument.VisitedLinkColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IWindow IDocument.Window => throw new NotSupportedException();
		event EventHandler IDocument.LoadStopped { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		IAttribute IDocument.CreateAttribute(string name) => throw new NotSupportedException();
		IElement IDocument.CreateElement(string tagName) => throw new NotSupportedException();
		IElement IDocument.GetElement(int x, int y) => throw new NotSupportedException();
		void IDocument.Write(string text) => throw new NotSupportedException();
		string IDocument.InvokeScript(string script) => throw new NotSupportedException();
	}

	class ElementList : IElementCollection
	{
		private readonly List<Element> list;

		public ElementList(List<Element> list)
		{
			this.list = list;
		}

		public int Count
		{
			get { return this.list.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		IElement IElementCollection.this[int index] { get => this.list[index]; set => throw new NotSupportedException(); }
		INode INodeList.this[int index] { get => this.list[index]; set => throw new NotSupportedException(); }
		object IList.this[int index] { get => this.list[index]; set => throw new NotSupportedException(); }
		bool IList.IsFixedSize => throw new NotSupportedException();
		bool IList.IsReadOnly => throw new NotSupportedException();
		int IList.Add(object value) => throw new NotSupportedException();
		void IList.Clear() => throw new NotSupportedException();
		bool IList.Contains(object value) => throw new NotSupportedException();
		int IList.IndexOf(object value) => throw new NotSupportedException();
		void IList.Insert(int index, object value) => throw new NotSupportedException();
		void IList.Remove(object value) => throw new NotSupportedException();
		void IList.RemoveAt(int index) => throw new NotSupportedException();
		void ICollection.CopyTo(Array array, int index) => throw new NotSupportedException();
		object ICollection.SyncRoot => throw new NotSupportedException();
		bool ICollection.IsSynchronized => throw new NotSupportedException();
	}
}
