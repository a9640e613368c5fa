using System;
using System.IO;
using System.Security.Cryptography;

// integrity service: the hash of the installed game, sent with the account packets
public class RichTailService
{
	private static RichTailService m_Manager = null;
	private string m_ApkHash;

	public static RichTailService GetManager()
	{
		if (null == m_Manager) {
			m_Manager = new RichTailService();
			// the game's own assembly file is what is installed here
			byte[] hash = SHA1.HashData(File.ReadAllBytes(typeof(RichTailService).Assembly.Location));
			m_Manager.m_ApkHash = Convert.ToHexString(hash).ToLowerInvariant();
		}
		return m_Manager;
	}

	public static string apk_hash
	{
		get { return GetManager().m_ApkHash; }
	}
}
