/*
 * Serializes one transaction request into indented XML text. The output has an eftrequest root, a
 * transaction element and a settings element nested inside it. A caller fills the transaction
 * property, whose constructor already creates its settings, and then calls buildXmlString, which
 * writes fixed tag names in a fixed order. StartTag, EndTag and ApplyIndentation share the
 * indentationCounter field: opening a block raises it and closing one lowers it, so each nesting
 * level adds two spaces.
 */
using System;
using System.Text;
using Tyro.Integ;

namespace EFT_LORDATIX.Models
{
    public class EftRequestModel
    {
        /// <summary>
        /// Element names written by buildXmlString; StartTag and EndTag trim them, so surrounding
        /// spaces never reach the output.
        /// </summary>
        private readonly string TAG_EFTRequest = "eftrequest";
        private readonly string TAG_transaction = "transaction";
        private readonly string TAG_type = "type";
        private readonly string TAG_id = "id";
        private readonly string TAG_merchant = "merchant";
        private readonly string TAG_employe = "employe";
        private readonly string TAG_invoice = "invoice";
        private readonly string TAG_paymentNumber = "paymentnumber";
        private readonly string TAG_askForTip = "askfortip";
        private readonly string TAG_identity = "identity";
        private readonly string TAG_amount = "amount";
        private readonly string TAG_authorization = "authorization";
        private readonly string TAG_refdata = "refdata";
        private readonly string TAG_refno = "refno";
        private readonly string TAG_settings = "settings";
        private readonly string TAG_ipaddress = "ipaddress";
        private readonly string TAG_license = "license";
        private readonly string TAG_postalcode = "postalcode";
        private readonly string TAG_storeid = "storeid";

        /// <summary>
        /// Current nesting depth shared by the tag helpers; buildXmlString resets it to zero so
        /// that a second call starts at the margin again.
        /// </summary>
        private int indentationCounter = 0;

        public EftRequestModel()
        {
            // Created here so buildXmlString can read transaction and its settings on a fresh
            // model without null checks.
            transaction = new Transaction();
        }

        /// <summary>
        /// Returns one element per line. Example with only Amount set to 12.50: eftrequest sits at
        /// column 0, transaction at 2 spaces, &lt;amount&gt;12.50&lt;/amount&gt; at 4 spaces, and
        /// every unset field is an empty tag such as &lt;type/&gt;. The settings children sit at 6
        /// spaces. Terminal and Timeout are never written.
        /// </summary>
        public string buildXmlString()
        {
            // Without this reset, a depth left over from an earlier call would shift every line.
            indentationCounter = 0;
            StringBuilder xml = new StringBuilder();
            
            // Block openings pass true so that the children written after them sit one level
            // deeper.
            xml.AppendLine(StartTag(TAG_EFTRequest, true));

            xml.AppendLine(StartTag(TAG_transaction, true));
            xml.AppendLine(CreateTag(TAG_type, transaction.Type));
            xml.AppendLine(CreateTag(TAG_id, this.transaction.Id));
            xml.AppendLine(CreateTag(TAG_merchant, this.transaction.Merchant));
            xml.AppendLine(CreateTag(TAG_employe, this.transaction.Employe));
            xml.AppendLine(CreateTag(TAG_invoice, this.transaction.Invoice));
            xml.AppendLine(CreateTag(TAG_paymentNumber, this.transaction.PaymentNumber));
            xml.AppendLine(CreateTag(TAG_askForTip, this.transaction.AskForTip));
            xml.AppendLine(CreateTag(TAG_identity, this.transaction.Identity));
            xml.AppendLine(CreateTag(TAG_amount, this.transaction.Amount));
            xml.AppendLine(CreateTag(TAG_authorization, this.transaction.Authorization));
            xml.AppendLine(CreateTag(TAG_refdata, this.transaction.RefData));
            xml.AppendLine(CreateTag(TAG_refno, this.transaction.RefNo));

            // Settings opens inside transaction and raises the depth from 2 to 3 for its four
            // children.
            xml.AppendLine(StartTag(TAG_settings, true));
            xml.AppendLine(CreateTag(TAG_ipaddress, this.transaction.settings.IpAddress));
            // The license element carries MerchantToken.
            xml.AppendLine(CreateTag(TAG_license, this.transaction.settings.MerchantToken));
            xml.AppendLine(CreateTag(TAG_postalcode, this.transaction.settings.PostalCode));
            xml.AppendLine(CreateTag(TAG_storeid, this.transaction.settings.StoreId));
            // Decrements before indenting, so the closing tag lines up with its opening at depth
            // 2.
            xml.AppendLine(EndTag(TAG_settings, true));

            xml.AppendLine(EndTag(TAG_transaction, true, true));
            // After this the counter is back at zero, matching the reset at the start.
            xml.AppendLine(EndTag(TAG_EFTRequest, true, true));

            return xml.ToString();
        }

        /// <summary>
        /// Indents at the current depth first and increments afterwards, so the opening tag sits at
        /// its parent's level and only the lines after it move in.
        /// </summary>
        private string StartTag(string s, bool increment = false)
        {
            string result = "<" + s.Trim() + ">";
            result = ApplyIndentation(result);

            if (increment) indentationCounter++;

            return result;
        }

        /// <summary>
        /// Works in the reverse order from StartTag: it decrements first and then indents, so a
        /// closing block tag matches its opening. Inline closings pass indent false so they stay on
        /// the value's line.
        /// </summary>
        private string EndTag(string s, bool decrement = false, bool indent = true)
        {
            string result = "</" + s.Trim() + ">";

            if (decrement) indentationCounter--;

            if(indent) result = ApplyIndentation(result);
            return result;
        }

        /// <summary>
        /// Self-closing form, used for null or empty values.
        /// </summary>
        private string EmptyTag(string s)
        {
            string result = "<" + s.Trim() + "/>";
            result = ApplyIndentation(result);
            return result;
        }

        /// <summary>
        /// Values are escaped, so characters such as '&lt;' or '&amp;' are written as XML entities.
        /// Inline tags neither change nor repeat the indentation.
        /// </summary>
        private string CreateTag(string tag, string value)
        {
            // Null and empty are treated alike, so a value of "" gives <tag/> rather than an empty
            // pair.
            if (string.IsNullOrEmpty(value))
            {
                return EmptyTag(tag);
            }
            else
            {
                return StartTag(tag) + System.Security.SecurityElement.Escape(value) + EndTag(tag, false, false);
            }

        }
        
        /// <summary>
        /// Prepends two spaces per level, so depth 3 gives six leading spaces. A counter of zero or
        /// below adds none.
        /// </summary>
        private string ApplyIndentation(string s)
        {
            for (int i = 0; i < indentationCounter; i++)
            {
                s = "  " + s; 
            }
            return s;
        }


        public Transaction transaction { get; set; }

        public class Transaction
        {

            public Transaction()
            {
                // Created eagerly because buildXmlString reads the settings fields directly.
                settings = new Settings();
            }

            public Settings settings { get; set; }
            public String Type { get; set; }
            public String Id { get; set; }
            public String Merchant { get; set; }
            public String Employe { get; set; }
            public String Invoice { get; set; }
            public String PaymentNumber { get; set; }
            public String AskForTip { get; set; }
            public String Identity { get; set; }
            public String Amount { get; set; }
            public String Terminal { get; set; }
            public String RefData { get; set; }
            public String RefNo { get; set; }
            public String Authorization { get; set; }

            public class Settings
            {
                /// <summary>
                /// IMPORTANT. This file assumes 'settings' element is underneath 'transaction' element.
                /// </summary>
                public Settings() { }

                public String IpAddress { get; set; }
                public String MerchantToken { get; set; }
                public String PostalCode { get; set; }
                public String StoreId { get; set; }
                public String Timeout { get; set; }
            }
        }
    }
}
