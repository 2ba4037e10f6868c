/*
 * Builds the XML exchanged with SeeMyApps and runs the terminal-state fetch.
 * LoySeeMyAppsRequestXml assembles an sma root holding a request element, whose attributes and
 * optional items list callers add one by one; QueryString serializes the result on one line.
 * LoySeeMyAppsResponseXml loads a reply through Init, after which its getters read from the root's
 * first child, which must be named response. LoySeeMyAppsProcessLoyState uses the request builder
 * without a receipt size and logs the query itself before sending.
 */
using System;
using System.IO;
using System.Xml;

using ZenmeTec.SeeMyApps.Client;


namespace ZenmeTec.SeeMyApps.Client
{
	internal class LoySeeMyAppsProcessLoyState : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Unlike the other processes, the query is logged here, through _hideInfoInString, before
		/// _makeRequest rather than inside an override.
		/// </summary>
		public override bool DoProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool rVal = false;
			int timeout = 10000;

			try
			{
				base.DoProcessTransaction(request, response, pipeValues);

				string query = _buildQueryXml(request);

				if (query.Length == 0)
				{
					EftProcessTools.LogToFile("Error: failed in building \"Balance inquiry\" query!", request.LogPath);
					return false;
				}

				string logText = query;
				logText = _hideInfoInString(request.TerminalId, logText);
				EftProcessTools.LogToFile("SMA #" + request.PipeNumber.ToString() + " <- " + logText, request.LogPath);

				rVal = _makeRequest(query, timeout, request);
				_compileResponse(request, response, rVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return rVal;
			}

			return rVal;
		}

		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			// Passing false omits receiptSize; the query carries only type and terminalId.
			LoySeeMyAppsRequestXml sma = new LoySeeMyAppsRequestXml(request, false);

			if (!sma.AddQueryXmlReqItem<string>("type", "TT_FETCHTO", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("terminalId", request.TerminalId, request.LogPath))
			{
				return "";
			}

			return sma.QueryString;
		}
	}

	public class LoySeeMyAppsRequestXml
	{
		/// <summary>
		/// Rebuilt on every read: the whole document is written with Formatting.None, so the result
		/// is a single line without indentation.
		/// </summary>
		public string QueryString {
			get
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter tw = new XmlTextWriter(sw);
				tw.Formatting = Formatting.None;
				_xmlRequest.WriteTo(tw);
				sw.Flush();
				return sw.ToString();
			}
		}

		private XmlDocument _xmlRequest = new XmlDocument();

		public LoySeeMyAppsRequestXml(IVelbeTecRequest request, bool isRequestReceipt = false)
		{
			try
			{
				_xmlRequest.LoadXml("<sma></sma>");
				// Request
				XmlAttribute version = _xmlRequest.CreateAttribute("version");
				version.Value = "1.00";
				_xmlRequest.FirstChild.Attributes.Append(version);

				XmlNode node = _xmlRequest.CreateNode(XmlNodeType.Element, "request", null);
				node = _xmlRequest.FirstChild.AppendChild(node);

				// Request attributes
				XmlAttributeCollection attribs = node.Attributes;
				XmlAttribute lang = _xmlRequest.CreateAttribute("lang");
				// A language other than VEL_ENG or VEL_FRE leaves lang with an empty value, but
				// the attribute is still appended.
				if (request.Language == (int)LanvaliaEftCardLanguage.VEL_ENG)
				{
					lang.Value = "en";
				}
				else if (request.Language == (int)LanvaliaEftCardLanguage.VEL_FRE)
				{
					lang.Value = "fr";
				}
				attribs.Append(lang);
				XmlAttribute xmlDate = _xmlRequest.CreateAttribute("date");
				xmlDate.Value = EftProcessTools.DateAndTimeGeneric("/");
				attribs.Append(xmlDate);

				if (isRequestReceipt == true)
				{
					XmlAttribute xmlReceiptSize = _xmlRequest.CreateAttribute("receiptSize");
					xmlReceiptSize.Value = SeeMyAppsConst.SMA_RECEIPT_SIZE.ToString();
					attribs.Append(xmlReceiptSize);
				}

			}
			catch (Exception ex)
			{
				// A failure here is only logged. If the request element was never appended, every
				// later Add call throws inside its own try and returns false, so the query
				// builders return an empty string.
				EftProcessTools.LogToFile("SMA -- " + ex.Message, request.LogPath);
			}

		}

		/// <summary>
		/// Adds one attribute to the request element; XmlAttributeCollection.Append replaces an
		/// existing attribute of the same name. A null value makes ToString throw, which is logged
		/// and returns false.
		/// </summary>
		public bool AddQueryXmlReqItem<T>(string name, T value, string logPath)
		{
			try
			{
				XmlAttribute attribute = _xmlRequest.CreateAttribute(name);
				attribute.Value = value.ToString();
				_xmlRequest.FirstChild.FirstChild.Attributes.Append(attribute);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("SMA -- " + ex.Message, logPath);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes one item element per qualifying line under an items element, which is appended to
		/// request even when no line qualifies.
		/// </summary>
		public bool AddQueryXmlReqItemAccumulationItemsList(IVelbeTecRequest velReq, string logPath)
		{
			try
			{
				XmlNode itemsNode = _xmlRequest.CreateNode(XmlNodeType.Element, "items", string.Empty);

				foreach (Items velItem in velReq.Items)
				{
					// Add items only if their quantity is positive and their total is not negative.
					if (velItem.Qty > 0 && velItem.Total >= 0)
					{
						XmlNode itemNode = _xmlRequest.CreateNode(XmlNodeType.Element, "item", string.Empty);

						XmlAttribute xUpc = _xmlRequest.CreateAttribute("upc");
						xUpc.Value = velItem.NoItem;
						itemNode.Attributes.Append(xUpc);

						XmlAttribute xQty = _xmlRequest.CreateAttribute("qty");
						xQty.Value = velItem.Qty.ToString();
						itemNode.Attributes.Append(xQty);

						XmlAttribute xPrice = _xmlRequest.CreateAttribute("price");
						// price carries Total as stored, without the division by 100 applied to
						// request-level amounts.
						xPrice.Value = velItem.Total.ToString();
						itemNode.Attributes.Append(xPrice);
						
						itemsNode.AppendChild(itemNode);
					}
				}
			
				_xmlRequest.FirstChild.FirstChild.AppendChild(itemsNode);

			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("SMA -- " + ex.Message, logPath);
				return false;
			}
			return true;		
		}
	}

	public class LoySeeMyAppsResponseXml
	{
		public bool Init(string response, string logPath)
		{
			try
			{
				// With no resolver set, loading does not fetch external DTDs or entities
				// referenced by the reply.
				_xmlResponse.XmlResolver = null;
				_xmlResponse.LoadXml(response);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), logPath);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the value of the first attribute of the response element named exactly tag. It
		/// returns an empty string when tag is empty, nothing is loaded, the root's first child is
		/// not response, or no attribute matches.
		/// </summary>
		public string GetResponseValueByTag(string tag)
		{
			string retVal = "";

			if (tag.Length == 0 || _xmlResponse.ChildNodes.Count == 0)
			{
				return retVal;
			}

			XmlNode node = _getResponseNode();
			if (node == null)
			{
				return retVal;
			}

			XmlAttributeCollection attribs = node.Attributes;
			for (int i = 0; i < attribs.Count; i++)
			{
				if (attribs[i].Name == tag)
				{
					retVal = attribs[i].Value;
					break;
				}
			}

			return retVal;
		}

		public string GetResponseReceiptNodeValue()
		{
			XmlNode node = _getResponseNode();
			if (node == null)
			{
				return "";
			}

			// Only a first child named receipt counts; its first child's Value is returned, which
			// is the text for a text node and null for an element.
			XmlNode receiptNode = node.FirstChild;
			if (receiptNode != null && receiptNode.Name == "receipt" && receiptNode.FirstChild != null)
			{
				return receiptNode.FirstChild.Value;
			}

			return "";
		}

		public void Reset()
		{
			// Init must be called again before lookups return anything, and it reapplies the null
			// resolver.
			_xmlResponse = new XmlDocument();
		}

		private XmlNode _getResponseNode()
		{
			XmlElement root = _xmlResponse.DocumentElement;
			if (root != null && root.FirstChild != null && root.FirstChild.Name == "response")
			{
				return root.FirstChild;
			}

			return null;
		}

		private XmlDocument _xmlResponse = new XmlDocument();
	}
}
