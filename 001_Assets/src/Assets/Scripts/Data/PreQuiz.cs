/// <summary>
/// A Question that also carries reading material. Its factory builds the fixed pre-quiz entry: a
/// one-slot reading question with answer type "none", whose q_info_id is the tutorial id and whose
/// reading is deserialized from preQuiz and gcId.
/// </summary>
public class PreQuiz : Question
{
    const string AnswerTypeNone = "none";

    public QuestionReading questionReading;

    public static PreQuiz GeneratePreQuizQuestion(object preQuiz, int gcId)
    {
        return new PreQuiz
        {
            id = PreQuizQuestionId,
            answer_type = AnswerTypeNone,
            ans_slot_count = 1,
            ques_type_id = (int)QuestionType.Reading,
            q_info_table_name = QInfoTableQuestionReading,
            q_info_id = TutorialQuestionId,
            questionReading = QuestionReading.DeserializeQuestionReadingForPreQuiz(preQuiz, gcId),
        };
    }
}
