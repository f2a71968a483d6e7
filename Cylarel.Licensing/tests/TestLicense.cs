/*
 * Acts as the licence issuer for the tests: it makes a Rijndael key and an RSA key pair once per
 * run, hands them to the library through LicensedThing in composed form, and encrypts licences
 * with the same key. Xml builds the licence text, Write encrypts it into the License folder beside
 * the test module, Load validates LicensedThing through LicenseManager, and Clean removes the file
 * and the registry copy. Key and Parameters read Symmetric and Rsa, and static initializers run in
 * textual order, so those two fields must stay declared first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Cylarel.Licensing.Mobile;
using Cylarel.Licensing.Mobile.ComponentModel;
using Xunit;

// The tests share the registry, the License folder and the NTP server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cylarel.Licensing.Tests
{
    /// <summary>The tests' own licensed class, with key material made for it alone.</summary>
    [LicenseProvider(typeof(MobileLicenseProvider))]
    public class LicensedThing : ILicenseKeyProvider
    {
        public string LicenseParameters => TestLicense.Parameters;
        public string LicenseKey => TestLicense.Key;
        public string LicenseFileName { get; set; } = TestLicense.FileName;
        public bool BypassExpirationCheck => false;
        public bool UseMachineKeyStore => false;
        /// <summary>
        /// Selects the Rijndael service, the cipher that TestLicense encrypts with.
        /// </summary>
        public int ServiceIndex => License.Rijndael;
        public bool EmbeddedOnly { get; set; }
        public bool BypassSignatureForEmbedded => false;
        public Assembly EmbeddedLicenseAssembly { get; set; }
    }

    /// <summary>Makes the key material and writes licences as their issuer would.</summary>
    public static class TestLicense
    {
        public const string FileName = "LicensedThing.lic";
        public const string StaticUnlockPart = "ABCD";
        /// <summary>
        /// A new random key and IV each run, so licences written by an earlier run cannot be read.
        /// </summary>
        public static readonly RijndaelManaged Symmetric = new RijndaelManaged();
        public static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider(1024);
        /// <summary>
        /// The key XML is composed, turned into UTF-16 bytes and Base64-encoded.
        /// </summary>
        public static readonly string Key = Convert.ToBase64String(Encoding.Unicode.GetBytes(Compose(
            "<Key IV=\"" + Convert.ToBase64String(Symmetric.IV) + "\" Key=\"" + Convert.ToBase64String(Symmetric.Key) + "\"/>")));
        /// <summary>
        /// Carries the RSA public key and a signature over the static unlock text in UTF-16.
        /// </summary>
        public static readonly string Parameters = Compose("<Parameters><XML>" + Rsa.ToXmlString(false) + "</XML><Signature>"
            + Convert.ToBase64String(Rsa.SignData(Encoding.Unicode.GetBytes(StaticUnlockPart), "SHA1")) + "</Signature></Parameters>");
        public static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(LicensedThing).Module.FullyQualifiedName), "License");
        public static readonly string FilePath = Path.Combine(Folder, FileName);

        /// <summary>The inverse of Validator.DeCompose, which only reorders characters.</summary>
        private static string Compose(string asPlain)
        {
            // Characters 1 to n mark each position, so DeCompose shows where each one goes: if it
            // returns (char)3 first, plain[0] is placed at index 2, and DeCompose later reads it
            // back from there into first place.
            string sOrder = Validator.DeCompose(new string(Enumerable.Range(1, asPlain.Length).Select(i => (char)i).ToArray()));
            char[] acComposed = new char[asPlain.Length];
            for (int i = 0; i < asPlain.Length; i++)
            {
                acComposed[sOrder[i] - 1] = asPlain[i];
            }
            return new string(acComposed);
        }

        public static byte[] Encrypt(string asPlain)
        {
            byte[] baPlain = Encoding.UTF8.GetBytes(asPlain);
            // Each call makes a new encryptor with the shared key and IV, so equal text always
            // gives equal bytes.
            return Symmetric.CreateEncryptor().TransformFinalBlock(baPlain, 0, baPlain.Length);
        }

        public static string Decrypt(byte[] abaEncrypted)
        {
            return Encoding.UTF8.GetString(Symmetric.CreateDecryptor().TransformFinalBlock(abaEncrypted, 0, abaEncrypted.Length));
        }

        /// <summary>A licence for this test assembly's company, product and version.</summary>
        public static string Xml(string asCustomer = "", string asFormats = "", string asProduct = null, bool abSigned = true)
        {
            Assembly oAssembly = typeof(TestLicense).Assembly;
            // By default the product is the test assembly's own, so the licence matches; any other
            // name makes it invalid.
            asProduct = asProduct ?? oAssembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            return "<Cylarel.License><ProductDescription License=\"Test\" LicenseID=\"L1\" Company=\""
                + oAssembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company + "\" Name=\"" + asProduct
                + "\" Version=\"" + oAssembly.GetName().Version + "\" UKM=\"" + Convert.ToBase64String(Encrypt("{S" + StaticUnlockPart + "}"))
                + "\"/><Customer CustomerID=\"C1\" " + asCustomer + "/>" + asFormats
                + (abSigned ? "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo><Reference URI=\"#License\">"
                    + "<DigestValue>AA==</DigestValue></Reference></SignedInfo><Object Id=\"License\"/></Signature>" : "")
                + "</Cylarel.License>";
        }

        public static void Write(string asXml, string asPath = null)
        {
            // Creates the folder first, because Clean deletes only the file.
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(asPath ?? FilePath, Encrypt(asXml));
        }

        public static License Load(LicensedThing aoThing = null)
        {
            aoThing = aoThing ?? new LicensedThing();
            License oLicense = LicenseManager.Validate(typeof(LicensedThing), aoThing);
            // Points LicensedAssembly at the assembly that Xml takes the company, product and
            // version from.
            oLicense.LicensedAssembly = typeof(LicensedThing).Assembly;
            return oLicense;
        }

        /// <summary>Removes the licence file and its stored copy.</summary>
        public static void Clean()
        {
            File.Delete(FilePath);
            // ClearRegistry is given the same Key that the licences are loaded with.
            new Validator(null, null, null, null, null).ClearRegistry(Key);
        }
    }
}
