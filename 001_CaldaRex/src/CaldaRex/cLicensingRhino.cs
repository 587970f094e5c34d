using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace CaldaRex
{
    /// <summary>
    /// Signed XML licence: the root element carries id, expiration, type and further attributes,
    /// holds a name element and an XML signature made by the private half of the public key.
    /// </summary>
    public class cLicensingRhino
    {
        public enum enmLicenseType
        {
            TRIAL,
            USER,
            DemoLicense
        }

        public class LicenseValidator
        {
            private string mPublicKey;
            private string mLicensePath;

            public enmLicenseType LicenseType;
            public IDictionary<string, string> LicenseAttributes;
            public string Name;

            /// <param name="publicKey">RSA veřejný klíč v XML</param>
            /// <param name="licensePath">soubor licence</param>
            public LicenseValidator(string publicKey, string licensePath)
            {
                mPublicKey = publicKey;
                mLicensePath = licensePath;
            }

            /// <summary>
            /// Throws when the file can't be read, the signature does not verify or the licence
            /// has expired.
            /// </summary>
            public void AssertValidLicense()
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(mLicensePath);

                XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                    throw new Exception("Licence není podepsána.");
                SignedXml signedXml = new SignedXml(doc);
                signedXml.LoadXml((XmlElement)signatures[0]);
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(mPublicKey);
                    if (!signedXml.CheckSignature(rsa))
                        throw new Exception("Podpis licence není platný.");
                }

                XmlElement license = doc.DocumentElement;
                DateTime expiration = XmlConvert.ToDateTime(license.GetAttribute("expiration"), XmlDateTimeSerializationMode.Utc);
                if (expiration < DateTime.UtcNow)
                    throw new Exception(string.Format("Licence vypršela {0}.", expiration));

                LicenseType = (enmLicenseType)Enum.Parse(typeof(enmLicenseType), license.GetAttribute("type"));
                XmlElement name = license["name"];
                Name = (name == null) ? null : name.InnerText;
                LicenseAttributes = new Dictionary<string, string>();
                foreach (XmlAttribute attribute in license.Attributes)
                {
                    if (attribute.Name != "id" && attribute.Name != "expiration" && attribute.Name != "type")
                        LicenseAttributes.Add(attribute.Name, attribute.Value);
                }
            }
        }
    }
}
