using System;
using Norlania.BusinessLogic;

namespace IxdeRel.Reports
{
	/// <summary>
	/// Untyped question; Answer holds whatever value the question type produces.
	/// </summary>
	public class ReportQuestion
	{
		public QuestionTypeEnum QuestionType;
		public String Question;
		public Object Answer;
		public Func<Object, DataValidation> Validate;
		public Object Tag;
		public string ConfigurationKey;

		public bool IsRequiredParameter = true;
	}

	/// <summary>
	/// Provides a typed Answer, use this class wherever possible, the untyped version is intended for backwards compatibility.
	/// </summary>
	/// <typeparam name="T">Type of the answer</typeparam>
	public class ReportQuestion<T> : ReportQuestion
	{
		public T TypedAnswer
		{
			get
			{
				// A null Answer gives default(T), so an unanswered Guid question reads as
				// Guid.Empty and a date as DateTime.MinValue.
				if (this.Answer == null)
					return default(T);

				return (T)this.Answer;
			}
		}
	}
}
