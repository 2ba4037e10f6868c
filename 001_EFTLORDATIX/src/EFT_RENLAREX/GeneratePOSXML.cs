using System;
using System.Collections.Generic;
using System.Linq;
using EFT_LORDATIX.Errorhandling;
using EFT_LORDATIX.Models;
using EFT_LORDATIX.Terminal;
using NLog;

namespace EFT_RENLAREX
{
    /// <summary>
    /// Turns the pinpad's caret reply (or an error reply "…^responsecode^NN" built by the plug-in)
    /// into the EftAnswer XML model sent back to the POS.
    /// </summary>
    public class GeneratePOSXML
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A numeric response code below 50 is an approval (Result SUCCESS with the card, amount,
        /// reference and receipts). 50 to 85 is a decline by the host, answered as
        /// TRANSACTION_DECLINED; other codes map through PosResponseCodes (95 gives CANCELLED).
        /// A reply without a response code is an invalid response.
        /// </summary>
        public PosResponseXmlModel PosXml(string pinpadReply, EFTValues eftValues)
        {
            TerminalResponseModel response = new TerminalResponseModel(pinpadReply);
            Error error;
            int code;

            if (!response.isValid())
            {
                Logger.Error("Invalid pinpad response: " + pinpadReply);
                error = PosResponseCodes.INVALID_TRANSACTION_RESPONSE;
            }
            else if (int.TryParse(response.ResponseCode, out code) && code >= 0 && code < 50)
            {
                return new PosResponseXmlModel(response, eftValues);
            }
            else if (int.TryParse(response.ResponseCode, out code) && code >= 50 && code < 86)
            {
                Logger.Info("Transaction declined: " + response.ResponseCode + " " + response.ResponseDetails);
                error = PosResponseCodes.TRANSACTION_DECLINED;
            }
            else
            {
                error = PosResponseCodes.GetErrorByCode(response.ResponseCode);
            }

            string result = error == PosResponseCodes.TRANSACTION_CANCELLED ? PosResponseXmlModel.RESULT_CANCELLED : PosResponseXmlModel.RESULT_ERROR;
            return new PosResponseXmlModel(error.Code.ToString(), result, error.Description, eftValues);
        }
    }
}

namespace EFT_LORDATIX.Models
{
    public partial class PosResponseXmlModel
    {
        /// <summary>
        /// Builds the standard XML response to the POS from an approved pinpad reply. Amounts come
        /// in cents; the terminal's invoice number is the reference the POS sends back for voids
        /// and completions.
        /// </summary>
        public PosResponseXmlModel(TerminalResponseModel response, EFTValues eftValues) : this(eftValues)
        {
            Result = RESULT_SUCCESS;
            Description = response.ResponseDetails;
            MaskedFolio = response.CardAccount;
            Authorization = response.ApprovalCode;
            CardType = response.DetermineCardType();
            Amount = response.FormatAmount(response.TotalAmount);
            TipAmount = response.FormatAmount(response.TipAmount);
            SurchargeAmount = response.FormatAmount(response.SurchargeAmount);
            EntryMode = response.EntryMode;
            RefNo = response.InvoiceNumber;
            CardholderName = response.CardholderName;
            TokenData = response.TokenData;
            if (eftValues != null) InvoiceNo = eftValues.invoice;

            // Receipt lines are separated by new lines; a report or reprint comes as reportreceipt.
            CustomerReceipt = ReceiptLines(response.CustomerReceipt ?? response.ReportReceipt);
            MerchantReceipt = ReceiptLines(response.MerchantReceipt);
        }

        private static List<string> ReceiptLines(string receipt)
        {
            if (string.IsNullOrEmpty(receipt)) return null;
            return receipt.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.TrimEnd()).ToList();
        }
    }
}
