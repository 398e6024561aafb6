namespace SharpZalvabexBase
{
#pragma warning disable CS0169
	/// <summary>
	/// Job.InvokeFromNative sends exceptions caught from Run through ManagedCrash.report.
	/// </summary>
	public partial class ManagedCrash {
	}
#pragma warning restore
}
