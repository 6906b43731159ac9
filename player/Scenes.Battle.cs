/*
 * Builds the objects of the question screen and its pages as prefab factories, and wires the map's
 * explanation frame. Register pairs each prefab path with a builder delegate, and Map fills
 * ExplanationView's fields on an existing map. AnswerQuestion lays the screen out panel by panel
 * (fighting, result, explanation, error report), storing each panel in a QuestionView field.
 * Answers and AnswerPanel build the answer buttons, and Result builds the two identical result
 * boards.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// The question screen (AnswerQuestion): QuestionView with its fighting panel (question, time, answer panels, reading and
	/// exam panels), result panel, explanation panel and error report; the indicator and question-card pages of reading and
	/// exam questions; and the map's explanation frame (ExplanationView).
	public static partial class Scenes
	{
		static partial void RegisterBattle() => Battle.Register();

		static partial void MapBattle(GameObject map) => Battle.Map(map);

		static class Battle
		{
			/// <summary>
			/// ScreenPath is SceneFolder + screen + "/" + screen, so the screen's own prefab and
			/// the pages registered below all sit in this one folder.
			/// </summary>
			const string AnswerQuestionFolder = ScenesHexagonMap.SceneFolder + ScenesHexagonMap.ScreenAnswerQuestion + "/";

			internal static void Register()
			{
				Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenAnswerQuestion), AnswerQuestion);
				Resources.RegisterPrefab("Prefabs/TutorialTips/FunctionTipQuestionZoomPinch", () => Ui<FunctionTip>(null, "FunctionTipQuestionZoomPinch").gameObject);
				// One builder serves both pages; only the indicator count differs (3 for reading,
				// 6 for exam), and both roots are named "IndicatorPage".
				Resources.RegisterPrefab(AnswerQuestionFolder + "IndicatorPage", () => IndicatorPage(3));
				Resources.RegisterPrefab(AnswerQuestionFolder + "ExamIndicatorPage", () => IndicatorPage(6));
				Resources.RegisterPrefab(AnswerQuestionFolder + "QCardPage", () =>
				{
					var page = Ui<QCardPage>(null, "QCardPage");
					// Range(1, 15) yields item1 through item15. ToList runs the Select at once, so
					// all fifteen children exist before the page is returned.
					page.qCardItems = Enumerable.Range(1, 15).Select(i => Hidden(Child<QCardItem>(page.gameObject, "item" + i))).ToList();
					return page.gameObject;
				});
			}

			internal static void Map(GameObject map)
			{
				var explanation = Child<ExplanationView>(map, "ExplanationView");
				// The body and close button get the frame as parent, so the frame's active state
				// carries both.
				explanation.frameExplanation = Hidden(Ui(explanation.gameObject, "frameExplanation"));
				explanation.explanationBody = Ui(explanation.frameExplanation, "explanationBody");
				explanation.btnClose = Child<Button>(explanation.frameExplanation, "btnClose");
			}

			static GameObject AnswerQuestion()
			{
				var screen = Screen(null, ScenesHexagonMap.ScreenAnswerQuestion);
				// Screen puts SceneObject on the root and gives it a sceneObject child.
				// QuestionView goes on that child, while the method returns the outer root.
				var root = Hidden(screen.sceneObject);
				var view = root.AddComponent<QuestionView>();

				// The chained assignment stores the panel in the view and keeps a local as the
				// parent for its children.
				var fighting = view.panelFighting = Ui(root, "panelFighting");
				view.questionBody = Ui(fighting, "questionBody");
				view.textTimeRemain = Child<Text>(fighting, "textTimeRemain");
				view.btnQuitFighting = Child<Button>(fighting, "btnQuitFighting");
				view.panelAnswer = Answers(fighting);
				view.panelReading = Hidden(Ui<PanelQuestionReading>(fighting, "panelReading"));
				view.panelExam = Hidden(Child<PanelExam>(fighting, "panelExam"));
				// panelQCard is a child of the fighting panel, beside panelExam, though the
				// reference is stored on panelExam.
				view.panelExam.panelQCard = Hidden(Child<PanelQCard>(fighting, "panelQCard"));

				var result = view.panelResult = Ui(root, "panelResult");
				view.resultNoProps = Result(result, "resultNoProps");
				view.resultWithProps = Result(result, "resultWithProps");
				view.resultExam = Hidden(Ui(result, "resultExam"));
				// These texts are laid out under resultExam, but no reference to them is kept.
				foreach (var name in new[] { "TextMoney", "TextCorrect", "TextRate" }) Child<Text>(view.resultExam, name);
				view.btnResultExplanation = Child<Button>(result, "btnResultExplanation");
				view.btnMediaExplanation = Child<Button>(result, "btnMediaExplanation");
				// The name BtnExit matches the clone name the attack tutorial highlights in its
				// Result step.
				view.btnResultExit = Highlightable(Child<Button>(result, "BtnExit"));

				var explanation = view.panelExplanation = Ui(root, "panelExplanation");
				view.explanationBody = Ui(explanation, "explanationBody");
				view.btnBackToResult = Child<Button>(explanation, "btnBackToResult");

				var report = view.panelErrorReport = Hidden(Child<PanelErrorReport>(root, "panelErrorReport"));
				report.panelReport = Ui(report.gameObject, "panelReport");
				report.txtToggleDisplayError = Child<TextToggleButton>(report.panelReport, "txtToggleDisplayError");
				report.txtToggleQuestionError = Child<TextToggleButton>(report.panelReport, "txtToggleQuestionError");
				report.txtToggleAnswerError = Child<TextToggleButton>(report.panelReport, "txtToggleAnswerError");
				report.txtToggleOther = Child<TextToggleButton>(report.panelReport, "txtToggleOther");
				report.ifContent = Child<InputField>(report.panelReport, "ifContent");
				report.btnSubmitReport = Child<Button>(report.panelReport, "btnSubmitReport");
				// The submitted modal is a sibling of panelReport under the report object, not
				// inside the report form.
				report.modalReportSubmitted = Hidden(Ui(report.gameObject, "modalReportSubmitted"));
				return screen.gameObject;
			}

			/// The answer panels: four selection buttons, four check buttons for multiple selection, four blanks to fill in (each
			/// opens the fill-in modal), and the essay (its answer button opens the essay modal).
			static AnswerView Answers(GameObject parent)
			{
				var answers = Child<AnswerView>(parent, "panelAnswer");
				answers.panelSelection = AnswerPanel<PanelSelection, Button>(answers.gameObject, "panelSelection");
				answers.panelMultipleSelection = AnswerPanel<PanelMultipleSelection, CheckButton>(answers.gameObject, "panelMultipleSelection");
				// Fill-in blanks use CheckButton like multiple selection, while single selection
				// uses plain Button.
				answers.panelDynaFillIn = AnswerPanel<PanelDynaFillin, CheckButton>(answers.gameObject, "panelDynaFillIn");
				answers.panelDynaFillIn.fillInModal = Hidden(Child<FillinModal>(answers.panelDynaFillIn.gameObject, "fillInModal"));
				answers.panelEssay = Hidden(Child<PanelEssay>(answers.gameObject, "panelEssay"));
				answers.panelEssay.essayModal = Hidden(Child<EssayModal>(answers.panelEssay.gameObject, "essayModal"));
				return answers;
			}

			/// <summary>
			/// The PanelAnswer constraint gives access to selections. The Button constraint makes
			/// the cast below valid, so plain and check buttons share one List of Button.
			/// </summary>
			static TPanel AnswerPanel<TPanel, TButton>(GameObject parent, string name) where TPanel : PanelAnswer where TButton : Button
			{
				var panel = Hidden(Child<TPanel>(parent, name));
				panel.selections = Child<AnswerPanelButtons>(panel.gameObject, "selections");
				// Iterating "ABCD" yields Btn_A to Btn_D in that order, so list index 0 is A;
				// Btn_A is the button the attack tutorial highlights.
				panel.selections.buttons = "ABCD".Select(letter =>
				{
					var button = Highlightable(Child<TButton>(panel.selections.gameObject, "Btn_" + letter));
					Child<Text>(button.gameObject, "Text");
					return (Button)button;
				}).ToList();
				return panel;
			}

			/// A result board: the attack (or heal) value with its damage-detail button and critical mark, and the money won.
			static GameObject Result(GameObject parent, string name)
			{
				var board = Ui(parent, name);
				// Only the Animator's object is kept; the label, value, detail button and critical
				// mark all hang under BtnAttack.
				var attack = Child<Animator>(board, "BtnAttack").gameObject;
				Child<Text>(attack, "LabelAttack");
				Child<Text>(attack, "TextAttack");
				Child<Button>(attack, "BtnDamageInfo");
				// The critical mark gets its own Animator, separate from the one on BtnAttack.
				Child<Image>(attack, "ImageCriticalAttack").gameObject.AddComponent<Animator>();
				Child<Text>(board, "TextMoney");
				return board;
			}

			/// A page of reading (3) or exam (6) question indicators, shown as questions are added.
			static GameObject IndicatorPage(int count)
			{
				var page = Ui<ReadingIndicatorPage>(null, "IndicatorPage");
				page.indicators = Enumerable.Range(1, count).Select(i => Hidden(Child<ReadingIndicatorItem>(page.gameObject, "indicator" + i))).ToList();
				return page.gameObject;
			}
		}
	}
}
