namespace Agilent.B1500.InterOpModels
{
	/// <summary>
	/// Base of every remotable configuration, interface, device and collection class. This runtime
	/// has no remoting, so it adds nothing to MarshalByRefObject.
	/// </summary>
	public abstract class AutoMarshalByRefObject : System.MarshalByRefObject
	{
	}
}
