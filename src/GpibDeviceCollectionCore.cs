/*
 * Typed GPIB layer over DeviceCollectionCore, which XmlSerializer reads and writes through the
 * Devices array property.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.B1500.Instrumentation.Bus
{
    [XmlRootAttribute("GpibDeviceCollectionCore", Namespace = "Agilent.B1500.Instrumentation.Bus")]
	public class GpibDeviceCollectionCore : DeviceCollectionCore
	{
		#region 公開メソッドなど
		#region コンストラクタ
		public GpibDeviceCollectionCore() : base() {}

		protected GpibDeviceCollectionCore(GpibDeviceCollectionCore x) : base(x) {}
		#endregion
		#region プロパティ
		[ XmlArrayItem(typeof(GpibDevice)) ]
		public GpibDevice[] Devices {
			get {
				return this.ToArray();
			}
			// The entire array is validated before clearing, so a null element throws and leaves
			// the current devices untouched; a null array throws ArgumentNullException.
			set {
				VerifyNoNull(value);
				this.Clear();
				this.AddRange(value);
			}
		}
		#endregion
		#region インデクサ
		new public GpibDevice this[int index] {
			get {
				return (GpibDevice)base[index];
			}
		}
		#endregion
		#region コレクション操作
		public void Add(GpibDevice device) {
			base.Add(VerifyNotNull(device));
		}

		public void Remove(GpibDevice device) {
			base.Remove(device);
		}
		#endregion
		#region XML 対応
		/// <summary>
		/// Returns a new typed array on each call, so changing it does not alter the list.
		/// </summary>
		public GpibDevice[] ToArray() {
			return (GpibDevice[])base.ToArray(typeof(GpibDevice));
		}
		#endregion
		#endregion
		#region ICloneable メンバ
		public override object Clone() {
			return new GpibDeviceCollectionCore(this);
		}
		#endregion
	}
}
