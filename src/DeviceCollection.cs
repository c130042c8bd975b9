/*
 * Presents an ICollection view over a device list whose storage lives in a separate core object.
 * Each member forwards to GetCore(), which a subclass implements, so the view reflects whatever
 * core the subclass holds at that moment; GpibDeviceCollection, for example, returns its private
 * GpibDeviceCollectionCore.
 */
using System;
using System.Collections;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Instrumentation.Bus
{
	public abstract class DeviceCollection : AutoMarshalByRefObject, ICollection
	{
        protected abstract DeviceCollectionCore GetCore();

		protected DeviceCollection() {}

		#region ICollection メンバ
		public int Count {
			get {
				return this.GetCore().Count;
			}
		}
			
		public bool IsSynchronized {
			get {
                return this.GetCore().IsSynchronized;
			}
		}
			
		public object SyncRoot {
			get {
                return this.GetCore().SyncRoot;
			}
		}
		#endregion
		#region IEnumerable メンバ
		public IEnumerator GetEnumerator() {
			return this.GetCore().GetEnumerator();
		}
		#endregion
		#region ICollection メンバ
		public void CopyTo(Array array, int index) {
            this.GetCore().CopyTo(array, index);
		}
		#endregion
		#region その他
		/// <summary>
		/// Not part of ICollection; it empties the underlying core directly.
		/// </summary>
		public void Clear() {
            this.GetCore().Clear();
		}
		#endregion
	}
}
