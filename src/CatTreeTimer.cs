/*
 * Turns a remaining TimeSpan into a count and a unit label through Utils.FormatDurationFancy. When
 * m_number is assigned they go into two Text fields, otherwise into m_text as one "count unit"
 * string; CatTreeButton inherits this unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CatTreeButton : CatTreeTimer
{
}

public class CatTreeTimer : MonoBehaviour
{
    [SerializeField]
    private Text m_number;
    [SerializeField]
    private Text m_text;

    public void SetTimer(TimeSpan remainingTime) {
        int totalMetricToDisplay;
        string unitToDisplay;
        Utils.FormatDurationFancy(remainingTime, out totalMetricToDisplay, out unitToDisplay);

        if (m_number == null)
        {
            m_text.text = string.Format("{0} {1}", totalMetricToDisplay, unitToDisplay);
        }
        else
        {
            m_number.text = totalMetricToDisplay.ToString();
            m_text.text = unitToDisplay;
        }
    }
}
