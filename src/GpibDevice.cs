/*
 * Represents one instrument at a GPIB interface and a primary address from 0 to 30, and opens an
 * I/O session to it on demand. The session, a GpibSiclWrapper, is created on first DeviceIO access
 * or by TestAvailability and then cached; later changes to the interface or address do not reopen
 * it. Equality and hashing use the interface name and the address, which is what duplicate checks
 * and removal in the device collections rely on.
 */
using Agilent.B1500.InterOpModels;
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Bus
{
	[XmlRootAttribute("GpibDevice", Namespace = "Agilent.B1500.Instrumentation.Bus")]
	public class GpibDevice : AutoMarshalByRefObject, IGpibDevice, IDevice
	{
		#region constructors / destructor
		public GpibDevice() : this(new GpibInterface(), 0) {}

		public GpibDevice(GpibInterface gpibInterface, int gpibAddress) {
			if (gpibInterface == null) { 
				throw new ArgumentNullException(); 
			}
			// The interface must be assigned before the address check, because VerifyGpibAddress
			// reads its SymbolicName for the exception.
			this.gpibInterface = gpibInterface; 
			this.gpibAddress = VerifyGpibAddress(gpibAddress);
			this.io = null;
		}
		#endregion

		#region properties
		IGpibInterface IGpibDevice.GpibInterface {
			get { return this.gpibInterface; }
		}

		public GpibInterface GpibInterface {
			get { return this.gpibInterface; }
			set {
				if (value == null) { throw new ArgumentException(); }
				this.gpibInterface = value;
			}
		}

		public int GpibAddress {
			get { return this.gpibAddress; }
			set { this.gpibAddress = VerifyGpibAddress(value); }
		}

		[ XmlIgnore() ]
		public IDeviceIO DeviceIO {
			get {
				// Open failures from InitIO propagate to the caller, for example
				// GpibDeviceNotFoundException when the instrument does not answer the status-byte
				// probe.
				return this.io == null ? this.InitIO() : this.io;
			}
		}
		#endregion

		#region implementations
		/// <summary>
		/// Any open failure is swallowed and reported as false. Once a session exists, this returns
		/// true without probing again.
		/// </summary>
		public bool TestAvailability() {
			if (this.io == null) {
				try {
					InitIO();
				}
				catch (Exception) {}
			}
			return (this.io != null);
		}
		#endregion

		#region implementation supports for conditional branches
		IDeviceIO InitIO() {
			this.io = new GpibSiclWrapper(this.gpibInterface.SymbolicName, this.gpibAddress);
			return this.io;
		}

		override public bool Equals(object obj) {
			GpibDevice gpibDevice = obj as GpibDevice;
			return gpibDevice == null ? false : (gpibInterface.Equals( gpibDevice.gpibInterface ) && gpibAddress == gpibDevice.gpibAddress);
		}

		override public int GetHashCode() {
			return gpibInterface.GetHashCode()^gpibAddress.GetHashCode();
		}
		#endregion
		#region implementation supports for codes
		/// <summary>
		/// Addresses 0 through 30 pass; 31 or -1 throw GpibAddressOutOfRangeException naming the
		/// interface.
		/// </summary>
		int VerifyGpibAddress(int value) {
			if (value < MinGpibAddress || value > MaxGpibAddress) {
				throw new GpibAddressOutOfRangeException(this.gpibInterface.SymbolicName, value);
			}
			return value;
		}
		#endregion

		#region shared members
		public const int MinGpibAddress = 0;
		public const int MaxGpibAddress = 30;
		#endregion
		#region private members
		GpibInterface gpibInterface;
		int gpibAddress;
		IDeviceIO io;
		#endregion
	}
}
