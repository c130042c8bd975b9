/*
 * Stores the GPIB settings: one interface (default "gpib0"), the list of configured devices and a
 * B1500 address that is -1 for any negative input. The live device list is hidden from XML through
 * GpibDevices. It is saved and restored instead as a cloned GpibDeviceCollectionCore through
 * DevicesCore, so serialized data never shares the live list object.
 */
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using System.Xml.Serialization;

namespace Agilent.B1500.Instrumentation.Bus
{
	[ XmlRootAttribute( "GpibConfiguration", Namespace="Agilent.B1500.Instrumentation.Bus" ) ]
	public class GpibConfiguration : AutoMarshalByRefObject, IGpibConfiguration {
		private GpibDeviceCollection gpibDevices;
		private GpibInterface gpibInterface;
		private int agilentB1500Address;

		public const string DefaultInterfaceName = "gpib0";
		public GpibConfiguration() : base() {
			this.gpibDevices = new GpibDeviceCollection();
			this.gpibInterface = new GpibInterface( GpibConfiguration.DefaultInterfaceName );
			this.agilentB1500Address = -1;
		}

		#region Interface methods and properties
		[ XmlIgnore() ]
		IGpibInterface IGpibConfiguration.GpibInterface {
			get { return this.gpibInterface; }
		}

		public GpibInterface GpibInterface {
			get { return this.gpibInterface; }
			// Null puts back a new "gpib0" interface rather than leaving the field null.
			set { this.gpibInterface = (value == null ? new GpibInterface( GpibConfiguration.DefaultInterfaceName ) : value); }
		}

		[ XmlIgnore() ]
		IGpibDeviceCollection IGpibConfiguration.GpibDevices {
			get { return this.gpibDevices; }
		}

		[ XmlIgnore() ]
		public GpibDeviceCollection GpibDevices {
			get { return this.gpibDevices; }
		}

		public GpibDeviceCollectionCore DevicesCore {
			// The getter returns a copy, so edits to the returned core don't reach this
			// configuration. The setter replaces the collection with one built from a copy of
			// value.
			get { return this.gpibDevices.ToCore(); }
			set { this.gpibDevices = new GpibDeviceCollection( value ); }
		}

		public int AgilentB1500Address {
			get { return this.agilentB1500Address; }
			set { agilentB1500Address = (value < 0 ? -1 : value); }
		}

		/// <summary>
		/// If the argument is not a GpibInterface, the cast yields null and GpibDevice throws
		/// ArgumentNullException. An address outside 0..30, or an interface/address pair already
		/// present, also throws.
		/// </summary>
		public void AddGpibDevice(IGpibInterface gpibInterface, int address) {
			this.gpibDevices.Add(new GpibDevice(gpibInterface as GpibInterface, address));
		}

		/// <summary>
		/// If the argument is not a GpibDevice, the cast yields null, which matches no stored
		/// element, so nothing is removed.
		/// </summary>
		public void RemoveGpibDevice(IGpibDevice device) {
			this.gpibDevices.Remove(device as GpibDevice);
		}
		#endregion
	}
}
