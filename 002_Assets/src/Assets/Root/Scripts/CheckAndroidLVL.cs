using UnityEngine;
using System.Collections;
using System.Threading.Tasks;
using Licensing;

// Android licence check (LVL): asks the licensing server whether this install is licensed
public class CheckAndroidLVL : MonoBehaviour
{
	const string PACKAGE_NAME = "com.example.lobbygame";	// the id of the game's market page

	public static bool IsValidated { get; private set; }
	public static bool IsBusy { get; private set; }
	public static string LVLResponseData { get; private set; }
	public static string LVLSignature { get; private set; }

	public void TryLVLCheck()
	{
		IsBusy = true;
		int nonce = (int)(Random.value * int.MaxValue);
		StartCoroutine(WaitLVLResponse(LicenceServer.CheckLicence(nonce, PACKAGE_NAME, int.Parse(ARPGNetwork.ReadVersion()))));
	}

	IEnumerator WaitLVLResponse(Task<LicenceResponse> request)
	{
		while(!request.IsCompleted)
			yield return null;

		LicenceResponse response = request.Result;
		LVLResponseData = response.SignedData;
		LVLSignature = response.Signature;
		IsValidated = (response.ResponseCode == LicenceServer.LICENSED);
		IsBusy = false;
	}
}
