/*
 * A module initializer sets IOLIBS_CONFIG to iolibs.ini in the test output folder, so every
 * IOLibrariesProbe that IOLibrariesProbeFactory.Create makes reads that file. The tests pin down
 * how names and addresses come out of it. A name found in [Interfaces] gives its SICL name, an
 * alias in [Aliases] resolves through its resource string, and an unconfigured interface falls
 * back to name plus parameter. TreatSiclAddress is also tested directly for each LAN form and for
 * the USB ID conversion.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Agilent.B1500.InterOpModels.IOLibrariesSuite;
using Agilent.B1500.Instrumentation.Bus;
using Xunit;

namespace Bus.Tests
{
	/// <summary>
	/// Points the I/O library's configuration at stubs/iolibs.ini for the whole run, once, before
	/// any test.
	/// </summary>
	static class Configuration
	{
		[ModuleInitializer]
		internal static void UseStubConfiguration() {
			// The path rests on AppContext.BaseDirectory, so iolibs.ini must sit in the output
			// folder; if it is missing, IOLibrariesProbe sees an empty configuration and every
			// lookup comes back empty.
			Environment.SetEnvironmentVariable(IOLibrariesProbeFactory.ConfigurationVariable, Path.Combine(AppContext.BaseDirectory, "iolibs.ini"));
		}
	}

	/// <summary>
	/// Interface names and SICL addresses, as the configuration and TreatSiclAddress give them.
	/// </summary>
	public class SiclAddressTests
	{
		[Fact]
		public void InterfaceSiclNameComesFromItsVisaOrSiclName() {
			// Lookups ignore case: FindVisaName compares both the VISA name and the SICL name of
			// each entry with OrdinalIgnoreCase.
			Assert.Equal("lan", GpibInterfaceNameRetriever.RetrieveSiclName("tcpip0"));
			Assert.Equal("usb0", new GpibInterface("usb0").RetrieveSiclName());
			Assert.Equal(string.Empty, GpibInterfaceNameRetriever.RetrieveSiclName("GPIB7"));
			// A missing file gives an empty configuration, so the lookup returns "".
			Assert.Equal(string.Empty, new IOLibrariesProbe(Path.Combine(AppContext.BaseDirectory, "absent.ini")).QueryInterfaceSiclName("GPIB0"));
		}

		[Fact]
		public void Usb488SiclAddressConvertsIdsOnAConfiguredInterfaceElseKeepsNameAndParameter() {
			// On the configured USB0 interface the decimal IDs 2391 and 4660 become 0x0957 and
			// 0x1234 inside brackets.
			Assert.Equal("usb0[0x0957::0x1234::MY01::0]", new Usb488Device(new GpibInterface("USB0"), "2391::4660::MY01::0").SiclAddress);
			// usb7 is not configured, so the name and the parameter are kept as given.
			Assert.Equal("usb7[2391::4660::MY01::0]", new Usb488Device(new GpibInterface("usb7"), "2391::4660::MY01::0").SiclAddress);
			Assert.Equal("AgB1500A", new Usb488Configuration().AgilentB1500.SiclAddress);
		}

		[Fact]
		public void LanSiclAddressUsesAConfiguredInterfaceElseNameHostAndDevice() {
			// TCPIP0 maps to the SICL name lan, and an inst device becomes lan[host]:device.
			Assert.Equal("lan[localhost]:inst0", new LanDevice(new GpibInterface("TCPIP0"), "localhost::inst0").SiclAddress);
			// A hislip device on a configured interface gets port 4880 and ;hislip before the
			// brackets.
			Assert.Equal("lan,4880;hislip[localhost]:hislip0", new LanDevice(new GpibInterface("lan"), "localhost::hislip0").SiclAddress);
			Assert.Equal("lan3[localhost]:hislip0,x", new LanDevice(new GpibInterface("lan3"), "localhost::hislip0,x").SiclAddress);
			// Port "x" makes CreateLanSiclAddress fail, QueryInterfaceSiclAddress returns "", and
			// the device falls back to the name[host]:device form.
			Assert.Equal("lan[localhost]:hislip0,x", new LanDevice(new GpibInterface("lan"), "localhost::hislip0,x").SiclAddress);
		}

		[Fact]
		public void DeviceSiclAddressResolvesAliasOrResourceElseNull() {
			IOLibrariesProbe probe = IOLibrariesProbeFactory.Create();
			// The alias lookup ignores case, since the aliases dictionary uses OrdinalIgnoreCase.
			Assert.Equal("usb0[0x0957::0x1234::MY01::0]", probe.QueryDeviceSiclAddress("agb1500a"));
			// The parts split on "::": TCPIP0 is the interface, "localhost::5025" the parameter
			// and SOCKET the session type, which gives lan,5025[localhost].
			Assert.Equal("lan,5025[localhost]", probe.QueryDeviceSiclAddress("TCPIP0::localhost::5025::SOCKET"));
			// USB3 is not configured, so the address is empty and the query returns null.
			Assert.Null(probe.QueryDeviceSiclAddress("USB3::0x0957::0x1234::MY01::0::INSTR"));
			// "Unknown" is no alias and splits into fewer than three parts, so the result is null.
			Assert.Null(probe.QueryDeviceSiclAddress("Unknown"));
		}

		[Fact]
		public void TreatSiclAddressBuildsEachForm() {
			TreatSiclAddress treat = new TreatSiclAddress();
			string address;

			// The session type is compared ignoring case, and a socket address puts the port after
			// the comma.
			Assert.Equal(0, treat.CreateLanSiclAddress("lan", "host::5025", "socket", out address));
			Assert.Equal("lan,5025[host]", address);
			Assert.Equal(0, treat.CreateLanSiclAddress("lan", "host::hislip0", "", out address));
			Assert.Equal("lan,4880;hislip[host]:hislip0", address);
			Assert.Equal(0, treat.CreateLanSiclAddress("lan", "host::hislip1,4881", "INSTR", out address));
			Assert.Equal("lan,4881;hislip[host]:hislip1", address);
			// A port that is not a number gives -1 but still fills the address.
			Assert.Equal(-1, treat.CreateLanSiclAddress("lan", "host::hislip0,48a1", "", out address));
			Assert.Equal("lan,48a1;hislip[host]:hislip0", address);
			// A parameter without "::" gives -2 and an empty address.
			Assert.Equal(-2, treat.CreateLanSiclAddress("lan", "hislip-host", "", out address));
			Assert.Equal(string.Empty, address);
			Assert.Equal(0, treat.CreateLanSiclAddress("lan", "host::inst0", "", out address));
			Assert.Equal("lan[host]:inst0", address);
			Assert.Equal(0, treat.CreateUsbSiclAddress("usb0", "0x0957::0x1234::MY01", out address));
			Assert.Equal("usb0[0x0957::0x1234::MY01]", address);
			// Only decimal fields are converted: 2391 is written as 0x0957, and 0x1234 is left as
			// it is.
			Assert.Equal("0x0957::0x1234::MY01::0", treat.usbSerialDec2Hex("2391::0x1234::MY01::0"));
		}
	}
}
