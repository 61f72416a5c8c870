using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ElneFen.Data
{
	/// <summary>
	/// The top dictionary of an Apple XML property list.
	/// Values are a nested PList (dict), List&lt;object&gt; (array), int (integer), float (real),
	/// bool (true/false) or string. Keys keep the order of the file.
	/// </summary>
	public class PList : Dictionary<string, object>
	{
		private PList()
		{
		}

		/// <summary>
		/// Reads the plist from the reader: the first dict of the document becomes this dictionary.
		/// </summary>
		/// <param name="reader">Reader placed before the document or on the plist element.</param>
		public PList(XmlReader reader)
		{
			reader.MoveToContent();

			// <plist> wraps the top dict.
			if (reader.Name == "plist")
			{
				reader.ReadStartElement();
				reader.MoveToContent();
			}

			readDict(reader, this);
		}

		/// <summary>
		/// A missing key reads as null.
		/// </summary>
		public new object this[string key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set
			{
				base[key] = value;
			}
		}

		#region Reading

		/// <summary>
		/// Reads the value element the reader is on and moves past its end.
		/// </summary>
		private static object readValue(XmlReader reader)
		{
			switch (reader.Name)
			{
				case "dict":
					PList dict = new PList();
					readDict(reader, dict);
					return dict;

				case "array":
					return readArray(reader);

				case "integer":
					return int.Parse(reader.ReadElementContentAsString().Trim(), CultureInfo.InvariantCulture);

				case "real":
					return float.Parse(reader.ReadElementContentAsString().Trim(), CultureInfo.InvariantCulture);

				case "true":
					reader.ReadElementContentAsString();
					return true;

				case "false":
					reader.ReadElementContentAsString();
					return false;

				case "string":
					return reader.ReadElementContentAsString();

				default:
					throw new XmlException("Unsupported plist element: " + reader.Name);
			}
		}

		private static void readDict(XmlReader reader, PList dict)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			reader.ReadStartElement("dict");
			reader.MoveToContent();

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				string key = reader.ReadElementContentAsString("key", string.Empty);
				reader.MoveToContent();

				dict.Add(key, readValue(reader));
				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		private static List<object> readArray(XmlReader reader)
		{
			List<object> list = new List<object>();

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return list;
			}

			reader.ReadStartElement("array");
			reader.MoveToContent();

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				list.Add(readValue(reader));
				reader.MoveToContent();
			}

			reader.ReadEndElement();
			return list;
		}

		#endregion
	}
}
