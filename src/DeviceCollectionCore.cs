/*
 * Holds the actual device list in an ArrayList and offers collection operations, protected access
 * hooks and validation helpers to subclasses. A subclass builds its typed Add, Remove, indexer and
 * array property on the protected members here, and implements Clone through the copy constructor.
 * Keeping the list in this cloneable core lets a wrapper collection hand out copies for XML
 * storage and rebuild itself from them.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Instrumentation.Bus
{
    [XmlRootAttribute("DeviceCollectionCore", Namespace = "Agilent.B1500.Instrumentation.Bus")]
	public abstract class DeviceCollectionCore : AutoMarshalByRefObject, ICloneable
	{
		#region 派生クラスのためのメソッド
		#region コンストラクタ
		protected DeviceCollectionCore() {
			this.devices = new ArrayList();
		}

		/// <summary>
		/// ArrayList.Clone is shallow: the copy gets its own list, but the device objects are
		/// shared with the source, so a change to a device shows through both.
		/// </summary>
		protected DeviceCollectionCore(DeviceCollectionCore x) {
			this.devices = (ArrayList)x.devices.Clone();
		}
		#endregion
		#region プロパティ
		#region ICollection 相当
		public int Count {
			get {
				return this.devices.Count;
			}
		}

		public bool IsSynchronized {
			get {
				return this.devices.IsSynchronized;
			}
		}

		[ XmlIgnore() ]
		public object SyncRoot {
			get {
				return this.devices.SyncRoot;
			}
		}
		#endregion
		#region インデクサ
		protected IDevice this[int index] {
			get {
				return (IDevice) this.devices[index];
			}
		}
		#endregion
		#endregion
		#region メソッド
		#region ICollection 相当
		public IEnumerator GetEnumerator() {
			return this.devices.GetEnumerator();
		}

		public void CopyTo(Array array, int index) {
			this.devices.CopyTo(array, index);
		}
		#endregion
		#region その他
		public void Clear() {
			this.devices.Clear();
		}
		#endregion
		#region 派生クラス向け
		protected void Add(IDevice device) {
			this.devices.Add(device);
		}

		protected void AddRange(IDevice[] devices) {
			this.devices.AddRange(devices);
		}

		/// <summary>
		/// ArrayList.Remove compares with Equals and removes only the first match; a device that
		/// isn't present is ignored.
		/// </summary>
		protected void Remove(IDevice device) {
			this.devices.Remove(device);
		}
		#endregion
		#region XML 対応
		protected Array ToArray(Type type) {
			return this.devices.ToArray(type);
		}
		#endregion
		#region 実装補助
		protected static IDevice VerifyNotNull(IDevice device) {
			if (device == null) { throw new ArgumentNullException(); }
			return device;
		}
		#endregion
		#endregion
		#endregion
		#region 他のクラスに見せないメンバ
		private ArrayList devices;
		#endregion
		#region ICloneable メンバ
		public abstract object Clone();
		#endregion
		#region 派生クラス向け
		/// <summary>
		/// The whole array is checked before anything changes, so callers can validate first and
		/// then mutate. A null array gives ArgumentNullException and a null element gives
		/// ArgumentException.
		/// </summary>
		protected static IDevice[] VerifyNoNull(IDevice[] devices) {
			if (devices == null) { throw new ArgumentNullException(); }
			foreach (IDevice device in devices) {
				if (device == null) { throw new ArgumentException(); }
			}
			return devices;
		}
		#endregion
	}
}
