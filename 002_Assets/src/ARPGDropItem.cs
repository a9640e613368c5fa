/*
 * Animates a dropped item's icon as a UI element that follows a world-space path. Create clones a
 * template RectTransform, sets the icon texture from the item's database entry and records a
 * ground-level start point. Each Update advances PerformTime through three phases: falling to the
 * ground, wobbling in place, then flying to the avatar's head. The world position is projected to
 * the screen with the given camera. Once IsFinished reports that all phases are over, Destroy
 * removes the clone.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARPGDropItem
{
    /// <summary>
    /// These are the phase lengths in seconds, so the whole animation lasts 3.0 seconds after any
    /// start delay.
    /// </summary>
    public const float Duration_SEQ1 = 1.0f;
    public const float Duration_SEQ2 = 1.5f;
    public const float Duration_SEQ3 = 0.5f;

    public float PerformTime = 0.0f;
    public Vector3 Position;

    public Vector3 StartPosition;
    public Vector3 FinishPosition;

    public RectTransform ItemObject = null;


    public ARPGDropItem()
    {
    }

    public static ARPGDropItem Create(ARDBAccess2 DB, int item_classid, Vector3 pos, float timegap, RectTransform original)
    {
        ARPGDropItem npi = new ARPGDropItem();
        npi.StartPosition = new Vector3(pos.x, 0.0f, pos.z);
        npi.FinishPosition = new Vector3(pos.x, 0.0f, pos.z);
        npi.Position = npi.StartPosition;
        // A negative start delays the animation by timegap seconds, and during that delay Update
        // keeps the item at the start point.
        npi.PerformTime = -timegap;
        
        bool prev_active = original.gameObject.activeSelf;
        // The template is activated so the clone starts active, and its previous state is restored
        // after cloning.
        original.gameObject.SetActive(true);
        GameObject obj = MonoBehaviour.Instantiate(original.gameObject);
        npi.ItemObject = obj.GetComponent<RectTransform>();
        npi.ItemObject.SetParent(original.parent);
        // Zero scale hides the clone until the first Update sets its scale to one.
        npi.ItemObject.localScale = Vector3.zero;

        // Expects a child named "icon". Its RawImage gets the texture loaded from gui/_icon/ plus
        // the item's icon_id.
        Transform icon = npi.ItemObject.FindChild("icon");
        RawImage ri = icon.GetComponent<RawImage>();
        if (ri != null)
        {
            string img_iconid = DB.GetDBString(item_classid, "icon_id");
            Texture2D image_by_iconid = ARResource.Load("gui/_icon/" + img_iconid, typeof(Texture2D)) as Texture2D;
            ri.texture = image_by_iconid;
        }
        original.gameObject.SetActive(prev_active);

        return npi;
    }

    public void Destroy()
    {
        if (ItemObject != null)
        {
            UnityEngine.Object.Destroy(ItemObject.gameObject);
            ItemObject = null;
        }
    }

    public void Update(float timeDelta, Character01 avatar, Camera camera)
    {
        PerformTime += timeDelta;
        float totaldist = 1.0f;
        float rot = 0.0f;
        float ypos = 0.0f;

        // Before phase one, totaldist is 0, so the item sits at the start point at height 0.
        if (PerformTime < 0.0f)
        {
            totaldist = 0.0f;
        }
        else if (PerformTime < Duration_SEQ1)
        {
            totaldist = PerformTime / Duration_SEQ1;
            // Height drops from 20 to 0 with a cubic ease. At half of phase one, totaldist is 0.5
            // and ypos is (1 - 0.125) * 20 = 17.5.
            ypos = (1.0f - totaldist * totaldist * totaldist) * 20.0f;
        }
        else if (PerformTime < (Duration_SEQ1 + Duration_SEQ2))
        {
            totaldist = (PerformTime - Duration_SEQ1) / Duration_SEQ2;
            // Gives ten full sine cycles of ±15 degrees of roll with a bounce of up to 0.3.
            // FinishPosition is set to the start, so the lerp keeps the item in place.
            rot = 15.0f * Mathf.Sin(totaldist * 20.0f * Mathf.PI);
            FinishPosition = new Vector3(StartPosition.x, StartPosition.y, StartPosition.z);
            ypos = 0.3f * Mathf.Sin(10.0f * totaldist * Mathf.PI);
        }
        else if (PerformTime < (Duration_SEQ1 + Duration_SEQ2 + Duration_SEQ3))
        {
            totaldist = (PerformTime - Duration_SEQ1 - Duration_SEQ2) / Duration_SEQ3;
            // The target follows the avatar's head every frame, but height comes from ypos, which
            // ends at 2 when totaldist reaches 1.
            FinishPosition = avatar.GetHeadTransform().position;
            ypos = 2.0f * Mathf.Sin(totaldist * totaldist * Mathf.PI) + 2.0f * (totaldist);
        }

        // Squaring totaldist eases the horizontal move, and y is then overwritten by ypos. After
        // the last phase, totaldist stays 1, so the item rests at FinishPosition.
        Position = Vector3.Lerp(StartPosition, FinishPosition, totaldist * totaldist);
        Position.y = ypos;
        Vector3 pos = camera.WorldToScreenPoint(Position);
        ItemObject.position = pos;
        ItemObject.localRotation = Quaternion.Euler(0, 0, rot);
        ItemObject.localScale = Vector3.one;
    }

    public bool IsFinished()
    {
        return (PerformTime >= (Duration_SEQ1 + Duration_SEQ2 + Duration_SEQ3));
    }
}
