/*
 * Declares a contract for exchanging data with a device over a bus: writing text or raw bytes,
 * reading replies as integers, strings, string lists or byte arrays, and signalling service
 * requests through the delegate.
 */
namespace Agilent.B1500.Instrumentation.Bus
{
    public delegate void SrqEventHandler(object sender, SrqEventArgs e);

    public interface IDeviceIO
    {
        int Timeout { get; set; }
        string ListSeparator { get; set; }
        string Address { get; }
        event SrqEventHandler SrqAsserted;

        void Close();
        void Clear();
        void Write(string value);
        void Write(byte[] value);
        void ClearReadBuffer();
        int ReadAsInt();
        string ReadAsString();
        string[] ReadListAsStringArray();
        byte[] ReadAsByteArray(int count);
        byte ReadStatusByte();
        void ThrowTimeoutException();
        void Remote();
    }

}
