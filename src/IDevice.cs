/*
 * Exposes a device's I/O channel through one read-only property.
 */
namespace Agilent.B1500.Instrumentation.Bus
{
	public interface IDevice
	{
		IDeviceIO DeviceIO { get ; }
	}
}
