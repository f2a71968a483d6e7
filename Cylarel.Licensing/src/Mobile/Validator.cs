/*
 * Decides whether a license XML document holds for the running assembly, the device and the keys
 * supplied. IsValid first compares the licensed assembly's company, product and version with the
 * ProductDescription element. It then walks each Format element and runs the verifier that
 * GetRuleValidator maps its Validator name to, stopping at the first failure and recording it in
 * IllegalValidator. The verifiers read and sometimes edit the shared XmlDocument, read owner data
 * from the registry and the device ID through WCE, and check keys. Key checks use a symmetric
 * cipher whose Key and IV come from licenseKey, and an RSA key and signatures unpacked from
 * licenseParameters through DeCompose. UnlockKeyInfo splits an unlock key along a decrypted format
 * mask, decrypts its blocks and yields the static text whose SHA-1 hash must match the stored
 * signature.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

using System.Reflection;
using Microsoft.Win32;


namespace Cylarel.Licensing.Mobile
{
    /// <summary>
    /// Holds the license document, the two encoded key strings and the License that owns them, and
    /// answers IsValid. LicensedAssembly must be set before IsValid is read. CallingAssembly is
    /// needed only for the VerifyAssembly* customer rules, and UnlockKey or ActivationKey only when
    /// the document does not already store a key. After a false result, IllegalValidator names the
    /// failing rule.
    /// </summary>
    public class Validator
    {
        /// <summary>Delegate used to return rule validators.</summary>
        private delegate bool RuleValidatorDelegate();

        #region Member Variables

        /// <summary>Contains the string used by this instance of the validator to decode the license doc.</summary>
        private string licenseKey;
        /// <summary>Contains the parameters used by this instance of the validator to verify the license doc.</summary>
        private string licenseParameters;
        /// <summary>Contains the one and only file that is loaded.</summary>
        private string licenseFile;

        /// <summary>Contains the license doc persisted in the Validator's constructor.</summary>
        private XmlDocument m_xmlLicenseDoc;
        /// <summary>Hold the unlock key if the validator has verified it.</summary>
        private string m_sUnlockKey;
        /// <summary>Hold the activation key if the validator has verified it.</summary>
        private string m_sActivationKey;
        /// <summary>Hold the calling assembly that uses the license.</summary>
        private Assembly callingAssembly;
        /// <summary>Hold the licensed assembly that defines the license.</summary>
        private Assembly licensedAssembly;
        /// <summary>Contains the attribute of the LicenseProvider that uses this Validator.</summary>
        private Dictionary<string, Attribute> m_Attributes = null;
        /// <summary>Hold is true if the validator has indicated that the license information should be saved.</summary>
        private bool m_bDoWriteLicense = false;
        /// <summary>Contains a string to identify der illegal validator.</summary>
        private string m_sIllegalValidator = null;
        /// <summary>Contains a string to describe the illegal validator.</summary>
        private string m_sIllegalValidatorDescription = null;
        /// <summary>Contains a description of the licensed product if product verification has failed.</summary>
        private string m_sIllegalProductDescription = null;

        /// <summary>
        /// The License whose settings steer the checks: AssemblyVersionFormat, the key modes and
        /// flags, ServiceIndex for the cipher choice, Now for dates, and Write, which the key
        /// verifiers and IsValid call after they change the document.
        /// </summary>
        private License m_License = null;

        /// <summary>
        /// User data cut from the unlock key by its U and u sections. VerifyUnlockKey(string) sets
        /// it as soon as a key's layout decodes; it stays empty until then.
        /// </summary>
        private string m_sUserData = "";

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores its arguments. The XmlDocument is kept by reference, so the later edits by
        /// VerifyComputerSystem and the key verifiers change the caller's own document object.
        /// asLicenseKey must be text that GetSymmetricAlgorithm can unpack. asLicenseParameters
        /// must be text that DeCompose turns into XML holding the signatures and the RSA key.
        /// </summary>
        public Validator(License aoLicense, string asLicenseKey, string asLicenseParameters, XmlDocument axmlLicenseDoc, string asLicenseFile)
        {
            m_License = aoLicense;

            licenseKey = asLicenseKey;
            licenseParameters = asLicenseParameters;
            m_xmlLicenseDoc = axmlLicenseDoc;
            licenseFile = asLicenseFile;
        }

        #endregion

        #region Verifiers
        #region AssemblyAttibute verifiers
        #region Generic Verifiers
        /// <summary>Verifies the company of the specified assembly.</summary>
        /// <param name="aoAssemblyToVerify">The assembly to verify.</param>
        /// <param name="asElementXPath">The XPath to the XmlElement the has the required for verification information.</param>
        /// <param name="asAttribute">The attribute to use for verification.</param>
        /// <returns>Returns true if the assemblies company matches the one in the license doc.</returns>
        private bool VerifyAssemblyCompany(Assembly aoAssemblyToVerify, string asElementXPath, string asAttribute)
        {
            bool bRetVal = false;

            // Takes the first element matching the XPath anywhere in the document. With no such
            // element, or no AssemblyCompanyAttribute on the assembly, the result is false and no
            // failure detail is recorded.
            XmlElement xeSpecificAssembly = (XmlElement)m_xmlLicenseDoc.SelectSingleNode(asElementXPath);
            if (xeSpecificAssembly != null)
            {
                AssemblyCompanyAttribute aoCompany = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(aoAssemblyToVerify, typeof(AssemblyCompanyAttribute));
                if (aoCompany != null)
                {
                    // Plain case-sensitive string equality. An attribute missing from the element
                    // reads as an empty string, so it only matches an empty company name.
                    if (aoCompany.Company == xeSpecificAssembly.GetAttribute(asAttribute))
                    {
                        bRetVal = true;
                    }
                    else
                    {
                        // The mismatching company is kept for IsValid, which appends it to
                        // IllegalValidator when the product description check fails.
                        m_sIllegalProductDescription = "Company: " + aoCompany.Company;
                    }
                }
            }

            return bRetVal;
        }
        /// <summary>Verifies the product of the specified assembly.</summary>
        /// <param name="aoAssemblyToVerify">The assembly to verify.</param>
        /// <param name="asElementXPath">The XPath to the XmlElement the has the required for verification information.</param>
        /// <param name="asAttribute">The attribute to use for verification.</param>
        /// <returns>Returns true if the assemblies product matches the one in the license doc.</returns>
        private bool VerifyAssemblyProduct(Assembly aoAssemblyToVerify, string asElementXPath, string asAttribute)
        {
            bool bRetVal = false;

            XmlElement xeSpecificAssembly = (XmlElement)m_xmlLicenseDoc.SelectSingleNode(asElementXPath);
            if (xeSpecificAssembly != null)
            {
                // Same shape as VerifyAssemblyCompany, applied to AssemblyProductAttribute. A
                // mismatch leaves "Product: " plus the assembly's product for the failure text.
                AssemblyProductAttribute aoProduct = (AssemblyProductAttribute)Attribute.GetCustomAttribute(aoAssemblyToVerify, typeof(AssemblyProductAttribute));
                if (aoProduct != null)
                {
                    if (aoProduct.Product == xeSpecificAssembly.GetAttribute(asAttribute))
                    {
                        bRetVal = true;
                    }
                    else
                    {
                        m_sIllegalProductDescription = "Product: " + aoProduct.Product;
                    }
                }
            }

            return bRetVal;
        }
        /// <summary>Verifies the version of the specified assembly.</summary>
        /// <remarks>Only the version parts enabled by the license's assembly version format are compared.</remarks>
        /// <param name="aoAssemblyToVerify">The assembly to verify.</param>
        /// <param name="asElementXPath">The XPath to the XmlElement the has the required for verification information.</param>
        /// <param name="asAttribute">The attribute to use for verification.</param>
        /// <returns>Returns true if the compared version numbers match the ones in the license doc.</returns>
        private bool VerifyAssemblyVersion(Assembly aoAssemblyToVerify, string asElementXPath, string asAttribute)
        {
            bool bRetVal = false;

            XmlElement xeSpecificAssembly = (XmlElement)m_xmlLicenseDoc.SelectSingleNode(asElementXPath);
            if (xeSpecificAssembly != null)
            {
                // The version compared is the assembly's own version from its name, not a file or
                // informational version.
                AssemblyName aoAssemblyName = aoAssemblyToVerify.GetName();
                if (aoAssemblyName != null)
                {
                    Version aoLicenceVersion = new Version(xeSpecificAssembly.GetAttribute(asAttribute));
                    // This default compares all four parts. A part is compared only when the
                    // format string contains it, whatever its value, because Version reports
                    // omitted parts as -1. A format of "1.1" therefore checks Major and Minor and
                    // ignores Build and Revision.
                    Version aoFormatVersion = new Version("1.1.1.1");
                    try
                    {
                        // A null AssemblyVersionFormat, or one that Version cannot parse, leaves
                        // the default in place.
                        aoFormatVersion = new Version(m_License.AssemblyVersionFormat);
                    }
                    catch{}
                    Version aoAssemblyVersion = aoAssemblyName.Version;
                    if (((aoFormatVersion.Major > -1) && (aoAssemblyVersion.Major == aoLicenceVersion.Major)) || (aoFormatVersion.Major < 0))
                    {
                        if (((aoFormatVersion.Minor > -1) && (aoAssemblyVersion.Minor == aoLicenceVersion.Minor)) || (aoFormatVersion.Minor < 0))
                        {
                            if (((aoFormatVersion.Build > -1) && (aoAssemblyVersion.Build == aoLicenceVersion.Build)) || (aoFormatVersion.Build < 0))
                            {
                                if (((aoFormatVersion.Revision > -1) && (aoAssemblyVersion.Revision == aoLicenceVersion.Revision)) || (aoFormatVersion.Revision < 0))
                                {
                                    bRetVal = true;
                                    return bRetVal;
                                }
                            }
                        }
                    }
                    // Reached only on a mismatch; it keeps the assembly's full version for the
                    // failure text.
                    m_sIllegalProductDescription = "Version: " + aoAssemblyName.Version.ToString();
                }
            }
            return bRetVal;
        }
        #endregion

        #region Specific ProductDescription Verifiers
        /// <summary>Verifies the company of the licensed assembly</summary>
        /// <param name="aoAssemblyToVerify">The licensed assembly.</param>
        /// <returns>Returns true if the licensed assemblies company matches the one in the license doc.</returns>
        private bool VerifyCompany(Assembly aoAssemblyToVerify)
        {
            // The licensed product is described by the Company, Name and Version attributes of the
            // first ProductDescription element.
            return VerifyAssemblyCompany(aoAssemblyToVerify, "//ProductDescription", "Company");
        }
        /// <summary>Verifies the product of the licensed assembly</summary>
        /// <param name="aoAssemblyToVerify">The licensed assembly.</param>
        /// <returns>Returns true if the licensed assemblies product matches the one in the license doc.</returns>
        private bool VerifyProduct(Assembly aoAssemblyToVerify)
        {
            return VerifyAssemblyProduct(aoAssemblyToVerify, "//ProductDescription", "Name");
        }
        /// <summary>Verifies the version of the licensed assembly.</summary>
        /// <param name="aoAssemblyToVerify">The licensed assembly.</param>
        /// <returns>Returns true if the licensed assemblies version matches the one in the license doc.</returns>
        private bool VerifyVersion(Assembly aoAssemblyToVerify)
        {
            return VerifyAssemblyVersion(aoAssemblyToVerify, "//ProductDescription", "Version");
        }

        /// <summary>
        /// Product check that IsValid runs before any rule. The &amp;&amp; chain stops at the first
        /// mismatch, so m_sIllegalProductDescription describes only that one. If LicensedAssembly
        /// was never set, the result is false with no detail.
        /// </summary>
        private bool VerifyProductDescription()
        {
            bool bRetVal = false;

            if (licensedAssembly != null)
            {
                bRetVal = VerifyCompany(licensedAssembly) && VerifyProduct(licensedAssembly) && VerifyVersion(licensedAssembly);
            }

            return bRetVal;
        }
        #endregion

        #region Specific Customer Verifiers
        /// <summary>
        /// Customer-side counterpart: compares the calling assembly, not the licensed one, with the
        /// CompanyName attribute of the Customer element. The result is false when CallingAssembly
        /// was not set.
        /// </summary>
        private bool VerifyAssemblyCompany()
        {
            bool bRetVal = false;

            if (callingAssembly != null)
            {
                bRetVal = VerifyAssemblyCompany(callingAssembly, "//Customer", "CompanyName");
            }

            return bRetVal;
        }
        /// <summary>
        /// Compares the calling assembly's product with the Product attribute of Customer; false
        /// without a CallingAssembly.
        /// </summary>
        private bool VerifyAssemblyProduct()
        {
            bool bRetVal = false;

            if (callingAssembly != null)
            {
                bRetVal = VerifyAssemblyProduct(callingAssembly, "//Customer", "Product");
            }

            return bRetVal;
        }
        /// <summary>
        /// Compares the calling assembly's version with the Version attribute of Customer, using
        /// the same AssemblyVersionFormat masking; false without a CallingAssembly.
        /// </summary>
        private bool VerifyAssemblyVersion()
        {
            bool bRetVal = false;

            if (callingAssembly != null)
            {
                bRetVal = VerifyAssemblyVersion(callingAssembly, "//Customer", "Version");
            }

            return bRetVal;
        }
        #endregion
        #endregion

        #region Windows Certificate Verifiers
        /// <summary>Verifies the registered organization of the device owner.</summary>
        /// <returns>Returns true if the registered organization matches the one in the license doc.</returns>
        private bool VerifyRegisteredOrganization()
        {
            bool bRetVal = false;
            {
                // The key is opened read-only under HKEY_CURRENT_USER. A missing key gives false
                // and leaves no failure description.
                RegistryKey rkOwnerData = Registry.CurrentUser.OpenSubKey(@"ControlPanel\Owner", false);
                if (rkOwnerData != null)
                {
                    XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                    if (xeCustomer != null)
                    {
                        // The Owner value is expected to hold binary data; a missing value leaves
                        // the result false.
                        byte[] baValue = (byte[])rkOwnerData.GetValue("Owner");
                        if (baValue != null)
                        {
                            // Decodes 72 bytes starting at byte offset 72 as UTF-16, which is 36
                            // characters, and keeps the text before the first NUL. The stored
                            // value must therefore be at least 144 bytes long.
                            string sOwner = Encoding.Unicode.GetString(baValue, 72, 72).Split(new char[] { '\0' })[0];
                            if (sOwner == xeCustomer.GetAttribute("OrganizationName"))
                            {
                                bRetVal = true;
                            }
                            else
                            {
                                // The text read, wrapped in quotes, becomes the detail that
                                // IsValid adds to IllegalValidator.
                                m_sIllegalValidatorDescription = "'" + sOwner + "'";
                            }
                        }
                    }
                }
            }

            return bRetVal;
        }
        /// <summary>Verifies the registered owner of the device.</summary>
        /// <returns>Returns true if the registered owner matches the one in the license doc.</returns>
        private bool VerifyRegisteredOwner()
        {
            bool bRetVal = false;
            {
                RegistryKey rkOwnerData = Registry.CurrentUser.OpenSubKey(@"ControlPanel\Owner", false);
                if (rkOwnerData != null)
                {
                    XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                    if (xeCustomer != null)
                    {
                        // The Name value must exist; its text must equal the OwnerName attribute
                        // of Customer exactly.
                        if (rkOwnerData.GetValue("Name").ToString() == xeCustomer.GetAttribute("OwnerName"))
                        {
                            bRetVal = true;
                        }
                        else
                        {
                            m_sIllegalValidatorDescription = "'" + rkOwnerData.GetValue("Name").ToString() + "'";
                        }
                    }
                }
            }

            return bRetVal;
        }
        #endregion

        #region WMI and Unlock Key Verifiers
        /// <summary>Verifies the processor count of the device.</summary>
        /// <returns>Returns true if the number of processors does not exceed the licensed CPU count.</returns>
        private bool VerifyProcessorsCount()
        {
            bool bRetVal = false;

            SystemInfo _si;
            // WCE.GetSystemInfo fills the structure whose dwNumberOfProcessors gives the processor
            // count compared below.
            WCE.GetSystemInfo(out _si);

            XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            if (xeCustomer != null)
            {
                int uiCores = _si.dwNumberOfProcessors;
                uint uiCPUs = 0;
                try
                {
                    // An absent or non-numeric CPUs attribute leaves the limit at 0, so every
                    // device with at least one processor fails.
                    uiCPUs = uint.Parse(xeCustomer.GetAttribute("CPUs"));
                }
                catch (Exception) { }
                // C# compares int with uint as long values. For example, 2 processors against
                // CPUs="4" passes, and 4 against "2" fails.
                if (uiCores <= uiCPUs)
                {
                    bRetVal = true;
                }
            }

            return bRetVal;
        }
        /// <summary>Verifies the processor IDs of the device.</summary>
        /// <returns>Always returns false on this platform.</returns>
        private bool VerifyProcessorsID()
        {
            bool bRetVal = false;

            return bRetVal;
        }
        /// <summary>Verifies the CPU's DeviceID.</summary>
        /// <param name="asDeviceID">The string representation of the CPU's Device ID</param>
        /// <returns>Always returns false on this platform.</returns>
        private bool VerifyProcessorID(string asDeviceID)
        {
            bool bRetVal = false;

            return bRetVal;
        }
        /// <summary>Verifies the computer system section of the license doc.</summary>
        /// <returns>Returns true if the section is missing and has been added, otherwise the result of the processor ID check.</returns>
        private bool VerifyComputerSystem()
        {
            // A document without a ComputerSystem element gets an empty one appended under its
            // Cylarel.License element, and the rule passes for that call. Once the element exists,
            // the result comes from VerifyProcessorsID. The element is added to the in-memory
            // document only.
            bool bRetVal = false;

            XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ComputerSystem");
            if (xeCustomer == null)
            {
                XmlElement xeCylarel = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Cylarel.License");
                if (xeCylarel == null)
                {
                    // Without a Cylarel.License element there is nothing to attach to, and the
                    // code reports this by exception rather than by a false result.
                    throw new Exception("Your license file has invalid format.");
                }
                xeCustomer = (XmlElement)xeCylarel.AppendChild(m_xmlLicenseDoc.CreateElement("ComputerSystem"));
                bRetVal = true;
            }
            else
            {
                bRetVal = VerifyProcessorsID();
            }
           
            return bRetVal;
        }
        /// <summary>Verifies that the system is a desktop system.</summary>
        /// <returns>Always returns true on this platform.</returns>
        private bool VerifyIsDesktop()
        {
            bool bRetVal = true;
            return bRetVal;
        }
        #endregion

        #region Certificate Verifiers & Helpers
        private byte[] DecodeArray(byte[] abaToDecode, ICryptoTransform aoDecryptor)
        {
            byte[] baRetVal = null;

            // The whole buffer goes through one TransformFinalBlock call, so aoDecryptor must
            // receive a complete padded message.
            baRetVal = aoDecryptor.TransformFinalBlock(abaToDecode, 0, abaToDecode.Length);

            return baRetVal;
        }
        /// <summary>Verifies that the unlock key has been signed with the private key.</summary>
        /// <param name="asUnlockKey">The unlock key to verify.</param>
        private bool VerifyUnlockKey(string asUnlockKey)
        {
            bool bRetVal = false;
            try
            {
                XmlElement xeProductDescription = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");

                // The UKM attribute of ProductDescription is Base64 ciphertext of the unlock key
                // format mask, decrypted with the cipher built from licenseKey. A missing
                // ProductDescription throws here and ends in the catch below.
                string sUnlockKeyMask = Decrypt(xeProductDescription.GetAttribute("UKM"), licenseKey);
                // A second instance built from the same licenseKey, with the same Key and IV.
                // UnlockKeyInfo uses it to decrypt the key's encrypted blocks, and the symmetric
                // branch reuses it for the signature.
                SymmetricAlgorithm aoService = GetSymmetricAlgorithm(licenseKey);

                // Splits asUnlockKey along the mask and rebuilds its static text. The IsValid of
                // UnlockKeyInfo covers only layout and decryption, not the signature.
                UnlockKeyInfo aoInfo = new UnlockKeyInfo(aoService, sUnlockKeyMask, asUnlockKey);
                if (aoInfo.IsValid)
                {
                    // User data is taken as soon as the layout decodes, before the signature test,
                    // so UserData can change even when this method returns false.
                    m_sUserData = aoInfo.UserData;

                    // licenseParameters unpacks into XML that holds both signatures and the RSA
                    // public key.
                    string sComposedData = DeCompose(licenseParameters);
                    XmlDocument xeKeyData = new XmlDocument();
                    xeKeyData.LoadXml(sComposedData);


                    XmlElement xeSignature;
                    // ASYMETRIC reads the Signature element; any other mode reads Signature2. Only
                    // ASYMETRIC and SYMETRIC lead to a check below, so any other mode leaves the
                    // result false.
                    if (m_License.UnlockKeyMode == LICENSE_MODE.ASYMETRIC)
                    {
                        xeSignature = (XmlElement)xeKeyData.SelectSingleNode("//Signature");
                    }
                    else
                    {
                        xeSignature = (XmlElement)xeKeyData.SelectSingleNode("//Signature2");
                    }
                    if (xeSignature != null)
                    {
                        // The signature must be the element's first child and a text node;
                        // otherwise the result stays false.
                        if (xeSignature.FirstChild.NodeType == XmlNodeType.Text)
                        {
                            SHA1Managed aoEncrypter = new SHA1Managed();
                            byte[] baDataToEncrypt = System.Text.Encoding.Unicode.GetBytes(aoInfo.Static);
                            // The hash covers the static text from UnlockKeyInfo, encoded as
                            // UTF-16.
                            byte[] baHashValue = aoEncrypter.ComputeHash(baDataToEncrypt);

                            XmlElement xeRSAKey = (XmlElement)xeKeyData.DocumentElement.SelectSingleNode("XML/RSAKeyValue");
                            if (m_License.UnlockKeyMode == LICENSE_MODE.ASYMETRIC)
                            {
                                RSACryptoServiceProvider aoRSA = GetRSACryptoServiceProvider(xeRSAKey.OuterXml);

                                XmlText xtSignature = (XmlText)xeSignature.FirstChild;
                                byte[] baSignedData = Convert.FromBase64String(xtSignature.Data);
                                // Checks the Base64 signature against the SHA-1 hash, using the
                                // public key imported from RSAKeyValue.
                                bRetVal = aoRSA.VerifyHash(baHashValue, CryptoConfig.MapNameToOID("SHA1"), baSignedData);
                            }
                            else if (m_License.UnlockKeyMode == LICENSE_MODE.SYMETRIC)
                            {
                                XmlText xtSignature = (XmlText)xeSignature.FirstChild;
                                ICryptoTransform aoDecryptor = aoService.CreateDecryptor();

                                byte[] baSignedData = Convert.FromBase64String(xtSignature.Data);
                                byte[] baDecryptedData = aoDecryptor.TransformFinalBlock(baSignedData, 0, baSignedData.Length);
                                // In symmetric mode, Signature2 decrypts with the same cipher to
                                // UTF-8 text, which is itself Base64 of the expected hash. For
                                // example, the 20 SHA-1 bytes appear as 28 Base64 characters
                                // before encryption.
                                byte[] baUKData = Convert.FromBase64String(UTF8Encoding.UTF8.GetString(baDecryptedData, 0, baDecryptedData.Length));
                                // The lengths must match first (20 bytes for SHA-1). Then every
                                // byte is compared, and the first difference makes the result
                                // false.
                                if (baUKData.Length == baHashValue.Length)
                                {
                                    bRetVal = true;
                                    for (int i = 0; i < baUKData.Length; i++)
                                    {
                                        if (baUKData[i] != baHashValue[i])
                                        {
                                            bRetVal = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (bRetVal)
                            {
                                // Only a key that passed the signature check is stored. This is
                                // what makes UnlockKey non-null for InternalProductID afterwards.
                                m_sUnlockKey = asUnlockKey;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception, from a missing element to bad padding or a malformed block
                // header, becomes a false result. The exception text is kept as the detail for
                // IllegalValidator.
                m_sIllegalValidatorDescription = x.ToString();
            }
            return bRetVal;
        }
        /// <summary>Verifies the unlock key if one is already specified in the license file.
        /// If no such unlock key is found the asker for unlock key is used</summary>
        /// <returns>Returns true if there are no existing unlocks keys in the license file and the unlock key is not empty
        /// or there is an existing unlock key and it's valid</returns>
        private bool VerifyUnlockKey()
        {
            XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            if (xeCustomer != null)
            {
                // A key stored in the Customer element takes precedence. With DoubleCheckUnlockKey
                // set, the stored key is verified only if it equals the UnlockKey property once
                // dashes are removed; "AB-CD" and "ABCD" agree. If they differ, control falls to
                // the end and the result is IsEvaluation.
                if (xeCustomer.GetAttribute("UnlockKey") != string.Empty)
                {
                    if (m_License.DoubleCheckUnlockKey)
                    {
                        string sFinalUnlockKey = xeCustomer.GetAttribute("UnlockKey").Replace("-", "");
                        string sBaseUnlockKey = this.UnlockKey;
                        if (sBaseUnlockKey != null)
                            sBaseUnlockKey = sBaseUnlockKey.Replace("-", "");
                        if (sBaseUnlockKey == sFinalUnlockKey)
                        {
                            return VerifyUnlockKey(xeCustomer.GetAttribute("UnlockKey"));
                        }
                    }
                    else
                        return VerifyUnlockKey(xeCustomer.GetAttribute("UnlockKey"));
                }
            }
            // Without a stored key, the UnlockKey property is the candidate when
            // DoubleCheckUnlockKey is off. With DoubleCheckUnlockKey on, or with no candidate, the
            // rule passes only for an evaluation license.
            if (!m_License.DoubleCheckUnlockKey)
            {
                string sBaseUnlockKey = this.UnlockKey;
                if (sBaseUnlockKey != null)
                {
                    bool bIsValid = VerifyUnlockKey(sBaseUnlockKey);
                    if (bIsValid)
                    {
                        // Write is needed when the key is to be stored, or when evaluation or
                        // expiration attributes may be removed below.
                        bool lbDoWrite = m_License.WriteKey || m_License.IsEvaluation || m_License.HasExpiration;
                        if (m_License.WriteKey)
                        {
                            xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                            if (xeCustomer != null)
                            {
                                // The verified key is stored exactly as the property holds it,
                                // dashes included.
                                xeCustomer.SetAttribute("UnlockKey", this.UnlockKey);
                            }
                        }

                        // A verified unlock key drops the evaluation and expiration attributes,
                        // except in activation key mode, where VerifyActivationKey() removes them
                        // instead.
                        if (m_License.IsEvaluation && (!m_License.IsActivationKeyMode))
                        {
                            xeCustomer.RemoveAttribute("IsEvaluation");
                        }
                        if (m_License.HasExpiration && (!m_License.IsActivationKeyMode))
                        {
                            xeCustomer.RemoveAttribute("ExpirationDates");
                            xeCustomer.RemoveAttribute("ExpirationDate");
                            xeCustomer.RemoveAttribute("ExpirationRuns");
                        }

                        if (lbDoWrite)
                            m_License.Write();
                    }
                    return bIsValid;
                }

                return m_License.IsEvaluation;
            }
            return m_License.IsEvaluation;
        }
        /// <summary>Verifies that the activation key has been signed with the private key.</summary>
        /// <param name="asActivationKey">The activation key to verify.</param>
        private bool VerifyActivationKey(string asActivationKey)
        {
            bool bRetVal = false;

            // A null or blank key fails at once and leaves no failure description.
            if (asActivationKey != null && asActivationKey.Trim() != string.Empty)
            {
                asActivationKey = asActivationKey.Replace("-", "");
                // After the dashes are removed, the rest is read as hex pairs forming the RSA
                // signature. An odd number of digits makes the last Substring throw, and that,
                // like any non-hex pair, ends with false.
                byte[] baToDecrypt = new byte[asActivationKey.Length / 2];
                bool goContinue = true;
                for (int i = 0; i < asActivationKey.Length; i = i + 2)
                {
                    try
                    {
                        baToDecrypt[i / 2] = byte.Parse(asActivationKey.Substring(i, 2), NumberStyles.HexNumber);
                    }
                    catch (Exception)
                    {
                        goContinue = false;
                        break;
                    }
                }
                if (goContinue)
                {
                    try
                    {
                        // The signed message is the UTF-8 product ID from InternalProductID. That
                        // ID differs depending on whether UnlockKey was set before this call, so
                        // the call order with the unlock key check changes the outcome.
                        string sProductID = InternalProductID;
                        byte[] baProductID = UTF8Encoding.UTF8.GetBytes(sProductID);

                        XmlDocument xeKeyData = new XmlDocument();
                        xeKeyData.LoadXml(DeCompose(licenseParameters));

                        XmlElement xeRSAKey = (XmlElement)xeKeyData.DocumentElement.SelectSingleNode("XML/RSAKeyValue");
                        RSACryptoServiceProvider aoRSA = GetRSACryptoServiceProvider(xeRSAKey.OuterXml);

                        SHA1Managed aoSHA = new SHA1Managed();
                        // VerifyData hashes baProductID with SHA-1 and checks that hash against
                        // the decoded signature with the imported public key.
                        bRetVal = aoRSA.VerifyData(baProductID, aoSHA, baToDecrypt);
                        if (bRetVal)
                        {
                            // The dash-free form is what the ActivationKey property holds from
                            // here on.
                            m_sActivationKey = asActivationKey;
                        }
                    }
                    catch (Exception x)
                    {
                        m_sIllegalValidatorDescription = x.ToString();
                    }
                }
            }
            return bRetVal;
        }
        /// <summary>Verifies the activation key if one is already specified in the license file.
        /// If no such unlock key is found the asker for activation key is used</summary>
        /// <returns>Returns true if there are no existing activation keys in the license file and the activation key is not empty
        /// or there is an existing activation key and it's valid</returns>
        private bool VerifyActivationKey()
        {
            XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            if (xeCustomer != null)
            {
                // A stored ActivationKey attribute decides on its own. Otherwise the ActivationKey
                // property is tried, and with neither the rule passes only for an evaluation
                // license.
                if (xeCustomer.GetAttribute("ActivationKey") != string.Empty)
                {
                    return VerifyActivationKey(xeCustomer.GetAttribute("ActivationKey"));
                }
            }

            if (this.ActivationKey != null)
            {
                bool bIsValid = VerifyActivationKey(this.ActivationKey);
                if (bIsValid)
                {
                    bool lbDoWrite = m_License.WriteKey || m_License.IsEvaluation || m_License.HasExpiration;
                    if (m_License.WriteKey)
                    {
                        xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                        if (xeCustomer != null)
                        {
                            // A successful check has already replaced the ActivationKey property
                            // with its dash-free form, so that form is stored.
                            xeCustomer.SetAttribute("ActivationKey", this.ActivationKey);
                        }
                    }

                    // Unlike the unlock key path, these attributes are removed whatever
                    // IsActivationKeyMode says.
                    if (m_License.IsEvaluation)
                    {
                        xeCustomer.RemoveAttribute("IsEvaluation");
                    }
                    if (m_License.HasExpiration)
                    {
                        xeCustomer.RemoveAttribute("ExpirationDates");
                        xeCustomer.RemoveAttribute("ExpirationDate");
                        xeCustomer.RemoveAttribute("ExpirationRuns");
                    }

                    if (lbDoWrite)
                        m_License.Write();

                    return bIsValid;
                }

                return bIsValid;
            }
            return m_License.IsEvaluation;
        }
        #endregion

        #region RuleBased Verifiers
        private bool VerifyAttributeValue(Type aoAttributeType, string asProperty, string asElementXPath, string asAttribute)
        {
            bool bRetVal = false;

            // The attribute is looked up by its type's short Name in the Attributes dictionary. A
            // missing dictionary, entry, element or property gives false, with no failure detail
            // recorded.
            if (m_Attributes != null && m_Attributes.ContainsKey(aoAttributeType.Name))
            {
                Attribute oAttr = m_Attributes[aoAttributeType.Name];
                XmlElement xeSpecificAssembly = (XmlElement)m_xmlLicenseDoc.SelectSingleNode(asElementXPath);
                if (xeSpecificAssembly != null)
                {
                    PropertyInfo aoPropertyInfo = aoAttributeType.GetProperty(asProperty);
                    if (aoPropertyInfo != null)
                    {
                        // The property is read through reflection and must be of type string for
                        // this cast.
                        string sValue = (string)aoPropertyInfo.GetValue(oAttr, null);
                        if (sValue == xeSpecificAssembly.GetAttribute(asAttribute))
                        {
                            bRetVal = true;
                        }
                    }
                }
            }

            return bRetVal;
        }
        /// <summary>Verifies system information</summary>
        private bool VerifySystemInformation()
        {
            bool bRetVal = false;

            XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            if (xeCustomer != null)
            {
                // SystemInfo encrypts the device ID with a fixed Key and IV, so the same device
                // gives the same upper-case hex string each time. That string must equal the
                // SystemInfo attribute of Customer exactly.
                if (this.SystemInfo == xeCustomer.GetAttribute("SystemInfo"))
                {
                    bRetVal = true;
                }
                else
                {
                    m_sIllegalValidatorDescription = "'" + this.SystemInfo + "'";
                }
            }

            return bRetVal;
        }
        /// <summary>Verifies that the subscription date has not passed.</summary>
        private bool VerifySubscriptionDate()
        {
            bool bRetVal = false;

            XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            if (xeCustomer != null)
            {
                // An empty or missing SubscriptionDate fails the rule rather than meaning there is
                // no limit.
                if (xeCustomer.GetAttribute("SubscriptionDate") != string.Empty)
                {
                    // DateTime.Parse uses the current culture, so the stored text must be readable
                    // under the device's culture settings. The comparison is inclusive: a Now
                    // equal to the subscription date still passes.
                    DateTime subscriptionDate = DateTime.Parse(xeCustomer.GetAttribute("SubscriptionDate"));

                    if (m_License.Now <= subscriptionDate)
                        bRetVal = true;
                }
            }

            return bRetVal;
        }
        /// <summary>Returns the delegate for validation given a rule name.</summary>
        /// <param name="asRuleName">The name of the rule.</param>
        private RuleValidatorDelegate GetRuleValidator(string asRuleName)
        {
            // Maps the Validator attribute of a Format element to a bound method of this instance.
            // VerifyIsWeb, VerifyDomain, VerifyIPAddress, VerifyWebServiceNamespace and any
            // unknown name leave the result null.
            RuleValidatorDelegate aoRuleValidator = null;

            switch (asRuleName)
            {
                case "VerifyIsDesktop":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyIsDesktop);
                        break;
                    }
                case "VerifyIsWeb":
                    {
                        break;
                    }
                case "VerifyRegisteredOwner":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyRegisteredOwner);
                        break;
                    }
                case "VerifyRegisteredOrganization":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyRegisteredOrganization);
                        break;
                    }
                case "VerifyAssemblyCompany":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyAssemblyCompany);
                        break;
                    }
                case "VerifyAssemblyProduct":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyAssemblyProduct);
                        break;
                    }
                case "VerifyAssemblyVersion":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyAssemblyVersion);
                        break;
                    }
                case "VerifyDomain":
                    {
                        break;
                    }
                case "VerifyIPAddress":
                    {
                        break;
                    }
                case "VerifyProcessorsCount":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyProcessorsCount);
                        break;
                    }
                case "VerifyUnlockKey":
                    {
                        // The unlock and activation rules bind the parameterless overloads, which
                        // first look for a key stored in the document.
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyUnlockKey);
                        break;
                    }
                case "VerifyComputerSystem":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyComputerSystem);
                        break;
                    }
                case "VerifyActivationKey":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifyActivationKey);
                        break;
                    }
                case "VerifyWebServiceNamespace":
                    {
                        break;
                    }
                case "VerifySystemInformation":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifySystemInformation);
                        break;
                    }
                case "VerifySubscriptionDate":
                    {
                        aoRuleValidator = new RuleValidatorDelegate(this.VerifySubscriptionDate);
                        break;
                    }
            }

            return aoRuleValidator;
        }
        #endregion
        #endregion

        #region Private helpers
        private string InternalProductID
        {
            get
            {
                // Builds "UK:<UnlockKey>:<LicenseID>:<device ID>" when UnlockKey is set, and
                // "CI:<CustomerID>:<LicenseID>:<device ID>" otherwise. For example, UnlockKey
                // "AB12-CD34", LicenseID "L7" and device ID "D9" give "UK:AB12-CD34:L7:D9". The
                // unlock key keeps whatever dashes it holds.
                string sBase = "";
                if (this.UnlockKey != null)
                {
                    XmlElement xeProductDescription = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                    sBase = "UK:" + this.UnlockKey + ":" + xeProductDescription.GetAttribute("LicenseID");
                }
                else
                {
                    XmlElement xeProductDescription = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                    XmlElement xeCustomer = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                    sBase = "CI:" + xeCustomer.GetAttribute("CustomerID") + ":" + xeProductDescription.GetAttribute("LicenseID");
                }
                sBase = sBase + ":" + this.InternalSystemInfo;
                return sBase;
            }
        }
        private string InternalSystemInfo
        {
            get
            {
                string sCPUID;
                // The text returned by WCE.GetDeviceID is the last part of InternalProductID and
                // the whole input of SystemInfo.
                sCPUID = WCE.GetDeviceID();
                return sCPUID;
            }
        }
        private static byte[] GetRsaParameter(XmlElement axParameters, string asParameterName)
        {
            byte[] baRetVal = null;

            // Reads the child element named like an RSAParameters field and Base64-decodes its
            // first text node. A missing element, or one without text, yields null.
            XmlElement xeRsaParameter = (XmlElement)axParameters.SelectSingleNode(asParameterName);
            if ((xeRsaParameter != null) && (xeRsaParameter.FirstChild != null) && (xeRsaParameter.FirstChild.NodeType == XmlNodeType.Text))
            {
                XmlText xtRsaParameter = (XmlText)xeRsaParameter.FirstChild;
                if (xtRsaParameter != null)
                {
                    string data = xtRsaParameter.Data;
                    baRetVal = Convert.FromBase64String(data);
                }
            }

            return baRetVal;
        }
        /// <summary>Imports the RSA parameters held by the XmlElement.</summary>
        /// <param name="aoRsaCrypto">The RSACryptoServiceProvider to import the parameters into.</param>
        /// <param name="axParameters">The XmlElement holding the parameters.</param>
        public static void RSAFromXmlString(RSACryptoServiceProvider aoRsaCrypto, XmlElement axParameters)
        {
            // Fields absent from the XML stay null, so XML carrying only Modulus and Exponent
            // imports as a public key.
            RSAParameters loParameters = new RSAParameters();
            loParameters.D = GetRsaParameter(axParameters, "D");
            loParameters.DP = GetRsaParameter(axParameters, "DP");
            loParameters.DQ = GetRsaParameter(axParameters, "DQ");
            loParameters.Exponent = GetRsaParameter(axParameters, "Exponent");
            loParameters.InverseQ = GetRsaParameter(axParameters, "InverseQ");
            loParameters.Modulus = GetRsaParameter(axParameters, "Modulus");
            loParameters.P = GetRsaParameter(axParameters, "P");
            loParameters.Q = GetRsaParameter(axParameters, "Q");

            aoRsaCrypto.ImportParameters(loParameters);
        }
        public static bool CheckXmlSignature(XmlDocument axmlSignedXml, RSACryptoServiceProvider aoRsaCrypto)
        {
            bool bRetVal = false;

            SHA1Managed aoSha = new SHA1Managed();
            XmlNamespaceManager xmlns = new XmlNamespaceManager(axmlSignedXml.NameTable);

            // XPath needs a prefix for the XML-DSig namespace even when the document uses it as
            // the default namespace, hence the "def" mapping.
            xmlns.AddNamespace("def", "http://www.w3.org/2000/09/xmldsig#");
            XmlElement xeSignedInfoRefs = (XmlElement)axmlSignedXml.SelectSingleNode("//def:Signature/def:SignedInfo/def:Reference", xmlns);
            if (xeSignedInfoRefs != null)
            {
                XmlElement xeDigest = (XmlElement)xeSignedInfoRefs.SelectSingleNode("def:DigestValue", xmlns);
                if ((xeDigest != null) && (xeDigest.FirstChild != null) && (xeDigest.FirstChild.NodeType == XmlNodeType.Text))
                {
                    XmlText xtDigest = (XmlText)xeDigest.FirstChild;
                    string srtDigest = xtDigest.Data;
                    string uri = xeSignedInfoRefs.GetAttribute("URI");
                    // The result is true once the first Reference has a text DigestValue and the
                    // document holds an Object whose Id equals the Reference URI without its
                    // leading '#'. For example, URI "#lic" looks up //def:Object[@Id='lic'].
                    if (uri.StartsWith("#"))
                    {
                        uri = uri.Substring(1);
                    }
                    string xpath = string.Format("//def:Object[@Id='{0}']", uri);
                    XmlElement xeDataObject = (XmlElement)axmlSignedXml.SelectSingleNode(xpath, xmlns);
                    if (xeDataObject != null)
                    {
                        bRetVal = true;
                    }
                }
            }

            return bRetVal;
        }
        private RSACryptoServiceProvider GetRSACryptoServiceProvider(XmlElement axParams)
        {
            RSACryptoServiceProvider aoRSA = null;

            // The provider is created on the key container "Cylarel.Licensing", in the machine key
            // store when UseMachineKeyStore is set.
            CspParameters aoCspParams = new CspParameters();
            aoCspParams.KeyContainerName = "Cylarel.Licensing";
            if (m_License.UseMachineKeyStore)
                aoCspParams.Flags |= CspProviderFlags.UseMachineKeyStore;

            // If construction throws CryptographicException, the loop retries with
            // "Cylarel.Licensing.1" up to "Cylarel.Licensing.20", 21 attempts in all, and rethrows
            // after the last one. The parameters are then imported into whichever provider was
            // created.
            for (int iTries = 0; iTries <= 20; iTries++)
            {
                try
                {
                    aoRSA = new RSACryptoServiceProvider(aoCspParams);
                }
                catch (CryptographicException ex)
                {
                    if (iTries < 20)
                        aoCspParams.KeyContainerName = string.Format("Cylarel.Licensing.{0}", iTries + 1);
                    else
                        throw ex;

                    continue;
                }
                break;
            }

            RSAFromXmlString(aoRSA, axParams);

            return aoRSA;
        }
        private RSACryptoServiceProvider GetRSACryptoServiceProvider(string asXmlParams)
        {
            XmlDocument xmlKeyData = new XmlDocument();
            // In this file the text is the OuterXml of an RSAKeyValue element, and its root
            // element is passed on.
            xmlKeyData.LoadXml(asXmlParams);
            return GetRSACryptoServiceProvider(xmlKeyData.DocumentElement);
        }
        public static string DeCompose(string asToDeCompose)
        {
            // Reorders characters. The text is cut into halves s1 and s2, with s1 one character
            // longer when the length is odd. In each half, characters at even positions fill the
            // array from the front and those at odd positions from the back.
            int l1 = asToDeCompose.Length / 2 + asToDeCompose.Length % 2;
            string s1 = asToDeCompose.Substring(0, l1);
            string s2 = asToDeCompose.Substring(l1);
            StringBuilder sb = new StringBuilder(asToDeCompose.Length);
            char[] oldCH1 = new char[s1.Length];
            char[] oldCH2 = new char[s2.Length];
            int i;
            // The flag is true when the half has even length, so every even position has a partner
            // at i+1. For an odd length the last character has no partner and the back-fill step
            // is skipped.
            bool odd = (s1.Length % 2) == 0;
            for (i = 0; i < s1.Length; i = i + 2)
            {
                oldCH1[i / 2] = s1[i];
                if (i < (s1.Length - 1) || odd)
                {
                    oldCH1[s1.Length - i / 2 - 1] = s1[i + 1];
                }
            }
            odd = (s2.Length % 2) == 0;
            for (i = 0; i < s2.Length; i = i + 2)
            {
                oldCH2[i / 2] = s2[i];
                if (i < (s2.Length - 1) || odd)
                {
                    oldCH2[s2.Length - i / 2 - 1] = s2[i + 1];
                }
            }
            // Interleaves the reordered halves, first half first. "abcdef" gives halves "abc" and
            // "def", reordered to "acb" and "dfe", then "adcfbe". "abcde" gives "acb" and "de",
            // then "adceb", with the last s2 step skipped because the halves differ in length.
            odd = (s1.Length == s2.Length);
            for (i = 0; i < s1.Length; i++)
            {
                sb.Append(oldCH1[i]);
                if (i < (s1.Length - 1) || odd)
                {
                    sb.Append(oldCH2[i]);
                }
            }
            return sb.ToString();
        }
        public static RegistryKey CheckLicenseInRegistry(string lsProductID, out RegistryKey aoSearchKey)
        {
            RegistryKey loRetVal = null;
            RegistryKey loClassesKey = null;
            aoSearchKey = null;
            // Looks for a subkey of CLSID whose default value equals the product ID. A null or
            // empty ID returns null and leaves aoSearchKey null.
            if ((lsProductID != null) && (lsProductID != string.Empty))
            {
                try
                {
                    // HKEY_CLASSES_ROOT\CLSID is opened writable and created if missing. If that
                    // throws, HKEY_CURRENT_USER\CLSID is used the same way.
                    loClassesKey = Registry.ClassesRoot.OpenSubKey("CLSID", true);
                    if (loClassesKey == null)
                    {
                        loClassesKey = Registry.ClassesRoot.CreateSubKey("CLSID");
                        loClassesKey.Close();
                        loClassesKey = Registry.ClassesRoot.OpenSubKey("CLSID", true);
                    }
                    aoSearchKey = loClassesKey;
                }
                catch (Exception)
                {
                    loClassesKey = Registry.CurrentUser.OpenSubKey("CLSID", true);
                    if (loClassesKey == null)
                    {
                        loClassesKey = Registry.CurrentUser.CreateSubKey("CLSID");
                        loClassesKey.Close();
                        loClassesKey = Registry.CurrentUser.OpenSubKey("CLSID", true);
                    }
                    aoSearchKey = loClassesKey;
                }

                string[] lasSubKeys = aoSearchKey.GetSubKeyNames();
                foreach (string lsSubKeyName in lasSubKeys)
                {
                    RegistryKey loSubKey = aoSearchKey.OpenSubKey(lsSubKeyName);
                    try
                    {
                        // A default value that is not a string throws InvalidCastException, which
                        // is caught so the search goes on with the next subkey.
                        string lsData = (string)loSubKey.GetValue(null);
                        if ((lsData != null) && (lsData == lsProductID))
                        {
                            // The match is returned still open, as is the search root passed back
                            // through aoSearchKey; both are the caller's to close. Non-matching
                            // subkeys are closed.
                            loRetVal = loSubKey;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        string s = ex.Message;//  do nothing
                    }
                    loSubKey.Close();
                }
            }
            return loRetVal;
        }
        /// <summary>Clear the license string persistence to the registry.</summary>
        /// <param name="asProductID">The license product id</param>
        public void ClearRegistry(string asProductID)
        {
            RegistryKey loClassesKey = null;
            RegistryKey loLicenseKey = CheckLicenseInRegistry(asProductID, out loClassesKey);
            if (loLicenseKey != null)
            {
                // Name is the full registry path, so the text after its last backslash is the
                // subkey name relative to the CLSID key. DeleteSubKeyTree removes that key and
                // everything under it. Nothing happens when no subkey matches.
                string lsLicenseKeyName = loLicenseKey.Name.Substring(loLicenseKey.Name.LastIndexOf("\\") + 1);

                loClassesKey.DeleteSubKeyTree(lsLicenseKeyName);
            }
        }
        #endregion

        #region MSCrypto
        internal SymmetricAlgorithm GetSymmetricAlgorithm(string asCryptoKey)
        {
            SymmetricAlgorithm aoRetVal = null;
            // ServiceIndex picks the cipher: 0 is DES, 1 is RC2, 2 is Rijndael and 3 is TripleDES.
            // A fresh instance is built on each call.
            switch (m_License.ServiceIndex)
            {
                case 0:
                    {
                        aoRetVal = new DESCryptoServiceProvider();
                        break;
                    }
                case 1:
                    {
                        aoRetVal = new RC2CryptoServiceProvider();
                        break;
                    }
                case 2:
                    {
                        aoRetVal = new RijndaelManaged();
                        break;
                    }
                case 3:
                    {
                        aoRetVal = new TripleDESCryptoServiceProvider();
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("ILicenseKeyProvider.ServiceIndex");
                    }
            }
            XmlDocument xmlDecryptData = new XmlDocument();
            // asCryptoKey is Base64 of UTF-16 text, which DeCompose turns into XML whose root
            // carries Key and IV as Base64 attributes. Their lengths must suit the chosen cipher,
            // or the setters throw CryptographicException.
            byte[] baKeyData = Convert.FromBase64String(asCryptoKey);
            xmlDecryptData.LoadXml(DeCompose(UnicodeEncoding.Unicode.GetString(baKeyData, 0, baKeyData.Length)));
            aoRetVal.IV = Convert.FromBase64String(xmlDecryptData.DocumentElement.GetAttribute("IV"));
            aoRetVal.Key = Convert.FromBase64String(xmlDecryptData.DocumentElement.GetAttribute("Key"));

            return aoRetVal;
        }
        /// <summary>Decrypts a string encrypted with a command line application.</summary>
        /// <param name="asEncrypted">The string to decrypted.</param>
        /// <param name="asCryptoKey">The mask needed to decrypt the string.</param>
        /// <returns>The decrypted string.</returns>
        public string Decrypt(string asEncrypted, string asCryptoKey)
        {
            SymmetricAlgorithm aoService = GetSymmetricAlgorithm(asCryptoKey);

            ICryptoTransform aoDecryptor = aoService.CreateDecryptor();

            // asEncrypted is Base64 ciphertext. The whole buffer goes through one
            // TransformFinalBlock call, and the plaintext is read as UTF-8.
            byte[] baFullKey = Convert.FromBase64String(asEncrypted);
            byte[] baDecryptedKey = aoDecryptor.TransformFinalBlock(baFullKey, 0, baFullKey.Length);

            UTF8Encoding aoUTF8Encoding = new UTF8Encoding();
            string sDecryptedKey = aoUTF8Encoding.GetString(baDecryptedKey, 0, baDecryptedKey.Length);

            return sDecryptedKey;
        }
        /// <summary>Decrypts a stream encrypted with a command line application.</summary>
        /// <param name="aoEncrypted">The stream containing the encrypted data.</param>
        /// <param name="asCryptoKey">The mask needed to decrypt the string.</param>
        /// <returns>The decrypted string with the data.</returns>
        public string Decrypt(Stream aoEncrypted, string asCryptoKey)
        {
            SymmetricAlgorithm aoService = GetSymmetricAlgorithm(asCryptoKey);

            ICryptoTransform aoDecryptor = aoService.CreateDecryptor();

            // The buffer is sized to the ciphertext length, which is never smaller than the padded
            // block cipher's plaintext. Only the bytes returned by the single Read are decoded.
            byte[] baDecryptedKey = new byte[aoEncrypted.Length];

            CryptoStream aoStream = new CryptoStream(aoEncrypted, aoDecryptor, CryptoStreamMode.Read);

            int iRead = aoStream.Read(baDecryptedKey, 0, (int)aoEncrypted.Length);
            aoStream.Close();

            UTF8Encoding aoUTF8Encoding = new UTF8Encoding();

            string sDecryptedKey = aoUTF8Encoding.GetString(baDecryptedKey, 0, iRead);

            return sDecryptedKey;
        }
        /// <summary>Gets a CryptoStream for reading of encrypted data that was encrypted with a command line application.</summary>
        /// <param name="asFileName">The name of the encrypted file.</param>
        /// <param name="asCryptoKey">The mask needed to decrypt the file.</param>
        /// <param name="aoInputStream">The FileStream that will open the file</param>
        /// <returns>The CryptoStream that you can use for reading of encrypted data.</returns>
        public CryptoStream GetCryptoStreamForRead(string asFileName, string asCryptoKey, out Stream aoInputStream)
        {
            aoInputStream = null;
            CryptoStream aoRetVal = null;
            SymmetricAlgorithm aoService = GetSymmetricAlgorithm(asCryptoKey);
            if (aoService != null)
            {
                // The raw file stream is passed back through aoInputStream so the caller can close
                // it along with the returned CryptoStream. Reading the result yields plaintext.
                aoInputStream = ResourceLoader.GetFileStream(asFileName, null, true);

                ICryptoTransform aoDecryptor = aoService.CreateDecryptor();

                aoRetVal = new CryptoStream(aoInputStream, aoDecryptor, CryptoStreamMode.Read);
            }
            return aoRetVal;
        }
        #endregion

        #region Properties
        #region Validator States
        /// <summary>Gets if the validator has succeeded.</summary>
        public bool IsValid
        {
            get
            {
                bool bRetVal = false;
                // Each read runs every check again and may write the license. The result is true
                // only if the product description matches and every Format element with a
                // Validator passes, in document order, stopping at the first failure. With no such
                // Format elements, the product check alone decides.
                if (VerifyProductDescription())
                {
                    bRetVal = true;
                    XmlNodeList xnlFormat = m_xmlLicenseDoc.SelectNodes("//Format");
                    bool lbCheckedUnlockKey = false;
                    foreach (XmlElement xeFormat in xnlFormat)
                    {
                        if (xeFormat.GetAttribute("Validator") != string.Empty)
                        {
                            // In unlock key mode, an ActivationKey rule reached before the
                            // UnlockKey rule has passed runs the UnlockKey rule first. This
                            // verifies and stores UnlockKey before InternalProductID builds the
                            // message the activation key is checked against. A document without an
                            // UnlockKey Format fails at once.
                            if ((xeFormat.GetAttribute("Attribute") == "ActivationKey") && m_License.IsUnlockKeyMode && !lbCheckedUnlockKey)
                            {
                                XmlElement xeUnlockKey = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Format[@Attribute='UnlockKey']");
                                if (xeUnlockKey == null) //  bad format - no UnlockKey attribute
                                {
                                    bRetVal = false;
                                    break;
                                }
                                RuleValidatorDelegate roRuleValidator = GetRuleValidator(xeUnlockKey.GetAttribute("Validator"));
                                bRetVal = roRuleValidator();
                                if (!bRetVal)
                                {
                                    // On this early path the failure text is just "UnlockKey",
                                    // with no description added.
                                    m_sIllegalValidator = xeUnlockKey.GetAttribute("Attribute");
                                    break;
                                }
                            }
                            RuleValidatorDelegate aoRuleValidator = GetRuleValidator(xeFormat.GetAttribute("Validator"));
                            // The rule's delegate is called directly, so a Validator name that
                            // GetRuleValidator maps to null cannot appear here without an
                            // exception.
                            bRetVal = aoRuleValidator();
                            if (!bRetVal)
                            {
                                // IllegalValidator becomes the Format's Attribute name plus the
                                // last description recorded by a verifier, if there is one. It is
                                // never reset by a later successful read.
                                m_sIllegalValidator = xeFormat.GetAttribute("Attribute");
                                if (m_sIllegalValidatorDescription != null)
                                {
                                    m_sIllegalValidator+= " " + m_sIllegalValidatorDescription;
                                }
                                break;
                            }
                            else
                            {
                                if (xeFormat.GetAttribute("Attribute") == "UnlockKey")
                                {
                                    // Remembering a passed UnlockKey rule keeps a later
                                    // ActivationKey rule from running it again.
                                    lbCheckedUnlockKey = true;
                                }
                            }
                        }
                    }
                    // A save requested through DoWriteLicense happens only after a full successful
                    // pass, and the flag is cleared so it happens once.
                    if (bRetVal && m_bDoWriteLicense)
                    {
                        m_License.Write();
                        m_bDoWriteLicense = false;
                    }
                }
                else
                {
                    // The failure text names the file path of the licensed assembly's first module
                    // and the detail left by the first failing product check.
                    m_sIllegalValidator = "ProductDescription: " + licensedAssembly.GetModules()[0].FullyQualifiedName + " Details: " + m_sIllegalProductDescription;
                }

                return bRetVal;
            }
        }

        public string ProductID
        {
            get
            {
                // Encrypts the UTF-8 InternalProductID with the licenseKey cipher and writes the
                // bytes as upper-case hex after the LicenseID and a dash. For example, LicenseID
                // "L7" and cipher bytes 0x0A 0xFF give "L7-0AFF". The value changes once an unlock
                // key is set.
                string sBase = InternalProductID;
                byte[] baProductID = UTF8Encoding.UTF8.GetBytes(sBase);
                byte[] baFinalID = null;
                SymmetricAlgorithm aoService = null;
                ICryptoTransform aoEncryptor = null;
                try
                {
                    aoService = GetSymmetricAlgorithm(licenseKey);
                    aoEncryptor = aoService.CreateEncryptor();
                    baFinalID = aoEncryptor.TransformFinalBlock(baProductID, 0, baProductID.Length);
                }
                catch (CryptographicException)
                {
                    // Only cipher errors are rewrapped, without the inner exception; format and
                    // XML errors from the key text pass through unchanged.
                    throw new Exception("Couldn't get Product ID");
                }

                StringBuilder sbHex = new StringBuilder();
                foreach (byte b in baFinalID)
                {
                    sbHex.Append(b.ToString("X2"));
                }

                XmlElement xeProductDescription = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                return xeProductDescription.GetAttribute("LicenseID") + "-" + sbHex.ToString();
            }
        }

        public string SystemInfo
        {
            get
            {
                // Same encryption and hex encoding as ProductID, applied to the device ID alone
                // with no prefix. VerifySystemInformation compares this against the stored value.
                string sBase = InternalSystemInfo;
                byte[] baSystemInfo = UTF8Encoding.UTF8.GetBytes(sBase);
                byte[] baFinslSI = null;
                SymmetricAlgorithm aoService = null;
                ICryptoTransform aoEncryptor = null;
                try
                {
                    aoService = GetSymmetricAlgorithm(licenseKey);
                    aoEncryptor = aoService.CreateEncryptor();
                    baFinslSI = aoEncryptor.TransformFinalBlock(baSystemInfo, 0, baSystemInfo.Length);
                }
                catch (CryptographicException)
                {
                    throw new Exception("Couldn't get System Information");
                }

                StringBuilder sbHex = new StringBuilder();
                foreach (byte b in baFinslSI)
                {
                    sbHex.Append(b.ToString("X2"));
                }

                return sbHex.ToString();
            }
        }
        #endregion

        #region Assemblies
        /// <summary>Gets or sets the current calling assembly.</summary>
        public Assembly CallingAssembly
        {
            get
            {
                return callingAssembly;
            }
            set
            {
                callingAssembly = value;
            }
        }
        /// <summary>Gets or sets the current licensed assembly.</summary>
        public Assembly LicensedAssembly
        {
            get
            {
                return licensedAssembly;
            }
            set
            {
                XmlElement xeProductDescription = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                // A null assembly or a document without ProductDescription both throw
                // ArgumentNullException. When AssemblyQName is given, it must equal the assembly's
                // FullName exactly, including version, culture and public key token.
                if ((xeProductDescription != null) && (value != null))
                {
                    if ((xeProductDescription.GetAttribute("AssemblyQName") != string.Empty) && (xeProductDescription.GetAttribute("AssemblyQName") != value.FullName))
                    {
                        throw new ArgumentException("Illegal licensed assembly.");
                    }
                    licensedAssembly = value;
                }
                else
                {
                    throw new ArgumentNullException("LicensedAssembly");
                }
            }
        }
        #endregion
        public Dictionary<string, Attribute> Attributes
        {
            // Read only by VerifyAttributeValue, keyed by attribute type Name.
            get { return m_Attributes; }
            set { m_Attributes = value; }
        }

        public string UnlockKey
        {
            // The caller sets the candidate key here; VerifyUnlockKey(string) overwrites it with a
            // key that passed, and InternalProductID reads it.
            get { return m_sUnlockKey; }
            set { m_sUnlockKey = value; }
        }

        public string ActivationKey
        {
            // After a successful check, this holds the dash-free form of the key.
            get { return m_sActivationKey; }
            set { m_sActivationKey = value; }
        }

        public bool DoWriteLicense
        {
            // When set, IsValid saves once through m_License.Write after all rules pass, then
            // clears the flag.
            get { return m_bDoWriteLicense; }
            set { m_bDoWriteLicense = value; }
        }

        public XmlDocument LicenseDoc
        {
            // Replacing the document affects every later verifier, but the AssemblyQName check in
            // LicensedAssembly ran against the old one.
            get { return m_xmlLicenseDoc; }
            set { m_xmlLicenseDoc = value; }
        }

        public string IllegalValidator
        {
            get
            {
                // Null until a check fails.
                return m_sIllegalValidator;
            }
        }

        public string UserData
        {
            get
            {
                return m_sUserData;
            }
        }

        #endregion

        #region Embedded classes
        /// <summary>
        /// Parses an unlock key against a format mask. Plain mask characters are literal key text,
        /// and brace sections mark fields: {G..} lists dash group lengths, {u..} is plain user
        /// data, and C, L, P, R, S, U and V live in encrypted blocks. The constructor checks the
        /// dash layout, splits the key into constants and blocks, and decrypts the blocks into full
        /// text. From that text it builds Static from the literal, P, V and S parts and UserData
        /// from the U and u parts.
        /// </summary>
        private class UnlockKeyInfo
        {
            /// <summary>
            /// Stays null unless every pass succeeds.
            /// </summary>
            private string m_sStatic;
            /// <summary>
            /// True when the mask's first literal character comes before any section other than G
            /// and u. It decides whether the key is read as constant-then-block or
            /// block-then-constant.
            /// </summary>
            private bool m_bConstantFirst = false;
            private bool m_bIsValid = false;
            /// <summary>
            /// Dash group lengths from the {G..} section; an empty list means groups of 4.
            /// </summary>
            private List<int> m_lstGroupLength = new List<int>();
            private List<string> m_lstEncrypted = new List<string>();
            /// <summary>
            /// Literal runs of the mask, each merged with any {u..} text read from the key, in mask
            /// order. They must appear verbatim in the key between encrypted blocks.
            /// </summary>
            private List<string> m_lstConstant = new List<string>();

            private string m_sUserData = "";


            public UnlockKeyInfo(SymmetricAlgorithm aoService, string asKeyFormat, string asUnlockKey)
            {
                StringBuilder sbRetVal = new StringBuilder();
                StringBuilder sbEncrypted = new StringBuilder();
                StringBuilder sbConstant = new StringBuilder();
                char c;
                int formatLength, encryptedSectionLength;
                bool firstFormat = false;
                bool firstNonFormat = true;
                // The G section lists group lengths separated by colons. For example, "{G5:5:4}"
                // gives 5, 5 and 4, each read through ResourceLoader.GetInteger with 4 as the
                // second argument.
                int formatLenStart = asKeyFormat.IndexOf("{G");
                if (formatLenStart > -1)
                {
                    // formatLenStart now points at 'G', so the pre-increment in the loop starts
                    // reading just after it.
                    formatLenStart++;
                    StringBuilder sbTemp = new StringBuilder();
                    c = '\0';
                    while (formatLenStart < asKeyFormat.Length - 1 && (c = asKeyFormat[++formatLenStart]) != '}')
                    {
                        if (c != ':')
                        {
                            sbTemp.Append(c);
                        }
                        else
                        {
                            m_lstGroupLength.Add(ResourceLoader.GetInteger(sbTemp.ToString(), 4));
                            sbTemp = new StringBuilder();
                        }
                    }
                    m_lstGroupLength.Add(ResourceLoader.GetInteger(sbTemp.ToString(), 4));
                }
                m_bIsValid = true; //  check the asUnlockKey Format
                int i, j;
                int g = 0;
                // Checks that a dash follows every group except the last; groups beyond the list
                // reuse its last length. With groups 5,4 and the key "ABCDE-FGHI-JKLM", positions
                // 5 and 10 hold dashes and the third group of 4 ends the key, so the layout is
                // valid.
                int currGroupLength = m_lstGroupLength.Count > 0 ? m_lstGroupLength[g] : 4;
                for (i = 0; i < asUnlockKey.Length; i++)
                {
                    if (m_lstGroupLength.Count > 0)
                    {
                        currGroupLength = (g < m_lstGroupLength.Count ? m_lstGroupLength[g] : m_lstGroupLength[m_lstGroupLength.Count - 1]);
                    }
                    if ((i + currGroupLength) < asUnlockKey.Length)
                    {
                        if (asUnlockKey[i + currGroupLength] != '-')
                        {
                            m_bIsValid = false;
                            break;
                        }
                    }
                    g++;
                    // Together with the loop's own i++, this steps past the group and its dash to
                    // the next group's first character.
                    i = i + currGroupLength;
                }
                if (m_bIsValid)
                {
                    bool startNewEncrypted = false;
                    int encryptedStart = 0; //  this is always an absolute index in the asUnlockKey (it is not modified by decryption)
                    // From here on, every position refers to the key without dashes.
                    string sUnlockKey = asUnlockKey.Replace("-", "");
                    // First pass: collects the constants and sets m_bConstantFirst. It also steps
                    // encryptedStart through the key, reading a block header at the start of each
                    // run of encrypted sections.
                    for (i = 0; i < asKeyFormat.Length; i++)
                    {
                        c = asKeyFormat[i];
                        switch (c)
                        {
                            case '{':
                                {
                                    // A constant ends where a section starts, except at a {u..}
                                    // section, whose key text joins the current constant.
                                    if ((sbConstant.Length > 0) && ((i < asKeyFormat.Length - 1)) && (asKeyFormat[i + 1] != 'u'))
                                    {
                                        m_lstConstant.Add(sbConstant.ToString());
                                        sbConstant = new StringBuilder();
                                    }
                                    if (i < asKeyFormat.Length - 1)
                                    {
                                        char nextC = asKeyFormat[++i];
                                        if (nextC != 'G' && nextC != 'u')
                                        {
                                            firstFormat = true;
                                        }
                                        switch (nextC)
                                        {
                                            case 'G':   //  ignore format length parameter section
                                                {
                                                    while (i < asKeyFormat.Length - 1 && (c = asKeyFormat[++i]) != '}') ;
                                                    break;
                                                }
                                            case 'C':
                                            case 'L':
                                            case 'P':
                                            case 'R':
                                            case 'U':
                                            case 'V':
                                                {
                                                    formatLength = GetFormatSectionLength(asKeyFormat, ref i, out encryptedSectionLength);
                                                    // Consecutive encrypted sections share one block in
                                                    // the key. A literal character or a {u..} section
                                                    // between them resets startNewEncrypted, so the next
                                                    // section opens a new block.
                                                    if (!startNewEncrypted)
                                                    {
                                                        startNewEncrypted = true;
                                                        GetEncryptedSection(sUnlockKey, ref encryptedStart, out encryptedSectionLength);
                                                        encryptedStart = encryptedStart + encryptedSectionLength;
                                                    }
                                                    break;
                                                }
                                            case 'S':
                                                {
                                                    while (i < asKeyFormat.Length - 1 && (c = asKeyFormat[++i]) != '}') ;
                                                    if (!startNewEncrypted)
                                                    {
                                                        startNewEncrypted = true;
                                                        GetEncryptedSection(sUnlockKey, ref encryptedStart, out encryptedSectionLength);
                                                        encryptedStart = encryptedStart + encryptedSectionLength;
                                                    }
                                                    break;
                                                }
                                            case 'u':
                                                {
                                                    startNewEncrypted = false;
                                                    formatLength = GetFormatSectionLength(asKeyFormat, ref i, out encryptedSectionLength);
                                                    // A u section is plain text in the key: its
                                                    // characters are copied from the current key
                                                    // position into the constant.
                                                    string sFormatData = GetFormatSection(sUnlockKey, encryptedStart, formatLength);
                                                    sbConstant.Append(sFormatData);
                                                    encryptedStart = encryptedStart + formatLength;
                                                    break;
                                                }
                                            default:
                                                {
                                                    // Unknown section letters advance one key position
                                                    // for each character inside the braces.
                                                    while (i < asKeyFormat.Length - 1 && (c = asKeyFormat[++i]) != '}')
                                                    {
                                                        encryptedStart++;
                                                    }
                                                    break;
                                                }
                                        }
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (firstNonFormat)
                                    {
                                        firstNonFormat = false;
                                        // The first literal character fixes the order: constant
                                        // first unless a section other than G or u came before it.
                                        m_bConstantFirst = !firstFormat;
                                    }
                                    startNewEncrypted = false;
                                    sbConstant.Append(c);
                                    encryptedStart++;
                                    break;
                                }
                        }
                    }
                    if (sbConstant.Length > 0)
                    {
                        m_lstConstant.Add(sbConstant.ToString());
                        sbConstant = new StringBuilder();
                    }

                    //  now we go through the asUnlockKey and get all constant and encrypted data
                    StringBuilder sbString = new StringBuilder();
                    // Second pass: walks the dash-free key, matching constants verbatim and
                    // replacing each encrypted block with its decrypted UTF-8 text, so sbString
                    // becomes the key's full plain text.
                    if (m_bConstantFirst)
                    {
                        int iConst = 0;
                        for (i = 0; i < sUnlockKey.Length; i++)
                        {
                            for (j = 0; j < m_lstConstant[iConst].Length; j++)
                            {
                                if (sUnlockKey[i] != m_lstConstant[iConst][j])
                                {
                                    m_bIsValid = false;
                                    break;
                                }
                                i++;
                            }
                            if (!m_bIsValid)
                            {
                                break;
                            }
                            sbString.Append(m_lstConstant[iConst]);
                            // A block is read only when more than four characters remain, enough
                            // for its header.
                            if (i < sUnlockKey.Length - 4)
                            {
                                // Block layout: two hex digits, two more hex digits, then a hex
                                // payload whose length is the second number minus the first. For
                                // example, the header "0A2A" gives 42 − 10 = 32 hex characters,
                                // which is 16 bytes of ciphertext.
                                string sEncryptedKey = GetEncryptedSection(sUnlockKey, ref i, out encryptedSectionLength);
                                byte[] baToDecrypt = new byte[sEncryptedKey.Length / 2];
                                for (int k = 0; k < sEncryptedKey.Length; k = k + 2)
                                {
                                    try
                                    {
                                        baToDecrypt[k / 2] = byte.Parse(sEncryptedKey.Substring(k, 2), NumberStyles.HexNumber);
                                    }
                                    catch (Exception)
                                    {
                                        m_bIsValid = false;
                                        break;
                                    }
                                }
                                if (!m_bIsValid)
                                {
                                    break;
                                }
                                // Decryption errors such as bad padding are not caught here; they
                                // reach the caller.
                                byte[] baDecrypted = aoService.CreateDecryptor().TransformFinalBlock(baToDecrypt, 0, baToDecrypt.Length);
                                string sRealKey = Encoding.UTF8.GetString(baDecrypted, 0, baDecrypted.Length);
                                sbString.Append(sRealKey);
                                // GetEncryptedSection left i at the start of the payload; adding
                                // the payload length minus one lets the loop's i++ land on the
                                // next character.
                                i = i + encryptedSectionLength - 1;
                            }
                            iConst++;
                        }
                    }
                    else
                    {
                        int iConst = 0;
                        for (i = 0; i < sUnlockKey.Length; i++)
                        {
                            // Here the block comes first. i ends directly after it, because the
                            // i-- below cancels the loop's i++.
                            if (i < sUnlockKey.Length - 4)
                            {
                                string sEncryptedKey = GetEncryptedSection(sUnlockKey, ref i, out encryptedSectionLength);
                                byte[] baToDecrypt = new byte[sEncryptedKey.Length / 2];
                                for (int k = 0; k < sEncryptedKey.Length; k = k + 2)
                                {
                                    try
                                    {
                                        baToDecrypt[k / 2] = byte.Parse(sEncryptedKey.Substring(k, 2), NumberStyles.HexNumber);
                                    }
                                    catch (Exception)
                                    {
                                        m_bIsValid = false;
                                        break;
                                    }
                                }
                                if (!m_bIsValid)
                                {
                                    break;
                                }
                                byte[] baDecrypted = aoService.CreateDecryptor().TransformFinalBlock(baToDecrypt, 0, baToDecrypt.Length);
                                string sRealKey = Encoding.UTF8.GetString(baDecrypted, 0, baDecrypted.Length);
                                sbString.Append(sRealKey);
                                i = i + encryptedSectionLength;
                            }
                            // Once the constants run out, none are required, so the key may end
                            // after a block.
                            if (iConst < m_lstConstant.Count)
                            {
                                for (j = 0; j < m_lstConstant[iConst].Length; j++)
                                {
                                    if (sUnlockKey[i] != m_lstConstant[iConst][j])
                                    {
                                        m_bIsValid = false;
                                        break;
                                    }
                                    i++;
                                }
                                if (!m_bIsValid)
                                {
                                    break;
                                }
                                sbString.Append(m_lstConstant[iConst]);
                            }
                            i--;
                            iConst++;
                        }
                    }
                    if (m_bIsValid)
                    {
                        encryptedStart = 0;
                        // Third pass over the mask against the decrypted text. Literal characters
                        // go to the static text, P and V copy their length of text, S requires its
                        // listed characters, C and L skip their length, R skips twice its length,
                        // and U and u go to user data.
                        sUnlockKey = sbString.ToString();
                        for (i = 0; i < asKeyFormat.Length; i++)
                        {
                            c = asKeyFormat[i];
                            switch (c)
                            {
                                case '{':
                                    {
                                        if (i < asKeyFormat.Length - 1)
                                        {
                                            char nextC = asKeyFormat[++i];
                                            if (nextC != 'G')
                                            {
                                                firstFormat = true;
                                            }
                                            switch (nextC)
                                            {
                                                case 'G':   //  ignore format length parameter section
                                                    {
                                                        while (i < asKeyFormat.Length - 1 && (c = asKeyFormat[++i]) != '}') ;
                                                        break;
                                                    }
                                                case 'P':
                                                case 'V':
                                                    {
                                                        formatLength = GetFormatSectionLength(asKeyFormat, ref i, out encryptedSectionLength);
                                                        string sFormatData = GetFormatSection(sUnlockKey, encryptedStart, formatLength);
                                                        sbRetVal.Append(sFormatData);
                                                        encryptedStart = encryptedStart + formatLength;
                                                        break;
                                                    }
                                                case 'S':
                                                    {
                                                        while (i < asKeyFormat.Length - 1 && (c = asKeyFormat[++i]) != '}')
                                                        {
                                                            // Each character listed in an S section must match
                                                            // the decrypted text at that spot; the first
                                                            // mismatch invalidates the key.
                                                            if (c != sUnlockKey[encryptedStart])
                                                            {
                                                                m_bIsValid = false;
                                                                break;
                                                            }
                                                            sbRetVal.Append(c);
                                                            encryptedStart++;
                                                        }
                                                        break;
                                                    }
                                                case 'C':
                                                case 'L':
                                                    {
                                                        formatLength = GetFormatSectionLength(asKeyFormat, ref i, out encryptedSectionLength);
                                                        encryptedStart = encryptedStart + formatLength;
                                                        break;
                                                    }
                                                case 'R':
                                                    {
                                                        formatLength = GetFormatSectionLength(asKeyFormat, ref i, out encryptedSectionLength);
                                                        // R sections take two characters of the decrypted
                                                        // text per unit of length.
                                                        encryptedStart = encryptedStart + 2*formatLength;
                                                        break;
                                                    }
                                                case 'U':
                                                case 'u':
                                                    {
                                                        formatLength = GetFormatSectionLength(asKeyFormat, ref i, out encryptedSectionLength);
                                                        string sFormatData = GetFormatSection(sUnlockKey, encryptedStart, formatLength);
                                                        // For "{U3:5}" the start is 3 and the length 5. An
                                                        // empty user data string is padded to eight spaces,
                                                        // then positions 3 to 7 receive the five characters
                                                        // read.
                                                        if (m_sUserData.Length < encryptedSectionLength + formatLength)
                                                        {
                                                            m_sUserData = m_sUserData + new string(' ', encryptedSectionLength + formatLength - m_sUserData.Length);
                                                        }
                                                        m_sUserData = m_sUserData.Substring(0, encryptedSectionLength) + sFormatData + m_sUserData.Substring(encryptedSectionLength + formatLength);
                                                        encryptedStart = encryptedStart + formatLength;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        while (i < asKeyFormat.Length - 1 && (c = asKeyFormat[++i]) != '}') ;
                                                        break;
                                                    }
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        // Literal characters are appended from the mask itself,
                                        // not read from the decrypted text, but they still advance
                                        // the position to stay aligned with it.
                                        sbRetVal.Append(c);
                                        encryptedStart++;
                                        break;
                                    }
                            }
                            if (!m_bIsValid)
                            {
                                break;
                            }
                        }
                        if (m_bIsValid)
                        {
                            m_sStatic = sbRetVal.ToString();
                        }
                    }
                }
            }
            /// <summary>Gets the total length of the format section from the unlock key format.</summary>
            /// <param name="asKeyFormat">The key format to read section length (could be Format Section or Encrypted Section).</param>
            /// <param name="aiCharIndex">The character index in the key format to start reading from and will be
            /// advanced to the end of the found section.</param>
            /// <param name="aiSectionStart">Section start for this length.</param>
            private int GetFormatSectionLength(string asKeyFormat, ref int aiCharIndex, out int aiSectionStart)
            {
                StringBuilder sbSectionLength = new StringBuilder();
                char c = '\0';
                // Reads the characters after the section letter up to '}' or ':'. With a colon,
                // the first number is the section start and the second the length, so "U3:5" gives
                // start 3 and length 5. Without a colon, the start is 0. aiCharIndex stops on the
                // closing brace, so the caller's loop step moves past it.
                while ((aiCharIndex < asKeyFormat.Length - 1) && (c = asKeyFormat[++aiCharIndex]) != '}' && c != ':')
                {
                    sbSectionLength.Append(c);
                }
                if (c == ':')
                {
                    aiSectionStart = ResourceLoader.GetInteger(sbSectionLength.ToString(), 4);
                    sbSectionLength = new StringBuilder();
                    while ((aiCharIndex < asKeyFormat.Length - 1) && (c = asKeyFormat[++aiCharIndex]) != '}' && c != ':')
                    {
                        sbSectionLength.Append(c);
                    }
                }
                else
                {
                    aiSectionStart = 0;
                }
                return ResourceLoader.GetInteger(sbSectionLength.ToString(), 4);
            }
            /// <summary>Returns the section of the base string at the given position, left-padded with spaces to the requested length.</summary>
            /// <param name="asBaseString">The string to read the section from.</param>
            /// <param name="liSectionStart">The start of the section.</param>
            /// <param name="liSectionLength">The length of the section.</param>
            private string GetFormatSection(string asBaseString, int liSectionStart, int liSectionLength)
            {
                int origLen = liSectionLength;
                // Clamps the start to the last character and the length to what remains, then
                // left-pads with spaces to the requested length. "ABCDE" with start 3 and length 4
                // gives "  DE"; an empty base string gives only spaces.
                liSectionStart = (liSectionStart < asBaseString.Length ? liSectionStart : asBaseString.Length > 0 ? asBaseString.Length - 1 : 0);
                liSectionLength = (liSectionStart + liSectionLength <= asBaseString.Length ? liSectionLength : (liSectionStart < asBaseString.Length ? asBaseString.Length - liSectionStart : 0));
                string sPadding = "";
                if (liSectionLength < origLen)
                {
                    sPadding = new string(' ', origLen - liSectionLength);
                }
                return sPadding + asBaseString.Substring(liSectionStart, liSectionLength);
            }
            /// <summary>Returns the unlock key section for the current encryption section.</summary>
            /// <param name="asUnlockKey">The unlock key to read the section from.</param>
            /// <param name="aiUnlockCharIndex">The character index in the unlock key to start reading from and will be
            /// advanced to the end of the found section.</param>
            /// <param name="aiEncryptedLength">Contains the number of characters in the section if returned.</param>
            private string GetEncryptedSection(string asUnlockKey, ref int aiUnlockCharIndex, out int aiEncryptedLength)
            {
                // Advances aiUnlockCharIndex past the four header digits only; the caller moves
                // past the payload. A payload length that is negative or runs past the end of the
                // key makes Substring throw.
                string sHexBase = asUnlockKey.Substring(aiUnlockCharIndex, 2);
                aiUnlockCharIndex += 2;
                int iStart = int.Parse(sHexBase, NumberStyles.HexNumber);
                sHexBase = asUnlockKey.Substring(aiUnlockCharIndex, 2);
                aiUnlockCharIndex += 2;
                aiEncryptedLength = int.Parse(sHexBase, NumberStyles.HexNumber) - iStart;
                string sRetVal = asUnlockKey.Substring(aiUnlockCharIndex, aiEncryptedLength);
                return sRetVal;
            }

            public List<int> GroupLength
            {
                get
                {
                    // The group lengths parsed from the {G..} section, in mask order.
                    return m_lstGroupLength;
                }
            }

            public string Static
            {
                get
                {
                    return m_sStatic;
                }
            }

            public bool IsValid
            {
                get
                {
                    return m_bIsValid;
                }
            }

            public string UserData
            {
                get { return m_sUserData; }
            }
        }
        #endregion
    }
}
