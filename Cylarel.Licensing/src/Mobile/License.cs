/*
 * Loads an encrypted XML license document for a given type, checks its RSA signature, and answers
 * licensing questions such as expiry, remaining days and runs, PC binding, unlock modes and custom
 * values from that document. The constructor resolves the license path and creates a Validator
 * that shares the path, key and parameters. It then loads the document from a file, an embedded
 * resource or a registry copy, may reconcile it with an existing registry copy, and finally checks
 * expiry. Most properties read attributes of the first Customer element. IsExpired, SetCustomValue
 * and ClearUnlockKeys change the document and call Write, which stores an encrypted copy only when
 * a registry storage key exists. m_xmlLicenseDoc and m_Validator.LicenseDoc must always refer to
 * the same document, so every swap assigns both.
 */
namespace Cylarel.Licensing.Mobile {
    using System;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Security.Permissions;
    using System.Text;
    using System.Xml;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using System.Reflection;
    using System.Resources;
    using System.Collections.Generic;

    /// <summary>
    /// Dispose only closes the registry storage key. The XML document and the Validator need no
    /// cleanup here.
    /// </summary>
    public sealed class License : IDisposable
    {
        /// <summary>
        /// Supplies the license file name, the key used to derive the symmetric algorithm, the RSA
        /// parameters, and the flags that choose between file, embedded and registry sources.
        /// </summary>
        private ILicenseKeyProvider m_oLicenseKeyProvider;
        /// <summary>
        /// Resolved license path. It is also used in every FileNotFoundException message, even when
        /// the failed source was a resource or the registry.
        /// </summary>
        private String m_sLicenseFile;
        /// <summary>
        /// The decrypted license. After the constructor succeeds it is never null, and the property
        /// getters rely on that.
        /// </summary>
        private XmlDocument m_xmlLicenseDoc;
        private Assembly callingAssembly;
        private Assembly licensedAssembly;
        /// <summary>
        /// Registry key that holds the stored copy. While it is null, Write serializes the document
        /// but persists nothing.
        /// </summary>
        private RegistryKey m_StorageKey;
        /// <summary>
        /// Subkey names below m_StorageKey. They are set by CheckLicenseInRegistry according to the
        /// parent key's name, and stay null until that method finds a parent.
        /// </summary>
        private string m_sLicenseKeyStorage;
        private string m_sLicenseInfoStorage;
        /// <summary>
        /// Performs key derivation, signature checks, registry lookups and validity checks on
        /// behalf of this class. It is created before the document loads, so its LicenseDoc must be
        /// assigned afterwards.
        /// </summary>
        private Validator m_Validator;

        public const string UNLOK_KEY_PREFIX = "UK:";
        public const string CUSTOMER_INFO_PREFIX = "CI:";

        public const int DES = 0;
        public const int RC2 = 1;
        public const int Rijndael = 2;
        public const int TripleDES = 3;

        internal License(Type aoType, ILicenseKeyProvider aoLicenseKeyProvider)
        {
            m_oLicenseKeyProvider = aoLicenseKeyProvider;
            // The file name is required even when only an embedded resource or the registry will
            // be used, because it also serves as the resource name.
            if (String.IsNullOrEmpty(aoLicenseKeyProvider.LicenseFileName))
            {
                throw new System.ArgumentNullException("ILicenseKeyProvider.LicenseFileName");
            }
            // The directory of the module that defines aoType is the base for relative license
            // names.
            string sAssembly = aoType.Module.FullyQualifiedName;
            string sAssemblyPath = Path.GetDirectoryName(sAssembly);
            if (Path.IsPathRooted(aoLicenseKeyProvider.LicenseFileName))
            {
                m_sLicenseFile = aoLicenseKeyProvider.LicenseFileName;
            }
            else
            {
                // A relative name goes into a License subfolder: "App.lic" for a module in C:\App
                // resolves to C:\App\License\App.lic.
                m_sLicenseFile = sAssemblyPath + Path.DirectorySeparatorChar + "License" + Path.DirectorySeparatorChar + aoLicenseKeyProvider.LicenseFileName;
            }
            m_Validator = new Validator(this, m_oLicenseKeyProvider.LicenseKey, m_oLicenseKeyProvider.LicenseParameters, null, m_sLicenseFile);
            // A license file on disk takes priority unless EmbeddedOnly is set. With EmbeddedOnly
            // the file is ignored even when it exists.
            if (File.Exists(m_sLicenseFile) && !m_oLicenseKeyProvider.EmbeddedOnly)
            {
                FileInfo fi = new FileInfo(m_sLicenseFile);
                FileStream fsLicense = fi.OpenRead();
                LoadLicenseDoc(fsLicense, fi.Length);
                fsLicense.Close();
            }
            else
            {
                Stream oLicenseStream = null;
                // With no explicit EmbeddedLicenseAssembly, the lookup uses the file name against
                // the assembly that defines aoType. Otherwise it reads a named resource from the
                // supplied assembly.
                if (m_oLicenseKeyProvider.EmbeddedLicenseAssembly == null)
                {
                    oLicenseStream = ResourceLoader.GetFileStream(aoLicenseKeyProvider.LicenseFileName, aoType.Assembly, false);
                }
                else
                {
                    oLicenseStream = ResourceLoader.GetResourceStream(m_oLicenseKeyProvider.EmbeddedLicenseAssembly, aoLicenseKeyProvider.LicenseFileName);
                }
                if (oLicenseStream != null)
                {
                    // The stream length is used as the buffer size for decryption.
                    LoadLicenseDoc(oLicenseStream, oLicenseStream.Length);
                }
                else if (!m_oLicenseKeyProvider.EmbeddedOnly)
                {
                    // Last source: the registry copy. The default value of the info subkey holds
                    // bytes in the same encrypted form that Write produces.
                    CheckLicenseInRegistry();
                    if (m_StorageKey != null)
                    {

                        RegistryKey sl = m_StorageKey.OpenSubKey(m_sLicenseInfoStorage, true);
                        byte[] sLicenseInfoStorage = (byte[])sl.GetValue(null);
                        if (sLicenseInfoStorage != null)
                        {
                            MemoryStream ms = new MemoryStream(sLicenseInfoStorage);
                            m_xmlLicenseDoc = LoadXmlDocument(ms, sLicenseInfoStorage.Length);
                            sl.Close();
                            ms.Close();
                        }
                        else
                        {
                            // The three failure branches all throw FileNotFoundException naming
                            // the resolved file path, whichever source actually failed.
                            throw new System.IO.FileNotFoundException("License file doesn't exist: " + m_sLicenseFile);
                        }
                    }
                    else
                    {
                        throw new System.IO.FileNotFoundException("License file doesn't exist: " + m_sLicenseFile);
                    }
                }
                else
                {
                    throw new System.IO.FileNotFoundException("License file doesn't exist: " + m_sLicenseFile);
                }
            }

            // The Validator needs the loaded document before any of the property getters below are
            // used.
            m_Validator.LicenseDoc = m_xmlLicenseDoc;

            // *** EXTENSION. START ***
            XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            // Reconciliation with registry storage happens only for licenses that have a Customer
            // element and some state worth keeping, such as expiry, unlock or activation keys,
            // updatable custom values or PC binding.
            if (xeCust != null)
            {
                if (ReadFromRegestry)
                {
                    // *** WriteKey Strategy. START ***
                    RegistryKey rk = null;
                    // rk is assigned only here. When the document already came from the registry,
                    // m_StorageKey is set and no new storage is created.
                    if (m_StorageKey == null)
                    {
                        rk = CheckLicenseInRegistry();
                    }
                    if (m_StorageKey == null)
                    {
                        // New storage is a subkey of rk named by an uppercase GUID in braces. A
                        // fresh name is created on each run that finds no existing storage.
                        System.Guid myGUID = System.Guid.NewGuid();
                        string StorageFile = string.Format("{{{0}}}", myGUID.ToString().ToUpper());
                        m_StorageKey = rk.CreateSubKey(StorageFile);

                        // The new key and its key-storage subkey both get LicenseKey as their
                        // default value. The info subkey is created empty and filled by the Write
                        // calls that follow.
                        m_StorageKey.SetValue(null, m_oLicenseKeyProvider.LicenseKey);

                        RegistryKey skk = m_StorageKey.CreateSubKey(m_sLicenseKeyStorage);
                        skk.SetValue(null, m_oLicenseKeyProvider.LicenseKey);
                        skk.Close();
                        RegistryKey slk = m_StorageKey.CreateSubKey(m_sLicenseInfoStorage);
                        slk.Close();
                    }

                    // OverrideLicenseFile="True" makes the loaded document overwrite the stored
                    // copy. The attribute is removed before writing so that the stored copy does
                    // not trigger another override when it is read back.
                    bool DoOverride = (xeCust.GetAttribute("OverrideLicenseFile") == Boolean.TrueString);
                    if (DoOverride)
                    {
                        xeCust.RemoveAttribute("OverrideLicenseFile");
                        Write();
                    }
                    else
                    {
                        // In extension mode the stored copy is kept, and the limits from the newly
                        // loaded document are merged in only when it carries a higher ExtensionID.
                        bool IsExtension = (xeCust.GetAttribute("IsExtension") == Boolean.TrueString);
                        if (IsExtension)
                        {
                            XmlDocument xmlRegDoc = null;
                            RegistryKey sl = m_StorageKey.OpenSubKey(m_sLicenseInfoStorage, true);
                            byte[] psLicenseInfoStorage = (byte[])sl.GetValue(null);
                            if (psLicenseInfoStorage != null)
                            {
                                MemoryStream ms = new MemoryStream(psLicenseInfoStorage);
                                xmlRegDoc = LoadXmlDocument(ms, psLicenseInfoStorage.Length);
                                sl.Close();
                                ms.Close();
                            }
                            if (xmlRegDoc != null)
                            {
                                // Missing or unparsable ExtensionID values count as 0 on both
                                // sides.
                                int currentExtensionID = ResourceLoader.GetInteger(xeCust.GetAttribute("ExtensionID"), 0);
                                // *** LevelCheck.START ***
                                XmlElement xeReg = (XmlElement)xmlRegDoc.SelectSingleNode("//Customer");
                                int storageExtensionID = ResourceLoader.GetInteger(xeReg.GetAttribute("ExtensionID"), 0);

                                // Example: a file with ExtensionID 2 and a stored copy with 1
                                // clears stored expiry state (IsExpired, StartDate, Count,
                                // LastRun) and copies the new limits in, so the trial restarts.
                                // Equal IDs take the else branch and keep the stored counters.
                                if (currentExtensionID > storageExtensionID)
                                {
                                    xeReg.RemoveAttribute("IsExpired");
                                    xeReg.RemoveAttribute("ExpirationDates");
                                    xeReg.RemoveAttribute("ExpirationDate");
                                    xeReg.RemoveAttribute("ExpirationRuns");
                                    xeReg.RemoveAttribute("StartDate");
                                    xeReg.RemoveAttribute("Count");
                                    xeReg.RemoveAttribute("LastRun");

                                    if (xeCust.HasAttribute("ExpirationDates"))
                                    {
                                        xeReg.SetAttribute("ExpirationDates", xeCust.GetAttribute("ExpirationDates"));
                                    }
                                    if (xeCust.HasAttribute("ExpirationDate"))
                                    {
                                        xeReg.SetAttribute("ExpirationDate", xeCust.GetAttribute("ExpirationDate"));
                                    }
                                    if (xeCust.HasAttribute("ExpirationRuns"))
                                    {
                                        xeReg.SetAttribute("ExpirationRuns", xeCust.GetAttribute("ExpirationRuns"));
                                    }
                                    xeReg.SetAttribute("ExtensionID", currentExtensionID.ToString());
                                    // *** AssemblyQName.START ***
                                    XmlElement xePD = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                                    XmlElement xeRegPD = (XmlElement)xmlRegDoc.SelectSingleNode("//ProductDescription");
                                    if ((xePD != null) && (xeRegPD != null))
                                    {
                                        xeRegPD.SetAttribute("AssemblyQName", xePD.GetAttribute("AssemblyQName"));
                                    }
                                    // *** AssemblyQName.END ***
                                    m_xmlLicenseDoc = xmlRegDoc;
                                    m_Validator.LicenseDoc = m_xmlLicenseDoc;
                                    Write();
                                }
                                else
                                {
                                    // *** AssemblyQName.START ***
                                    XmlElement xePD = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                                    XmlElement xeRegPD = (XmlElement)xmlRegDoc.SelectSingleNode("//ProductDescription");
                                    if ((xePD != null) && (xeRegPD != null))
                                    {
                                        xeRegPD.SetAttribute("AssemblyQName", xePD.GetAttribute("AssemblyQName"));
                                    }
                                    // *** AssemblyQName.END ***
                                    m_xmlLicenseDoc = xmlRegDoc;
                                    m_Validator.LicenseDoc = m_xmlLicenseDoc;
                                }
                            }
                            else
                            {
                                // No stored data yet: the loaded document is stored without
                                // IsExtension, so later loads from the registry are not treated as
                                // extensions.
                                xeCust.RemoveAttribute("IsExtension");
                                Write();
                            }
                        }
                        else
                        {
                            // *** There Licenses in Registry will be replaced by licenses with other License names
                            RegistryKey sl = m_StorageKey.OpenSubKey(m_sLicenseInfoStorage, true);
                            byte[] psLicenseInfoStorage = (byte[])sl.GetValue(null);
                            if (psLicenseInfoStorage != null)
                            {
                                MemoryStream ms = new MemoryStream(psLicenseInfoStorage);
                                XmlDocument xmlRegDoc = LoadXmlDocument(ms, psLicenseInfoStorage.Length);

                                sl.Close();
                                ms.Close();

                                string l1 = this.LicenseName;
                                string l2 = "";
                                // xeCust is reassigned to the stored ProductDescription element,
                                // so from here on it no longer refers to the Customer element.
                                xeCust = (XmlElement)xmlRegDoc.SelectSingleNode("//ProductDescription");
                                if (xeCust != null)
                                {
                                    l2 = xeCust.GetAttribute("License");
                                }
                                if (l1 != l2)
                                {
                                    m_Validator.DoWriteLicense = true;
                                }
                                else
                                {
                                    // *** AssemblyQName.START ***
                                    XmlElement xePD = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                                    XmlElement xeRegPD = (XmlElement)xmlRegDoc.SelectSingleNode("//ProductDescription");
                                    if ((xePD != null) && (xeRegPD != null))
                                    {
                                        xeRegPD.SetAttribute("AssemblyQName", xePD.GetAttribute("AssemblyQName"));
                                    }
                                    // *** AssemblyQName.END ***
                                    m_xmlLicenseDoc = xmlRegDoc;
                                    m_Validator.LicenseDoc = m_xmlLicenseDoc;
                                }
                            }
                            else
                            {
                                // No stored data: the decision to persist is again handed to the
                                // Validator through DoWriteLicense.
                                m_Validator.DoWriteLicense = true;
                            }
                        }
                    }
                    // *** WriteKey Strategy. END ***
                }
            }
            // *** EXTENSION. END ***

            if (!aoLicenseKeyProvider.BypassExpirationCheck)
            {
                // IsExpired can update and write the document (StartDate, Count, LastRun,
                // IsExpired), so this check also advances trial counters.
                if (this.IsExpired)
                {
                    throw new System.Exception("Your license has been expired");
                }
            }
        }

        /// <summary>
        /// Opens an RSA provider in a named key container, in the machine store when the provider
        /// asks for it. The caller then replaces the key with the public parameters from
        /// LicenseParameters.
        /// </summary>
        private RSACryptoServiceProvider GetRSACryptoServiceProvider()
        {
            RSACryptoServiceProvider oRSA = null;
            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = "Cylarel.Licensing";
            if (UseMachineKeyStore)
            {
                cspParams.Flags |= CspProviderFlags.UseMachineKeyStore;
            }
            // This makes up to 21 attempts, from "Cylarel.Licensing" through
            // "Cylarel.Licensing.20". A container that cannot be opened moves the attempt on to
            // the next name, and the last failure is rethrown.
            for (Int32 n = 0; n <= 20; n++)
            {
                try
                {
                    oRSA = new RSACryptoServiceProvider(cspParams);
                }
                catch (CryptographicException ex)
                {
                    if (n < 20)
                    {
                        // Fallback names are numbered from 1: after a failure on the base name the
                        // next attempt uses ".1", then ".2", and so on.
                        cspParams.KeyContainerName = string.Format("Cylarel.Licensing.{0}", (n + 1));
                    }
                    else
                    {
                        throw (ex);
                    }
                    continue;
                }
                break;
            }

            return oRSA;
        }

        /// <summary>
        /// The algorithm is derived from the provider's LicenseKey. LoadXmlDocument and Write both
        /// use it, so stored and loaded data stay readable only while that key is unchanged.
        /// </summary>
        internal SymmetricAlgorithm GetSymmetricAlgorithm()
        {
            return m_Validator.GetSymmetricAlgorithm(m_oLicenseKeyProvider.LicenseKey);
        }

        /// <summary>
        /// Decrypts aoLicenseStream into a buffer of aiBufferSize bytes and parses the result as
        /// UTF-8 XML. XmlResolver is null so that external entities and DTDs are not fetched during
        /// parsing.
        /// </summary>
        private XmlDocument LoadXmlDocument(Stream aoLicenseStream, long aiBufferSize)
        {
            XmlDocument oXmlStreamDoc = new XmlDocument();
            oXmlStreamDoc.XmlResolver = null;
            SymmetricAlgorithm symAlg = this.GetSymmetricAlgorithm();
            ICryptoTransform transform = symAlg.CreateDecryptor();
            Byte[] buffer = new Byte[aiBufferSize];
            CryptoStream Stream = new CryptoStream(aoLicenseStream, transform, CryptoStreamMode.Read);
            Stream.Read(buffer, 0, (int)aiBufferSize);
            // Closing the CryptoStream also closes aoLicenseStream, so the callers' later Close
            // calls act on a stream that is already closed.
            Stream.Close();

            string sResult = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            oXmlStreamDoc.LoadXml(sResult);

            return oXmlStreamDoc;
        }

        /// <summary>
        /// Loads the document and checks its signature. The check is skipped only when EmbeddedOnly
        /// and BypassSignatureForEmbedded are both true.
        /// </summary>
        private void LoadLicenseDoc(Stream aoLicenseStream, long aiBufferSize)
        {
            m_xmlLicenseDoc = LoadXmlDocument(aoLicenseStream, aiBufferSize);
            if ((!m_oLicenseKeyProvider.EmbeddedOnly) || (!m_oLicenseKeyProvider.BypassSignatureForEmbedded))
            {
                XmlNodeList oSignatureNodes = m_xmlLicenseDoc.GetElementsByTagName("Signature");
                // A license with no Signature element is rejected as malformed, not accepted
                // unsigned.
                if (oSignatureNodes.Count > 0)
                {
                    RSACryptoServiceProvider RSA = GetRSACryptoServiceProvider();
                    // LicenseParameters decodes to XML whose root contains XML/RSAKeyValue, the
                    // public key that verifies the signature.
                    string sXML = this.DeCompose(m_oLicenseKeyProvider.LicenseParameters);
                    XmlDocument xmlParamDoc = new XmlDocument();
                    xmlParamDoc.XmlResolver = null;
                    xmlParamDoc.LoadXml(sXML);
                    XmlElement xmlParam = ((XmlElement)xmlParamDoc.DocumentElement.SelectSingleNode("XML/RSAKeyValue"));
                    Validator.RSAFromXmlString(RSA, xmlParam);

                    if (!Validator.CheckXmlSignature(m_xmlLicenseDoc, RSA))
                    {
                        throw new System.Exception("License file is corrupted.");
                    }
                }
                else
                {
                    throw new System.Exception("License file has invalid format.");
                }
            }
        }

        /// <summary>
        /// Asks the Validator for the storage key and its parent. The parent's name then picks the
        /// pair of subkey names: "TypeLib"/"InprocServer32" under a key ending in CLSID, the other
        /// pair of paths otherwise. When no parent is found the names stay as they were.
        /// </summary>
        private RegistryKey CheckLicenseInRegistry()
        {
            RegistryKey rk = null;
            m_StorageKey = Validator.CheckLicenseInRegistry(m_oLicenseKeyProvider.LicenseKey, out rk);
            if (rk != null)
            {
                if (rk.Name.EndsWith("CLSID"))
                {
                    m_sLicenseKeyStorage = "TypeLib";
                    m_sLicenseInfoStorage = "InprocServer32";
                }
                else
                {
                    m_sLicenseKeyStorage = "Software\\Microsoft\\WAB\\WAB4";
                    m_sLicenseInfoStorage = "Software\\Microsoft\\WAB\\WAB Sort State";
                }
            }
            return rk;
        }

        public string Decrypt(string asEncrypted, string asCryptoKey)
        {
            return m_Validator.Decrypt(asEncrypted, asCryptoKey);
        }

        public string Decrypt(Stream aoEncrypted, string asCryptoKey)
        {
            return m_Validator.Decrypt(aoEncrypted, asCryptoKey);
        }

        /// <summary>
        /// The key is set to null after closing, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_StorageKey != null)
            {
                m_StorageKey.Close();
                m_StorageKey = null;
            }
        }

        private String DeCompose(String asToDeCompose)
        {
            return Validator.DeCompose(asToDeCompose);
        }

        public String LicenseKey
        {
            // Returns fixed text. It is not the provider's LicenseKey, which is the value used for
            // encryption and registry lookup.
            get { return "Cylarel.License"; }
        }

        /// <summary>
        /// The value is stored here and forwarded to the Validator. The Validator is created early
        /// in the constructor, so the exception path applies only if that creation failed.
        /// </summary>
        public Assembly CallingAssembly
        {
            get { return callingAssembly; }
            set
            {
                callingAssembly = value;
                if (m_Validator != null)
                {
                    m_Validator.CallingAssembly = callingAssembly;
                }
                else
                {
                    throw new System.ArgumentException("Couldn't set Calling Assembly. Validator has not been created.");
                }
            }
        }

        public Assembly LicensedAssembly
        {
            get { return licensedAssembly; }
            set
            {
                licensedAssembly = value;
                if (m_Validator != null)
                {
                    m_Validator.LicensedAssembly = licensedAssembly;
                }
                else
                {
                    throw new System.ArgumentException("Couldn't set Licensed Assembly. Validator has not been created.");
                }
            }
        }

        /// <summary>
        /// Reads and writes pass straight through to the Validator's dictionary, with no copy kept
        /// here.
        /// </summary>
        public Dictionary<string, System.Attribute> Attributes
        {
            get
            {
                if (m_Validator != null)
                {
                    return m_Validator.Attributes;
                }
                else
                {
                    throw new System.ArgumentException("Couldn't get List of the Attributes. Validator has not been created.");
                }
            }
            set
            {
                if (m_Validator != null)
                {
                    m_Validator.Attributes = value;
                }
                else
                {
                    throw new System.ArgumentException("Couldn't set List of the Attributes. Validator has not been created.");
                }
            }
        }

        /// <summary>
        /// License attribute of the first ProductDescription, or "" when absent. The constructor
        /// compares it with the stored copy to decide whether that copy belongs to this license.
        /// </summary>
        public String LicenseName
        {
            get
            {
                string sLicense = "";
                XmlElement xeProd = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ProductDescription");
                if (xeProd != null)
                {
                    sLicense = xeProd.GetAttribute("License");
                }
                return sLicense;
            }
        }

        public string UnlockKey
        {
            get { return m_Validator.UnlockKey; }
            set { m_Validator.UnlockKey = value; }
        }

        public string ActivationKey
        {
            get { return m_Validator.ActivationKey; }
            set { m_Validator.ActivationKey = value; }
        }

        public string ProductID
        {
            get
            {
                return m_Validator.ProductID;
            }
        }

        public string SystemInfo
        {
            get
            {
                return m_Validator.SystemInfo;
            }
        }

        /// <summary>
        /// Uses the provider's LicenseKey to locate the registry data to clear.
        /// </summary>
        public void ClearRegistry()
        {
            m_Validator.ClearRegistry(m_oLicenseKeyProvider.LicenseKey);
        }

        /// <summary>
        /// Serializes the whole document, encrypts it with the LicenseKey algorithm and stores it
        /// as binary in the default value of the info subkey. Without a storage key nothing is
        /// persisted, so counters such as Count reset on every load.
        /// </summary>
        public void Write()
        {
            SymmetricAlgorithm symAlg = this.GetSymmetricAlgorithm();
            ICryptoTransform transform = symAlg.CreateEncryptor();

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter xmlTemp = new XmlTextWriter(sw);

            m_xmlLicenseDoc.WriteTo(xmlTemp);
            Byte[] b = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

            if (m_StorageKey != null)
            {
                RegistryKey sl = m_StorageKey.OpenSubKey(m_sLicenseInfoStorage, true);

                MemoryStream m_stream = new MemoryStream();
                CryptoStream Stream = new CryptoStream(m_stream, transform, CryptoStreamMode.Write);
                Stream.Write(b, 0, b.Length);
                Stream.FlushFinalBlock();

                // *** Create DataBuffer ***
                byte[] myBuffer = new byte[m_stream.Length];
                System.Array.Copy(m_stream.GetBuffer(), 0, myBuffer, 0, (int)m_stream.Length);
                sl.SetValue(null, myBuffer);

                sl.Close();
                Stream.Close();
                m_stream.Close();
            }
        }

        /// <summary>
        /// Flag attributes must equal "True" exactly. "true" or "1" read as false.
        /// </summary>
        public bool IsEvaluation
        {
            get
            {
                bool bIsEvaluation = false;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                if (xeCust != null)
                {
                    bIsEvaluation = (xeCust.GetAttribute("IsEvaluation") == Boolean.TrueString);
                }

                return bIsEvaluation;
            }
        }

        /// <summary>
        /// Defaults to true when the document has no Customer element. DoOverride and WriteKey
        /// below default the same way.
        /// </summary>
        public bool IsExtension
        {
            get
            {
                bool isExtension = true;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                if (xeCust != null)
                {
                    isExtension = (xeCust.GetAttribute("IsExtension") == Boolean.TrueString);
                }

                return isExtension;
            }
        }
        
        public bool DoOverride
        {
            get
            {
                bool doOverride = true;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                if (xeCust != null)
                {
                    doOverride = (xeCust.GetAttribute("OverrideLicenseFile") == Boolean.TrueString);
                }

                return doOverride;
            }
        }

        public bool WriteKey
        {
            get
            {
                bool writeKey = true;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                if (xeCust != null)
                {
                    writeKey = (xeCust.GetAttribute("WriteKey") == Boolean.TrueString);
                }

                return writeKey;
            }
        }

        /// <summary>
        /// Returns number of Days left before this Customer License will expired
        /// in the First time Runs method returns -1 if no expiration date found
        /// returns total days available for Trial version
        /// </summary>
        public double DaysLeft
        {
            // Example: ExpirationDates=30 with StartDate 10 days ago gives 20. If ExpirationDate
            // is 5 days ahead the smaller value, 5, is returned. Each Now read may query NTP
            // servers.
            get
            {
                double dblAvailable = -1;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if (xeCust != null)
                {
                    if (xeCust.GetAttribute("ExpirationDates") != string.Empty)
                    {
                        int ExpirationDates = 0;
                        try
                        {
                            // An unparsable value leaves 0, which the next test treats as no day
                            // limit.
                            ExpirationDates = int.Parse(xeCust.GetAttribute("ExpirationDates"));
                        }
                        catch (System.Exception)
                        {
                        }
                        if (ExpirationDates > 0)
                        {
                            if (xeCust.HasAttribute("StartDate"))
                            {
                                DateTime StartDate = DateTime.Parse(xeCust.GetAttribute("StartDate"));
                                TimeSpan ts = this.Now - StartDate;
                                dblAvailable = ExpirationDates - ts.TotalDays;
                            }
                            else
                            {
                                dblAvailable = ExpirationDates;
                            }
                        }
                    }
                    if (xeCust.GetAttribute("ExpirationDate") != string.Empty)
                    {
                        DateTime ExpirationDate = DateTime.Parse(xeCust.GetAttribute("ExpirationDate"));
                        TimeSpan ts = ExpirationDate - this.Now;
                        if ((dblAvailable == -1) || (dblAvailable > ts.TotalDays))
                        {
                            dblAvailable = ts.TotalDays;
                        }
                    }
                }

                return dblAvailable;
            }
        }

        /// <summary>
        /// Returns ExpiryDate for this Customer License
        /// </summary>
        public DateTime ExpiryDate
        {
            // Defaults to a year from now. ExpirationDates of 30 gives StartDate plus 30 days, or
            // now plus 30 before the first run. Zero or unparsable values give now. An
            // ExpirationDate replaces the result outright instead of taking the earlier date.
            get
            {
                DateTime ExpiryDate = DateTime.Now.AddDays(365);
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if (xeCust != null)
                {
                    if (xeCust.GetAttribute("ExpirationDates") != string.Empty)
                    {
                        double ExpirationDates = ResourceLoader.GetDouble(xeCust.GetAttribute("ExpirationDates"), 0);
                        if (ExpirationDates > 0)
                        {
                            if (xeCust.HasAttribute("StartDate"))
                            {
                                DateTime StartDate = DateTime.Parse(xeCust.GetAttribute("StartDate"));
                                ExpiryDate = StartDate.AddDays(ExpirationDates);
                            }
                            else
                            {
                                ExpiryDate = System.DateTime.Now.AddDays(ExpirationDates);
                            }
                        }
                        else
                        {
                            ExpiryDate = System.DateTime.Now;
                        }
                    }
                    if (xeCust.GetAttribute("ExpirationDate") != string.Empty)
                    {
                        ExpiryDate = DateTime.Parse(xeCust.GetAttribute("ExpirationDate"));
                    }
                }

                return ExpiryDate;
            }
        }

        public int RunsLeft
        {
            get
            {
                // A result of -1 means no run limit.
                int RunsLeft = -1;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if (xeCust != null)
                {
                    if (xeCust.GetAttribute("ExpirationRuns") != string.Empty)
                    {
                        int ExpirationRuns = 0;
                        try
                        {
                            // An unparsable value leaves 0, which the next test treats as no run
                            // limit.
                            ExpirationRuns = int.Parse(xeCust.GetAttribute("ExpirationRuns"));
                        }
                        catch (System.Exception)
                        {
                        }
                        if (ExpirationRuns > 0)
                        {
                            if (xeCust.HasAttribute("Count"))
                            {
                                int Count = int.Parse(xeCust.GetAttribute("Count"));
                                // Example: ExpirationRuns=5 and a stored Count of 2 give 3. A
                                // missing Count means no run has been recorded, so all 5 remain.
                                RunsLeft = ExpirationRuns - Count;
                            }
                            else
                            {
                                RunsLeft = ExpirationRuns;
                            }
                        }
                    }
                }

                return RunsLeft;
            }
        }


        public bool IsFirstTime
        {
            get
            {
                // True when there is no expiration at all. With limits it is true when neither
                // StartDate nor Count is stored, or whenever ExpirationDate is set, because &&
                // binds tighter than ||. HasExpiration guarantees xeCust is not null here.
                bool IsFirstTime = HasExpiration;
                if (IsFirstTime)
                {
                    XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                    IsFirstTime = IsFirstTime && (!xeCust.HasAttribute("StartDate") && !xeCust.HasAttribute("Count") || xeCust.HasAttribute("ExpirationDate"));
                }
                else
                {
                    IsFirstTime = true;
                }

                return IsFirstTime;
            }
        }

        public bool IsBound
        {
            get
            {
                // Bound only when BindToPC is "True" and a ComputerSystem element exists anywhere
                // in the document.
                bool isBound = this.BindToPC;
                if (isBound)
                {
                    XmlElement xeCustSys = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//ComputerSystem");
                    isBound = (xeCustSys != null);
                }
                else
                {
                    isBound = false;
                }
                return isBound;
            }
        }

        private bool HasSignature
        {
            get
            {
                // True only when the license is not an evaluation or is an extension, is still on
                // its first run, is not bound, and has no UnlockKey format.
                return ((!this.IsEvaluation || this.IsExtension) && this.IsFirstTime && !this.IsBound && !this.IsUnlockKeyMode);
            }
        }

        public bool HasExpiration
        {
            get
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                // Any one of the three limit attributes being non-empty counts as an expiration.
                return (xeCust != null) && (
                    (xeCust.GetAttribute("ExpirationDates") != string.Empty) ||
                    (xeCust.GetAttribute("ExpirationDate") != string.Empty) ||
                    (xeCust.GetAttribute("ExpirationRuns") != string.Empty));
            }
        }

        public bool BindToPC
        {
            get
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                return (xeCust != null) && (xeCust.GetAttribute("BindToPC") == Boolean.TrueString);
            }
            // Writes "True" or "False", matching the getter's TrueString comparison. It does not
            // call Write, so the change persists only with the next write, and does nothing when
            // there is no Customer element.
            set
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if (xeCust != null)
                {
                    xeCust.SetAttribute("BindToPC", value.ToString());
                }
            }
        }

        public bool UpdatableCustomValues
        {
            get
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                return (xeCust != null) && (xeCust.GetAttribute("UpdatableCustomValues") == Boolean.TrueString);
            }
        }

        private bool ReadFromRegestry
        {
            get
            {
                // Decides whether the constructor reconciles the loaded document with registry
                // storage.
                return HasExpiration || (IsUnlockKeyMode && WriteKey) || IsActivationKeyMode || UpdatableCustomValues || BindToPC;
            }
        }

        private bool RewriteRegistry
        {
            get
            {
                return !this.IsBound;
            }
        }

        private bool IsNTPConfigured
        {
            get
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                // A non-empty NTPServerList makes Now query network time.
                return (xeCust != null) && (xeCust.GetAttribute("NTPServerList") != string.Empty);
            }
        }

        public int UnlockKeyMode
        {
            get
            {
                int nUnlockKeyMode = 1;

                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if (xeCust != null)
                {
                    // Missing or unparsable values give mode 1.
                    nUnlockKeyMode = ResourceLoader.GetInteger(xeCust.GetAttribute("UnlockKeyMode"), 1);
                }

                return nUnlockKeyMode;
            }
        }

        /// <summary>
        /// Returns current Time, returns NTP adjusted time if client
        /// configured to use NTP servers
        /// </summary>
        public DateTime Now
        {
            get
            {
                // Servers are comma-separated and tried in order, names used exactly as written
                // including spaces. The first successful reply supplies the time. Each failure
                // waits 100 ms, and if every server fails the local clock is used.
                DateTime dtNow = DateTime.Now;
                if (this.IsNTPConfigured)
                {
                    XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                    string sServerList = xeCust.GetAttribute("NTPServerList");
                    string[] slist = sServerList.Split(new char[] { ',' });
                    foreach (string sCurrentNTPServer in slist)
                    {
                        bool l_bConnected = false;
                        NtpClient client = new NtpClient(sCurrentNTPServer);
                        try
                        {
                            client.Connect();
                            dtNow = client.ReceiveTimestamp;
                            l_bConnected = true;
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(100);
                            continue;
                        }
                        if (l_bConnected)
                        {
                            break;
                        }
                    }
                }

                return dtNow;
            }
        }

        public bool IsExpired
        {
            get
            {
                // Without any limit the result is false. With limits, a stored IsExpired="True"
                // ends the check immediately.
                bool bExpired = true;
                if (this.HasExpiration)
                {
                    XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                    bExpired = (xeCust.GetAttribute("IsExpired") == Boolean.TrueString);
                    if (!bExpired)
                    {
                        // Check if Retarded Clock
                        if (xeCust.HasAttribute("LastRun"))
                        {
                            DateTime LastRun = DateTime.Parse(xeCust.GetAttribute("LastRun"));
                            // A LastRun at or after the current time is taken as a clock set back,
                            // and the license counts as expired.
                            if (LastRun >= this.Now)
                            {
                                bExpired = true;
                            }
                        }
                        if (!bExpired)
                        {
                            // lets see if we still have Trial days left
                            if (xeCust.GetAttribute("ExpirationDates") != string.Empty)
                            {
                                int ExpirationDates = ResourceLoader.GetInteger(xeCust.GetAttribute("ExpirationDates"), 0);
                                if (ExpirationDates > 0)
                                {
                                    if (xeCust.HasAttribute("StartDate"))
                                    {
                                        DateTime StartDate = DateTime.Parse(xeCust.GetAttribute("StartDate"));
                                        TimeSpan ts = this.Now - StartDate;

                                        if (ts.TotalDays <= ExpirationDates)
                                        {
                                            bExpired = false;
                                        }
                                        else
                                        {
                                            bExpired = true;
                                        }
                                    }
                                    else
                                    {
                                        // The first check starts the trial by storing StartDate in
                                        // the sortable "s" format, which carries no time zone.
                                        xeCust.SetAttribute("StartDate", this.Now.ToString("s"));
                                        this.Write();
                                        bExpired = false;
                                    }
                                    // LastRun is refreshed on every day-limited or date-limited
                                    // check, which feeds the set-back-clock test on the next call.
                                    xeCust.SetAttribute("LastRun", this.Now.ToString("s"));
                                    this.Write();
                                }
                            }
                            // lets see if we still License has not Expired
                            if (xeCust.GetAttribute("ExpirationDate") != string.Empty)
                            {
                                DateTime ExpirationDate = DateTime.Parse(xeCust.GetAttribute("ExpirationDate"));
                                // The comparison is inclusive: a check exactly at ExpirationDate
                                // still passes.
                                if (this.Now <= ExpirationDate)
                                {
                                    bExpired = false;
                                }
                                else
                                {
                                    bExpired = true;
                                }
                                xeCust.SetAttribute("LastRun", this.Now.ToString("s"));
                                this.Write();
                            }
                            // lets see if we still have Runs left
                            if (xeCust.GetAttribute("ExpirationRuns") != string.Empty)
                            {
                                int ExpirationRuns = ResourceLoader.GetInteger(xeCust.GetAttribute("ExpirationRuns"), 0);
                                if (ExpirationRuns > 0)
                                {
                                    if (xeCust.HasAttribute("Count"))
                                    {
                                        int Count = int.Parse(xeCust.GetAttribute("Count"));
                                        // The count is compared before it is incremented. With
                                        // ExpirationRuns = 3, the stored Count goes 1, 2, 3, and
                                        // the run that finds 3 is the first one refused. That
                                        // allows three runs in total, including the run that
                                        // stored "1".
                                        if (Count < ExpirationRuns)
                                        {
                                            bExpired = false;
                                            Count++;

                                            xeCust.SetAttribute("Count", Count.ToString());
                                            this.Write();
                                        }
                                        else
                                        {
                                            bExpired = true;
                                        }
                                    }
                                    else
                                    {
                                        bExpired = false;

                                        // The first counted run stores "1" without comparing
                                        // against the limit.
                                        xeCust.SetAttribute("Count", "1");
                                        this.Write();
                                    }
                                }
                            }
                        }
                    }
                    // Once IsExpired=True is stored, the IsExpired attribute check at the top of this
                    // getter short-circuits every later call, so an expired state persists until the
                    // Customer element is replaced. One case that does this is an extension with a
                    // higher ExtensionID, which strips the attribute.
                    if (bExpired)
                    {
                        xeCust.SetAttribute("IsExpired", Boolean.TrueString);
                        this.Write();
                    }
                }
                else
                {
                    bExpired = false;
                }
                return bExpired;
            }
        }

        public bool IsUnlockKeyMode
        {
            get
            {
                // Unlock-key mode is marked by any Format element whose Attribute is "UnlockKey".
                // The Customer element is not consulted.
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Format[@Attribute='UnlockKey']");

                return (xeCust != null);
            }
        }
        public bool IsActivationKeyMode
        {
            get
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Format[@Attribute='ActivationKey']");

                return (xeCust != null);
            }
        }

        public DateTime SubscriptionDate
        {
            get
            {
                // Without a SubscriptionDate attribute this returns the current time, possibly
                // NTP-adjusted.
                DateTime SubscriptionDate = this.Now;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");

                if ((xeCust != null) && (xeCust.GetAttribute("SubscriptionDate") != string.Empty))
                {
                    SubscriptionDate = DateTime.Parse(xeCust.GetAttribute("SubscriptionDate"));
                }

                return SubscriptionDate;
            }
        }

        public double SubscriptionDaysLeft
        {
            get
            {
                // Returns 0 when no subscription date exists, and a negative value once the date
                // has passed.
                double dblAvailable = 0;
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if ((xeCust != null) && (xeCust.GetAttribute("SubscriptionDate") != string.Empty))
                {
                    DateTime SubscriptionDate = DateTime.Parse(xeCust.GetAttribute("SubscriptionDate"));
                    TimeSpan ts = SubscriptionDate - Now;

                    dblAvailable = ts.TotalDays;
                }

                return dblAvailable;
            }
        }

        /// <summary>
        /// Returns the first CustomValue element anywhere in the document whose Name matches
        /// exactly and case-sensitively. A null name matches only an element whose Name is the
        /// empty string.
        /// </summary>
        private XmlElement FindCustomValue(string asName)
        {
            string sName = asName ?? "";
            foreach (XmlNode oNode in m_xmlLicenseDoc.SelectNodes("//CustomValue"))
            {
                XmlElement oElement = oNode as XmlElement;
                if ((oElement != null) && oElement.HasAttribute("Name") && (oElement.GetAttribute("Name") == sName))
                {
                    return oElement;
                }
            }
            return null;
        }

        public string GetCustomValue(string asValueName)
        {
            // An unknown name, or a document that was never loaded, gives "".
            string Result = "";

            if (m_xmlLicenseDoc != null)
            {
                XmlElement oValue = FindCustomValue(asValueName);
                if (oValue != null)
                {
                    Result = oValue.GetAttribute("Value");
                }
            }

            return Result;
        }

        public void SetCustomValue(string asName, string asValue)
        {
            if (m_xmlLicenseDoc != null)
            {
                XmlElement oCustomValue = FindCustomValue(asName);
                if (oCustomValue == null)
                {
                    // New values are appended under the root element. Every set is written
                    // straight away, so it persists only when registry storage exists.
                    oCustomValue = (XmlElement)m_xmlLicenseDoc.DocumentElement.AppendChild(m_xmlLicenseDoc.CreateElement("CustomValue"));
                    oCustomValue.SetAttribute("Name", asName);
                }
                oCustomValue.SetAttribute("Value", asValue);
                this.Write();
            }
        }

        public bool IsValid
        {
            get
            {
                bool bResult = false;
                bResult = m_Validator.IsValid;
                return bResult;
            }
        }

        public String IllegalValidator
        {
            get
            {
                return m_Validator.IllegalValidator;
            }
        }

        /// <summary>
        /// Only stored and returned here. Nothing in this class reads it.
        /// </summary>
        private bool m_bDoubleCheckUnlockKey;
        public bool DoubleCheckUnlockKey
        {
            get { return m_bDoubleCheckUnlockKey; }
            set { m_bDoubleCheckUnlockKey = value; }
        }

        public bool UseMachineKeyStore
        {
            get { return m_oLicenseKeyProvider.UseMachineKeyStore; }
        }

        public int ServiceIndex
        {
            get { return m_oLicenseKeyProvider.ServiceIndex; }
        }

        public ILicenseKeyProvider LicenseKeyProvider
        {
            get { return m_oLicenseKeyProvider; }
        }

        public string UserData
        {
            get { return m_Validator.UserData; }
        }

        /// <summary>
        /// Removes both keys from the Customer element, but persists the removal only when WriteKey
        /// is "True". Otherwise it lasts only for this instance.
        /// </summary>
        public void ClearUnlockKeys()
        {
            XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
            if (xeCust != null)
            {
                xeCust.RemoveAttribute("UnlockKey");
                xeCust.RemoveAttribute("ActivationKey");
                if (this.WriteKey)
                {
                    this.Write();
                }
            }
        }

        public string AssemblyVersionFormat
        {
            get
            {
                XmlElement xeCust = (XmlElement)m_xmlLicenseDoc.SelectSingleNode("//Customer");
                if (xeCust != null)
                {
                    if (xeCust.HasAttribute("AssemblyVersionFormat"))
                    {
                        return xeCust.GetAttribute("AssemblyVersionFormat");
                    }
                    else
                    {
                        return "1.1.1.1";
                    }
                }
                else
                {
                    return "1.1.1.1";
                }
            }
        }
    }
}
