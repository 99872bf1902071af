/*
 * Lists only the conflicting items that were restored under a new name, after the replacement page
 * has run. A null back page is passed, and the Back button is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Obtato.DataExportTool.Models;

namespace Obtato.DataExportTool.ViewModels.Pages {
    internal class RestoreRenameResultPageViewModel : BasePageViewModel {
        public override bool IsShowNextButton => true;
        public override bool IsShowBackButton => false;
        public override bool IsShowExecuteButton => false;
        public override bool IsShowCompleteButton => false;

        /// <summary>
        /// If RestoreReplace or its item list is null, this yields an empty list.
        /// </summary>
        public IEnumerable<ReplacementItem> Items => MainModel.Instance.RestoreReplace?.ReplacementItems?.Where(d => d.IsRename) ?? Enumerable.Empty<ReplacementItem>();

        public RestoreRenameResultPageViewModel(MainViewModel viewModel, Page nextPage) : base(viewModel, null, nextPage) {
        }

        public override void Refresh() {
            this.OnPropertyChanged(nameof(Items));
        }
    }
}
