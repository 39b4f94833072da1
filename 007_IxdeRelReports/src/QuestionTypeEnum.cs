/*
 * Lists the kinds of question a report can ask; each value names the type of answer expected, such
 * as an integer, a date, chosen employees or a yes/no.
 */
using Internationalization;
using System.Windows.Controls;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Enumerations;

namespace IxdeRel.Reports
{
    public enum QuestionTypeEnum
    {
        Integer,
        Date,
        Case,
        SelectEmployees,
        SelectSenders,
        Invoice,
        Client,
        YesNo,
        CasePhase,
        CaseCategory,
        CaseExtraField,
        ClientRole,
        Money
    };
}
