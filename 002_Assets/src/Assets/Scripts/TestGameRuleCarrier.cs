/*
 * Holds one game rule's settings: a 10×10 faction table, timed spawn entries, event pathways and
 * conversation ids. GetSpawn turns a time window, measured from TimeStart, into spawn batches by
 * asking each SpawnInfo how many of its interval marks fall in that window. Serialize and
 * Deserialize convert the rule object and its carrier children to and from nested string-keyed
 * dictionaries. Reset, which Start calls, sets TimeStart, which is the zero point for every spawn
 * time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TestGameRuleCarrier : MonoBehaviour {

    /// <summary>
    /// E, N and A share the values of ENEMY, NEUTRAL and ALLY, so either spelling is the same
    /// value.
    /// </summary>
    public enum Faction { ENEMY = 0, NEUTRAL = 1, ALLY = 2, E = 0, N = 1, A = 2 };

    public const int FactionGroupCount = 10;
    float TimeStart;
    public string IntegratedStageName = string.Empty;
    public string GameRuleName = string.Empty;
    public string Description = string.Empty;
    public bool UseCustomRenderSetting;
    public ARPGRenderSetting m_RenderSetting = new ARPGRenderSetting();

    [SerializeField, HideInInspector]
    private Faction[] m_FactionTable = new Faction[100];
    public Faction[] FactionTable
    {
        get { return m_FactionTable; }
    }
    /// <summary>
    /// The entry for the pair (a, d) is stored at a + d * 10, so a=3, d=2 uses slot 23. Both a and
    /// d must be in 0..9. A missing or wrongly sized table is rebuilt first; Array.Resize keeps the
    /// existing entries that still fit.
    /// </summary>
    public void SetFaction(int a, int d, Faction _type)
    {
        if (m_FactionTable == null || m_FactionTable.Length <= 0)
        {
            m_FactionTable = new Faction[100];
        }
        else if (m_FactionTable.Length != 100)
        {
            Array.Resize(ref m_FactionTable, 100);
        }
        m_FactionTable[a + d * FactionGroupCount] = _type;
    }
    /// <summary>
    /// This applies the same size repair and slot formula as SetFaction, so a read never fails
    /// because the table was serialized with a different size.
    /// </summary>
    public Faction GetFaction(int a, int d)
    {
        if (m_FactionTable == null || m_FactionTable.Length <= 0)
        {
            m_FactionTable = new Faction[100];
        }
        else if (m_FactionTable.Length != 100)
        {
            Array.Resize(ref m_FactionTable, 100);
        }
        return m_FactionTable[a + d * FactionGroupCount];
    }

    [Serializable]
    public class SpawnInfo
    {
        public enum TYPE { NORMAL = 0, BOSS = 100 };

        public float TimeToStart;
        public float Duration;
        public int ClassID;
        public float Interval;
        public int Pathway;

        public TYPE SpawnType;
        public int GroupID = 2;

        public float TimeToFinish { get { return TimeToStart + Duration; } }
        /// <summary>
        /// The arguments are times measured from the rule's start. Spawn marks sit at TimeToStart +
        /// k * Interval, and the difference of the two ceilings counts the marks t with prev_time
        /// &lt;= t &lt; next_time. Example: TimeToStart=10, Interval=2, window 11..15 gives
        /// ceil(0.5)=1 and ceil(2.5)=3, so the count is 2 (marks 12 and 14). Because the window is
        /// half-open, back-to-back windows never count a mark twice.
        /// </summary>
        public SpawnItem GetSpawn(float prev_time, float next_time)
        {
            if (prev_time >= TimeToStart + Duration) return null;
            if (next_time < TimeToStart) return null;

            var temp_prev = Mathf.CeilToInt((prev_time - TimeToStart) / Interval);
            var temp_next = Mathf.CeilToInt((next_time - TimeToStart) / Interval);

            if (temp_next <= temp_prev) return null;

            // This caps one batch at 1000, for example after a long gap between calls.
            var count = Mathf.Clamp(temp_next - temp_prev, 0, 1000);

            if (count > 0)
            {
                return new SpawnItem { classid = ClassID, groupid = GroupID, pathway = Pathway, count =count };
            }
            return null;
        }
    }

    public class SpawnItem
    {
        public int classid, pathway, count, groupid;
    }

    public SpawnInfo[] m_ListSpawn;
    /// <summary>
    /// TimeStart is subtracted so that entry times count from the last Reset and not from the start
    /// of the game clock.
    /// </summary>
    public List<SpawnItem> GetSpawn(float prev_time, float next_time)
    {
        var list = new List<SpawnItem>();
        foreach (var e in m_ListSpawn)
        {
            var sp = e.GetSpawn(prev_time - TimeStart, next_time - TimeStart);
            if (sp != null && sp.count > 0) list.Add(sp);
        }
        return list;
    }

    [Serializable]
    public class EventPathway
    {
        public enum CameraAction { FIX_START = 0, FIX_FINISH, FIX_AVATAR};
        public float TimeStart;
        public int ClassID;
        public int PathwayIndex;
        public CameraAction CameraPosition;
    }

    public List<int> m_ListConversation;
    public List<int> m_ListTalkBox;

    public List<EventPathway> m_ListEventPathway;



    //serialize

    static void SerializeObject(Dictionary<string, object> dict, UnityEngine.Object obj, Transform tr)
    {
        dict.Add("name", obj.name);
        dict.Add("type", obj.GetType());
        dict.Add("px", tr.position.x);
        dict.Add("py", tr.position.y);
        dict.Add("pz", tr.position.z);
        dict.Add("rx", tr.rotation.eulerAngles.x);
        dict.Add("ry", tr.rotation.eulerAngles.y);
        dict.Add("rz", tr.rotation.eulerAngles.z);
        dict.Add("sx", tr.localScale.x);
        dict.Add("sy", tr.localScale.y);
        dict.Add("sz", tr.localScale.z);
        dict.Add("object", ARSerialize.Serialize(obj));
    }
    public static Dictionary<string, object> Serialize(GameObject gamerule)
    {
        var component = gamerule.GetComponent<TestGameRuleCarrier>();
        if (component == null) return null;

        var serialized_data = new Dictionary<string, object>();
        var serialized_object = new Dictionary<string, object>();
        SerializeObject(serialized_object, component, component.transform);

        serialized_data.Add("gamerule", serialized_object);
        // Keys are "trigger" plus the child's index. A child that has none of the three carrier
        // components gets no key, so the stored count can be larger than the number of entries.
        serialized_data.Add("trigger_count", component.transform.childCount);
        for (var i = 0; i < component.transform.childCount; ++i)
        {
            serialized_object = new Dictionary<string, object>();
            var child = component.transform.GetChild(i);

            var trigger_carrier = child.GetComponent<TestTriggerCarrier>();
            if (trigger_carrier != null)
            {
                SerializeObject(serialized_object, trigger_carrier, trigger_carrier.transform);
                serialized_data.Add("trigger" + i, serialized_object);
            }

            var property_carrier = child.GetComponent<TestPropertyCarrier>();
            if (property_carrier != null)
            {
                SerializeObject(serialized_object, property_carrier, property_carrier.transform);
                serialized_data.Add("trigger" + i, serialized_object);
            }

            var pathway_carrier = child.GetComponent<TestPathwayCarrier>();
            if (pathway_carrier != null)
            {
                SerializeObject(serialized_object, pathway_carrier, pathway_carrier.transform);
                serialized_data.Add("trigger" + i, serialized_object);
            }
        }
        return serialized_data;
    }

    /// <summary>
    /// Convert.ToSingle accepts any boxed numeric type. This matters because the values may come
    /// back as double or long after a round trip through the data.
    /// </summary>
    static float ToSingle(object value)
    {
        return System.Convert.ToSingle(value);
    }
    /// <summary>
    /// An unknown type name creates no component: the fresh GameObject is destroyed and null is
    /// returned. The transform is applied only after the component has been restored.
    /// </summary>
    static GameObject DeserializeObject(Dictionary<string, object> dict)
    {
        GameObject go = new GameObject((string)dict["name"]);
        Transform tr = go.transform;

        switch ((string)dict["type"])
        {
            case "TestGameRuleCarrier":
                var gamerule = go.AddComponent<TestGameRuleCarrier>() as object;
                ARSerialize.Deserialize(ref gamerule, (Dictionary<string, object>)dict["object"]);
                break;
            case "TestTriggerCarrier":
                var trigger = go.AddComponent<TestTriggerCarrier>() as object;
                ARSerialize.Deserialize(ref trigger, (Dictionary<string, object>)dict["object"]);
                break;
            case "TestPropertyCarrier":
                var property = go.AddComponent<TestPropertyCarrier>() as object;
                ARSerialize.Deserialize(ref property, (Dictionary<string, object>)dict["object"]);
                break;
            case "TestPathwayCarrier":
                var pathway = go.AddComponent<TestPathwayCarrier>() as object;
                ARSerialize.Deserialize(ref pathway, (Dictionary<string, object>)dict["object"]);
                break;
            default:
                Destroy(go);
                return null;
        }

        tr.position = new Vector3(ToSingle(dict["px"]), ToSingle(dict["py"]), ToSingle(dict["pz"]));
        tr.rotation = Quaternion.Euler(ToSingle(dict["rx"]), ToSingle(dict["ry"]), ToSingle(dict["rz"]));
        tr.localScale = new Vector3(ToSingle(dict["sx"]), ToSingle(dict["sy"]), ToSingle(dict["sz"]));
        return go;
    }
    /// <summary>
    /// The stored count must be a boxed long, because the cast unboxes it as long before narrowing
    /// it to int. The root is always renamed "_gamerule", whatever name was stored.
    /// </summary>
    public static GameObject Deserialize(Dictionary<string, object> serialized_object)
    {
        var dict = (Dictionary<string, object>)serialized_object["gamerule"];
        var go = DeserializeObject(dict);
        go.name = "_gamerule";
        var trigger_count = (int)((long)serialized_object["trigger_count"]);
        for (var i = 0; i < trigger_count; ++i)
        {
            if (!serialized_object.ContainsKey("trigger" + i)) continue; // a child with no carrier is not stored
            dict = (Dictionary<string, object>)serialized_object["trigger" + i];
            var go2 = DeserializeObject(dict);
            // Each child is created in world space and then parented. Assigning transform.parent
            // keeps the child's world position.
            go2.transform.parent = go.transform;
        }
        return go;
    }

    static Dictionary<string, int> dr;

    /// <summary>
    /// Unity also calls Reset when the component is added in the editor.
    /// </summary>
    public void Reset()
    {
        TimeStart = Time.time;
        if (GameRuleName.Length <= 0)
        {
            // Random.value lies in [0, 1], so the number added to the name lies in 100000..999999.
            GameRuleName = "_gamerule" + (100000 + (int)(UnityEngine.Random.value * (999999 - 100000)));
        }
        int fc = FactionGroupCount;
        if (m_FactionTable.Length != fc * fc)
        {
            Array.Resize(ref m_FactionTable, fc * fc);
        }
        // The loop marks each group as an ally of itself and marks group 0 as neutral toward every
        // group. Because the neutral writes come after the ally write for i=0, the pair (0,0) ends
        // up NEUTRAL. Other entries keep their earlier values, which is ENEMY (0) in a freshly
        // created table.
        for (int i = 0; i < fc; i++)
        {
            SetFaction(i, i, Faction.ALLY);
            SetFaction(i, 0, Faction.NEUTRAL);
            SetFaction(0, i, Faction.NEUTRAL);
        }
    }
    

    void Start()
    {
        Reset();
    }

}
