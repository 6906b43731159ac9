/*
 * Builds the fight and quiz requests of a battle: resuming or giving up a fight, attacking or
 * training at map coordinates, and submitting answers for a question, a pre-quiz or an exam
 * mission.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

public static class APIRooms
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/rooms";
        }
    }

    public static ValderixRequest ResumeFight()
    {
        return new ValderixRequest($"{Module}/resume_fight");
    }

    public static ValderixRequest GiveUp()
    {
        return new ValderixRequest($"{Module}/give_up");
    }

    public static ValderixRequest Attack(int x, int y, int hmId = -1, bool isSaveEnergyMode = false)
    {
        // The flag is lowered because bool.ToString gives "True" or "False". The hmId segment is
        // added only when hmId is not -1, so Attack(2, 3) gives .../attack/false/2/3 and Attack(2,
        // 3, 7, true) gives .../attack/true/2/3/7.
        var module = $"{Module}/attack/{isSaveEnergyMode.ToString().ToLower()}/{x.ToString()}/{y.ToString()}";
        if (hmId != -1)
        {
            module = $"{module}/{hmId.ToString()}";
        }
        return new ValderixRequest(module);
    }

    public static ValderixRequest Train(int x, int y)
    {
        var module = $"{Module}/train";
        var data = new Dictionary<string, object>
        {
            { "x", x.ToString() },
            { "y", y.ToString() }
        };
        return new ValderixRequest(module, data);
    }

    public static ValderixRequest SubmitAnswer(int qid, Dictionary<string, object> parameters)
    {
        // The caller builds the whole answer body, and only the question id is added, in the path.
        return new ValderixRequest($"{Module}/submit/{qid.ToString()}", parameters);
    }

    public static ValderixRequest PreQuizSubmit(List<string> answerResults)
    {
        var data = new Dictionary<string, object>
        {
            { "answer_results", answerResults }
        };
        return new ValderixRequest($"{Module}/pre_quiz_submit", data, true, 20, 3);
    }

    public static ValderixRequest ExamSubmit(string answers)
    {
        var data = new Dictionary<string, object>
        {
            { "questions", answers }
        };
        return new ValderixRequest($"{Module}/exam_mission_submit", data, true, 20, 3);
    }
}
