// Stand-in for the host program's action SDK: reads the settings that an action wrote.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
	public delegate void XmlElementFoundEventHandler(object sender, XmlElementFoundEventArgs e);

	/// <summary>
	/// One element found under the root, with its text.
	/// </summary>
	public class XmlElementFoundEventArgs : EventArgs
	{
		private string m_Value;

		public XmlElementFoundEventArgs(string value)
		{
			m_Value = value;
		}

		public string Value
		{
			get { return m_Value; }
		}
	}

	public static class SerializationUtility
	{
		/// <summary>
		/// Calls the handler of each element under the root element with its text, decoded where
		/// EncryptUtility encoded it, and leaves the reader past the root's end tag.
		/// </summary>
		public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> handlers, string rootName)
		{
			reader.MoveToContent();
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement(rootName);
			if (empty)
			{
				return;
			}

			while (reader.MoveToContent() == XmlNodeType.Element)
			{
				string name = reader.LocalName;
				bool encoded = reader.GetAttribute(EncryptUtility.Encoded) != null;
				string value = reader.ReadElementContentAsString();
				XmlElementFoundEventHandler handler;
				if (handlers.TryGetValue(name, out handler))
				{
					handler(reader, new XmlElementFoundEventArgs(encoded ? EncryptUtility.DecodeText(value, Scheduler.KEY) : value));
				}
			}
			reader.ReadEndElement();
		}
	}
}
