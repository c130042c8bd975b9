/*
 * Typed GPIB device list that refuses a second device with the same interface and address, and
 * stores devices in a private GpibDeviceCollectionCore that the base class reaches through
 * GetCore. Construction from a core and ToCore both clone, so the list object is never shared with
 * callers, though the devices in it are.
 */
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Bus
{
	public class GpibDeviceCollection : DeviceCollection, IGpibDeviceCollection {
		public GpibDeviceCollection() {
			this.core = new GpibDeviceCollectionCore();
		}

		public GpibDeviceCollection(GpibDeviceCollectionCore core) {
			this.core = (GpibDeviceCollectionCore)core.Clone();
		}

		IGpibDevice IGpibDeviceCollection.this[int index] {
			get { return this.core[index]; }
		}

		public GpibDevice this[int index] {
			get { return this.core[index]; }
		}

		/// <summary>
		/// Matching is by interface name and address, not identity: with "gpib0",17 stored, adding
		/// any other "gpib0",17 device throws DuplicateGpibAddressException.
		/// </summary>
		public void Add(GpibDevice device) {
			foreach (GpibDevice item in this) {
				if (device.GpibInterface.Equals(item.GpibInterface) && device.GpibAddress == item.GpibAddress) {
					throw new Agilent.B1500.Instrumentation.Bus.ServiceInterface.DuplicateGpibAddressException(device.GpibInterface.SymbolicName, device.GpibAddress);
				}
			}
			this.core.Add(device);
		}

		public void Remove(GpibDevice device) {
			this.core.Remove(device);
		}

		public GpibDeviceCollectionCore ToCore() {
			return (GpibDeviceCollectionCore)this.core.Clone();
		}

		#region overrides DeviceCollection
		protected override DeviceCollectionCore GetCore() {
			return this.core;
		}
		#endregion
		#region private members
		private GpibDeviceCollectionCore core;
		#endregion
	}
}
