/*
 * Loads a word list from app_data/expletive.xml under the application base directory, with forward
 * slashes turned into backslashes, and rebuilds it from disk on every call.
 */
using Solvalix.Gemini.Contracts.Business;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Solvalix.Gemini.Business
{
	public class Expletives : IExpletives
	{
		public List<string> Get()
		{
			string file = string.Format("{0}/app_data/expletive.xml", AppDomain.CurrentDomain.BaseDirectory).Replace("/", "\\");
			string badword = "";
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(file);
			List<string> list = new List<string>();
			XmlNode xmlNode = xmlDocument.SelectSingleNode("Expletives");
			if (xmlNode != null)
			{
				// Each child of the root that is not an XML comment adds its lowercased inner
				// text. If the root is not named Expletives, the list comes back empty.
				foreach (XmlNode childNode in xmlNode)
				{
					if (childNode.NodeType != XmlNodeType.Comment)
					{
						badword = childNode.InnerText.ToLower();
						list.Add(badword);
					}
				}
			}
			return list;
		}
	}
}
