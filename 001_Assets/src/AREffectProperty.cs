/*
 * Flag read by AREffect.CreateInstance to keep a prefab's own rotation.
 */
using UnityEngine;

public class AREffectProperty : MonoBehaviour
{
    public bool m_DisableRotation;
}
