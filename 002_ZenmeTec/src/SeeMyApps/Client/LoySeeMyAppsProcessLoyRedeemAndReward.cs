/*
 * Runs four SeeMyApps loyalty operations (points redeem, redeem refund, points reward and redeem
 * void), each as a subclass of LoySeeMyAppsProcessLoy with the same flow. DoProcessTransaction
 * calls the base setup and builds an sma XML query with LoySeeMyAppsRequestXml. It then sends the
 * query through _makeRequest, which logs a copy passed through _hideInfoInString before delegating
 * to the base. Finally _compileResponse reads the reply tags into the response and builds the
 * receipt. Request amounts are divided by 100 before sending, and reply amounts are multiplied by
 * 100 on return; a missing or non-numeric reply field turns a Result of 1 into 0 with a generic
 * error message.
 */
using System;


namespace ZenmeTec.SeeMyApps.Client
{
	public class LoySeeMyAppsProcessLoyRedeem : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Order matters: the base call runs first, then the query is built, sent and compiled. An
		/// empty query stops before anything is sent and returns false, as does any exception.
		/// </summary>
		public override bool DoProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool rVal = false;
			// timeout is passed unchanged to _makeRequest; its unit is defined by the base
			// implementation.
			int timeout = 10000;

			try
			{
				base.DoProcessTransaction(request, response, pipeValues);

				string query = _buildQueryXml(request);

				if (query.Length == 0)
				{
					EftProcessTools.LogToFile("Error: failed in building \"Points Redeem\" query!", request.LogPath);
					return false;
				}

				// _compileResponse runs whether or not the exchange succeeded, with the flag
				// passed along; the method returns that flag, not the compiled Result.
				rVal = _makeRequest(query, timeout, request);
				_compileResponse(request, response, rVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return false;
			}

			return rVal;
		}

		/// <summary>
		/// Logs the outgoing query after passing a copy through _hideInfoInString with the terminal
		/// id, then sends the unaltered query through the base. rVal is assigned only by the last
		/// statement of the try, so any exception, whether from logging or sending, returns false.
		/// </summary>
		protected override bool _makeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool rVal = false;

			try
			{
				string logText = query;
				logText = _hideInfoInString(request.TerminalId, logText);

				EftProcessTools.LogToFile("SMA #" + request.PipeNumber.ToString() + " <- " + logText, request.LogPath);
				rVal = base._makeRequest(query, timeout, request);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return rVal;
			}

			return rVal;
		}

		/// <summary>
		/// Extracts validated information from the response and builds the receipt.
		/// </summary>
		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			// The base call comes first; the fields below are read only when Result is 1 after it,
			// otherwise the method returns with whatever the base set.
			base._compileResponse(request, response, hasReponse);

			if (response.Result == 1)
			{
				// The transaction number is stored before validation, so it is kept even if a
				// later field fails and Result is reset to 0.
				response.NoTransaction = ResponseXml.GetResponseValueByTag("consTransNumber");

				// Every field is parsed even after one fails, so all valid values still land on
				// the response, and a single failure clears the flag. An absent or non-numeric
				// value makes TryParse fail.
				bool bValidationOk = true;
				int iTmp = 0;
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("earnedPoints"), out iTmp) == true)
				{
					response.LoyPtsEarned = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsRedeemed"), out iTmp) == true)
				{
					response.LoyPtsRedeemed = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceBefore"), out iTmp) == true)
				{
					response.LoyPtsBefore = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceAfter"), out iTmp) == true)
				{
					response.LoyPtsTotal = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				double dTmp = 0;
				if (Double.TryParse(ResponseXml.GetResponseValueByTag("amountGainedFromRedeem"), out dTmp) == true)
				{
					// The redeemed value comes back as a decimal string and is stored multiplied
					// by 100. Convert.ToInt32 rounds rather than truncates, so "0.29" gives
					// 28.999999999999996 times 100, which still becomes 29.
					response.Total = Convert.ToInt32(dTmp * 100.0);
				}
				else
				{
					bValidationOk = false;
				}

				if (bValidationOk == true)
				{
					response.Message = this.SuccessMessage(request.Language);
					_buildReceipt(request, response);
				}
				else
				{
					// A validation failure turns an approved reply into a failure with the generic
					// message for code -1, and no receipt is built.
					response.Result = 0;
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
				}
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Builds a receipt-requesting query whose request element carries the attributes below in
		/// order, then the items list. Each Add returns false on an exception, for example when a
		/// null NoCard or TerminalId makes ToString throw. The first failure returns an empty
		/// string, which DoProcessTransaction treats as a build error.
		/// </summary>
		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			LoySeeMyAppsRequestXml sma = new LoySeeMyAppsRequestXml(request, true);

			if (!sma.AddQueryXmlReqItem<string>("type", "TT_REDEEM", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("isBeforeTaxes", "1", request.LogPath))
			{
				return "";
			}
			// A request value of 1250 is sent as 12.5; AddQueryXmlReqItem formats the double with
			// ToString under the current culture.
			if (!sma.AddQueryXmlReqItem<double>("amountBeforeTaxes", request.TotalBeforeTaxes / 100.0, request.LogPath))
			{
				return "";
			}
			// The requested Amount goes out as capRedeemAmount, converted the same way.
			if (!sma.AddQueryXmlReqItem<double>("capRedeemAmount", request.Amount / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<double>("amountAfterTaxes", request.TotalAmount / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareType", "C", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareInfo", request.NoCard, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("terminalId", request.TerminalId, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItemAccumulationItemsList(request, request.LogPath))
			{
				return "";
			}

			return sma.QueryString;
		}
	}

	public class LoySeeMyAppsProcessLoyRedeemRefund : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Same flow as the redeem process, with a refund query; an empty query or any exception
		/// returns false.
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
					EftProcessTools.LogToFile("Error: failed in building \"Redeem refund\" query!", request.LogPath);
					return false;
				}

				rVal = _makeRequest(query, timeout, request);
				_compileResponse(request, response, rVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return false;
			}

			return rVal;
		}

		protected override bool _makeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool rVal = false;

			try
			{
				string logText = query;
				logText = _hideInfoInString(request.TerminalId, logText);

				EftProcessTools.LogToFile("SMA #" + request.PipeNumber.ToString() + " <- " + logText, request.LogPath);
				rVal = base._makeRequest(query, timeout, request);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return rVal;
			}

			return rVal;
		}

		/// <summary>
		/// Extracts validated information from the response and builds the receipt.
		/// </summary>
		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			base._compileResponse(request, response, hasReponse);

			if (response.Result == 1)
			{
				response.NoTransaction = ResponseXml.GetResponseValueByTag("consTransNumber");

				bool bValidationOk = true;
				int iTmp = 0;
				// Refund replies use refundedEarnedPoints and refundedAmountGainedFromRedeem
				// instead of the redeem tags, and no pointsRedeemed is read, so LoyPtsRedeemed is
				// not set here.
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("refundedEarnedPoints"), out iTmp) == true)
				{
					response.LoyPtsEarned = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceBefore"), out iTmp) == true)
				{
					response.LoyPtsBefore = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceAfter"), out iTmp) == true)
				{
					response.LoyPtsTotal = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				double dTmp = 0;
				if (Double.TryParse(ResponseXml.GetResponseValueByTag("refundedAmountGainedFromRedeem"), out dTmp) == true)
				{
					// Same conversion as the redeem: "12.34" gives 1233.9999999999998, which
					// rounds to 1234.
					response.Total = Convert.ToInt32(dTmp * 100.0);
				}
				else
				{
					bValidationOk = false;
				}

				if (bValidationOk == true)
				{
					response.Message = this.SuccessMessage(request.Language);
					_buildReceipt(request, response);
				}
				else
				{
					response.Result = 0;
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
				}
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Unlike the redeem query, this one sends Amount as originalPaymentAmount and adds no
		/// items list.
		/// </summary>
		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			LoySeeMyAppsRequestXml sma = new LoySeeMyAppsRequestXml(request, true);

			if (!sma.AddQueryXmlReqItem<string>("type", "TT_REDREF", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("isBeforeTaxes", "1", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<double>("amountBeforeTaxes", request.TotalBeforeTaxes / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<double>("amountAfterTaxes", request.TotalAmount / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<double>("originalPaymentAmount", request.Amount / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareType", "C", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareInfo", request.NoCard, request.LogPath))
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

	public class LoySeeMyAppsProcessLoyReward : LoySeeMyAppsProcessLoy
	{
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
					EftProcessTools.LogToFile("Error: failed in building \"Points Reward\" query!", request.LogPath);
					return false;
				}

				rVal = _makeRequest(query, timeout, request);
				_compileResponse(request, response, rVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return false;
			}

			return rVal;
		}

		/// <summary>
		/// Same logging wrapper as the redeem process; any exception yields false.
		/// </summary>
		protected override bool _makeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool rVal = false;

			try
			{
				string logText = query;
				logText = _hideInfoInString(request.TerminalId, logText);

				EftProcessTools.LogToFile("SMA #" + request.PipeNumber.ToString() + " <- " + logText, request.LogPath);
				rVal = base._makeRequest(query, timeout, request);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return rVal;
			}

			return rVal;
		}

		/// <summary>
		/// Extracts validated information from the response and builds the receipt.
		/// </summary>
		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			base._compileResponse(request, response, hasReponse);

			if (response.Result == 1)
			{
				response.NoTransaction = ResponseXml.GetResponseValueByTag("consTransNumber");

				bool bValidationOk = true;
				int iTmp = 0;
				// No pointsRedeemed is read for a reward, so only earned points and the two
				// balances are validated.
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("earnedPoints"), out iTmp) == true)
				{
					response.LoyPtsEarned = iTmp;
				}
				else
				{
					bValidationOk = false;
				}

				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceBefore"), out iTmp) == true)
				{
					response.LoyPtsBefore = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceAfter"), out iTmp) == true)
				{
					response.LoyPtsTotal = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				// No amount is read from the reward reply, so Total echoes the request Amount
				// unchanged.
				response.Total = request.Amount;

				if (bValidationOk == true)
				{
					response.Message = this.SuccessMessage(request.Language);
					_buildReceipt(request, response);
				}
				else
				{
					response.Result = 0;
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
				}
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Same attributes as the redeem query minus capRedeemAmount, followed by the items list.
		/// </summary>
		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			LoySeeMyAppsRequestXml sma = new LoySeeMyAppsRequestXml(request, true);

			if (!sma.AddQueryXmlReqItem<string>("type", "TT_REWARD", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("isBeforeTaxes", "1", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<double>("amountBeforeTaxes", request.TotalBeforeTaxes / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<double>("amountAfterTaxes", request.TotalAmount / 100.0, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareType", "C", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareInfo", request.NoCard, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("terminalId", request.TerminalId, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItemAccumulationItemsList(request, request.LogPath))
			{
				return "";
			}

			return sma.QueryString;
		}
	}

	public class LoySeeMyAppsProcessLoyRedeemVoid : LoySeeMyAppsProcessLoy
	{
		private LanvaliaEftTypeTransaction _transType;

		public LoySeeMyAppsProcessLoyRedeemVoid(LanvaliaEftTypeTransaction transType)
		{
			_transType = transType;
		}

		/// <summary>
		/// Same flow as the redeem process: base setup, query build, send, compile; an empty query
		/// or any exception returns false.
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
					EftProcessTools.LogToFile("Error: failed in building \"Voiding Redeem\" query!", request.LogPath);
					return false;
				}

				rVal = _makeRequest(query, timeout, request);
				_compileResponse(request, response, rVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return false;
			}

			return rVal;
		}

		protected override bool _makeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool rVal = false;

			try
			{
				string logText = query;
				logText = _hideInfoInString(request.TerminalId, logText);

				EftProcessTools.LogToFile("SMA #" + request.PipeNumber.ToString() + " <- " + logText, request.LogPath);
				rVal = base._makeRequest(query, timeout, request);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return rVal;
			}

			return rVal;
		}

		/// <summary>
		/// Extracts validated information from the response and builds the receipt.
		/// </summary>
		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			base._compileResponse(request, response, hasReponse);

			if (response.Result == 1)
			{
				response.NoTransaction = ResponseXml.GetResponseValueByTag("consTransNumber");

				bool bValidationOk = true;
				int iTmp = 0;
				// A void reads only the two balances; earned and redeemed points are not set.
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceBefore"), out iTmp) == true)
				{
					response.LoyPtsBefore = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("pointsBalanceAfter"), out iTmp) == true)
				{
					response.LoyPtsTotal = iTmp;
				}
				else
				{
					bValidationOk = false;
				}
				// As with the reward, Total is copied from the request Amount.
				response.Total = request.Amount;

				if (bValidationOk == true)
				{
					response.Message = this.SuccessMessage(request.Language);
					_buildReceipt(request, response);
				}
				else
				{
					response.Result = 0;
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
				}
			}
			else
			{
				// On a non-success Result, an errorCode of 3505 replaces the message with an
				// already-voided text: French when the request language is VEL_FRE, English for
				// any other. Other codes or a non-numeric errorCode leave Message untouched.
				int iConcertError;
				if (Int32.TryParse(ResponseXml.GetResponseValueByTag("errorCode"), out iConcertError) == true)
				{
					if (iConcertError == 3505)
					{
						if (request.Language == (int)LanvaliaEftCardLanguage.VEL_FRE)
						{
							response.Message = "sma: Transaction déjà annulée";
						}
						else
						{
							response.Message = "sma: Transaction already voided";
						}
					}
				}
			}
		}

		/// <summary>
		/// The void query identifies the transaction to cancel by request.NoTransaction and carries
		/// no amounts or items.
		/// </summary>
		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			LoySeeMyAppsRequestXml sma = new LoySeeMyAppsRequestXml(request, true);

			if (!sma.AddQueryXmlReqItem<string>("type", "TT_VOID", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareType", "C", request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("hardwareInfo", request.NoCard, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("terminalId", request.TerminalId, request.LogPath))
			{
				return "";
			}
			if (!sma.AddQueryXmlReqItem<string>("transNumber", request.NoTransaction, request.LogPath))
			{
				return "";
			}

			return sma.QueryString;
		}
	}
}
