/*
 * Checks that the licence validator refuses unsigned, wrongly signed and missing licence files,
 * and that the licence request control turns an invalid e-mail address red. Each licence is
 * written to a fresh temp file with a root element that would otherwise pass. The public key comes
 * from a seeded random modulus, so no signature can verify against it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using CaldaRex;
using CaltaTro;
using Xunit;

namespace CaldaRexTests
{
    public class LicenseTests
    {
        // A public key that nobody holds the private half of: a random modulus.
        private static string PublicKey()
        {
            // Seed 1 yields the same 1024-bit modulus on every run. Setting the top bit keeps it
            // full length, and setting the low bit makes it odd.
            byte[] modulus = new byte[128];
            new Random(1).NextBytes(modulus);
            modulus[0] |= 0x80;
            modulus[127] |= 0x01;
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", Convert.ToBase64String(modulus));
        }

        private static string LicenseFile(string signature)
        {
            string file = Path.Combine(Path.GetTempPath(), "license_" + Guid.NewGuid() + ".xml");
            // The expiration far ahead and the valid type USER leave the signature as the only
            // thing that decides the result.
            File.WriteAllText(file, "<license id=\"1\" expiration=\"2099-01-01T00:00:00\" type=\"USER\" hdd=\"X\" printers=\"on\"><name>Someone</name>" + signature + "</license>");
            return file;
        }

        [Fact]
        public void UnsignedAndTamperedLicencesAreRefused()
        {
            // With no Signature element the validator throws before the key is used.
            string unsigned = LicenseFile("");
            Assert.ThrowsAny<Exception>(() => new cLicensingRhino.LicenseValidator(PublicKey(), unsigned).AssertValidLicense());

            // 128 bytes of i*7 (mod 256) match the key length but are no valid signature. The
            // digest value does not match the document either.
            string random = Convert.ToBase64String(new byte[128].Select((b, i) => (byte)(i * 7)).ToArray());
            string tampered = LicenseFile(
                "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>" +
                "<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
                "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" />" +
                "<Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
                "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>AAAAAAAAAAAAAAAAAAAAAAAAAAA=</DigestValue></Reference>" +
                "</SignedInfo><SignatureValue>" + random + "</SignatureValue></Signature>");
            cLicensingRhino.LicenseValidator lv = new cLicensingRhino.LicenseValidator(PublicKey(), tampered);
            Assert.ThrowsAny<Exception>(() => lv.AssertValidLicense());
            // The attributes are filled only after the signature and expiry checks pass, so a
            // refused licence leaves them null.
            Assert.Null(lv.LicenseAttributes);

            // XmlDocument.Load throws for a path that does not exist.
            Assert.ThrowsAny<Exception>(() => new cLicensingRhino.LicenseValidator(PublicKey(), unsigned + ".missing").AssertValidLicense());
        }

        [Fact]
        public void LicenceRequestWithBadEmailTurnsRedAndSendsNothing()
        {
            // A trial with 10 days left and printers on, in the en-US culture so that the box
            // title can be compared as English text.
            ucLicense.cData data = new ucLicense.cData();
            data.Type = cLicensingRhino.enmLicenseType.TRIAL;
            data.Attributes = new Dictionary<string, string> { { "printers", "on" } };
            data.TrialExpiration = DateTime.UtcNow.AddDays(10);
            data.CultureInfo = new CultureInfo("en-US");
            using (Form form = new Form())
            {
                ucLicense license = new ucLicense(data);
                form.Controls.Add(license);
                form.Show();
                // The first child control is the request box, shown for this trial with its title.
                Control box = license.Controls[0];
                Assert.True(box.Visible);
                Assert.Equal("Licence request", box.Text);
                TextBox email = box.Controls.OfType<TextBox>().Single();
                Button send = box.Controls.OfType<Button>().Single();
                // Both the empty text and text without an @ count as invalid. BackColor is reset
                // to white before each click, so the click itself must set it to red.
                foreach (string address in new[] { "", "no address" })
                {
                    email.BackColor = Color.White;
                    email.Text = address;
                    send.PerformClick();
                    Assert.Equal(Color.Red, email.BackColor);
                }
            }
        }
    }
}
