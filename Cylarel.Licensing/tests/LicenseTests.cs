/*
 * Exercises the licence checks end to end through TestLicense, which writes encrypted licence XML
 * into the License folder beside the test module and loads it by validating LicensedThing through
 * LicenseManager. The constructor and Dispose both call TestLicense.Clean, so each test starts
 * with no licence file and no registry copy. A test reads the outcome either from the returned
 * License (IsValid, IllegalValidator, RunsLeft, DaysLeft) or from the message of the
 * LicenseException that Refusal captures. Run counts and trial starts persist between loads, so
 * the order of Load calls within a test matters.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Cylarel.Licensing.Mobile;
using Microsoft.Win32;
using Xunit;
using License = Cylarel.Licensing.Mobile.License;

namespace Cylarel.Licensing.Tests
{
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every one; without it, a
        /// file or registry copy left by a test that failed early would shift run counts or defeat
        /// the missing-file checks.
        /// </summary>
        public LicenseTests()
        {
            TestLicense.Clean();
        }

        public void Dispose()
        {
            TestLicense.Clean();
        }

        /// <summary>
        /// Loads and expects a refusal, returning only the message so tests can match its wording;
        /// a load that succeeds fails the test instead.
        /// </summary>
        private static string Refusal(LicensedThing aoThing = null)
        {
            return Assert.Throws<LicenseException>(() => TestLicense.Load(aoThing)).Message;
        }

        [Fact]
        public void ValidatesLicenceFileBesideModuleAndByAbsolutePath()
        {
            // A file under the default name beside the module is found without any path.
            TestLicense.Write(TestLicense.Xml());
            Assert.True(TestLicense.Load().IsValid);

            // An absolute LicenseFileName is used as is; this licence names another product, so it
            // loads but is invalid, and IllegalValidator names the product taken from the assembly
            // attribute.
            string sAbsolute = Path.Combine(Path.GetTempPath(), "Absolute.lic");
            TestLicense.Write(TestLicense.Xml(asProduct: "Other Product"), sAbsolute);
            License oLicense = TestLicense.Load(new LicensedThing { LicenseFileName = sAbsolute });
            Assert.False(oLicense.IsValid);
            Assert.Contains("Product: " + typeof(LicensedThing).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product, oLicense.IllegalValidator);
            File.Delete(sAbsolute);
        }

        [Fact]
        public void RefusesMissingOrUnsignedLicence()
        {
            // With no file, the message begins with the full path that was searched.
            Assert.StartsWith("License file doesn't exist: " + TestLicense.FilePath, Refusal());
            // Without the Signature element the XML is refused outright as a format error rather
            // than loaded as invalid.
            TestLicense.Write(TestLicense.Xml(abSigned: false));
            Assert.Equal("License file has invalid format.", Refusal());
        }

        [Fact]
        public void ValidatesEmbeddedLicence()
        {
            // An assembly of the test's own that carries the licence as a resource.
            string sFolder = Path.GetTempPath();
            // Save access lets the builder write the assembly to disk so that it can then be
            // loaded like an ordinary file.
            AssemblyBuilder oBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("EmbeddedLicence"), AssemblyBuilderAccess.Save, sFolder);
            ModuleBuilder oModule = oBuilder.DefineDynamicModule("EmbeddedLicence.dll", "EmbeddedLicence.dll");
            // The resource holds the encrypted licence bytes, the same form as a licence file.
            oModule.DefineManifestResource("Licenses.Embedded.lic", new MemoryStream(TestLicense.Encrypt(TestLicense.Xml())), ResourceAttributes.Public);
            oBuilder.Save("EmbeddedLicence.dll");
            Assembly oAssembly = Assembly.LoadFile(Path.Combine(sFolder, "EmbeddedLicence.dll"));
            File.Delete(Path.Combine(sFolder, "EmbeddedLicence.dll"));
            // A resource is found by its whole name or by a suffix that follows a dot.
            Assert.Null(ResourceLoader.GetResourceStream(oAssembly, "bedded.lic"));

            // An unsigned file of the same name sits in the folder; EmbeddedOnly must make the
            // loader take the embedded copy instead, or the load below would be refused.
            TestLicense.Write(TestLicense.Xml(abSigned: false), Path.Combine(TestLicense.Folder, "Embedded.lic"));
            LicensedThing oThing = new LicensedThing { LicenseFileName = "Embedded.lic", EmbeddedOnly = true, EmbeddedLicenseAssembly = oAssembly };
            Assert.True(TestLicense.Load(oThing).IsValid);
            File.Delete(Path.Combine(TestLicense.Folder, "Embedded.lic"));
        }

        [Fact]
        public void CountsTrialRunsInRegistryUntilExpired()
        {
            // With a limit of two runs the first load leaves 1, the second leaves 0, and the third
            // is refused.
            TestLicense.Write(TestLicense.Xml("ExpirationRuns=\"2\""));
            Assert.Equal(1, TestLicense.Load().RunsLeft);
            Assert.Equal(0, TestLicense.Load().RunsLeft);
            Assert.Equal("Your license has been expired", Refusal());
        }

        [Fact]
        public void StartsTrialDaysAndExpiresWhenClockIsSetBack()
        {
            // A 30-day trial starts at the first load, so DaysLeft is just under 30 and ExpiryDate
            // about 30 days ahead.
            TestLicense.Write(TestLicense.Xml("ExpirationDates=\"30\""));
            License oLicense = TestLicense.Load();
            Assert.InRange(oLicense.DaysLeft, 29.9, 30);
            Assert.InRange(oLicense.ExpiryDate, DateTime.Now.AddDays(29.9), DateTime.Now.AddDays(30));
            Assert.False(TestLicense.Load().IsExpired);

            TestLicense.Clean();
            // After a clean start, a LastRun one hour in the future reads as a clock set back,
            // which is refused as expired.
            TestLicense.Write(TestLicense.Xml("ExpirationDates=\"30\" LastRun=\"" + DateTime.Now.AddHours(1).ToString("s") + "\""));
            Assert.Equal("Your license has been expired", Refusal());
        }

        [Fact]
        public void ExtensionWithHigherIdRestartsExpiredTrial()
        {
            // One allowed run: the first load uses it and the next is refused.
            TestLicense.Write(TestLicense.Xml("ExpirationRuns=\"1\""));
            TestLicense.Load();
            Refusal();

            // An ExtensionID that is not higher than the stored one, 0 here, leaves the trial
            // expired.
            TestLicense.Write(TestLicense.Xml("ExpirationRuns=\"5\" IsExtension=\"True\" ExtensionID=\"0\""));
            Refusal();
            // ExtensionID 1 restarts the count at five runs, and this load takes one, leaving 4.
            TestLicense.Write(TestLicense.Xml("ExpirationRuns=\"5\" IsExtension=\"True\" ExtensionID=\"1\""));
            Assert.Equal(4, TestLicense.Load().RunsLeft);
        }

        [Fact]
        public void LoadsStoredCopyOnceFileIsGoneUntilRegistryIsCleared()
        {
            // The first load stores a copy in the registry; once the file is gone that copy loads,
            // and with two of five runs counted, 3 are left.
            TestLicense.Write(TestLicense.Xml("ExpirationRuns=\"5\""));
            TestLicense.Load();
            File.Delete(TestLicense.FilePath);
            License oLicense = TestLicense.Load();
            Assert.Equal(3, oLicense.RunsLeft);

            // Clearing the registry removes the copy, so the missing file is reported again.
            oLicense.ClearRegistry();
            Assert.StartsWith("License file doesn't exist", Refusal());
        }

        /// <summary>
        /// Writes a licence with extra Customer attributes and one Format element naming the
        /// attribute and the validator to run on it, then loads it.
        /// </summary>
        private static License LoadWithFormat(string asCustomer, string asAttribute, string asValidator)
        {
            TestLicense.Write(TestLicense.Xml(asCustomer, "<Format Attribute=\"" + asAttribute + "\" Validator=\"" + asValidator + "\"/>"));
            return TestLicense.Load();
        }

        [Fact]
        public void VerifiesProcessorsCountThroughDevice()
        {
            Assert.True(LoadWithFormat("CPUs=\"" + Environment.ProcessorCount + "\"", "CPUs", "VerifyProcessorsCount").IsValid);
            // A CPU count one below the real one fails, and IllegalValidator names only the
            // attribute.
            License oLicense = LoadWithFormat("CPUs=\"" + (Environment.ProcessorCount - 1) + "\"", "CPUs", "VerifyProcessorsCount");
            Assert.False(oLicense.IsValid);
            Assert.Equal("CPUs", oLicense.IllegalValidator);
        }

        [Fact]
        public void VerifiesSystemInformation()
        {
            // For a mismatch IllegalValidator quotes this machine's SystemInfo, hex text of
            // encrypted bytes whose plain text is itself upper-case hex.
            License oLicense = LoadWithFormat("SystemInfo=\"other\"", "SystemInfo", "VerifySystemInformation");
            Assert.False(oLicense.IsValid);
            string sSystemInfo = oLicense.SystemInfo;
            Assert.Equal("SystemInfo '" + sSystemInfo + "'", oLicense.IllegalValidator);
            // Each pair of hex digits becomes one byte before decrypting with the test key.
            Assert.Matches("^[0-9A-F]+$", TestLicense.Decrypt(Enumerable.Range(0, sSystemInfo.Length / 2)
                .Select(i => Convert.ToByte(sSystemInfo.Substring(i * 2, 2), 16)).ToArray()));
            // Writing the machine's own value into the licence makes it valid.
            Assert.True(LoadWithFormat("SystemInfo=\"" + sSystemInfo + "\"", "SystemInfo", "VerifySystemInformation").IsValid);
        }

        [Fact]
        public void VerifiesRegisteredOwnerAndOrganization()
        {
            // The Name value holds the owner; the organization goes as UTF-16 text at byte 72 of a
            // 144-byte Owner value, zeros elsewhere.
            byte[] baOwner = new byte[144];
            Encoding.Unicode.GetBytes("Owner Inc").CopyTo(baOwner, 72);
            using (RegistryKey oOwner = Registry.CurrentUser.CreateSubKey(@"ControlPanel\Owner"))
            {
                oOwner.SetValue("Name", "Jane");
                oOwner.SetValue("Owner", baOwner);
            }
            try
            {
                Assert.True(LoadWithFormat("OwnerName=\"Jane\"", "OwnerName", "VerifyRegisteredOwner").IsValid);
                License oLicense = LoadWithFormat("OwnerName=\"John\"", "OwnerName", "VerifyRegisteredOwner");
                Assert.False(oLicense.IsValid);
                // The message quotes the owner found in the registry, not the name in the licence.
                Assert.Equal("OwnerName 'Jane'", oLicense.IllegalValidator);
                Assert.True(LoadWithFormat("OrganizationName=\"Owner Inc\"", "OrganizationName", "VerifyRegisteredOrganization").IsValid);
                Assert.False(LoadWithFormat("OrganizationName=\"Other\"", "OrganizationName", "VerifyRegisteredOrganization").IsValid);
            }
            finally
            {
                // Runs whether or not an assertion failed, removing the keys created above.
                Registry.CurrentUser.DeleteSubKeyTree("ControlPanel");
            }
        }

        [Fact]
        public void VerifiesActivationKeySignedOverProductId()
        {
            // With no ActivationKey the check fails, but the licence still yields the ProductID to
            // quote.
            License oLicense = LoadWithFormat("", "ActivationKey", "VerifyActivationKey");
            Assert.False(oLicense.IsValid);

            // The issuer decrypts the ProductID the customer quotes and signs what it holds.
            string sHex = oLicense.ProductID.Substring("L1-".Length);
            string sProductID = TestLicense.Decrypt(Enumerable.Range(0, sHex.Length / 2).Select(i => Convert.ToByte(sHex.Substring(i * 2, 2), 16)).ToArray());
            // Decrypted it begins with CI:C1:L1:, where C1 and L1 are the CustomerID and LicenseID
            // that Xml writes.
            Assert.StartsWith("CI:C1:L1:", sProductID);
            // Signed over the UTF-8 bytes with SHA1, using the RSA key whose public half goes to
            // the library through Parameters.
            byte[] baSigned = TestLicense.Rsa.SignData(Encoding.UTF8.GetBytes(sProductID), "SHA1");
            // Replacing the first byte's two hex digits with 00 breaks the signature, so the key
            // is refused.
            oLicense.ActivationKey = "00" + BitConverter.ToString(baSigned).Substring(2);
            Assert.False(oLicense.IsValid);
            // The dash-separated hex that BitConverter.ToString makes is accepted as is.
            oLicense.ActivationKey = BitConverter.ToString(baSigned);
            Assert.True(oLicense.IsValid);
        }

        [Fact]
        public void VerifiesUnlockKeyBuiltByMask()
        {
            // The mask {SABCD} asks for one encrypted section: start and end as hex, then the
            // encrypted static text, in dash-separated groups of four.
            string sSection = BitConverter.ToString(TestLicense.Encrypt(TestLicense.StaticUnlockPart)).Replace("-", "");
            // 00 is the section start and the hex of its length the end: a 16-byte encrypted block
            // gives 32 hex digits, so the key is 0020 followed by them.
            string sKey = "00" + sSection.Length.ToString("X2") + sSection;
            // Cuts the key into dash-joined groups of four: 36 characters make nine groups.
            string sGrouped = string.Join("-", Enumerable.Range(0, sKey.Length / 4).Select(i => sKey.Substring(i * 4, 4)));

            License oLicense = LoadWithFormat("", "UnlockKey", "VerifyUnlockKey");
            // The ungrouped key is refused; only the grouped form passes.
            oLicense.UnlockKey = sKey;
            Assert.False(oLicense.IsValid);
            Assert.Equal("UnlockKey", oLicense.IllegalValidator);
            oLicense.UnlockKey = sGrouped;
            Assert.True(oLicense.IsValid);

            // A double check wants the given key to match the key that the licence stores.
            oLicense = LoadWithFormat("UnlockKey=\"" + sGrouped + "\"", "UnlockKey", "VerifyUnlockKey");
            // With the double check on, the key must match both the mask and the stored key, so
            // 0000-0000 fails.
            oLicense.DoubleCheckUnlockKey = true;
            oLicense.UnlockKey = sGrouped;
            Assert.True(oLicense.IsValid);
            oLicense.UnlockKey = "0000-0000";
            Assert.False(oLicense.IsValid);
        }

        [Fact]
        public void VerifiesSubscriptionDateAndComputerSystem()
        {
            // A subscription date tomorrow passes and one yesterday fails.
            Assert.True(LoadWithFormat("SubscriptionDate=\"" + DateTime.Now.AddDays(1).ToString("s") + "\"", "SubscriptionDate", "VerifySubscriptionDate").IsValid);
            Assert.False(LoadWithFormat("SubscriptionDate=\"" + DateTime.Now.AddDays(-1).ToString("s") + "\"", "SubscriptionDate", "VerifySubscriptionDate").IsValid);

            // A licence without a ComputerSystem gets one on its first check; later checks refuse.
            License oLicense = LoadWithFormat("", "ComputerSystem", "VerifyComputerSystem");
            Assert.True(oLicense.IsValid);
            Assert.False(oLicense.IsValid);
        }

        [Fact]
        public void PersistsCustomValuesAndDecrypts()
        {
            // UpdatableCustomValues lets SetCustomValue change the licence; the test expects the
            // value to persist once the License is disposed, so a fresh load reads 7.
            TestLicense.Write(TestLicense.Xml("UpdatableCustomValues=\"True\""));
            License oLicense = TestLicense.Load();
            oLicense.SetCustomValue("Level", "7");
            oLicense.Dispose();
            Assert.Equal("7", TestLicense.Load().GetCustomValue("Level"));

            // Decrypt takes Base64 text or a stream of the same bytes, with the key string; the
            // disposed License still serves it.
            Assert.Equal("secret", oLicense.Decrypt(Convert.ToBase64String(TestLicense.Encrypt("secret")), TestLicense.Key));
            Assert.Equal("secret", oLicense.Decrypt(new MemoryStream(TestLicense.Encrypt("secret")), TestLicense.Key));
        }

        [Fact]
        public void TakesNowFromNtpServerOrLocalClock()
        {
            // The test command serves NTP on 127.0.0.1 alone; nothing answers on 127.0.0.2.
            NtpClient oClient = new NtpClient("127.0.0.1");
            // The local server's timestamp must lie within two seconds of the local clock, and a
            // server that never answers makes Connect throw.
            oClient.Connect();
            Assert.InRange(oClient.ReceiveTimestamp, DateTime.Now.AddSeconds(-2), DateTime.Now.AddSeconds(2));
            Assert.ThrowsAny<Exception>(() => new NtpClient("127.0.0.2").Connect());

            // With a server that answers and with one that does not, License.Now stays within two
            // seconds of the local clock.
            foreach (string sServers in new[] { "127.0.0.1", "127.0.0.2" })
            {
                TestLicense.Write(TestLicense.Xml("NTPServerList=\"" + sServers + "\""));
                Assert.InRange(TestLicense.Load().Now, DateTime.Now.AddSeconds(-2), DateTime.Now.AddSeconds(2));
            }
        }
    }
}
