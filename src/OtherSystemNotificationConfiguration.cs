using BrariVan.Core.Configuration;


namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// <para>Represents the internal configuration settings of Notification System.</para>
	/// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public class OtherSystemNotificationConfiguration : OtherComponentConfiguration
	{
		/// <summary>
		/// <para>Creates the internal configuration settings of Notification System.</para>
		/// </summary>
		internal OtherSystemNotificationConfiguration() : base("BrariVan.Core.SystemNotification"){}
	}
}
