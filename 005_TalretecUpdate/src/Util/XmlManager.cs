/*
 * Keeps the XML of the downloaded configuration files, by the path they were downloaded to.
 * A configuration ".cab" is a cabinet that holds one XML file, or the XML itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Talretec.Update.Util
{
	public static class XmlManager
	{
		private static readonly Dictionary<string, XmlDocument> s_documents =
			new Dictionary<string, XmlDocument>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Reads the configuration at cabPath; the key is the one the server handed with it.</summary>
		public static void addXml(string cabPath, string key)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				CabLib.Extract extract = new CabLib.Extract();
				CabLib.Extract.kHeaderInfo header;
				if (extract.IsFileCabinet(cabPath, out header))
				{
					string folder = cabPath + ".xml.d";
					if (Directory.Exists(folder))
						Directory.Delete(folder, true);
					extract.ExtractFile(cabPath, folder);
					string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
					doc.Load(files[0]);
					Directory.Delete(folder, true);
				}
				else
				{
					doc.Load(cabPath);
				}
			}
			catch (Exception)
			{
				doc = null;
			}
			lock (s_documents)
				s_documents[cabPath] = doc;
		}

		private static XmlDocument GetDocument(string path)
		{
			XmlDocument doc;
			lock (s_documents)
				if (s_documents.TryGetValue(path, out doc))
					return doc;
			addXml(path, string.Empty);
			lock (s_documents)
				return s_documents[path];
		}

		public static XmlNode getNode(string xpath, string path)
		{
			XmlDocument doc = GetDocument(path);
			return doc == null ? null : doc.SelectSingleNode(xpath);
		}

		/// <summary>The nodes at xpath; an empty list when there are none.</summary>
		public static XmlNodeList getNodes(string xpath, string path)
		{
			XmlDocument doc = GetDocument(path);
			if (doc == null)
				doc = new XmlDocument();
			return doc.SelectNodes(xpath);
		}

		/// <summary>The attribute of the node at xpath; "" when either is missing.</summary>
		public static string getAttribute(string xpath, string attribute, string path)
		{
			return getAttribute(getNode(xpath, path), attribute);
		}

		public static string getAttribute(XmlNode node, string attribute)
		{
			if (node == null || node.Attributes == null)
				return string.Empty;
			XmlAttribute attr = node.Attributes[attribute];
			return attr == null ? string.Empty : attr.Value;
		}
	}
}
