/*
 * Gives each model type T a SQLite table, reached through SQLiteUtil's connection and looked up in
 * sqlite_master by T's type name, plus static finders, bulk create, per-row save and drop.
 * Instances are mapped from server JSON dictionaries by reflection, matching property names to
 * keys and coercing the values. GetFromCache sits in front of FindById, with one cache per closed
 * T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SimpleJSON;
using SQLite4Unity3d;
using UnityEngine;

/// <summary>
/// 如果要新增其他資料表, 必須繼承 ORMModel<T>
/// 再由 SQLiteUtil.Instantiate 進行註冊, 否則該model無法持久化保存
/// </summary>
public abstract class ORMModel<T> where T : new()
{
    /// <summary>
    /// As a static field of a generic class there is one dictionary per T; nothing here removes or
    /// refreshes an entry, so rows changed in the database after the first load are not reflected.
    /// </summary>
    private static readonly Dictionary<int, T> IdObjCache = new Dictionary<int, T>();

    public static T GetFromCache(int id)
    {
        T obj;
        
        if (IdObjCache.TryGetValue(id, out obj))
        {
            return obj;
        }

        obj = FindById(id);
        // Whatever FindById returns is stored, and later calls for that id return it without
        // querying.
        IdObjCache.Add(id, obj);
        return obj;
    }

    #region SQLite Auto Generated Table

    /// <summary>
    /// 檢查當前SQL資料庫內是否有該資料表
    /// </summary>
    /// <returns></returns>
    public static bool HasTable()
    {
        var connection = SQLiteUtil.GetConnection();

        return TableExists<T>(connection);
    }

    // 用typeof檢查name值
    // https://stackoverflow.com/questions/27955589/how-to-check-if-table-exists-in-sqlite
    private static bool TableExists<T0>(SQLiteConnection connection)
    {
        var cmd = connection.CreateCommand(
            "SELECT name FROM sqlite_master WHERE type='table' AND name=?",
            typeof(T0).Name);
        // ExecuteScalar yields null when no row matches, so null means the table is missing.
        return cmd.ExecuteScalar<string>() != null;
    }
        
    /// <summary>
    /// 儲存 Models 至 SQL 資料庫
    /// </summary>
    /// <param name="models"></param>
    public static void Create(List<T> models, bool isClearAllBeforeInsert)
    {
        var connection = SQLiteUtil.GetConnection();

        // 先把同樣表單資料清掉
        if (isClearAllBeforeInsert)
        {
            try
            {
                // Any exception here, such as a missing table, is only logged; CreateTable and
                // InsertAll below still run, and their exceptions reach the caller.
                connection.DeleteAll<T>();
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        }
            
        // 如果沒有此Table, 則創建出
        connection.CreateTable<T>();
            
        // 將資料加入此Table
        connection.InsertAll(models);
    }

    /*┌─────────────────────┐
      │ Object's properties │
      └─────────────────────┘*/

    /// <summary>
    /// 儲存 Model 至 SQL 資料庫
    /// 若不存在則 INSERT 在資料庫中
    /// 若已存在則 UPDATE 在資料庫中
    /// </summary>
    public bool Save()
    {
        try
        {
            SQLiteConnection connection = SQLiteUtil.GetConnection();
            
            // 如果沒有此Table, 則創建出
            connection.CreateTable<T>();
            
            // 將或插入此Table
            connection.InsertOrReplace(this);

            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return false;
        }
    }
        
    
    /// <summary>
    /// Save models' list
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static bool SaveAll(IEnumerable<T> source)
    {
        try
        {
            foreach (var model in source)
            {
                ((ORMModel<T>)(object)model).Save();
            }

            return true;
        }
        catch
        {
            return false;
        }
    }
        
    /// <summary>
    /// 依條件搜尋 Model
    /// .Where(gameObjectPhoto => gameObjectPhoto.Placement == "layer.title");
    /// .First();
    /// </summary>
    /// <param name="condition"></param>
    /// <returns></returns>
    public static IEnumerable<T> Where(Expression<Func<T, bool>> condition)
    {
        try
        {
            SQLiteConnection connection = SQLiteUtil.GetConnection();

            // The query is deferred, so it runs when the caller enumerates it, outside this try
            // block; null is returned only when getting the connection or building the query
            // throws.
            return connection.Table<T>().Where(condition);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }

    /// <summary>
    /// 依條件搜尋 Model 並取回第一筆
    /// </summary>
    /// <param name="condition"></param>
    /// <returns></returns>
    public static T Find(Expression<Func<T, bool>> condition)
    {
        try
        {
            SQLiteConnection connection = SQLiteUtil.GetConnection();

            // FirstOrDefault gives default, null for reference types, when nothing matches.
            return connection.Table<T>().Where(condition).FirstOrDefault();
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return default;
        }
    }
        
    /// <summary>
    /// 刪除此Model舊的Table
    /// </summary>
    public static void DestroyAll()
    {
        // Checking first avoids dropping a table that was never created.
        if (!HasTable()) return;
        
        var connection = SQLiteUtil.GetConnection();
        connection.DropTable<T>();
    }
    
    public static void ReloadById(int id, T obj)
    {
        T targetModel = FindById(id);
        
        if (targetModel == null) return;
        
        CommonUtil.CopyPropertiesTo(targetModel, obj);
    }
        
    /// <summary>
    /// 從 Model 資料表中找出指定ID
    /// </summary>
    /// <returns></returns>
    public static T FindById(int id)
    {
        SQLiteConnection connection = SQLiteUtil.GetConnection();
        var model = connection.Get<T>(id);

        return model;
    }
        
    /// <summary>
    /// 持久化保存取用所有此Model在SQL中的資料
    /// </summary>
    /// <returns></returns>
    public static List<T> All()
    {
        var connection = SQLiteUtil.GetConnection();
        // Loads every row into memory at once.
        var models = connection.Table<T>().AsEnumerable().ToList();
        return models;
    }
    #endregion

    #region Json Deserializer

    /// <summary>
    /// Json資料解析成物件
    /// </summary>
    /// <param name="propData"></param>
    /// <returns></returns>
    private static T GetObjectFromProperties(Dictionary<string, object> propData)
    {
        return UpdateObjectFromProperties(propData, default);
    }
        
    private static T UpdateObjectFromProperties(Dictionary<string, object> propData, T obj)
    {
        // A default obj makes a fresh T; otherwise obj itself is filled in and returned, so the
        // update variant mutates its argument.
        T obj2 = EqualityComparer<T>.Default.Equals(obj, default) ? new T() : obj;

        foreach (var propertyInfo in obj2.GetType().GetProperties())
        {
            // Keys are matched to property names exactly; properties without a key keep their
            // current values.
            if (!propData.ContainsKey(propertyInfo.Name))
                continue;

            var propertyType = propertyInfo.PropertyType.Name;

            // A JSON null becomes -1 before conversion, so an int or float property gets -1 and a
            // string property gets the text -1.
            var value = propData[propertyInfo.Name] ?? -1;

            if (propertyType == "Int32" || propertyType == "Single")
            {
                // Values whose text is null, and not only actual nulls, also map to -1 for these
                // two types.
                if (value.ToString() == "null")
                {
                    value = -1;
                }
            }

            // propertyInfo提供將陣列屬性神入的方法
            if (propertyType == "String[]")
            {
                // 將json array解析
                List<string> array = (JSON.Parse(value.ToString()) as IEnumerable)
                    .Cast<object>()
                    .Select(stringObj => stringObj.ToString())
                    .ToList();

                // An empty array leaves the property unchanged rather than setting an empty array.
                if (array.Count != 0)
                {
                    // 初始化string[]陣列
                    string[] stringArray = new string[array.Count];

                    int k = 0;

                    foreach (string s in array)
                    {
                        stringArray[k] = s.Replace("\"", "");
                        k++;
                    }

                    propertyInfo.SetValue(obj2, stringArray, null);
                }
            }
            else
            {
                // 照以上方式轉換後反射賦予到obj2中
                propertyInfo.SetValue(obj2, Convert.ChangeType(value, propertyInfo.PropertyType), null);
            }
        }

        return obj2;
    }

    /// <summary>
    /// 由後端Json資料解析成Model物件陣列
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static List<T> DeserializeArrayFromString(Dictionary<string, object> data)
    {
        List<T> modelList = new List<T>();

        // The list always holds exactly one model, built from the single dictionary passed in.
        var obj = GetObjectFromProperties(data);

        modelList.Add(obj);

        return modelList;
    }

    /// <summary>
    /// 由後端Json資料解析成Model物件陣列
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static T DeserializeObjectFromJsonString(Dictionary<string, object> data)
    {
        return GetObjectFromProperties(data);
    }

    /// <summary>
    /// 解析後端Json更新物件
    /// </summary>
    /// <param name="jsonData"></param>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static T UpdateAttributesFromJsonString(Dictionary<string, object> jsonData, T obj)
    {
        return UpdateObjectFromProperties(jsonData, obj);
    }

    #endregion
}
