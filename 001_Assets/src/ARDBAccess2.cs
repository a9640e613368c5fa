/*
 * Holds a game database parsed from JSON, kept in one component on a GameObject named
 * "SystemClassDB2". Integer keys become cells in m_ClassDBTable, keyed by row id times 1000 plus
 * field number. Other keys, and the values of header rows whose id is a multiple of 10000, map a
 * column name to a field number in m_ClassDBIndex. GetDBValue converts an ID and a column name
 * through the index into a cell key, and the typed getters convert the cell's value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using MiniJSON;

/// <summary>
/// データベースからいい感じに値を取って来る
/// </summary>
public class ARDBAccess2 : MonoBehaviour
{

    /// <summary>
    /// Maps a cell key (row id times 1000 plus field) to its value. Int64 and double JSON numbers
    /// are stored as float.
    /// </summary>
    Dictionary<int, object> m_ClassDBTable = new Dictionary<int, object>();
    /// <summary>
    /// Maps a column name to a field number. Keys from header rows carry a "+group" suffix (see
    /// CreateIndex), while plain non-numeric JSON keys are stored as they are.
    /// </summary>
    Dictionary<string, int> m_ClassDBIndex = new Dictionary<string, int>();
 

    static ARDBAccess2 Instance = null;
    // シングルトンパターン
    public static ARDBAccess2 CreateDB()
    {
        // An existing component found by name is returned as is, without loading data and without
        // being stored in Instance. An object with that name but no component is destroyed and
        // replaced.
        if (Instance != null) return Instance;

        GameObject go = GameObject.Find("SystemClassDB2");
        ARDBAccess2 com;
        if (go != null)
        {
            com = go.GetComponent<ARDBAccess2>();
        }
        else
        {
            com = null;
        }
        
        if (go != null && com != null)
        {
            return com;
        }
        if (go != null)
        {
            UnityEngine.Object.Destroy(go);
        }

        // ゲームオブジェクトを生成してArDBAccessコンポーネントを付けて動的生成
        go = new GameObject("SystemClassDB2");
        com = go.AddComponent<ARDBAccess2>();

        Instance = com;

        // In a build, a server database cached in PlayerPrefs by AddDBFromServer takes precedence.
        // The editor always loads the bundled text asset.
        if (Application.isEditor == false &&
            PlayerPrefs.HasKey("gamedatabase_cache"))
        {
            com.AddDBFromServer(PlayerPrefs.GetString("gamedatabase_cache"));
        }
        else
        {
            com.LoadDB("TextAsset/json_db");
        }
        return com;
    }

    public int Version { get; private set; }

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
    }

    /// <summary>
    /// This function is called when the MonoBehaviour will be destroyed.
    /// </summary>
    void OnDestroy()
    {
        Clear();
        // Clearing Instance lets the next CreateDB build and load a new component.
        Instance = null;
    }

    public void Clear()
    {
        m_ClassDBTable.Clear();
        m_ClassDBIndex.Clear();
    }
    /// <summary>
    /// データベースをJSONからロード
    /// </summary>
    /// <param name="name"></param>
    public void LoadDB(string name)
    {
        TextAsset t = Resources.Load(name, typeof(TextAsset)) as TextAsset;

        // A missing asset leaves the tables unchanged, with no error.
        if (t != null)
        {
            AddDB(t.text);
        }
    }
    private string CreateIndex(int classid, object fieldname)
    {
        // Builds the index key from the name and the ID rounded down to its group of 10000. For
        // example, classid 12345 with "hp" gives 10000, so the key is "hp+10000". Every row in a
        // group therefore shares the column names of its header row.
        return fieldname.ToString() + "+" + ((int)(classid / 10000.0f) * 10000);
    }

    public void AddDB(string json)
    {
        var data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;

        if (data.ContainsKey("version"))
        {
            Version = Convert.ToInt32(data["version"]);
        }
        foreach (string key in data.Keys)
        {
            // These keys carry metadata, not cells.
            if (key == "width" || key == "height" || key == "version") continue;
            int numValue;
            if (int.TryParse(key,out numValue))
            {
                // By integer division, id*1000+field always equals the parsed key. So the split
                // only serves to find the header rows below.
                int id = Convert.ToInt32(key) / 1000;
                int field = Convert.ToInt32(key) % 1000;
                // On a duplicate cell, the newer value replaces the older one and the conflict is
                // logged.
                if (m_ClassDBTable.ContainsKey(id * 1000 + field))
                {
                    Debug.Log("DB Conflict [" + id + ", " + field + "] : " + m_ClassDBTable[id * 1000 + field]);
                    m_ClassDBTable.Remove(id * 1000 + field);
                }
                var v = data[key];
                if (v != null && v.GetType() == typeof(Int64))
                {
                    m_ClassDBTable.Add(id * 1000 + field, (float)((Int64)v));
                }
                else if (v != null && v.GetType() == typeof(double))
                {
                    m_ClassDBTable.Add(id * 1000 + field, (float)((double)v));
                }
                else
                {
                    m_ClassDBTable.Add(id * 1000 + field, v);
                }

                // Header rows (for example id 10000) name the columns. A value "hp" in field 3
                // makes "hp+10000" map to 3. The value must be non-null, since ToString is called
                // on it. Only the first mapping for a name is kept.
                if (id % 10000 == 0)
                {
                    string idx = CreateIndex(id, v);
                    if (!m_ClassDBIndex.ContainsKey(idx))
                    {
                        m_ClassDBIndex.Add(idx, field);
                    }
                }
            }
            else
            {
                if (!m_ClassDBIndex.ContainsKey(key))
                {
                    // Non-numeric keys map directly to a field number and are also first-wins.
                    // Their value must convert to an int.
                    m_ClassDBIndex.Add(key, Convert.ToInt32(data[key]));
                }
            }

        }
    }

    public void AddDBFromServer(string json)
    {
        var data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        // The payload is cached only when it has a "gamedb" object, and the whole JSON string is
        // stored so that CreateDB can reload it. Its cells go through the same parsing as AddDB.
        if (data.ContainsKey("gamedb") == false)
        {
            return;
        }

        PlayerPrefs.SetString("gamedatabase_cache", json);

        if (data.ContainsKey("version"))
        {
            Version = Convert.ToInt32(data["version"]);
        }

        var gamedb = (Dictionary<string, object>)data["gamedb"];
        foreach (string key in gamedb.Keys)
        {
            if (key == "width" || key == "height" || key == "version") continue;
            int numValue;
            if (int.TryParse(key, out numValue))
            {
                int id = Convert.ToInt32(key) / 1000;
                int field = Convert.ToInt32(key) % 1000;
                if (m_ClassDBTable.ContainsKey(id * 1000 + field))
                {
                    Debug.Log("DB Conflict [" + id + ", " + field + "] : " + m_ClassDBTable[id * 1000 + field]);
                    m_ClassDBTable.Remove(id * 1000 + field);
                }
                var v = gamedb[key];
                if (v != null && v.GetType() == typeof(Int64))
                {
                    m_ClassDBTable.Add(id * 1000 + field, (float)((Int64)v));
                }
                else if (v != null && v.GetType() == typeof(double))
                {
                    m_ClassDBTable.Add(id * 1000 + field, (float)((double)v));
                }
                else
                {
                    m_ClassDBTable.Add(id * 1000 + field, v);
                }

                if (id % 10000 == 0)
                {
                    string idx = CreateIndex(id, v);
                    if (!m_ClassDBIndex.ContainsKey(idx))
                    {
                        m_ClassDBIndex.Add(idx, field);
                    }
                }
            }
            else
            {
                if (!m_ClassDBIndex.ContainsKey(key))
                {
                    m_ClassDBIndex.Add(key, Convert.ToInt32(gamedb[key]));
                }
            }

        }
    }
    
    //--------------------------------------------------------
    // 取得系
    //--------------------------------------------------------

    public bool IsExist(int ID)
    {
        // A row counts as present when its field 1 exists.
        return m_ClassDBTable.ContainsKey(ID * 1000 + 1);
    }
    
    public object GetDBValue(int ID, object column)
    {
        string idx = CreateIndex(ID, column);
        if (m_ClassDBIndex.ContainsKey(idx))
        {
            // Continuing the example, GetDBValue(12345, "hp") reads cell 12345*1000+3, that is
            // 12345003. It returns null if either the column name or the cell is missing.
            int columnNum = ID * 1000 + m_ClassDBIndex[idx];
            if (m_ClassDBTable.ContainsKey(columnNum))
                return m_ClassDBTable[columnNum];
            else
                return null;
        }
        else
        {
            return null;
        }
    }
    public float GetDBNumber(int ID, object column)
    {
        object val = GetDBValue(ID, column);
        if (val == null) return 0;
        if (val.GetType() == typeof(Int64))
        {
            return (Int64)val;
        }
        else if (val.GetType() == typeof(double))
        {
            return (float)((double)val);
        }
        else if (val.GetType() == typeof(float))
        {
            return (float)val;
        }
        else if( val.GetType() == typeof(Int32))
        {
            return (Int32)val;
        }
        else
        {
            return (float)Convert.ToDouble(val);
        }
    }

    public int GetDBInteger(int ID, object column)
    {
        // The cast truncates toward zero: 2.9 gives 2, and -2.9 gives -2.
        return (int)GetDBNumber(ID, column);
    }
    public string GetDBString(int ID, object column)
    {
        // Only string cells can be read this way. Numeric cells are stored as float, and the cast
        // throws for them.
        return (string)GetDBValue(ID, column);
    }

	static public string[] ParseMultiString( string val, string div = ";" )
	{
        // div must be exactly one character for char.Parse. Empty pieces and single-space pieces
        // are dropped, so "1;;2; " gives ["1","2"], while " 3" keeps its space.
        string[] elements = Convert.ToString(val).Split(char.Parse(div));
        List<string> result = new List<string>();
        result.Clear();
        for(int i = 0;i < elements.Length;i++)
        {
            if(elements[i].Length <= 0)
                continue;
            if(elements[i].Length == 1 && elements[i][0]==' ')
                continue;
            result.Add(elements[i]);
        }
        return result.ToArray();
	}
    public string[] GetDBMultiString(int ID, object column, string div = ";")
    {
        object val = GetDBValue(ID, column);

        if (val == null) return null;
        return ParseMultiString(Convert.ToString(val), div);
    }
    public float[] GetDBMultiNumber(int ID, object column, string div = ";")
    {
        object val = GetDBValue(ID, column);

        if (val == null) return null;
        // Formatting and parsing both use the invariant culture, so "0.5" reads the same in every
        // locale. A single numeric cell becomes a one-element array.
        string[] elements = ParseMultiString(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture), div);
        List<float> result = new List<float>();
        for(int i = 0;i < elements.Length;i++)
        {
            result.Add(Convert.ToSingle(elements[i], System.Globalization.CultureInfo.InvariantCulture));
        }
        return result.ToArray();
    }
    public int[] GetDBMultiInteger(int ID, object column, string div = ";")
    {
        object val = GetDBValue(ID, column);

        if (val == null) return null;
        // Each piece must be an integer string. A cell holding 1.5 formats as "1.5", and
        // Convert.ToInt32 throws on it.
        string[] elements = ParseMultiString(Convert.ToString(val), div);
        List<int> result = new List<int>();
        for(int i = 0;i < elements.Length;i++)
        {
            result.Add(Convert.ToInt32(elements[i]));
        }
        return result.ToArray();
    }

    /// <summary>
    /// 文字列をEnumに変換して取得
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="ID"></param>
    /// <param name="column">列名</param>
    /// <returns></returns>
    public T GetDBEnum<T>(int ID, object column)
    {
        string val = GetDBString(ID, column);
        // A missing or empty string yields default(T). Any other text must match an enum name
        // exactly, or Enum.Parse throws.
        if (val == null || val.Length <= 0)
        {
            return default(T);
        }
        return (T)Enum.Parse(typeof(T), val);
    }
}
