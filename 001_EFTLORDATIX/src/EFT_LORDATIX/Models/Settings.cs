/*
 * Holds the terminal address, merchant license values and timeout. Each getter returns the value
 * given to the constructor or, when that is null or empty, the matching entry from the shared
 * PosReceiver.data table. canPerformLicenseCheck is built on these getters, so its answer depends
 * on both sources.
 */
using System;
using EFT_RENLAREX;

namespace EFT_LORDATIX.Models
{
    public class Settings
    {
        /// <summary>
        /// IMPORTANT. This file assumes 'settings' element is underneath 'transaction' element.
        /// </summary>
        public Settings() { }
        public Settings(string ipAddress, string merchantToken, string postalCode, string storeId, string timeout)
        {
            this.ipAddress = ipAddress;
            this.merchantToken = merchantToken;
            this.postalCode = postalCode;
            this.storeId = storeId;
            this.timeout = timeout;
        }

        private string ipAddress;
        private string merchantToken;
        private string postalCode;
        private string storeId;
        private string timeout;

        public String getIpAddress()
        {
            if (null == ipAddress || ipAddress.Length == 0)
            {
                // An empty string counts as unset, so Settings("", ...) still reads the shared
                // ipAddress entry.
                return PosReceiver.data["ipAddress"];
            } else
                return ipAddress;
        }

        public String getMerchantToken()
        {
            if (null == merchantToken || merchantToken.Length == 0)
            {
                return PosReceiver.data["merchantToken"];
            } else
            return merchantToken;
        }

        public String getPostalCode()
        {
            if ( null == postalCode || postalCode.Length == 0)
            {
                // The fallback keys differ from the field names: postal code reads merchantPostal
                // and store id reads merchantStore.
                return PosReceiver.data["merchantPostal"];
            }
            else
            return postalCode;
        }

        public String getStoreId()
        {
            if (null == storeId || storeId.Length == 0 )
            {
                return PosReceiver.data["merchantStore"];
            } else return storeId;
        }

        /// <summary>
        /// Uses three levels: the value given here, then a non-empty shared timeout entry, then the
        /// text 120 as the last default.
        /// </summary>
        public String getTimeout()
        {
            if (null == timeout || timeout.Length == 0 )
            {
                if (null != PosReceiver.data["timeout"] && PosReceiver.data["timeout"].Length > 0)
                    return PosReceiver.data["timeout"];
                else
                    return "120";
            }
            else
                return timeout;
        }

        /// <summary>
        /// True only when store id, postal code and merchant token are all non-empty after
        /// fallback; IP address and timeout play no part. Each getter runs twice and reads the
        /// shared table again.
        /// </summary>
        public Boolean canPerformLicenseCheck()
        {
            return null != getStoreId() && getStoreId().Length > 0 &&
                 null != getPostalCode() && getPostalCode().Length > 0 &&
                 null != getMerchantToken() && getMerchantToken().Length > 0;
        }
    }
}
