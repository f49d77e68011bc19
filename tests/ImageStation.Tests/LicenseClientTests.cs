using System;
using License.Client;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>Activation stays refused: no key, key pair or licence exists here.</summary>
    public class LicenseClientTests
    {
        private const string App = "ImageStation";
        private const string WellFormedKey = "AAAA-BBBB-CCCC-DDDD-EEEE-FFFF-ImageStation";

        [Theory]
        [InlineData(WellFormedKey, true)]
        [InlineData("AAAA-BBBB-ImageStation", false)]                      // wrong length
        [InlineData("AAAAAAAAA-BBBB-CCCC-DDDD-EEEE-ImageStation", false)]  // 42 characters, 6 groups
        [InlineData("AAAA-BBBB-CCCC-DDDD-EEEE-FFFF-OtherProduct", false)]  // another application's key
        public void ValidateSerialNumber_AcceptsOnlyThisApplicationsKeyShape(string key, bool valid)
        {
            string error = null;
            Assert.Equal(valid, new ProductActivator().ValidateSerialNumber(key, App, ref error));
            Assert.Equal(valid ? null : "El número de serie que está utilizando no es válido. Por favor, introduzca uno válido.", error);
        }

        [Fact]
        public void Activation_WithWellFormedKey_IsRefused()
        {
            var activator = new ProductActivator();
            var edition = ProductEdition.Invalid;

            // The activation code needs WMI, which Mono lacks, so no request leaves this machine.
            Assert.False(activator.ActivateOnline(WellFormedKey, App, "http://localhost/", 1, 0, out var error, ref edition));
            Assert.Equal("Servidor no disponible. Inténtelo de nuevo en unos instantes. Si el problema persiste contacte con el administrador del servidor.", error);

            // The shipped licence template holds no public key, so no signature verifies.
            Assert.False(activator.ActivateOffline(WellFormedKey, App, "00AB", 1, 0, out error, ref edition));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.Equal(ProductEdition.Invalid, edition);
        }

        [Fact]
        public void GetActivationStatus_UnderMono_ThrowsFromWmi()
        {
            // The licence file is made from the embedded template and read back; then the hardware
            // activation code asks System.Management, which Mono does not implement.
            var ex = Assert.Throws<NotImplementedException>(() => new ProductActivator().GetActivationStatus());
            Assert.Contains("System.Management", ex.StackTrace);
        }
    }
}
