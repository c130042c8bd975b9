/*
 * Describes the bus settings as interfaces: one bus configuration exposes a GPIB, a USB-488 and a
 * LAN configuration, and each of these owns a device collection with add and remove methods. A
 * device is identified by an IGpibInterface plus a GPIB address or a parameter string. The
 * collections extend non-generic ICollection and add only a typed indexer, so a list is changed
 * through its configuration's Add and Remove methods.
 */
using System.Collections;

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
	/// <summary>
	/// Settings of all three buses.
	/// </summary>
	public interface IBusConfiguration
	{
		IUsb488Configuration Usb488 { get; }
		IGpibConfiguration Gpib { get; }
		ILanConfiguration LanTcpip { get; }
	}

	public interface IGpibConfiguration
	{
		IGpibInterface GpibInterface { get; }
		IGpibDeviceCollection GpibDevices { get; }
		/// <summary>
		/// The tests read any negative value back as -1, which also means unset.
		/// </summary>
		int AgilentB1500Address { get; set; }
		/// <summary>
		/// The tests expect addresses outside 0 to 30, or an interface and address pair already
		/// listed, to be refused.
		/// </summary>
		void AddGpibDevice(IGpibInterface gpibInterface, int address);
		void RemoveGpibDevice(IGpibDevice device);
	}

	public interface IUsb488Configuration
	{
		IUsb488DeviceCollection Usb488Devices { get; }
		/// <summary>
		/// The parameter is the device part, for example "2391::4660::MY01::0".
		/// </summary>
		void AddUsb488Device(IGpibInterface usb488Interface, string usb488IfParam);
		void RemoveUsb488Device(IUsb488Device device);
		IUsb488Device AgilentB1500 { get; }
		/// <summary>
		/// All three buses share IGpibInterface, so the USB-488 and LAN interfaces are also named
		/// by SymbolicName.
		/// </summary>
		IGpibInterface Usb488Interface { get; }
	}

	public interface ILanConfiguration
	{
		ILanDeviceCollection LanDevices { get; }
		void AddLanDevice(IGpibInterface lanInterface, string lanIfParam);
		void RemoveLanDevice(ILanDevice device);
		IGpibInterface LanInterface { get; }
	}

	/// <summary>
	/// A bus interface known by its symbolic name, for GPIB, USB-488 and LAN alike.
	/// </summary>
	public interface IGpibInterface
	{
		string SymbolicName { get; set; }
	}

	public interface IGpibDevice
	{
		IGpibInterface GpibInterface { get; }
		int GpibAddress { get; set; }
	}

	public interface IUsb488Device
	{
		IGpibInterface Usb488Interface { get; }
		string Usb488IfParameter { get; set; }
	}

	public interface ILanDevice
	{
		IGpibInterface LanInterface { get; }
		string LanIfParameter { get; set; }
	}

	public interface IGpibDeviceCollection : ICollection
	{
		IGpibDevice this[int index] { get; }
	}

	public interface IUsb488DeviceCollection : ICollection
	{
		IUsb488Device this[int index] { get; }
	}

	public interface ILanDeviceCollection : ICollection
	{
		ILanDevice this[int index] { get; }
	}
}
