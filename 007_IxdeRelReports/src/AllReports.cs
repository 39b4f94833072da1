/*
 * Discovers every report class by reflection and returns one fresh instance of each on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IxdeRel.Reports
{
    public static class AllReports
    {
        public static ICollection<IReportWithQuestions> GetAllReports()
        {
            var abstractReportsList = new List<IReportWithQuestions>();

            var assembly = Assembly.GetExecutingAssembly();
            var allTypesInAssembly = assembly.GetTypes();

            // Only concrete types whose namespace is exactly IxdeRel.Reports count, so
            // sub-namespaces are skipped; each needs a public parameterless constructor or
            // CreateInstance throws.
            var allReportTypes = allTypesInAssembly.Where(
                t => "IxdeRel.Reports".Equals( t.Namespace ) && typeof( IReportWithQuestions ).IsAssignableFrom( t ) && !t.IsAbstract && !t.IsInterface );

            foreach ( var reportType in allReportTypes )
            {
                var report = (IReportWithQuestions)System.Activator.CreateInstance( reportType );
                // Reports whose title is null are created but left out of the result.
                if ( report.Title != null )
                {
                    abstractReportsList.Add( report );
                }
            }

            return abstractReportsList;
        }
    }
}
