/*
 * Builds the data model for the activity grid from a single select. The select reads activities
 * joined to their case, their employee and an optional Tijdschrijfgroep. It keeps only non-deleted
 * rows and applies any extra clauses from the filter. Each row is mapped by ReadLineModel into a
 * line keyed by activity id, and ReadLabels then adds tags to that same model. The returned cache
 * carries the server time, the filter's where string and the model.
 */
using Norlania.DataAccess.DataCommands;

using UriosCommon.DatabaseLayer.DataModels;

using Ixmemex.DataModels;
using Ixmemex.DataModels.ActivityModels;

namespace Ixmemex.DataControllers.ActivityControllers
{
	public class ActivityGridController : ReadDataController
	{
		public ActivityGridController()
		{
			// ClActivityForClient and the two tag tables are listed here even though the select
			// below does not join them.
			_relatedTables.Add(ClActivity.TABLENAME);
			_relatedTables.Add(ClActivityForClient.TABLENAME);
			_relatedTables.Add(ClCase.TABLENAME);		
			_relatedTables.Add(ClEmployee.TABLENAME);
			_relatedTables.Add(ClActivityTag.TABLENAME);
			_relatedTables.Add(ClTag.TABLENAME);
			_relatedTables.Add(ClTijdschrijfgroep.TABLENAME);
		}

		protected override DataModelCache GetModel(Norlania.DataAccess.AbstractClasses.IDataFilter dataFilter)
		{
			GridDataModel result = new GridDataModel();
			// The server time is taken before the query runs, so the stamp comes no later than the
			// data that is read. A null filter leaves WhereStatement null.
			DataModelCache resultCache = new DataModelCache
			{
				LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
				WhereStatement = dataFilter?.GetWhereString(),
				DataModel = result,
			};

			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

			using (IDbSelectCommand selectActivities = GetDataCommandFactory().GetSelectDataCommand())
			{
				selectActivities.TableName = ClActivity.TABLENAME;
				// The select names this index so that the database does not use it for this query.
				selectActivities.IgnoreIndex.Add("ActivitiesLawyerGUIDIndex");
				// These inner joins drop any activity that has no matching case or employee row.
				selectActivities.AddInnerJoin(ClCase.TABLENAME, ClCase.GUID, ClActivity.ACTIVITIESCASEGUID, true);
				selectActivities.AddInnerJoin(ClEmployee.TABLENAME, ClEmployee.GUID, ClActivity.ACTIVITIESLAWYERGUID, true);
				// The left join keeps activities that have no Tijdschrijfgroep.
				selectActivities.AddLeftJoin(ClTijdschrijfgroep.TABLENAME, ClActivity.ACTIVITIESTIJDSCHRIJFGROEPGUID, ClTijdschrijfgroep.GUID, true);

				selectActivities.AddField(ClActivity.GUID);
				selectActivities.AddField(ClActivity.ACTIVITIESDATE);
				selectActivities.AddField(ClCase.GUID);
				selectActivities.AddField(ClCase.CASESNUMBER);
				selectActivities.AddField(ClCase.CASESNAME);
				selectActivities.AddField(ClCase.CASESTYPE);
				selectActivities.AddField(ClCase.CASESPHASE);
				selectActivities.AddField(ClEmployee.LAWYERSNAME);
				selectActivities.AddField(ClEmployee.LAWYERSCODE);
				selectActivities.AddField(ClActivity.ACTIVITIESDESCRIPTION);
				selectActivities.AddField(ClActivity.ACTIVITIESDURATION);
				selectActivities.AddField(ClActivity.ACTIVITIESRATEFACTOR);
				selectActivities.AddField(ClActivity.ACTIVITIESISCANCELED);				
				selectActivities.AddField(ClActivity.ACTIVITIESISBILLED);
				selectActivities.AddField(ClActivity.ACTIVITIESDISTANCE);
				selectActivities.AddField(ClActivity.ACTIVITIESDESTINATION);
				// This exposes a derived flag under the alias "HasMemo", and ReadLineModel reads
				// it back by that exact name. The full memo text is still selected on the next
				// line.
				selectActivities.AddHasDataAs(ClActivity.ACTIVITIESMEMO, "HasMemo");
				selectActivities.AddField(ClActivity.ACTIVITIESMEMO);
				selectActivities.AddField(ClActivity.ACTIVITIESDAYORDER);
				selectActivities.AddField(ClActivity.ACTIVITIESINSOLVENCYSTATUS);
				selectActivities.AddField(ClTijdschrijfgroep.TIJDSCHRIJFGROEPENABBREVIATION);

				// The non-deleted condition is always added before the filter's clauses, so every
				// row read has this condition applied.
				selectActivities.Where.AddWhere(ClActivity.ACTIVITIESISDELETED, false);

				// With a null filter, the query returns all non-deleted activities that have a
				// case and an employee.
				dataFilter?.SetWhereClauses(selectActivities);

				selectActivities.Execute();

				while (selectActivities.Read())
				{
					ActivityGridLineDataModel activity = ReadLineModel(selectActivities);
					result.Add(activity.ActivityId, activity);
				}
				sw.Stop();
			}

			// Tags are read after the select command has been disposed. They are read with the
			// same filter, into the same model that was just filled.
			new ReadLabels()
			{
				Config = Config,
				Model = result,
				DataFilter = dataFilter,
				TagFor = ReadLabels.TagType.Activities
			}.Read();

			return resultCache;
		}

		/// <summary>
		/// Maps the current row of the open command into one line, by field name. ActivityDate
		/// keeps only the date part, so a value of 14:30 on a day becomes midnight of that day. The
		/// case type, case phase and insolvency status are cast directly from their integer
		/// columns.
		/// </summary>
		private ActivityGridLineDataModel ReadLineModel(IDbSelectCommand selectActivities)
		{
			return new ActivityGridLineDataModel
			{
				ActivityId = selectActivities.GetGuid(ClActivity.GUID),
				ActivityDate = selectActivities.GetDateTime(ClActivity.ACTIVITIESDATE).Date,
				CaseId = selectActivities.GetGuid(ClCase.GUID),
				CaseNumber = selectActivities.GetString(ClCase.CASESNUMBER),
				CaseName = selectActivities.GetString(ClCase.CASESNAME),
				CaseType = (UriosCommon.DatabaseLayer.Enumerations.CaseType)selectActivities.GetInteger(ClCase.CASESTYPE),
				CasePhase = (UriosCommon.DatabaseLayer.Enumerations.CasePhase)selectActivities.GetInteger(ClCase.CASESPHASE),
				EmployeeFullName = selectActivities.GetString(ClEmployee.LAWYERSNAME),
				EmployeeCode = selectActivities.GetString(ClEmployee.LAWYERSCODE),
				ActivityDescription = selectActivities.GetString(ClActivity.ACTIVITIESDESCRIPTION),
				ActivityDuration = selectActivities.GetInteger(ClActivity.ACTIVITIESDURATION),
				ActivityFactor = selectActivities.GetDecimal(ClActivity.ACTIVITIESRATEFACTOR),
				ActivityIsCancelled = selectActivities.GetBoolean(ClActivity.ACTIVITIESISCANCELED),	
				ActivityIsBilled = selectActivities.GetDecimal(ClActivity.ACTIVITIESISBILLED),
				ActivityKilometers = selectActivities.GetInteger(ClActivity.ACTIVITIESDISTANCE),
				ActivityInsolvencyStatus = (UriosCommon.DatabaseLayer.Enumerations.ActivityInsolvencyStatus)selectActivities.GetInteger(ClActivity.ACTIVITIESINSOLVENCYSTATUS),
				HasMemo = selectActivities.GetBoolean("HasMemo"),
				Memo = selectActivities.GetString(ClActivity.ACTIVITIESMEMO),
				ActivityDestination = selectActivities.GetString(ClActivity.ACTIVITIESDESTINATION),
				TijdschrijfgroepenAbbreviation = selectActivities.GetString(ClTijdschrijfgroep.TIJDSCHRIJFGROEPENABBREVIATION),

				ActivityDayOrder = selectActivities.GetInteger(ClActivity.ACTIVITIESDAYORDER)
			};
		}
	}
}
