using UnityEngine;
using UnityEngine.UI;

// a Text whose words come from the DB text id it carries, in the chosen language
public class ARPGManagedTextID : MonoBehaviour {
	public int m_TextID;

	public void ReplaceText(ARDBAccess2 DB, SystemLanguage language) {
		string surfix;
		switch( language ) {
		case SystemLanguage.Japanese:	surfix = "_jp"; break;
		case SystemLanguage.Korean:		surfix = string.Empty; break;
		default:						surfix = "_en"; break;
		}
		GetComponent<Text>().text = DB.GetDBString(m_TextID, "text"+surfix);
	}
}
