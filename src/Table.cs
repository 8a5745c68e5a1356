/*
 * Reads whitespace-separated text tables from Resources/Table into row objects and caches them in
 * static fields. LoadInfo uses the first non-empty line only to learn the column count, then
 * builds one row per later line through the row type's string[] constructor. It stops at the first
 * line whose column count differs. The getters load their table on first call and return the
 * cached array or dictionary afterwards. Keyed lookups return null, an empty string or a fallback
 * text for absent keys, and shop item rows resolve their names through the text table while
 * loading.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;



public class Table
{
    /// <summary>
    /// One row of the text table: a numeric id, a name key and the text, in that column order, with
    /// each two-character backslash-n turned into a real line break.
    /// </summary>
    private class TextInfo
    {
        public uint SCP_ID;
        public string SCP_ENAME;
        public string TEXT;

        public TextInfo(string[] col)
        {
            int count = 0;
            SCP_ID = uint.Parse(col[count++]);
            SCP_ENAME = col[count++];
            TEXT = col[count++].Replace(@"\n", "\n");
        }
    }

    /// <summary>
    /// One row of the error table: a numeric code and its description, with backslash-n turned into
    /// a line break.
    /// </summary>
    private class ErrInfo
    {
        public uint CODE;
        public string DESC;

        public ErrInfo(string[] col)
        {
            int count = 0;
            CODE = uint.Parse(col[count++]);
            DESC = col[count++].Replace(@"\n", "\n");
        }
    }
    
    /// <summary>
    /// Code is parsed as a signed int so it matches the int status code that GetKakaoErrorString
    /// parses from its string argument.
    /// </summary>
    public class KakaoErrorDesc
    {
        public int Code;
        public string Desc;

        public KakaoErrorDesc(string[] col)
        {
            int count = 0;
            Code = int.Parse(col[count++]);
            Desc = col[count++].Replace(@"\n", "\n");
        }
    }
    
    /// <summary>
    /// Resource names under Table/ that LoadInfo is given; each names one table file.
    /// </summary>
    public const string SCP_TBL = "SCP_TBL";
    public const string STG_TBL = "STG_TBL";
    public const string WEIGHT_TBL = "WEIGHT_TBL";
    public const string ITEM_TBL = "ITEM_TBL";
    public const string SHO_CAS_TBL = "SHO_CAS_TBL";
    public const string GAM_LEV_TBL = "GAM_LEV_TBL";
    public const string NC_TBL = "NC_TBL";
    public const string ITM_TBL = "ITM_TBL";
    public const string USE_EXP_TBL = "USE_EXP_TBL";
    public const string ERR_TBL = "ERR_TBL";
    public const string USE_NAME_TBL = "USE_NAME_TBL";
    public const string MIS_TBL = "MIS_TBL";
    public const string RND_TBL = "RND_TBL";
    public const string KAKAO_ERR_TBL = "KAKAO_ERR_TBL";

    /// <summary>
    /// Static caches shared by all callers; null means the table has not been read yet, and nothing
    /// here resets them once filled.
    /// </summary>
    static Dictionary<uint, string> textInfoByID_;
    static Dictionary<string, string> textInfoByName_;
    static WeightInfo[] weightInfo_;
    static ItemInfo[] itemInfo_;
    static ShopInfo[] shopInfo_;
    static Dictionary<uint, ShopInfo> shopInfoByID_;
    static LevelInfo[] levelInfo_;
    static NationInfo[] nationInfo_;
    static Dictionary<ushort, NationInfo> nationInfoByCode_;
    static ShopItemInfo[] shopItemInfo_;
    static Dictionary<uint, ShopItemInfo> shopItemInfoByID_;
    static ExpInfo[] expInfo_;
    static Dictionary<ushort, ExpInfo> expInfoByLevel_;
    static NameInfo[] nameInfo_;
    static Dictionary<uint, MissionInfo> missionInfo_;
    static RandomInfo[] randomInfo_;
    static Dictionary<uint, string> errInfo_;
    static Dictionary<int, string> kakaoErrMsg_;

    /// <summary>
    /// T needs a public constructor taking a single string[]; Activator finds it at run time, so a
    /// parse error inside it surfaces wrapped in a TargetInvocationException and ends the whole
    /// load.
    /// </summary>
    static List<T> LoadInfo<T>(string fileName)
    {
        List<T> list = new List<T>();
        byte[] buffer = null;

        // A missing asset or an empty file gives an empty list rather than an error.
        TextAsset text = Resources.Load("Table/" + fileName) as TextAsset;
        if (text != null)
            buffer = text.bytes;

        if (buffer != null && buffer.Length > 0)
        {
            using (StreamReader sr = new StreamReader(new MemoryStream(buffer)))
            {
                string line;

                // skip comment
                int colCount = 0;
                int lineNo = 0;
                // The first line that splits into at least one column is read only for its column
                // count and never becomes a row.
                while ((line = sr.ReadLine()) != null)
                {
                    ++lineNo;

                    string[] col = Util.Split(line, " \t");
                    if (col.Length == 0)
                        continue;

                    colCount = col.Length;
                    break;
                }

                // Example: a header of "ID WEIGHT" sets the count to 2, so a line "3 10" becomes a
                // row, while a line "3 10 x" ends the read and drops every row after it.
                while ((line = sr.ReadLine()) != null)
                {
                    ++lineNo;

                    string[] col = Util.Split(line, " \t");
                    if (col.Length == 0)
                        continue;
                    // Break, not continue: a single malformed line ends the table at that point.
                    if (colCount != col.Length)
                    {
                        break;
                    }

                    list.Add((T)Activator.CreateInstance(typeof(T), new object[] { col }));
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Loads the text, weight and item tables up front; every other table still loads on its first
    /// lookup.
    /// </summary>
    public static void LoadAll()
    {
        MakeTextInfo();
        GetWeightInfo();
        GetItemInfo();
    }

    /// <summary>
    /// Rebuilds both text maps from scratch. Dictionary.Add throws on a repeated key, so ids and
    /// name keys must each be unique in the table.
    /// </summary>
    static void MakeTextInfo()
    {
        textInfoByID_ = new Dictionary<uint, string>();
        textInfoByName_ = new Dictionary<string, string>();

        List<TextInfo> list = LoadInfo<TextInfo>(SCP_TBL);
        foreach (TextInfo info in list)
        {
            textInfoByID_.Add(info.SCP_ID, info.TEXT);
            textInfoByName_.Add(info.SCP_ENAME, info.TEXT);
        }
    }

    /// <summary>
    /// Id 0 is treated as "no text" and returns empty without touching the table; an unknown id
    /// also returns empty.
    /// </summary>
    public static string GetText(uint id)
    {
        if (id == 0)
            return string.Empty;

        if (textInfoByID_ == null)
            MakeTextInfo();
        
        if (!textInfoByID_.ContainsKey(id))
            return string.Empty;

        return textInfoByID_[id];
    }
    
    /// <summary>
    /// Same lookup as GetText(uint), but the caller's proxy string comes back for id 0 or an
    /// unknown id; ShopItemInfo relies on this for its placeholder text.
    /// </summary>
    public static string GetText(uint id, string proxy)
    {
        if (id == 0)
            return proxy;
        
        if (textInfoByID_ == null)
            MakeTextInfo();
        
        if (!textInfoByID_.ContainsKey(id))
            return proxy;
        
        return textInfoByID_[id];
    }
    
    /// <summary>
    /// An empty name returns empty before any table is loaded; an unknown name also returns empty.
    /// </summary>
    public static string GetText(string name)
    {
        if (name == string.Empty)
            return string.Empty;
        
        if (textInfoByName_ == null)
            MakeTextInfo();
        
        if (!textInfoByName_.ContainsKey(name))
            return string.Empty;
        
        return textInfoByName_[name];
    }
    
    public static string GetText(string name, string proxy)
    {
        if (name == string.Empty)
            return proxy;
        
        if (textInfoByName_ == null)
            MakeTextInfo();
        
        if (!textInfoByName_.ContainsKey(name))
            return proxy;
        
        return textInfoByName_[name];
    }

    /// <summary>
    /// Returns the cached array itself, so a caller that changes an element changes it for every
    /// later caller.
    /// </summary>
    public static WeightInfo[] GetWeightInfo()
    {
        if (weightInfo_ == null)
            weightInfo_ = LoadInfo<WeightInfo>(WEIGHT_TBL).ToArray();

        return weightInfo_;
    }

    public static ItemInfo[] GetItemInfo()
    {
        if (itemInfo_ == null)
            itemInfo_ = LoadInfo<ItemInfo>(ITEM_TBL).ToArray();

        return itemInfo_;
    }

    public static ShopInfo[] GetShopInfo()
    {
        if (shopInfo_ == null)
            shopInfo_ = LoadInfo<ShopInfo>(SHO_CAS_TBL).ToArray();
        
        return shopInfo_;
    }
    
    /// <summary>
    /// Builds the id map from the cached array, so both views hold the same ShopInfo objects; a
    /// repeated ID makes Add throw.
    /// </summary>
    public static Dictionary<uint, ShopInfo> GetShopInfoByID()
    {
        if (shopInfoByID_ == null)
        {
            shopInfoByID_ = new Dictionary<uint, ShopInfo>();
            ShopInfo[] array = GetShopInfo();
            foreach (ShopInfo info in array)
            {
                shopInfoByID_.Add(info.ID, info);
            }
        }
        return shopInfoByID_;
    }
    
    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public static ShopInfo GetShopInfoByID(uint id)
    {
        if (shopInfoByID_ == null)
            shopInfoByID_ = GetShopInfoByID();
        
        if (!shopInfoByID_.ContainsKey(id))
            return null;

        return shopInfoByID_[id];
    }

    public static LevelInfo[] GetLevelInfo()
    {
        if (levelInfo_ == null)
            levelInfo_ = LoadInfo<LevelInfo>(GAM_LEV_TBL).ToArray();

        return levelInfo_;
    }

    public static NationInfo[] GetNationInfo()
    {
        if (nationInfo_ == null)
            nationInfo_ = LoadInfo<NationInfo>(NC_TBL).ToArray();

        return nationInfo_;
    }

    /// <summary>
    /// Keyed by the numeric CODE column; a repeated code makes Add throw.
    /// </summary>
    public static Dictionary<ushort, NationInfo> GetNationInfoByCode()
    {
        if (nationInfoByCode_ == null)
        {
            nationInfoByCode_ = new Dictionary<ushort, NationInfo>();
            NationInfo[] array = GetNationInfo();

            foreach (NationInfo info in array)
            {
                nationInfoByCode_.Add(info.CODE, info);
            }
        }

        return nationInfoByCode_;
    }

    public static ShopItemInfo[] GetShopItemInfo()
    {
        if (shopItemInfo_ == null)
            shopItemInfo_ = LoadInfo<ShopItemInfo>(ITM_TBL).ToArray();

        return shopItemInfo_;
    }

    public static Dictionary<uint, ShopItemInfo> GetShopItemInfoByID()
    {
        if (shopItemInfoByID_ == null)
        {
            shopItemInfoByID_ = new Dictionary<uint, ShopItemInfo>();
            ShopItemInfo[] array = GetShopItemInfo();
            foreach (ShopItemInfo info in array)
            {
                shopItemInfoByID_.Add(info.ID, info);
            }
        }
        return shopItemInfoByID_;
    }
    
    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public static ShopItemInfo GetShopItemInfoByID(uint id)
    {
        if (shopItemInfoByID_ == null)
            shopItemInfoByID_ = GetShopItemInfoByID();

        if (!shopItemInfoByID_.ContainsKey(id))
            return null;

        return shopItemInfoByID_[id];
    }

    public static ExpInfo[] GetExpInfo()
    {
        if (expInfo_ == null)
            expInfo_ = LoadInfo<ExpInfo>(USE_EXP_TBL).ToArray();

        return expInfo_;
    }

    /// <summary>
    /// Shares the level map with GetExpInfoByLevel, so whichever runs first builds it. Unlike the
    /// other keyed lookups, an absent level makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static ExpInfo GetExpInfo(ushort level)
    {
        if (expInfoByLevel_ == null)
        {
            expInfoByLevel_ = new Dictionary<ushort, ExpInfo>();
            ExpInfo[] array = GetExpInfo();
            foreach (ExpInfo info in array)
            {
                expInfoByLevel_.Add(info.Level, info);
            }
        }
        return expInfoByLevel_[level];
    } 

    public static Dictionary<ushort, ExpInfo> GetExpInfoByLevel()
    {
        if (expInfoByLevel_ == null)
        {
            expInfoByLevel_ = new Dictionary<ushort, ExpInfo>();
            ExpInfo[] array = GetExpInfo();
            foreach (ExpInfo info in array)
            {
                expInfoByLevel_.Add(info.Level, info);
            }
        }
        return expInfoByLevel_;
    }

    /// <summary>
    /// An unknown code comes back as a readable message with the code appended, for example
    /// "undefine description - id = 42".
    /// </summary>
    public static string GetErr(uint id)
    {
        if (errInfo_ == null)
        {
            errInfo_ = new Dictionary<uint, string>();
            List<ErrInfo> list = LoadInfo<ErrInfo>(ERR_TBL);
            foreach ( ErrInfo info in list )
            {
                errInfo_.Add(info.CODE, info.DESC);
            }
        }
        if (!errInfo_.ContainsKey(id))
            return "undefine description - id = " + id;
        
        return errInfo_[id];
    }

    public static NameInfo[] GetNameInfo()
    {
        if (nameInfo_ == null)
            nameInfo_ = LoadInfo<NameInfo>(USE_NAME_TBL).ToArray();

        return nameInfo_;
    }

    /// <summary>
    /// Scans rows in file order and returns the first whose range holds the score, Min inclusive
    /// and Max exclusive; with rows 0–100 and 100–500 a score of 100 matches the second. Returns
    /// null when no range fits.
    /// </summary>
    public static NameInfo GetNameInfo(uint score)
    {
        foreach (NameInfo info in GetNameInfo())
        {
            if (score >= info.Min && score < info.Max)
                return info;
        }

        return null;
    }

    /// <summary>
    /// Keyed by the Num column; an unknown number returns null.
    /// </summary>
    public static MissionInfo GetMissionInfo(uint uiDQNum)
    {
        if ( missionInfo_ == null )
        {
            missionInfo_ = new Dictionary<uint, MissionInfo>();
            
            List<MissionInfo> list = LoadInfo<MissionInfo>(MIS_TBL);
            foreach ( MissionInfo info in list )
            {
                missionInfo_.Add(info.Num, info);
            }
        }
        
        if (!missionInfo_.ContainsKey(uiDQNum))
            return null;
        
        return missionInfo_[uiDQNum];
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so each row is equally likely
    /// whatever its Count value.
    /// </summary>
    public static RandomInfo GetRandomItem ()
    {
        if (randomInfo_ == null)
            randomInfo_ = LoadInfo<RandomInfo>(RND_TBL).ToArray ();

        return randomInfo_ [ UnityEngine.Random.Range (0, randomInfo_.Length) ];
    }
    
    /// <summary>
    /// A non-numeric status returns the message with the status in parentheses, so "timeout" and
    /// "abc" give "timeout(abc)"; an empty message gives a fixed parse-failure text. A numeric
    /// status is looked up in the table, and an unknown code is formatted with the message and the
    /// code.
    /// </summary>
    public static string GetKakaoErrorString(string status, string message)
    {
        int statusCode = 0;
        if (!int.TryParse(status, out statusCode))
        {
            if (message != string.Empty)
                return message + "(" + status + ")";
            else
                return "integer parsing fail.";
        }
        
        if (kakaoErrMsg_ == null)
        {
            kakaoErrMsg_ = new Dictionary<int, string>();
            List<KakaoErrorDesc> list = LoadInfo<KakaoErrorDesc>(KAKAO_ERR_TBL);
            foreach (KakaoErrorDesc o in list)
            {
                kakaoErrMsg_.Add(o.Code, o.Desc);
            }
        }
        
        if (kakaoErrMsg_.ContainsKey(statusCode))
            return kakaoErrMsg_[statusCode];
        
        return string.Format("Unknown status : {0} ({1})", message, statusCode);
    }
}




/// <summary>
/// One shop row of ten columns; the index starts at 0 and is pre-incremented, so columns 0 through
/// 9 are read in field order.
/// </summary>
public class ShopInfo 
{ 
    public enum eType : byte
    {
        None = 0,
        Gold = 3,
        Star = 4,
        Seed = 5
    }
    
    public uint ID; 
    public eType Type; 
    public uint Sell_Star;
    public uint Sell_Gold;
    public uint Sell_Seed;
    public uint Price_Gold;
    public uint Price_Star;
    public uint Price_Cash;
    public byte Bonus;
    public uint Event;

    public ShopInfo(string[] col)
    { 
        int count = 0;
        ID = uint.Parse(col[count]);
        // Any byte parses here, so a Type value outside the named members is kept as is.
        Type = (eType)byte.Parse(col[++count]);
        Sell_Star = uint.Parse(col[++count]);
        Sell_Gold = uint.Parse(col[++count]);
        Sell_Seed = uint.Parse(col[++count]);
        Price_Gold = uint.Parse(col[++count]);
        Price_Star = uint.Parse(col[++count]);
        Price_Cash = uint.Parse(col[++count]);
        Bonus = byte.Parse(col[++count]);
        Event = uint.Parse(col[++count]);
    }
} 

/// <summary>
/// One level row: nine fixed columns, then one 0/1 flag column for each Use value below End.
/// </summary>
public class LevelInfo 
{ 
    public int Level;
    public int Stage;
    public int Wind;
    public int Bird;
    public int Speed; 
    public uint Score;
    public uint Frog_Score;
    public uint Box_Score;
    public uint Plus_Time;  // seconds
    /// <summary>
    /// Starts null; nothing here assigns it.
    /// </summary>
    static public LevelInfo Now = null;

    /// <summary>
    /// t1 through t50 run 0 to 19, Box is 20, tEnd and Frog share 21, and Half is 22, so End is 23
    /// and a row needs 9 + 23 = 32 columns.
    /// </summary>
    public enum Use : int
    { 
        t1 = 0, 
        t2, 
        t3, 
        t5, 
        t7, 
        t10, 
        t11, 
        t13, 
        t15, 
        t17, 
        t20,
        t25, 
        t26, 
        t30, 
        t31, 
        t35, 
        t36, 
        t40, 
        t45, 
        t50,
        Box, 
        tEnd,  
        Frog = tEnd,
        Half, 
        End 
    }; 
    public bool[] use = new bool[(int)Use.End]; 
    
    public LevelInfo(string[] col)
    { 
        int count = 0;
        Level = int.Parse(col[count]); 
        Stage = int.Parse(col[++count]); 
        Wind = int.Parse(col[++count]); 
        Bird = int.Parse(col[++count]); 
        Speed = int.Parse(col[++count]); 
        Score = uint.Parse(col[++count]); 
        Frog_Score = uint.Parse(col[++count]); 
        Box_Score = uint.Parse(col[++count]);
        Plus_Time = uint.Parse(col[++count]);
        // After Plus_Time the index is 8; this step moves it to 9 so the flags start right after
        // the fixed columns.
        count++;
        for (int i = 0; i < (int)Use.End; i++)
            use[i] = int.Parse(col[i+count]) != 0 ? true : false;
    }

    /// <summary>
    /// Casts any int without a range check; a value with no case in the switch falls to the default
    /// of 0.
    /// </summary>
    public static int GetWeight(int item)
    {
        return GetWeight((Use)item);
    }
    
    /// <summary>
    /// A tN member returns N, so Use.t13 (index 7) returns 13; Box, Frog/tEnd and Half return 0.
    /// </summary>
    public static int GetWeight(Use item)
    {
        switch(item)
        {
        case Use.t1: return 1;
        case Use.t2: return 2;
        case Use.t3: return 3;
        case Use.t5: return 5;
        case Use.t7: return 7;
        case Use.t10: return 10;
        case Use.t11: return 11;
        case Use.t13: return 13;
        case Use.t15: return 15;
        case Use.t17: return 17;
        case Use.t20: return 20;
        case Use.t25: return 25;
        case Use.t26: return 26;
        case Use.t30: return 30;
        case Use.t31: return 31;
        case Use.t35: return 35;
        case Use.t36: return 36;
        case Use.t40: return 40;
        case Use.t45: return 45;
        case Use.t50: return 50;
        case Use.Box: return 0;
        default: return 0;
        }
    }
} 

/// <summary>
/// One country row of five columns: numeric code, two- and three-letter codes, flag and name.
/// </summary>
public class NationInfo 
{
    public ushort CODE;
    public string ALPHA2;
    public string ALPHA3;
    public string FLAG;
    public string NAME;

    public NationInfo(string[] col)
    { 
        int count = 0;
        CODE = ushort.Parse(col[count]); 
        ALPHA2 = col[++count]; 
        ALPHA3 = col[++count]; 
        FLAG = col[++count];
        NAME = col[++count];
    }
}


/// <summary>
/// One shop item row of ten columns. The name and description columns hold text ids resolved at
/// load time, which reads the text table first if it is not cached.
/// </summary>
public class ShopItemInfo 
{ 
    public uint ID; 
    public byte Type; 
    public byte Show;
    public string Eng_Name;
    public int Con_Level;
    public uint Price_Gold;
    public uint Price_Star;
    public string Name;
    public string Icon; 
    public string Disc_Item;

    public ShopItemInfo(string[] col)
    { 
        int count = 0;
        ID = uint.Parse(col[count++]);
        Type = byte.Parse(col[count++]);
        Show = byte.Parse(col[count++]);
        Eng_Name = col[count++]; 
        Con_Level = int.Parse(col[count++]); 
        Price_Gold = uint.Parse(col[count++]); 
        Price_Star = uint.Parse(col[count++]); 
        // An id of 0 or one missing from the text table leaves the placeholder string instead of
        // failing.
        Name = Table.GetText(uint.Parse(col[count++]), "Not Find in SCP_TBL");
        Icon = col[count++];
        Disc_Item = Table.GetText(uint.Parse(col[count++]), "Not Find in SCP_TBL");
    }
} 

public class ExpInfo 
{
    public ushort Level; 
    public ulong Exp; 
    public ushort Bonus_Exp; 
    public string Name;
    public float Scale;
    public Texture2D Photo;

	public ExpInfo(string[] col)
    { 
        int count = 0;
		Level = ushort.Parse( col[count++] );
		Exp = ulong.Parse( col[count++] );
		Bonus_Exp = ushort.Parse( col[count++] );
		Name = col[count++];
		// Invariant culture makes "1.5" read the same whatever the device's locale.
		Scale = float.Parse( col[count++], System.Globalization.CultureInfo.InvariantCulture );
		// The texture is loaded from UI/Texture/ when the row is built; the field is null if
		// nothing is found or the asset is not a Texture2D.
		Photo = Resources.Load( "UI/Texture/" + col[count++] ) as Texture2D;
    }
} 

/// <summary>
/// One title row of five columns; GetNameInfo(uint) treats Min and Max as a half-open score range.
/// </summary>
public class NameInfo 
{ 
    public uint Min; 
    public uint Max; 
    public string Name; 
    public string Sprite; 
    public string Back; 
    
    public NameInfo(string[] col)
    { 
        int count = 0;
        Min = uint.Parse(col[count++]); 
        Max = uint.Parse(col[count++]); 
        Name = col[count++]; 
        Sprite = col[count++]; 
        Back = col[count++]; 
    }
} 

public class WeightInfo
{
    public int ID;      // slot in USERGameStopREQ.szWeightUse, so below 8
    public int WEIGHT;

    public WeightInfo(string[] col)
    {
        int count = 0;
        ID = int.Parse(col[count++]);
        WEIGHT = int.Parse(col[count++]);
    }
}

/// <summary>
/// One reward row of three numeric columns; GetRandomItem picks among these rows.
/// </summary>
public class RandomInfo
{
    public uint Type;   // 1 = shop item ID in Value, 4 = gold amount in Value
    public uint Value;
    public uint Count;

    public RandomInfo(string[] col)
    {
        int count = 0;
        Type = uint.Parse(col[count++]);
        Value = uint.Parse(col[count++]);
        Count = uint.Parse(col[count++]);
    }
}

/// <summary>
/// One mission row: number, goal and a format string, with backslash-n turned into a line break.
/// </summary>
public class MissionInfo
{
    public uint Num;
    public uint Goal;
    public string Desc;     // {0} is the progress and {1} the goal

    public MissionInfo(string[] col)
    {
        int count = 0;
        Num = uint.Parse(col[count++]);
        Goal = uint.Parse(col[count++]);
        Desc = col[count++].Replace(@"\n", "\n");
    }

    /// <summary>
    /// Reaching the goal exactly counts; with Goal 10 a progress of 10 is complete.
    /// </summary>
    public bool IsComplete(uint progress)
    {
        return progress >= Goal;
    }

    /// <summary>
    /// With Desc "Clear {0}/{1}", progress 3 and Goal 10 this gives "Clear 3/10"; a placeholder
    /// above {1} or a stray brace makes string.Format throw FormatException.
    /// </summary>
    public string GetDesc(uint progress)
    {
        return string.Format(Desc, progress, Goal);
    }
}
