/*
 * Revit failure preprocessor used on each drawing's import transaction: it deletes warnings so
 * they don't interrupt the batch, and turns any error into a rollback.
 */
namespace ixdetro
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;

    public class WarningDiscard : IFailuresPreprocessor
    {
        FailureProcessingResult IFailuresPreprocessor.PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();
            if (failures.Count == 0)
                return FailureProcessingResult.Continue;

            foreach (FailureMessageAccessor failure in failures)
            {
                // Warnings before the first error have already been deleted one at a time; on an
                // error the rest are dropped and the transaction is rolled back.
                if (failure.GetSeverity() == FailureSeverity.Error)
                {
                    failuresAccessor.DeleteAllWarnings();
                    return FailureProcessingResult.ProceedWithRollBack;
                }

                failuresAccessor.DeleteWarning(failure);
            }

            return FailureProcessingResult.Continue;
        }
    }
}
