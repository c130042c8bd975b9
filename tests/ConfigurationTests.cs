/*
 * Exercises the configuration classes without opening sessions: an XML round trip through
 * XmlSerializer, defaults for missing or null parts, validation and ordering of the device lists,
 * the collection members, and the XML-facing core collections. Each test builds its own
 * configuration, so the tests share no state. The asserts pin down value equality of devices,
 * which Remove and Assert.Equal rely on.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Xunit;

namespace Bus.Tests
{
	/// <summary>
	/// Bus settings and device lists, as a program keeps and saves them.
	/// </summary>
	public class ConfigurationTests
	{
		/// <summary>
		/// Only what XmlSerializer reads and writes takes part in the round trip.
		/// </summary>
		static BusConfiguration Load(string xml) {
			return (BusConfiguration)new XmlSerializer(typeof(BusConfiguration)).Deserialize(new StringReader(xml));
		}

		static string Save(BusConfiguration configuration) {
			StringWriter writer = new StringWriter();
			new XmlSerializer(typeof(BusConfiguration)).Serialize(writer, configuration);
			return writer.ToString();
		}

		[Fact]
		public void AllThreeBusesSurviveXml() {
			BusConfiguration configuration = new BusConfiguration();
			configuration.Gpib.AddGpibDevice(configuration.Gpib.GpibInterface, 17);
			configuration.Usb488.AddUsb488Device(configuration.Usb488.Usb488Interface, "2391::4660::MY01::0");
			configuration.LanTcpip.AddLanDevice(configuration.LanTcpip.LanInterface, "localhost::inst0");
			// The LAN interface is replaced after a device was added; the reload keeps both the
			// new name and the device's parameter.
			configuration.LanTcpip.LanInterface = new GpibInterface("lan1");
			configuration.Gpib.AgilentB1500Address = 22;

			BusConfiguration loaded = Load(Save(configuration));

			Assert.Equal(new GpibDevice(new GpibInterface("gpib0"), 17), loaded.Gpib.GpibDevices[0]);
			Assert.Equal("2391::4660::MY01::0", loaded.Usb488.Usb488Devices[0].Usb488IfParameter);
			Assert.Equal("usb0", loaded.Usb488.Usb488Devices[0].Usb488Interface.SymbolicName);
			Assert.Equal("localhost::inst0", loaded.LanTcpip.LanDevices[0].LanIfParameter);
			Assert.Equal("lan1", loaded.LanTcpip.LanInterface.SymbolicName);
			Assert.Equal(22, loaded.Gpib.AgilentB1500Address);
		}

		[Fact]
		public void MissingOrNullPartIsTheDefault() {
			// Usb488 and LanTcpip are absent from the XML, and LanTcpip and GpibInterface are then
			// set to null; the asserts expect the getters to give back defaults gpib0, usb0 and
			// lan with an empty list.
			BusConfiguration loaded = Load("<BusConfiguration><Gpib /></BusConfiguration>");
			loaded.LanTcpip = null;
			loaded.Gpib.GpibInterface = null;

			Assert.Equal("gpib0", loaded.Gpib.GpibInterface.SymbolicName);
			Assert.Equal("usb0", loaded.Usb488.Usb488Interface.SymbolicName);
			Assert.Equal("lan", loaded.LanTcpip.LanInterface.SymbolicName);
			Assert.Equal(0, loaded.LanTcpip.LanDevices.Count);
		}

		[Fact]
		public void GpibDeviceListAddsAndRemoves() {
			IGpibConfiguration gpib = ((IBusConfiguration)new BusConfiguration()).Gpib;
			gpib.AddGpibDevice(gpib.GpibInterface, GpibDevice.MinGpibAddress);
			gpib.AddGpibDevice(gpib.GpibInterface, GpibDevice.MaxGpibAddress);
			// The same address on another interface is no duplicate.
			gpib.AddGpibDevice(new GpibInterface("gpib1"), GpibDevice.MaxGpibAddress);

			// Removal is by an equal new object, not the stored one, and the rest keep their
			// order: gpib0,30 then gpib1,30.
			gpib.RemoveGpibDevice(new GpibDevice(new GpibInterface("gpib0"), 0));

			Assert.Equal(2, gpib.GpibDevices.Count);
			Assert.Equal(30, gpib.GpibDevices[0].GpibAddress);
			Assert.Equal("gpib1", gpib.GpibDevices[1].GpibInterface.SymbolicName);
		}

		[Fact]
		public void GpibAddressOutsideZeroToThirtyOrTakenIsRefused() {
			GpibConfiguration gpib = new GpibConfiguration();
			gpib.AddGpibDevice(gpib.GpibInterface, 5);

			Assert.Throws<GpibAddressOutOfRangeException>(() => gpib.AddGpibDevice(gpib.GpibInterface, 31));
			Assert.Throws<GpibAddressOutOfRangeException>(() => gpib.AddGpibDevice(gpib.GpibInterface, -1));
			Assert.Throws<GpibAddressOutOfRangeException>(() => gpib.GpibDevices[0].GpibAddress = 31);
			// " gpib0 " with spaces still counts as the gpib0 interface, so it is a duplicate of
			// address 5.
			Assert.Throws<DuplicateGpibAddressException>(() => gpib.AddGpibDevice(new GpibInterface(" gpib0 "), 5));
			Assert.Equal(5, gpib.GpibDevices[0].GpibAddress);
			Assert.Equal(1, gpib.GpibDevices.Count);
		}

		[Fact]
		public void AgilentB1500AddressIsUnsetWhenNegative() {
			GpibConfiguration gpib = new GpibConfiguration();
			// -1 is the starting value, before anything is set.
			Assert.Equal(-1, gpib.AgilentB1500Address);
			gpib.AgilentB1500Address = 17;
			Assert.Equal(17, gpib.AgilentB1500Address);
			gpib.AgilentB1500Address = -7;
			Assert.Equal(-1, gpib.AgilentB1500Address);
		}

		[Fact]
		public void Usb488DeviceListAddsAndRemovesAndRefusesEmptyParameter() {
			IUsb488Configuration usb = new Usb488Configuration();
			usb.AddUsb488Device(usb.Usb488Interface, "2391::4660::MY01::0");
			usb.AddUsb488Device(usb.Usb488Interface, "2391::4660::MY02::0");

			// Removal matches by interface name and parameter.
			usb.RemoveUsb488Device(new Usb488Device(new GpibInterface("usb0"), "2391::4660::MY01::0"));

			Assert.Equal(1, usb.Usb488Devices.Count);
			Assert.Equal("2391::4660::MY02::0", usb.Usb488Devices[0].Usb488IfParameter);
			// An empty parameter is refused and the old one is kept.
			Assert.Throws<Usb488InterfaceParameterEmptyException>(() => usb.Usb488Devices[0].Usb488IfParameter = "");
			Assert.Equal("2391::4660::MY02::0", usb.Usb488Devices[0].Usb488IfParameter);
			Assert.Equal("AgB1500A", usb.AgilentB1500.Usb488IfParameter);
		}

		[Fact]
		public void LanDeviceListAddsAndRemovesAndRefusesEmptyParameter() {
			ILanConfiguration lan = new LanConfiguration();
			lan.AddLanDevice(lan.LanInterface, "host1::inst0");
			lan.AddLanDevice(lan.LanInterface, "host2::inst0");

			lan.RemoveLanDevice(new LanDevice(new GpibInterface("lan"), "host1::inst0"));

			Assert.Equal(1, lan.LanDevices.Count);
			Assert.Equal("host2::inst0", lan.LanDevices[0].LanIfParameter);
			Assert.Throws<LanInterfaceParameterEmptyException>(() => lan.LanDevices[0].LanIfParameter = "");
			Assert.Equal("host2::inst0", lan.LanDevices[0].LanIfParameter);
		}

		[Fact]
		public void DeviceCollectionCountsEnumeratesCopiesAndClears() {
			GpibConfiguration gpib = new GpibConfiguration();
			gpib.AddGpibDevice(gpib.GpibInterface, 1);
			gpib.AddGpibDevice(gpib.GpibInterface, 2);

			ArrayList enumerated = new ArrayList();
			foreach (GpibDevice device in gpib.GpibDevices) {
				enumerated.Add(device.GpibAddress);
			}
			GpibDevice[] copy = new GpibDevice[3];
			// Copying at index 1 into three slots leaves copy[0] null and fills addresses 1 and 2
			// into copy[1] and copy[2].
			gpib.GpibDevices.CopyTo(copy, 1);
			// Clear empties the live list; the array filled before keeps its elements.
			gpib.GpibDevices.Clear();

			Assert.Equal(new object[] { 1, 2 }, enumerated.ToArray());
			Assert.Null(copy[0]);
			Assert.Equal(2, copy[2].GpibAddress);
			Assert.Equal(0, gpib.GpibDevices.Count);
		}

		[Fact]
		public void XmlCoreIsACopyOfTheList() {
			LanConfiguration lan = new LanConfiguration();
			lan.AddLanDevice(lan.LanInterface, "host1::inst0");

			// The DevicesCore getter hands back a separate collection, so adding to it leaves
			// LanDevices at one device.
			LanDeviceCollectionCore core = lan.DevicesCore;
			core.Add(new LanDevice(new GpibInterface("lan"), "host2::inst0"));
			Assert.Equal(1, lan.LanDevices.Count);

			// Setting DevicesCore takes its contents into the list, so clearing core afterwards
			// still leaves two devices.
			lan.DevicesCore = core;
			core.Clear();
			Assert.Equal(2, lan.LanDevices.Count);
		}

		[Fact]
		public void CoreSetWithNullDeviceLeavesItAsItWas() {
			Usb488DeviceCollectionCore core = new Usb488DeviceCollectionCore();
			core.Add(new Usb488Device(new GpibInterface("usb0"), "2391::4660::MY01::0"));

			Assert.Throws<ArgumentException>(() => core.Devices = new Usb488Device[] { new Usb488Device(new GpibInterface("usb0"), "2391::4660::MY02::0"), null });
			Assert.Throws<ArgumentNullException>(() => core.Add(null));

			Assert.Equal(1, core.Count);
			Assert.Equal("2391::4660::MY01::0", core[0].Usb488IfParameter);
		}
	}
}
