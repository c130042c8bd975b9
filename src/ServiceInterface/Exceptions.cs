/*
 * Builds the exception tree for bus failures on two bases, GenericException and TimeoutException,
 * with a GPIB, a USB-488 and a LAN subclass under each. Each subclass puts the device into its
 * message: interface name and address for GPIB, the alias for USB-488 and LAN. The not-found
 * exceptions derive from GenericException and carry no inner exception. Refused settings derive
 * from ArgumentException instead. This TimeoutException derives directly from Exception and is not
 * System.TimeoutException, so a catch for one does not catch the other.
 */
using System;

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
	#region bases
	/// <summary>
	/// Any bus failure other than a timeout.
	/// </summary>
	public class GenericException : Exception
	{
		public GenericException(string message) : base(message) {}

		public GenericException(string message, Exception inner) : base(message, inner) {}
	}

	/// <summary>
	/// A bus operation that did not finish within the session's timeout.
	/// </summary>
	public class TimeoutException : Exception
	{
		/// <summary>
		/// Only an inner-exception constructor exists, so every timeout carries an inner exception.
		/// </summary>
		public TimeoutException(string message, Exception inner) : base(message, inner) {}
	}
	#endregion

	#region GPIB
	/// <summary>
	/// The inner exception carries the commands written before the failure.
	/// </summary>
	public class GpibGenericException : GenericException
	{
		public GpibGenericException(string interfaceName, int address, string reason, Exception inner)
			: base(string.Format("GPIB device {0},{1}: {2}", interfaceName, address, reason), inner) {}
	}

	public class GpibTimeoutException : TimeoutException
	{
		/// <summary>
		/// The timeout is given in milliseconds: ("gpib0", 17, 500, r) gives "GPIB device gpib0,17
		/// timed out after 500 ms: r".
		/// </summary>
		public GpibTimeoutException(string interfaceName, int address, int timeout, string reason, Exception inner)
			: base(string.Format("GPIB device {0},{1} timed out after {2} ms: {3}", interfaceName, address, timeout, reason), inner) {}
	}

	/// <summary>
	/// No inner exception, so catch it as GenericException to tell "absent" from a failed operation
	/// only by type.
	/// </summary>
	public class GpibDeviceNotFoundException : GenericException
	{
		public GpibDeviceNotFoundException(string interfaceName, int address, string reason)
			: base(string.Format("GPIB device {0},{1} not found: {2}", interfaceName, address, reason)) {}
	}

	public class GpibAddressOutOfRangeException : ArgumentException
	{
		public GpibAddressOutOfRangeException(string interfaceName, int address)
			: base(string.Format("GPIB address {1} on {0} is out of range.", interfaceName, address)) {}
	}

	/// <summary>
	/// Being an ArgumentException, this is not caught by a catch for GenericException; the tests
	/// raise it from AddGpibDevice when interface and address are already listed.
	/// </summary>
	public class DuplicateGpibAddressException : ArgumentException
	{
		public DuplicateGpibAddressException(string interfaceName, int address)
			: base(string.Format("GPIB device {0},{1} is already in the list.", interfaceName, address)) {}
	}
	#endregion

	#region USB-488
	public class Usb488GenericException : GenericException
	{
		public Usb488GenericException(string alias, string reason, Exception inner)
			: base(string.Format("USB-488 device {0}: {1}", alias, reason), inner) {}
	}

	public class Usb488TimeoutException : TimeoutException
	{
		public Usb488TimeoutException(string alias, int timeout, string reason, Exception inner)
			: base(string.Format("USB-488 device {0} timed out after {1} ms: {2}", alias, timeout, reason), inner) {}
	}

	public class Usb488DeviceNotFoundException : GenericException
	{
		public Usb488DeviceNotFoundException(string alias, string reason)
			: base(string.Format("USB-488 device {0} not found: {1}", alias, reason)) {}
	}

	/// <summary>
	/// The tests raise this from the Usb488IfParameter setter when it is given "", and the old
	/// value stays.
	/// </summary>
	public class Usb488InterfaceParameterEmptyException : ArgumentException
	{
		public Usb488InterfaceParameterEmptyException(string interfaceName, string parameter)
			: base(string.Format("USB-488 interface {0}: the interface parameter \"{1}\" is empty.", interfaceName, parameter)) {}
	}
	#endregion

	#region LAN
	public class LanGenericException : GenericException
	{
		public LanGenericException(string alias, string reason, Exception inner)
			: base(string.Format("LAN device {0}: {1}", alias, reason), inner) {}
	}

	public class LanTimeoutException : TimeoutException
	{
		public LanTimeoutException(string alias, int timeout, string reason, Exception inner)
			: base(string.Format("LAN device {0} timed out after {1} ms: {2}", alias, timeout, reason), inner) {}
	}

	public class LanDeviceNotFoundException : GenericException
	{
		public LanDeviceNotFoundException(string alias, string reason)
			: base(string.Format("LAN device {0} not found: {1}", alias, reason)) {}
	}

	/// <summary>
	/// Like the USB-488 case, the tests raise this from the LanIfParameter setter when it is given
	/// "", and the old value stays.
	/// </summary>
	public class LanInterfaceParameterEmptyException : ArgumentException
	{
		public LanInterfaceParameterEmptyException(string interfaceName, string parameter)
			: base(string.Format("LAN interface {0}: the interface parameter \"{1}\" is empty.", interfaceName, parameter)) {}
	}
	#endregion
}
