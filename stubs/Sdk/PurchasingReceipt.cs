// Stand-in for the store's receipt signature (Google Play signs each purchase; Unity IAP hands the
// signed purchase on as Product.receipt). Used by the billing stand-in (Purchasing.cs), which issues
// receipts, and by the game server stand-in, which checks them; this file needs nothing but the
// base library, so the server can compile it in as it is.
//
// A receipt has Unity IAP's unified form:
//   {"Store":"GooglePlay","TransactionID":"<order id>","Payload":"<payload json as a string>"}
// and the payload Google Play's form: {"json":"<purchase json as a string>","signature":"<base64>"},
// the purchase json holding orderId, productId, purchaseTime, purchaseState, developerPayload and
// purchaseToken. Google signs the purchase json with its RSA key; here the signature is
// HMAC-SHA256 over the purchase json's UTF-8 bytes, keyed with SHA-256 of the setting
// BILLING_RECEIPT_KEY (an environment variable; when unset, of the text "billing stand-in").
// Both stand-ins read the same setting, so a receipt verifies only when the billing stand-in made it
// with that key and nobody changed the purchase json since.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public static class StandInReceipt
    {
        private const string m_kStore = "GooglePlay";

        private static readonly JsonSerializerOptions m_jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static byte[] key()
        {
            string setting = Environment.GetEnvironmentVariable("BILLING_RECEIPT_KEY");
            if (string.IsNullOrEmpty(setting))
            {
                setting = "billing stand-in";
            }
            return SHA256.HashData(Encoding.UTF8.GetBytes(setting));
        }

        private static string sign(string purchaseJson)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(key(), Encoding.UTF8.GetBytes(purchaseJson)));
        }

        /// <summary>
        /// Makes the signed receipt of one purchase.
        /// </summary>
        public static string Issue(string productId, string developerPayload, string orderId, string purchaseToken, long purchaseTimeMs)
        {
            string purchaseJson = JsonSerializer.Serialize(new
            {
                orderId = orderId,
                productId = productId,
                purchaseTime = purchaseTimeMs,
                purchaseState = 0,
                developerPayload = developerPayload,
                purchaseToken = purchaseToken
            }, m_jsonOptions);
            string payload = JsonSerializer.Serialize(new { json = purchaseJson, signature = sign(purchaseJson) }, m_jsonOptions);
            return JsonSerializer.Serialize(new { Store = m_kStore, TransactionID = orderId, Payload = payload }, m_jsonOptions);
        }

        /// <summary>
        /// True when the receipt is in the form above and its signature is the one the billing
        /// stand-in gives that purchase json; then the purchase's fields are set. Any other text
        /// gives false.
        /// </summary>
        public static bool Verify(string receipt, out string productId, out string developerPayload, out string orderId, out string purchaseToken)
        {
            productId = null;
            developerPayload = null;
            orderId = null;
            purchaseToken = null;
            if (string.IsNullOrEmpty(receipt))
            {
                return false;
            }
            try
            {
                using (JsonDocument receiptDoc = JsonDocument.Parse(receipt))
                {
                    if (receiptDoc.RootElement.GetProperty("Store").GetString() != m_kStore)
                    {
                        return false;
                    }
                    string payload = receiptDoc.RootElement.GetProperty("Payload").GetString();
                    using (JsonDocument payloadDoc = JsonDocument.Parse(payload))
                    {
                        string purchaseJson = payloadDoc.RootElement.GetProperty("json").GetString();
                        byte[] signature = Convert.FromBase64String(payloadDoc.RootElement.GetProperty("signature").GetString());
                        byte[] expected = Convert.FromBase64String(sign(purchaseJson));
                        if (!CryptographicOperations.FixedTimeEquals(signature, expected))
                        {
                            return false;
                        }
                        using (JsonDocument purchaseDoc = JsonDocument.Parse(purchaseJson))
                        {
                            JsonElement purchase = purchaseDoc.RootElement;
                            productId = purchase.GetProperty("productId").GetString();
                            developerPayload = purchase.GetProperty("developerPayload").GetString();
                            orderId = purchase.GetProperty("orderId").GetString();
                            purchaseToken = purchase.GetProperty("purchaseToken").GetString();
                        }
                    }
                }
                return true;
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException || e is System.Collections.Generic.KeyNotFoundException || e is ArgumentNullException)
            {
                return false;
            }
        }
    }
}
