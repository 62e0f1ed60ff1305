/*
 * Lists the logon strategies a client can choose from.
 */
namespace SyleRex.TG.Mediator.LogonStrategy
{
	public enum AvailableLogonStrateges
	{
		AdvertisingBinding = 0,
		DeviceBinding = 1,
		RandomSid = 2,
		Custom = 3,
	}
}
