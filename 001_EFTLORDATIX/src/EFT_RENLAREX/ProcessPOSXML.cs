/*
 * Turns a POS request message in XML into an EFTValues object for the payment flow. Each field is
 * fetched only after a case-insensitive substring test on the raw text. It is then looked up by
 * its exact tag name or its all-lowercase form. A configured mappingMode, which a Settings block
 * may override, renames pre-authorisation types to sale types. The finalize and modify-tip types
 * derive the tip from Amount and PreAmount. Any failure, including a missing required field, is
 * logged and yields a new empty EFTValues instead of an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using EFT_RENLAREX;
using EFT_LORDATIX;
using EFT_LORDATIX.Models;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace EFT_RENLAREX
{
    class ProcessPOSXML
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Process the POS request message. This will
        /// extract all the parameters passed from the POS
        /// </summary>
        /// <param name="xml">the xml to be processed</param>
        /// <returns>EFTValues object</returns>
        public EFTValues processIncomingXML(String xml)
        {
            // Every throw inside this try, explicit or caused by a missing element, ends in the
            // catch below. Callers can only detect failure through the empty EFTValues it returns.
            try
            {
                EFTValues values = new EFTValues();

                Logger.Info("Start processing POS request message..");
                Logger.Info("POS Request Message received, length: " + (xml == null ? 0 : xml.Length));

                XmlDocument xmlDoc = new XmlDocument();
                // Malformed or null XML throws here and takes the catch path.
                xmlDoc.LoadXml(xml); 
                XmlNodeList xnList = xmlDoc.GetElementsByTagName("EFTRequest");

                String mappingMode = "";
                try
                {
                    // mappingMode stays empty if the configuration lacks the entry or reading it
                    // fails. That disables type mapping unless the Settings block supplies 0 or 1.
                    mappingMode = PosReceiver.data["mappingMode"].Trim();
                }
                catch (Exception ex) { }

                //SETTINGS
                int firstIndex = xml.ToLower().IndexOf("<settings>");
                int lastIndex = xml.ToLower().IndexOf("</settings>");
                
                // Indexes come from the lowercased text but are applied to the original string, so
                // the tags match in any case. A closing tag placed before the opening one skips
                // the block.
                if (xml.ToLower().Contains("<settings>") && xml.ToLower().Contains("</settings>") && lastIndex > firstIndex)
                {
                    // 11 is the length of '</settings>', so the substring runs from the opening
                    // tag through the end of the closing tag. With firstIndex 10 and lastIndex 50
                    // it takes 51 characters, indices 10 to 60.
                    int indexLen = (lastIndex - firstIndex) + 11;
                    String settings = xml.Substring(firstIndex, indexLen);
                    XmlDocument settingsXmlDoc = new XmlDocument();
                    settingsXmlDoc.LoadXml(settings);

                    String ipAddress = "";
                    String license = "";
                    String postalCode = "";
                    String storeId = "";
                    String timeout = "";
                    
                    // Each setting missing from the block stays an empty string when passed to
                    // Settings.
                    if (settings.ToLower().Contains("ipaddress"))
                    {
                        XmlNodeList settingsList = GetElementsByTagName(settingsXmlDoc, "IpAddress");
                        ipAddress = settingsList[0].InnerText;
                    }
                    if (settings.ToLower().Contains("license"))
                    {
                        XmlNodeList settingsList = GetElementsByTagName(settingsXmlDoc, "License");
                        license = settingsList[0].InnerText;
                    }
                    if (settings.ToLower().Contains("postalcode"))
                    {
                        XmlNodeList settingsList = GetElementsByTagName(settingsXmlDoc, "PostalCode");
                        postalCode = settingsList[0].InnerText;
                    }
                    if (settings.ToLower().Contains("storeid"))
                    {
                        XmlNodeList settingsList = GetElementsByTagName(settingsXmlDoc, "StoreId");
                        storeId = settingsList[0].InnerText;
                    }
                    
                    if (settings.ToLower().Contains("mappingmode"))
                    {
                        XmlNodeList settingsList = GetElementsByTagName(settingsXmlDoc, "MappingMode");
                        String tempValue = settingsList[0].InnerText;
                        // Only '0' or '1' replace the configured mapping mode; any other value
                        // keeps it.
                        if (tempValue.Equals("0") || tempValue.Equals("1"))
                        {
                            mappingMode = tempValue;
                        }
                    }

                    if (settings.ToLower().Contains("timeout"))
                    {
                        XmlNodeList settingsList = GetElementsByTagName(settingsXmlDoc, "Timeout");
                        timeout = settingsList[0].InnerText;
                    }

                    values.settings = new Settings(ipAddress, license, postalCode, storeId, timeout);
                }
                else
                {
                    // Without a well-ordered Settings pair the default Settings object is used.
                    values.settings = new Settings();
                }
                //END OF SETTINGS

                if (xml.ToLower().Contains("posver"))
                {
                    XmlNodeList posVer = GetElementsByTagName(xmlDoc, "POSVer");
                    values.posVers = posVer[0].InnerText;
                }
                
                // Type is required. The substring test also matches 'type' inside other tags such
                // as ReportType. In that case an absent Type element gives a null node, and the
                // exception path follows.
                if (xml.ToLower().Contains("type"))
                {
                    XmlNodeList type = GetElementsByTagName(xmlDoc, "Type");
                    values.type = type[0].InnerText;
                    
                    // With mapping mode '1', EMVPREAUTH becomes emvsale, EMVFINALIZE becomes
                    // emvmodifytips, and both void pre-auth types become emvvoidsale. isMapped
                    // records whether a rename happened. Mapped types are lowercase, while
                    // unmapped ones keep the POS casing.
                    if (mappingMode.Equals("1"))
                    {
                        String mappedValue = "";
                        if (values.type.ToLower().Equals("emvpreauth"))
                        {
                            values.type = "emvsale";
                            mappedValue = "EMVPREAUTH to EMVSALE";
                        }
                        else if (values.type.ToLower().Equals("emvfinalize"))
                        {
                            values.type = "emvmodifytips";
                            mappedValue = "EMVFINALIZE to EMVMODIFYTIPS";
                        }
                        else if (values.type.ToLower().Equals("emvvoidpreauth"))
                        {
                            values.type = "emvvoidsale";
                            mappedValue = "EMVVOIDPREAUTH to EMVVOIDSALE";
                        }
                        else if (values.type.ToLower().Equals("emvvoidfinalize"))
                        {
                            values.type = "emvvoidsale";
                            mappedValue = "EMVVOIDFINALIZE to EMVVOIDSALE";
                        }

                        if (mappedValue.Count() > 0)
                        {
                            values.isMapped = true;
                            Logger.Info("POS Request XML mapped from type " + mappedValue);
                        }
                        else
                        {
                            values.isMapped = false;
                        }

                    }
                    else
                    {
                        values.isMapped = false;
                    }
                }
                else 
                    throw new Exception("Type field Missing");


                // closebatch, ping, report and reprint skip the transaction fields. Every other
                // type must carry Id, Merchant, Employe, Invoice, PaymentNumber, Identity and,
                // except finalize, Amount.
                if (!values.type.ToLower().Equals("closebatch") && 
                    !values.type.ToLower().Equals("ping") && 
                    !values.type.ToLower().Equals("report") &&
                    !values.type.ToLower().Equals("reprint"))
                {
                    // 'id' also occurs inside words such as Identity, so this test can pass
                    // without an Id element. Indexing the empty list then returns null, InnerText
                    // throws, and the method ends in the catch.
                    if (xml.ToLower().Contains("id"))
                    {
                        XmlNodeList id = GetElementsByTagName(xmlDoc, "Id");
                        values.id = id[0].InnerText;
                    }
                    else 
                        throw new Exception("ID field Missing");


                    if (xml.ToLower().Contains("merchant"))
                    {
                        XmlNodeList merchant = GetElementsByTagName(xmlDoc, "Merchant");
                        values.merchant = merchant[0].InnerText;
                    }
                    else 
                        throw new Exception("Merchant field Missing"); 


                    if (xml.ToLower().Contains("employe"))
                    {
                        XmlNodeList employee = GetElementsByTagName(xmlDoc, "Employe");
                        values.employe = employee[0].InnerText;
                    }
                    else 
                        throw new Exception("Employe field Missing");


                    if (xml.ToLower().Contains("invoice"))
                    {
                        XmlNodeList invoice = GetElementsByTagName(xmlDoc, "Invoice");
                        values.invoice = invoice[0].InnerText;
                    }
                    else 
                        throw new Exception("Invoice Field Missing");


                    if (xml.ToLower().Contains("paymentnumber"))
                    {
                        XmlNodeList payNum = GetElementsByTagName(xmlDoc, "PaymentNumber");
                        values.payNum = payNum[0].InnerText;
                    }
                    else 
                        throw new Exception("PaymentNumber field Missing");


                    if (xml.ToLower().Contains("identity"))
                    {
                        XmlNodeList identity = GetElementsByTagName(xmlDoc, "Identity");
                        values.identity = identity[0].InnerText;
                    }
                    else
                        throw new Exception("Identity Field Missing");


                    // Amount is also checked by element count, so a finalize message can omit it
                    // without reaching the exception path.
                    if (xml.ToLower().Contains("amount") && GetElementsByTagName(xmlDoc, "Amount").Count > 0)
                    {
                        XmlNodeList amt = GetElementsByTagName(xmlDoc, "Amount");
                        values.amt = amt[0].InnerText;
                    }
                    else if (!values.type.ToLower().Equals("finalize"))
                        throw new Exception("Amount Field Missing");
                }
               

                // The remaining fields are optional and stay unset when their text is absent.
                if (xml.ToLower().Contains("authorization"))
                {
                    XmlNodeList auth = GetElementsByTagName(xmlDoc, "Authorization");
                    values.auth = auth[0].InnerText;
                }


                if (xml.ToLower().Contains("forced"))
                {
                    XmlNodeList forced = GetElementsByTagName(xmlDoc, "Forced");
                    values.forced = forced[0].InnerText;
                }


                if (xml.ToLower().Contains("terminal"))
                {
                    XmlNodeList terminal = GetElementsByTagName(xmlDoc, "Terminal");
                    values.term = terminal[0].InnerText;
                }


                if (xml.ToLower().Contains("refdata"))
                {
                    XmlNodeList refData = GetElementsByTagName(xmlDoc, "RefData");
                    values.refData = refData[0].InnerText;
                }


                if (xml.ToLower().Contains("refno"))
                {
                    XmlNodeList refNo = GetElementsByTagName(xmlDoc, "RefNo");
                    values.refNo = refNo[0].InnerText;
                }


                if (xml.ToLower().Contains("tokendata"))
                {
                    XmlNodeList token = GetElementsByTagName(xmlDoc, "TokenData");
                    values.token = token[0].InnerText;
                }


                if (xml.ToLower().Contains("tipamount"))
                {
                    XmlNodeList tipAmount = GetElementsByTagName(xmlDoc, "TipAmount");
                    values.tipAmount = tipAmount[0].InnerText;
                }

                if (xml.ToLower().Contains("preamount"))
                {
                    XmlNodeList preAmount = GetElementsByTagName(xmlDoc, "PreAmount");
                    values.preAmount = preAmount[0].InnerText;
                }

                // PreauthGift is true only when its text is exactly '1' after trimming.
                if (xml.ToLower().Contains("preauthgift"))
                {
                    XmlNodeList preAuthGift = GetElementsByTagName(xmlDoc, "PreauthGift");

                    if (preAuthGift != null && preAuthGift.Count > 0 && preAuthGift[0] != null)
                        values.preauthgift = preAuthGift[0].InnerText.Trim().Equals("1");                     
                    else
                        values.preauthgift = false;
                }
                else
                {
                    values.preauthgift = false; //default
                }

                // 'gift' also matches inside PreauthGift, so the list may be empty here; the Count
                // test lets that case fall back to CARD. A Gift element reading 'true' in any case
                // selects the gift payment type string instead.
                if (xml.ToLower().Contains("gift"))
                {
                    XmlNodeList gift = GetElementsByTagName(xmlDoc, "Gift");

                    if (gift != null && gift.Count > 0 && gift[0] != null && gift[0].InnerText.Trim().ToLower().Equals("true"))
                    {
                        values.paymentTypeUsed = "PAYFACTO_DATACANDY";
                    }
                    else
                    {
                        values.paymentTypeUsed = "CARD";
                    }
                }
                else
                {
                    values.paymentTypeUsed = "CARD"; //default
                }

                if (xml.ToLower().Contains("surcharge"))
                {
                    XmlNodeList surcharge = GetElementsByTagName(xmlDoc, "Surcharge");
                    values.surchargeAmount = surcharge[0].InnerText;
                }


                // For these types Amount is the total including tip. Example: Amount '25.50' and
                // PreAmount '20' give tip 5.5, formatted '5.50', and amt becomes '20'; Amount '25'
                // gives '5.00'. If either value fails to parse, or Amount does not exceed
                // PreAmount, tipAmount becomes '0', replacing any TipAmount read above.
                if (values.type.ToLower().Equals("emvfinalize") || values.type.ToLower().Equals("emvmodifytips") || values.type.ToLower().Equals("emvadjustfinalize"))
                {
                    double tip = 0;
                    double preAmount = 0;
                    if (double.TryParse(values.amt, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tip) && double.TryParse(values.preAmount, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out preAmount))
                    {
                        if (tip > preAmount)
                        {
                            values.tipAmount = Math.Round((tip - preAmount), 2).ToString(CultureInfo.InvariantCulture);

                            if (!values.tipAmount.Contains("."))
                            {
                                values.tipAmount += ".00";
                            }
                            else if (values.tipAmount.LastIndexOf(".") == values.tipAmount.Length - 2)
                            {
                                values.tipAmount += "0";
                            }

                            // amt is reset to the pre-authorised amount so the base amount and
                            // tipAmount are reported separately.
                            values.amt = values.preAmount;
                        }
                        else
                        {
                            values.tipAmount = "0";
                        }
                    }
                    else
                    {
                        values.tipAmount = "0";
                    }
                }

                if (xml.ToLower().Contains("taxamount"))
                {
                    XmlNodeList taxamount = GetElementsByTagName(xmlDoc, "TaxAmount");
                    values.taxAmount = taxamount[0].InnerText;
                }

                Logger.Info("POS request message processed..");
                Logger.Info("Type: " + values.type + " , Id: " + values.id + " , Merchant: " + values.merchant + " , Employee: " + values.employe + " , Invoice: " + values.invoice + " , PaymentNumber: " + values.payNum + " , AskForTip: " + values.askTip + " , Identity: " + values.identity + " , Authorization: " + values.auth + " , Forced: " + values.forced + " , Amount: " + values.amt + " , Terminal: " + values.term + " , RefData: " + values.refData + " , RefNo: " + values.refNo + " ,TipAmount: " + values.tipAmount + " ,TaxAmount: " + values.taxAmount);
                
                // ReportType is required for report. Its absence throws, and the whole message
                // comes back as an empty EFTValues.
                if (values.type.ToLower().Equals("report"))
                {
                   
                    if (xml.ToLower().Contains("reporttype"))
                    {
                        XmlNodeList reportType = GetElementsByTagName(xmlDoc, "ReportType");                   
                        values.ReportType = ReportTypeParser.Parse(reportType[0].InnerText);
                    }
                    else
                        throw new Exception("ReportType field is missing");
                }

                if (values.type.ToLower().Equals("reprint"))
                {
                    if (xml.ToLower().Contains("reprinttype"))
                    {
                        XmlNodeList reprintType = GetElementsByTagName(xmlDoc, "ReprintType");
                        values.ReprintType = ReprintTypeParser.Parse(reprintType[0].InnerText);

                        // Reprint by INVOICE needs an Invoice element, and reprint by SEQUENCE
                        // needs a Sequence element; other reprint types need neither.
                        if (values.ReprintType == ReprintType.INVOICE)
                        {
                            if (!xml.ToLower().Contains("invoice"))
                                throw new Exception("Invoice field is missing");
                            
                            // Invoice is read here because reprint skips the transaction-field
                            // block above.
                            XmlNodeList invoice = GetElementsByTagName(xmlDoc, "Invoice");
                            values.invoice = invoice[0].InnerText;
                        }

                        if (values.ReprintType == ReprintType.SEQUENCE)
                        {
                            if (!xml.ToLower().Contains("sequence"))
                                throw new Exception("Sequence field is missing");

                            XmlNodeList sequence = GetElementsByTagName(xmlDoc, "Sequence");
                            values.sequence = sequence[0].InnerText;
                        }
                    }
                    else
                        throw new Exception("ReprintType field is missing");
                }

                return values;
            }
            catch (Exception e)
            {
                Logger.Error("Error in processing the POS request message: " + e.Message);
                return new EFTValues();
            }
        }

        /// <summary>
        /// Tries the exact tag name first and, only when nothing matches, the all-lowercase name:
        /// 'PaymentNumber', then 'paymentnumber'. Other casings such as 'PAYMENTNUMBER' give an
        /// empty list, whose [0] is null.
        /// </summary>
        private XmlNodeList GetElementsByTagName(XmlDocument doc, String s)
        {
            XmlNodeList lst = doc.GetElementsByTagName(s);

            if (lst.Count == 0)
            {
                lst = doc.GetElementsByTagName(s.ToLower());
            }

            return lst;
        }
    }
}
