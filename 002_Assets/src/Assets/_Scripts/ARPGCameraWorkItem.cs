using UnityEngine;

/// <summary>
/// Holds a camera-work rig instantiated under a parent; Update moves a camera along the rig's
/// bones.
/// </summary>
public class ARPGCameraWorkItem
{
	public GameObject CameraAnimation;	// the camera rig playing the camera work; its owner destroys it when finished
	Animation m_Animation;
	Transform m_BoneBody;
	Transform m_BoneLookat;

	public static ARPGCameraWorkItem Create(Transform parent, string cam_anim, string bone_body, string bone_lookat)
	{
		ARPGCameraWorkItem item = new ARPGCameraWorkItem();
		item.CameraAnimation = Object.Instantiate(ARPGObjectManager.GetManager().GetOriginalModel(cam_anim));
		Transform tr = item.CameraAnimation.transform;
		// The rig is zeroed in local space so its animation plays relative to the parent.
		tr.parent = parent;
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
		item.m_BoneBody = Character01.FindTransform(tr, bone_body);
		item.m_BoneLookat = Character01.FindTransform(tr, bone_lookat);
		item.m_Animation = item.CameraAnimation.GetComponent<Animation>();
		if (item.m_Animation != null)
			item.m_Animation.Play();
		return item;
	}

	/// <summary>
	/// A rig without an Animation component counts as finished at once.
	/// </summary>
	public bool IsFinished()
	{
		return m_Animation == null || !m_Animation.isPlaying;
	}

	// the camera sits on the body bone and looks at the look-at bone
	public void Update(Camera cam)
	{
		// A missing bone leaves that part of the camera unchanged.
		if (m_BoneBody != null)
			cam.transform.position = m_BoneBody.position;
		if (m_BoneLookat != null)
			cam.transform.LookAt(m_BoneLookat.position);
	}
}
