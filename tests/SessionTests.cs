/*
 * Opens sessions through SiclMarshaling against the devices set up for the run in
 * tests/Bus.runsettings: gpib0,17, the predefined USB-488 alias and parameter MY01, and LAN
 * localhost::inst0. The asserts expect each written message to come back on the next read and a
 * read with nothing queued to time out. Sessions are closed in finally blocks. Later tests call
 * SiclMarshaling directly and check interface card names and that the library loads.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.InterOpModels.IOLibrariesSuite;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Xunit;

namespace Bus.Tests
{
	/// <summary>
	/// Sessions through the SICL stand-in, whose present devices tests/Bus.runsettings lists. The
	/// tests share those devices, so they run one after another.
	/// </summary>
	[Collection("SICL sessions")]
	public class SessionTests
	{
		[Fact]
		public void GpibDeviceWritesAndReadsThroughItsSession() {
			GpibConfiguration gpib = new GpibConfiguration();
			gpib.AddGpibDevice(gpib.GpibInterface, 17);
			IDeviceIO io = gpib.GpibDevices[0].DeviceIO;
			try {
				io.Remote();
				io.Timeout = 500;
				// Timeout is in milliseconds and reads back as set; Address is the interface name,
				// a comma and the address.
				Assert.Equal(500, io.Timeout);
				Assert.Equal("gpib0,17", io.Address);

				io.Write("*IDN?");
				// After a write the status byte is 0x10, and it is 0 again once the reply is read.
				Assert.Equal(0x10, io.ReadStatusByte());
				Assert.Equal("*IDN?", io.ReadAsString());
				Assert.Equal(0, io.ReadStatusByte());
				io.Write("42");
				// ReadAsInt parses the echoed "42".
				Assert.Equal(42, io.ReadAsInt());
				io.Write("1,2,3");
				Assert.Equal(new string[] { "1", "2", "3" }, io.ReadListAsStringArray());
				io.Write(new byte[] { 1, 2, 3, 4, 5 });
				// ReadAsByteArray(n) returns at most n bytes: 3 of the 5 queued, then the 2 left
				// even though 5 are asked.
				Assert.Equal(new byte[] { 1, 2, 3 }, io.ReadAsByteArray(3));
				Assert.Equal(new byte[] { 4, 5 }, io.ReadAsByteArray(5));
				io.Write("dropped");
				// Clear drops the queued "dropped", so the status byte is back to 0.
				io.Clear();
				Assert.Equal(0, io.ReadStatusByte());
			}
			finally {
				io.Close();
			}
			// A closed session throws GpibGenericException when used.
			Assert.Throws<GpibGenericException>(() => io.ReadStatusByte());
		}

		[Fact]
		public void AbsentGpibDeviceIsNotFound() {
			GpibDevice device = new GpibDevice(new GpibInterface("gpib0"), 5);

			Assert.False(device.TestAvailability());
			// The DeviceIO getter itself throws for an absent device, and the message names
			// interface and address.
			GpibDeviceNotFoundException e = Assert.Throws<GpibDeviceNotFoundException>(() => device.DeviceIO);
			Assert.Contains("gpib0,5", e.Message);
		}

		[Fact]
		public void ReadWithNothingQueuedTimesOutWithTheCommandsWritten() {
			IDeviceIO io = new GpibDevice(new GpibInterface("gpib0"), 17).DeviceIO;
			try {
				io.Write("FIRST");
				io.ReadAsString();
				io.Write("SECOND");
				// The read after ClearReadBuffer is expected to succeed, so the queued SECOND
				// reply is still read; only the next read finds nothing.
				io.ClearReadBuffer();
				io.ReadAsString();

				GpibTimeoutException e = Assert.Throws<GpibTimeoutException>(() => io.ReadAsString());
				// The inner message lists every command written on the session, in order, each
				// followed by Environment.NewLine.
				Assert.Equal("FIRST" + Environment.NewLine + "SECOND" + Environment.NewLine, e.InnerException.Message);
				// Non-numeric text makes ReadAsInt throw GpibGenericException rather than a parse
				// exception.
				Assert.Throws<GpibGenericException>(() => { io.Write("NaN"); io.ReadAsInt(); });
				Assert.Throws<ArgumentOutOfRangeException>(() => io.ReadAsByteArray(-1));
			}
			finally {
				io.Close();
			}
		}

		[Fact]
		public void SrqHandlerHearsRequestsUntilRemoved() {
			IDeviceIO io = new GpibDevice(new GpibInterface("gpib0"), 17).DeviceIO;
			List<byte> heard = new List<byte>();
			SrqEventHandler handler = delegate(object sender, SrqEventArgs e) { heard.Add(e.StatusByte); };
			try {
				io.SrqAsserted += handler;
				io.Write("*OPC");
				io.SrqAsserted -= handler;
				io.Write("*OPC");
			}
			finally {
				// Clear drops the reply still queued from the second *OPC.
				io.Clear();
				io.Close();
			}
			Assert.Single(heard);
			Assert.Equal(0x40, heard[0] & 0x40);
		}

		[Fact]
		public void Usb488DevicesOpenByAliasAndByParameter() {
			Usb488Device b1500 = new Usb488Configuration().AgilentB1500;
			Usb488Device byParameter = new Usb488Device(new GpibInterface("usb0"), "2391::4660::MY01::0");
			try {
				// The predefined device opens by its alias, which is also its Address.
				Assert.Equal("AgB1500A", b1500.DeviceIO.Address);
				b1500.DeviceIO.Write("*RST");
				Assert.Equal("*RST", b1500.DeviceIO.ReadAsString());
				byParameter.DeviceIO.Write("*IDN?");
				Assert.Equal("*IDN?", byParameter.DeviceIO.ReadAsString());
			}
			finally {
				b1500.DeviceIO.Close();
				byParameter.DeviceIO.Close();
			}
			Assert.False(new Usb488Device(new GpibInterface("usb0"), "2391::4660::MY09::0").TestAvailability());
			// The constructor itself throws for an unknown alias.
			Assert.Throws<Usb488DeviceNotFoundException>(() => new Usb488SiclWrapper("NoSuchAlias"));
		}

		[Fact]
		public void LanDeviceAnswersAndSocketSessionIsRefused() {
			LanConfiguration lan = new LanConfiguration();
			lan.AddLanDevice(lan.LanInterface, "localhost::inst0");
			IDeviceIO io = lan.LanDevices[0].DeviceIO;
			try {
				io.Write("*IDN?");
				Assert.Equal("*IDN?", io.ReadAsString());
				// After the one echo is read, a second read times out with LanTimeoutException.
				Assert.Throws<LanTimeoutException>(() => io.ReadAsString());
			}
			finally {
				io.Close();
			}
			Assert.False(new LanDevice(new GpibInterface("lan"), "otherhost::inst0").TestAvailability());
			// The true flag asks for a socket session, and the test expects it refused as not
			// found.
			Assert.Throws<LanDeviceNotFoundException>(() => new LanSiclWrapper("lan[localhost]:inst0", true));
		}

		[Fact]
		public void DirectSiclCallsWorkOnAnOpenSession() {
			int id = SiclMarshaling.Open("gpib0,17");
			// GetIntfSess gives a separate, nonzero interface session id, which is closed on its
			// own in the finally block.
			int intf = SiclMarshaling.GetIntfSess(id);
			try {
				uint count = 0;
				int reason = 0;
				byte[] read = new byte[2];
				Assert.Equal(0, SiclMarshaling.FWrite(id, new byte[] { 0x46, 0x31 }, 1, ref count));
				// 0 means success; FRead fills the two-byte buffer with the two bytes just
				// written.
				Assert.Equal(0, SiclMarshaling.FRead(id, read, ref reason, ref count));
				Assert.Equal(new byte[] { 0x46, 0x31 }, read);
				Assert.Equal(0, SiclMarshaling.Trigger(id));
				Assert.Equal(0, SiclMarshaling.Local(id));
				Assert.Equal(0, SiclMarshaling.SetBuf(id, 1, 256));
				Assert.Equal(0, SiclMarshaling.SetTerminationCharacter(id, 10));
				Assert.NotEqual(0, intf);
				Assert.Equal(0, SiclMarshaling.GpibLlo(intf));
			}
			finally {
				SiclMarshaling.Close(intf);
				SiclMarshaling.Close(id);
			}
			// Once closed, the id gives a nonzero result.
			Assert.NotEqual(0, SiclMarshaling.Trigger(id));
		}

		[Fact]
		public void InterfaceCardNameComesFromTheDriver() {
			Assert.Equal("Simulated GPIB card", new GpibInterface("gpib0").InterfaceCardName());
			Assert.Equal("Simulated LAN client", new GpibInterface().InterfaceCardName("TCPIP0"));
			// An interface with no card gives the empty string, not null.
			Assert.Equal(string.Empty, new GpibInterface("gpib9").InterfaceCardName());
		}

		[Fact]
		public void IOLibraryIsAliveAfterWarmUp() {
			// TestApiAlive is true only if SiclMarshaling.WarmUp throws no DllNotFoundException.
			SiclWrapper.WarmUp();
			Assert.True(IOLibrariesProbeFactory.Create().TestApiAlive());
		}
	}
}
