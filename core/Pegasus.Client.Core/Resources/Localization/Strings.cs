/*
 * Keeps the client's user-facing text as constants. Helper.GetApplicationDisplayName maps
 * application type codes onto the group from UVVis to MicroArray; the rest are labels, file
 * filters and messages.
 */
namespace Pegasus.Client.Core.Resources.Localization
{
    /// <summary>The client's user-facing strings.</summary>
    public static class Strings
    {
        public const string allApplications = "All applications";
        public const string UVVis = "UV-Vis";
        public const string Customs = "Custom methods";
        public const string DiagnosticsIntensityCheck = "Intensity check";
        public const string DiagnosticsCamera = "Pedestal image check";
        public const string DiagnosticsPV = "Performance verification";
        public const string NucleicAcid = "Nucleic acid";
        public const string ProteinA280 = "Protein A280";
        public const string ProteinA205 = "Protein A205";
        public const string ProteinsAndLabels = "Proteins and labels";
        public const string Colorimetrics = "Colorimetrics";
        public const string MicroArray = "Microarray";

        public const string lastWeek = "Last week";
        public const string lastMonth = "Last month";
        public const string lastSixMonths = "Last six months";
        public const string lastYear = "Last year";
        public const string AllTime = "All time";

        public const string ExperimentDeleteConfirmation = "Delete the selected experiments?";
        /// <summary>
        /// {0} is filled twice with one file extension. For example, ".sql" gives "Data files
        /// (*.sql)|*.sql", with the label before the bar and the pattern after it.
        /// </summary>
        public const string OFDFilter = "Data files (*{0})|*{0}";
        /// <summary>
        /// This is already a complete filter with its own label and pattern, so it takes no
        /// formatting argument.
        /// </summary>
        public const string NanoDropOneViewerDatabaseDbDb = "Viewer database (*.db)|*.db";
        public const string NoAvailableDataInNanoDropOneViewerDatabase = "The viewer database holds no experiments.";
        public const string InvalidNanoDropOneViewerDatabase = "The file is not a valid viewer database.";
        public const string DataTransferInProgress = "Data transfer in progress...";
        /// <summary>
        /// The trailing space lets a word be appended directly: adding Successful gives "Import
        /// finished successful".
        /// </summary>
        public const string ImportSuccessful = "Import finished ";
        public const string Successful = "successful";
        public const string strFailed = "failed";
        /// <summary>
        /// These two carry a {0} placeholder and need string.Format with one argument; shown
        /// unformatted, the braces appear as written.
        /// </summary>
        public const string DataImportCorrupt = "The file {0} is corrupt.";
        public const string InvalidNanoDropSQLFile = "The file {0} is not a valid instrument data file.";
        public const string CancelImportConfirmation = "Cancel the import?";
        public const string ImportCancelled = "Import cancelled.";
        public const string VerifySignedMethod = "Signature";
        public const string SuccessfullySignedExperiment = "The imported experiments were signed.";
    }
}
