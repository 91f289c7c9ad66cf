using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Training.Dialog.Results
{
    /// <summary>
    /// Fills a <see cref="ResultsDialog"/> with the results of a race.
    /// </summary>
    public class ResultsDialogController
    {
        private readonly ResultsDialog dialog;

        public ResultsDialogController(ResultsDialog dialog)
        {
            this.dialog = dialog;
        }

        public void SetResults(List<UserSplitResultData> splitResults, UserSplitResultData userResult)
        {
            dialog.SetResults(splitResults, userResult);
        }
    }
}
