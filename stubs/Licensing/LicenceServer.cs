// Stand-in for the Google Play licensing server that Android LVL asks (see README): it refuses every check.
using System;
using System.Threading.Tasks;

namespace Licensing
{
	public class LicenceResponse
	{
		public LicenceResponse(int responseCode, string signedData, string signature)
		{
			ResponseCode = responseCode;
			SignedData = signedData;
			Signature = signature;
		}

		public int ResponseCode { get; }
		public string SignedData { get; }	// LVL form: responseCode|nonce|packageName|versionCode|userId|timestamp
		public string Signature { get; }
	}

	public static class LicenceServer
	{
		public const int LICENSED = 0x0;
		public const int NOT_LICENSED = 0x1;

		// The answer arrives as a task, as the real one arrives later; it is always NOT_LICENSED and carries no signature.
		public static Task<LicenceResponse> CheckLicence(int nonce, string packageName, int versionCode)
		{
			long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			string data = NOT_LICENSED + "|" + nonce + "|" + packageName + "|" + versionCode + "||" + timestamp;
			return Task.FromResult(new LicenceResponse(NOT_LICENSED, data, string.Empty));
		}
	}
}
