/*
 * Checks the helpers the licence code rests on: number parsing in ResourceLoader, resource lookup
 * with missing input, resolving a provider named by a string, and how MobileLicenseProvider treats
 * a type without a key provider. None of these tests writes a licence, so no cleanup is needed.
 */
using System.Reflection;
using Cylarel.Licensing.Mobile;
using Cylarel.Licensing.Mobile.ComponentModel;
using Xunit;

namespace Cylarel.Licensing.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A sign and a decimal point are accepted, but a leading space, a letter or null is not.
        /// </summary>
        [Theory]
        [InlineData("12", true)]
        [InlineData("-3.5", true)]
        [InlineData(" 12", false)]
        [InlineData("1a", false)]
        [InlineData(null, false)]
        public void RecognisesNumbers(string asValue, bool abNumeric)
        {
            Assert.Equal(abNumeric, ResourceLoader.IsNumeric(asValue));
        }

        [Fact]
        public void ParsesNumbersWithDefaults()
        {
            Assert.Equal(42, ResourceLoader.GetInteger("42", 7));
            // Whatever is not a whole number that fits an int gives the default: 1.5 is not whole
            // and 99999999999 exceeds the int range.
            Assert.Equal(7, ResourceLoader.GetInteger("1.5", 7));
            Assert.Equal(7, ResourceLoader.GetInteger("99999999999", 7));
            Assert.Equal(1.5, ResourceLoader.GetDouble("1.5", 0));
            Assert.Equal(0.5, ResourceLoader.GetDouble("x", 0.5));
        }

        [Fact]
        public void FindsNoResourceWithoutAssemblyOrName()
        {
            Assembly oAssembly = typeof(ResourceLoader).Assembly;
            Assert.Null(ResourceLoader.GetResourceStream(null, "a.lic"));
            Assert.Null(ResourceLoader.GetResourceStream(oAssembly, "missing.lic"));
            // A name that is neither a resource nor a file gives null rather than an exception.
            Assert.Null(ResourceLoader.GetFileStream("missing.lic", oAssembly, true));
        }

        [Fact]
        public void ResolvesProviderNamedByString()
        {
            Assert.Equal(typeof(MobileLicenseProvider), new LicenseProviderAttribute(typeof(MobileLicenseProvider).AssemblyQualifiedName).LicenseProvider);
            // An unknown type name resolves to null, and RuleTests, which has no provider
            // attribute, validates to null.
            Assert.Null(new LicenseProviderAttribute("No.Such.Provider").LicenseProvider);
            Assert.Null(LicenseManager.Validate(typeof(RuleTests), this));
        }

        [Fact]
        public void RefusesInstanceWithoutKeyProvider()
        {
            // RuleTests implements no ILicenseKeyProvider, so with exceptions allowed the provider
            // throws, and without them it returns null.
            Assert.Equal("Your license is invalid", Assert.Throws<System.ComponentModel.LicenseException>(
                () => new MobileLicenseProvider().GetLicense(typeof(RuleTests), this, true)).Message);
            Assert.Null(new MobileLicenseProvider().GetLicense(typeof(RuleTests), this, false));
        }
    }
}
