using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Arpg object manager.
/// </summary>
public class ARPGObjectManager : MonoBehaviour
{
  Dictionary<string, GameObject> m_OriginalModelList = new Dictionary<string, GameObject>(); // store models for caching
  Dictionary<string, BGItem> m_BGList = new Dictionary<string, BGItem>(); // store BG (such as: grounds and ruins) for caching

  public ARPGObjectManager()
  {
  }

  private class BGItem
  {
    public string assetname;
    public float LatestUsed;
    public GameObject BG;
  }
  public static ARPGObjectManager GetManager()
  {
    GameObject gm = GameObject.Find("ARPGObjectManager");
    ARPGObjectManager mgr = null;
    if (null != gm)
      mgr = gm.GetComponent<ARPGObjectManager>();
    // A GameObject with this name but no manager component is destroyed and replaced with a fresh
    // one.
    if (null != gm && null != mgr)
      return mgr;

    if (null != gm)
      Destroy(gm);
    gm = new GameObject("ARPGObjectManager");
    mgr = gm.AddComponent<ARPGObjectManager>();
    return mgr;
  }

  /// <summary>
  /// Clears the model cache when it holds more than 37 models.
  /// </summary>
  /// <returns>The number of cached models before collecting.</returns>
  public int CollectGarbageOriginalModels()
  {
    // Only the references are dropped, and the cache refills lazily. The count returned is taken
    // before clearing.
    int number_of_garbage = m_OriginalModelList.Count;
    if (number_of_garbage > 37)
      m_OriginalModelList.Clear();
    return number_of_garbage;
  }
  /// <summary>
  /// Gets the original model.
  /// so far, only skeleton model need cache
  /// </summary>
  /// <returns>The original model.</returns>
  /// <param name="name">Name.</param>
  public GameObject GetOriginalModel(string name)
  {
    if (!m_OriginalModelList.ContainsKey(name))
    {
      GameObject model = ARResource.Load(name, typeof(GameObject)) as GameObject;
	  if(null == model)
	  {
		  // if model not found, non-script related game must ignore this error.
		  model = ARResource.Load("models/bossmob01", typeof(GameObject)) as GameObject;
	  }
      // The fallback model is cached under the requested name, so later calls return it without
      // trying the load again.
      if (null != model)
        m_OriginalModelList.Add(name, model);
      else
        Debug.LogError("ARPGObjectManager.GetOriginalModel : [" + name + "] not found");
    }
    return m_OriginalModelList[name];
  }
  /// <summary>
  /// Swap the weapon
  /// </summary>
  /// <returns><c>true</c>, if weapon was swaped, <c>false</c> otherwise.</returns>
  /// <param name="model">Model.</param>
  /// <param name="weapon">Weapon.</param>
  /// <param name="is_battle_stance">If set to <c>true</c> is battle stance.</param>
  public bool SwapWeapon(Transform model, Transform weapon, bool is_battle_stance)
  {
    if (null == model)
      return false;
    Transform bone = FindTransform(model, "sword_bone_battle");
    if (null == bone) return false;
    // The old weapons are cleared from both stance bones before one is attached, so a model never
    // carries two. This also happens when weapon is null.
    if (bone.childCount > 0) Destroy(bone.GetChild(0).gameObject);
    bone = FindTransform(model, "sword_bone_idle");
    if (null == bone) return false;
    if (bone.childCount > 0) Destroy(bone.GetChild(0).gameObject);
    bone = FindTransform(model, is_battle_stance ? "sword_bone_battle" : "sword_bone_idle");
    if (null != weapon)
    {
      // The local transform is reset so the weapon sits exactly at the bone's origin.
      weapon.parent = bone;
      weapon.transform.localPosition = Vector3.zero;
      weapon.transform.localRotation = Quaternion.identity;
      weapon.transform.localScale = Vector3.one;
      return true;
    }
    return false;
  }
  /// <summary>
  /// Swap the weapon
  /// </summary>
  /// <param name="model">Model.</param>
  /// <param name="DB">D.</param>
  /// <param name="weaponmodelid">Weaponmodelid.</param>
  /// <param name="is_battle_stance">If set to <c>true</c> is battle stance.</param>
  public void SwapWeapon(Transform model, ARDBAccess2 DB, int weaponmodelid, bool is_battle_stance)
  {
    if (null == model)
      return;
    Transform weapon = null;
    string modelname = DB.GetDBString(weaponmodelid, "model_id");
    ARPGMotionEvent mLegacyMotion = model.gameObject.GetComponent<ARPGMotionEvent>();
    // if the skeleton contains weapons, one will be instantiated and attached to the model
    if (null != mLegacyMotion && mLegacyMotion.m_ListAttachmentObject.Count > 0)
    {
      // With no DB model name, the first attachment is used. The first attachment whose
      // lower-cased name contains it wins.
      if (null == modelname || modelname.Length <= 0)
        modelname = mLegacyMotion.m_ListAttachmentObject[0];
      if (null != modelname && modelname.Length > 0)
        modelname = modelname.ToLower();
      foreach (string name in mLegacyMotion.m_ListAttachmentObject)
      {
        if (name.ToLower().Contains(modelname))
        {
          GameObject o = Instantiate(GetOriginalModel(name));
          if (null != o)
            weapon = o.transform;
          break;
        }
      }
    }
    // If the weapon was not attached, it is destroyed here so it is not left loose in the scene.
    if (false == SwapWeapon(model, weapon, is_battle_stance) && weapon != null) // if the weapon has been attached to the model, never destroy it.
      Destroy(weapon.gameObject);
  }
  static private Transform FindTransform(Transform p, string name)
  {
    // Inactive children and p itself are searched, and the first match in hierarchy order is
    // returned.
    Transform[] all_bones = p.GetComponentsInChildren<Transform>(true);
    for (int i = 0; i < all_bones.Length; ++i)
      if (all_bones[i].name == name)
        return all_bones[i];
    return null;
  }

  /// <summary>
  /// All cached BGs will be unshown
  /// </summary>
  public void UnloadBGObject()
  {
    // Backgrounds are only hidden and stay cached.
    foreach (BGItem item in m_BGList.Values)
    {
      item.BG.SetActive(false);
    }
  }
  public GameObject GetBGObject(string assetname)
  {
    // Keys are lower-cased, but the prefab path below uses the name as given.
    bool isNewbg = !m_BGList.ContainsKey(assetname.ToLower());
    // At most two backgrounds stay cached. A new asset name with both slots full evicts the one
    // whose LatestUsed is oldest.
    if (isNewbg && m_BGList.Count >= 2)
    { // we like to have new bg in screen, but no more space for him, so....
      // first find the latest unused bg.
      string latest = string.Empty;
      // Starting below zero means the first item always wins the comparison, so a full cache
      // always picks a victim.
      float longestTime = -1;
      foreach (BGItem item in m_BGList.Values)
        if (longestTime < Time.time - item.LatestUsed)
        {
          latest = item.assetname;
          longestTime = Time.time - item.LatestUsed;
        }
      // second destroy him
      if (latest.Length > 0)
      {
        // DestroyImmediate removes the old background at once, before the new prefab is
        // instantiated.
        DestroyImmediate(m_BGList[latest].BG);
        System.GC.Collect();
        m_BGList.Remove(latest);
      }
    }
    // set all BG as unused, and pick the right one to use
    foreach (BGItem item in m_BGList.Values)
      item.BG.SetActive(false);
    if (isNewbg)
    {
      BGItem item = new BGItem();
      item.assetname = assetname.ToLower();
      item.LatestUsed = Time.time;

      GameObject original = ARResource.Load("BGPrefab/" + assetname, typeof(GameObject)) as GameObject;
      item.BG = Instantiate(original);
      item.BG.name = "BG";
      item.BG.SetActive(true);

      m_BGList.Add(assetname.ToLower(), item);

      return item.BG;
    }
    BGItem bgItem = m_BGList[assetname.ToLower()];
    bgItem.LatestUsed = Time.time;
    bgItem.BG.SetActive(true);
    return bgItem.BG;
  }

  private void Awake()
  {
  }
  private void OnApplicationPause(bool pauseStatus)
  {
    // False means the app is resuming.
    if (false == pauseStatus)
      Resources.UnloadUnusedAssets();
  }
}
