/*
 * Checks an answer object as a year or as a week number and returns a DataValidation that holds
 * one error message when the answer is not an int in range, and no message otherwise.
 */
using Norlania.BusinessLogic;

namespace IxdeRel.Utilities {
    public static class ReportValidation {
        public static DataValidation ValidateYear(object answer) {
            DataValidation dataValidation = new DataValidation();

            // A boxed value of another type, such as a long or a string of digits, fails; years
            // 1900 to 2300 inclusive pass.
            if (!(answer is int) || (int)answer < 1900 || (int)answer > 2300) {
                dataValidation.AddMessage("Voer een geldige jaar", DataValidationEnumeration.Error);
            }

            return dataValidation;
        }

        public static DataValidation ValidateWeek(object answer) {
            DataValidation dataValidation = new DataValidation();
            if (!(answer is int) || (int)answer < 1 || (int)answer > 53) {
                dataValidation.AddMessage("Voer een geldig weeknummer in", DataValidationEnumeration.Error);
            }

            return dataValidation;
        }
    }
}
