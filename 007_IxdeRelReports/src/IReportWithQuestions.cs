using System.Collections.Generic;
using UriosCommon;

namespace IxdeRel.Reports
{
	public interface IReportWithQuestions
	{
		// identifier
		string Title { get; }

		// what is this report about?
		string Description { get; }

		// is this a management report (containing information wether it is necessary for
		// module managements reports)
		bool NeedsModuleManagementReports { get; }

		// all questions
		ICollection<ReportQuestion> GetQuestions();

		/// <summary>
		/// Gives a separate instance, so answers given to one run do not carry over to another.
		/// </summary>
		IReportWithQuestions Clone();

		// license name
		bool VisibleForThisCustomer(string licensedName);
	}
}
