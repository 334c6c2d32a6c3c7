/*
 * Server-side contract with one abstract handler per request kind, each returning a response,
 * which RequestMessage.Exec calls; SignLicenceData turns the licence fields into a string, with
 * checkOnline marshalled as a Win32 BOOL for interop.
 */
using System.Runtime.InteropServices;

namespace LicencingComponent.Protocol
{
	public abstract class ILicenceServer
	{
		public abstract ResponseMessage CheckLicence(CheckLicenceRequestMessage request);
		public abstract ResponseMessage RegisterLicence(RegisterRequestMessage request);
		public abstract ResponseMessage ChangeRegistration(ChangeRegistrationRequestMessage request);
		public abstract ResponseMessage Unregister(UnregisterRequestMessage request);
		public abstract string SignLicenceData(string licenceKey, int productID, int versionID, string hostID, [MarshalAs(UnmanagedType.Bool)]bool checkOnline, int trialTime, string date, int licenceType);
	}
}
