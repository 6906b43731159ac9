/*
 * Represents a reading question: an id and a display name. Its materials are stored in
 * QuestionManager rather than on the instance. Each static builder creates a reading from a
 * different JSON shape, builds its QuestionMaterial objects and saves them through
 * QuestionManager. GetMaterials later fetches them again by reading id. Only the pre-quiz builder
 * also adds the reading itself to QuestionManager's saved readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 閱讀題
/// </summary>
public class QuestionReading
{
    #region QuestionReading 資料庫欄位

    /// <summary>
    /// 資料庫ID 應該沒什麼用
    /// </summary>
    public int id { get; set; }

    /// <summary>
    /// 標題 展示用
    /// </summary>
    public string name { get; set; }

    #endregion


    /// <summary>
    /// 關鍵 與題材的ID相同
    /// </summary>
    private List<QuestionMaterial> materials;
    public const int PreQuizReadingId = -2;
    private const int ExamId = -99999;
    private const string ExamName = "exam";


    /// <summary>
    /// 判斷是否有媒體解答
    /// </summary>
    public bool HasMediaExplanation => GetMaterials().First().HasMediaExplanation;


    #region 靜態方法

    /// <summary>
    /// Fixed id and name; this call saves no materials for it.
    /// </summary>
    public static QuestionReading GenerateExam()
    {
        return new QuestionReading {id = ExamId, name = ExamName};
    }

    public static QuestionReading NewFromExplanation(Dictionary<string, object> jsonData)
    {
        var result = new QuestionReading();
        var reading = (Dictionary<string, object>) jsonData["reading_q"];
        result.id = Convert.ToInt32(Convert.ToInt32(reading["id"]));
        result.name = reading["name"].ToString();
        return result;
    }



    /// <summary>
    /// 傳入的參數是 /me/questions的response
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static List<QuestionReading> DeserializeReadingDicFromJson(List<object> data)
    {
        //--- 這邊會取得所有閱讀題
        var result = new List<QuestionReading>();
        // Each element must be a dictionary with id, name and material_info. Materials are saved
        // once per reading, inside the loop, and the readings themselves are only returned.
        foreach (var rawQuestionReading in data)
        {
            var reading = (Dictionary<string, object>)rawQuestionReading;
            var questionReading = new QuestionReading
            {
                id = Convert.ToInt32(reading["id"]),
                name = reading["name"].ToString()
            };
            result.Add(questionReading);

            //--- 這邊會取得所有材料
            var materials = new List<QuestionMaterial>();
            foreach (var materialRaw in  (List<object>) reading["material_info"])
            {
                var material = QuestionMaterial.GenerateFromJson(materialRaw as Dictionary<string, object>);
                materials.Add(material);
            }

            QuestionManager.Instance.SaveQuestionMaterials(materials);
        }

        return result;
    }

    public static QuestionReading DeserializeExamReadingDicFromJson(Dictionary<string, object> data)
    {
        var reading = new QuestionReading();
            var renderInfo = (Dictionary<string, object>)data["render_info"];
            // The id is converted to text and then parsed. Exam JSON yields exactly one material,
            // built from the same data object.
            reading.id = Convert.ToInt32(data["id"].ToString());
            reading.name = renderInfo["name"].ToString();

            //--- 這邊會取得所有材料
            var materials = new List<QuestionMaterial>();
            var material = QuestionMaterial.GenerateFromExamJson(data);
            materials.Add(material);
            QuestionManager.Instance.SaveQuestionMaterials(materials);

        return reading;
    }

    public static QuestionReading DeserializeQuestionReadingForPreQuiz(object preQuizData, int gcId)
    {
        // Uses the fixed PreQuizReadingId and is registered with QuestionManager before its
        // material is built.
        var result = new QuestionReading { id = PreQuizReadingId, name = "pre_test" };
        QuestionManager.Instance.savedQuestionReading.Add(result);
        //--- 這邊會取得所有材料
        var materials = new List<QuestionMaterial>();
            var material = new QuestionMaterial();
            material.UpdateFromPreQuizJson(preQuizData as Dictionary<string, object>, gcId);
            // Overwrites the PreQuizQuestionId set by UpdateFromPreQuizJson with the reading id.
            material.question_id = result.id;
            materials.Add(material);

        QuestionManager.Instance.SaveQuestionMaterials(materials);

        return result;
    }

    #endregion

    public List<QuestionMaterial> GetMaterials()
    {
        // Asks QuestionManager on every call; nothing is cached on this object.
        return QuestionManager.Instance.GetMaterialsByReading(id);
    }
}
