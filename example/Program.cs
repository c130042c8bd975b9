/*
 * Reads bus settings with XmlSerializer from the file named by the first argument, then walks the
 * GPIB, USB-488 and LAN device lists and finally the predefined USB-488 device. Each device is
 * probed with TestAvailability, and Talk writes the second argument only to devices that answer,
 * prints one string reply and closes the session. Wrong usage returns 1; otherwise the program
 * returns 0.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus;

namespace Example
{
	/// <summary>
	/// Loads the bus settings from XML, then writes a message to every device that answers and
	/// prints its reply.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args) {
			// Exactly two arguments are needed and the first must be an existing file; otherwise
			// it exits with 1 before any bus is touched.
			if (args.Length != 2 || !File.Exists(args[0])) {
				Console.Error.WriteLine("usage: dotnet run --project example -- <bus settings XML> <message>");
				return 1;
			}
			BusConfiguration bus;
			using (FileStream file = File.OpenRead(args[0])) {
				bus = (BusConfiguration)new XmlSerializer(typeof(BusConfiguration)).Deserialize(file);
			}
			foreach (GpibDevice device in bus.Gpib.GpibDevices) {
				// The GPIB label is built from the interface name and the address, for example
				// "gpib0,17".
				Talk(device.GpibInterface.SymbolicName + "," + device.GpibAddress, device.TestAvailability(), device, args[1]);
			}
			foreach (Usb488Device device in bus.Usb488.Usb488Devices) {
				Talk(device.SiclAddress, device.TestAvailability(), device, args[1]);
			}
			foreach (LanDevice device in bus.LanTcpip.LanDevices) {
				Talk(device.SiclAddress, device.TestAvailability(), device, args[1]);
			}
			// The predefined device is probed on its own, apart from the Usb488Devices loop.
			Usb488Device b1500 = bus.Usb488.AgilentB1500;
			Talk(b1500.SiclAddress, b1500.TestAvailability(), b1500, args[1]);
			return 0;
		}

		/// <summary>
		/// The caller evaluates answers before Talk runs, so the device is probed even though Talk
		/// only prints the result.
		/// </summary>
		static void Talk(string address, bool answers, IDevice device, string message) {
			Console.WriteLine(address + (answers ? ": answers" : ": does not answer"));
			if (answers) {
				device.DeviceIO.Write(message);
				Console.WriteLine("  reply: " + device.DeviceIO.ReadAsString());
				// The session is closed after each reply, so every device gets exactly one write
				// and one read.
				device.DeviceIO.Close();
			}
		}
	}
}
