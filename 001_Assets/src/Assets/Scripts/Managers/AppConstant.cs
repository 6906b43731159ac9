/*
 * Keeps question type ids and type-name strings in one static class. Many of them alias Question's
 * enum values and constants, so a change in Question carries over here.
 */
namespace CAFU.Assets.Scripts.Managers
{
    /// <summary>
    /// Question type ids (ques_type_id) and the type names the server sends (exam "type", explanation "partial_name").
    /// </summary>
    public static class AppConstant
    {
        /// <summary>
        /// Casting enum members keeps these as compile-time constants, so they can serve as switch
        /// case labels.
        /// </summary>
        public const int KQTypeChoice = (int)Question.QuestionType.DynaChoice;
        public const int KQTypeTrueFalse = (int)Question.QuestionType.TrueFalse;
        public const int KQTypeFillin = (int)Question.QuestionType.DynaFillIn;
        public const int KQTypeReading = (int)Question.QuestionType.Reading;
        public const int KQTypeEssay = (int)Question.QuestionType.Essay;
        public const int KQTypeExam = (int)Question.QuestionType.Exam;
        public const int KQTypePdfQChoice = (int)Question.QuestionType.PdfChoice;
        public const int KQTypePdfQFillIn = (int)Question.QuestionType.PdfFillIn;
        /// <summary>
        /// The two sub-question ids are fixed literals rather than casts from
        /// Question.QuestionType.
        /// </summary>
        public const int KQtypeSubQList = -10011;
        public const int KQtypeSubQScenario = -10012;
        /// <summary>
        /// Literal names and aliases of Question constants are mixed here; editing a Question
        /// constant changes the matching name in this class.
        /// </summary>
        public const string KChoice = "choice";
        public const string KTrueOrFalse = Question.ExplanationQTypeTrueFalse;
        public const string KFillIn = "fill_in";
        public const string KEssay = Question.ExplanationQTypeEssay;
        public const string KReading = "reading";
        public const string KPdfChoice = "pdf_choice";
        public const string KPdfFilling = "pdf_fill_in";
        public const string KPdfQuestion = Question.ExplanationQTypePdf;
        public const string KChoiceQuestion = Question.ExplanationQTypeQuestionChoice;
        public const string KFillInQuestion = Question.ExplanationQTypeFillIn;
        public const string KReadingQuestion = Question.ExplanationQTypeReading;
    }
}
