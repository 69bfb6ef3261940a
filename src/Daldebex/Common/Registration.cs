using System;

namespace Daldebex.Common
{
    /// <summary>
    /// Trial and activation state, read afresh from HiddenData on every call.
    /// Licence: the activation server answers a good key with "base64 signature:base64 data",
    /// data being "productId|customerId|fullName|emailAddress|country" and the signature the
    /// vendor's RSA/SHA-1 one over it that Crypt checks (1024-bit key, so 128 bytes). REGO holds
    /// only 233 chars, so the licence is kept as compactly as that allows: the 128 signature bytes
    /// one char each, then the data text, leaving 105 chars for the data (Base64 would take 172
    /// for the signature alone). A longer licence would run into the DATE area.
    /// </summary>
    class Registration
    {
        private const int SIGNATURE_SIZE = 128;

        private static Registration instance;

        private VLog logger = new VLog();
        private HiddenData hiddenData;
        private string errorMessage;

        private Registration()
        {
            hiddenData = new HiddenData(logger);
        }

        public static Registration getInstance()
        {
            if (instance == null)
            {
                instance = new Registration();
            }
            return instance;
        }

        /// <summary>
        /// The trial starts at the first run: with no valid date stored, now is stored. A trial
        /// whose start cannot be stored is over.
        /// </summary>
        public bool isExpired()
        {
            DateTime start = hiddenData.getHiddenDate();
            if (start == DateTime.MinValue)
            {
                hiddenData.setHiddenDate(DateTime.Now);
                start = hiddenData.getHiddenDate();
            }
            return start == DateTime.MinValue || (DateTime.Now - start).TotalDays > DaldebexConstants.EXPIRY_DAYS;
        }

        public bool isRegistered()
        {
            return Customer != null;
        }

        /// <summary>
        /// The customer named by the stored licence, or null when it fails Crypt's check or is
        /// for another product.
        /// </summary>
        public CustomerDetails Customer
        {
            get
            {
                try
                {
                    string stored = hiddenData.getHiddenString(HIDDEN_VALUE.REGO);
                    string signature = Convert.ToBase64String(toBytes(stored.Substring(0, SIGNATURE_SIZE)));
                    string data = Convert.ToBase64String(toBytes(stored.Substring(SIGNATURE_SIZE)));
                    return readLicence(new Crypt().extract(signature, data));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private CustomerDetails readLicence(string data)
        {
            string[] fields = data.Split('|');
            if (fields.Length != 5 || fields[0] != Convert.ToString(BuildInfo.GetProductId()))
            {
                return null;
            }
            CustomerDetails customer = new CustomerDetails();
            customer.Id = Convert.ToInt32(fields[1]);
            customer.FullName = fields[2];
            customer.EmailAddress = fields[3];
            customer.Country = fields[4];
            return customer;
        }

        /// <summary>
        /// Stores the server's response only when Crypt verifies it and it is for this product;
        /// otherwise the response is the error message.
        /// </summary>
        public bool activateProduct(string response)
        {
            errorMessage = response;
            try
            {
                string[] parts = response.Split(':');
                string data = new Crypt().extract(parts[0], parts[1]);
                if (readLicence(data) != null)
                {
                    char[] signature = Array.ConvertAll(Convert.FromBase64String(parts[0]), b => (char)b);
                    hiddenData.setHiddenString(HIDDEN_VALUE.REGO, new string(signature) + data);
                    log("Product activated");
                    return true;
                }
            }
            catch (Exception e)
            {
                log("Activation refused", e);
            }
            return false;
        }

        private byte[] toBytes(string s)
        {
            return Array.ConvertAll(s.ToCharArray(), c => (byte)c);
        }

        public string getErrorMessage()
        {
            return errorMessage;
        }

        public bool deactivateProduct()
        {
            try
            {
                hiddenData.setHiddenString(HIDDEN_VALUE.REGO, "");
                log("Product deactivated");
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                log("Deactivation failed", e);
                return false;
            }
        }

        public int activationProductId()
        {
            return BuildInfo.GetProductId();
        }

        public string[] activationDetails()
        {
            return new string[]
            {
                "Machine=" + Environment.MachineName,
                "User=" + Environment.UserName,
                "OS=" + BuildInfo.OSVersion(),
                "Processors=" + Environment.ProcessorCount,
                "Version=" + BuildInfo.getVersionInfo()
            };
        }

        /// <summary>
        /// The same lines each ending in ";", as the offline request joins them with nothing
        /// between.
        /// </summary>
        public string[] activationDetailsForOffline()
        {
            return Array.ConvertAll(activationDetails(), line => line + ";");
        }

        public int affiliateId()
        {
            return DaldebexConstants.DEFAULT_AFFILIATE_ID;
        }

        public void LogStartup()
        {
            log("Product: " + BuildInfo.getProductName() + " " + BuildInfo.getFullVersionString() + " (id " + activationProductId() + ")");
            log("OS: " + BuildInfo.OSVersion());
            log("Registered: " + isRegistered() + ", Expired: " + isExpired());
        }

        public void log(string msg)
        {
            logger.log(msg);
        }

        public void log(string msg, Exception e)
        {
            logger.log(msg, e);
        }
    }
}
