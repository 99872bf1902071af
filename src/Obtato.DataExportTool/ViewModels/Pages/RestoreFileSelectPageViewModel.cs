/*
 * Lets the user pick one migration file from MainModel.Instance.MigrationFiles. On Next, the
 * choice is stored in MainModel.Instance.SelectedMigrationFile, which the execute page reads for
 * its download and for its displayed name and folder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;

namespace Obtato.DataExportTool.ViewModels.Pages {
    internal class RestoreFileSelectPageViewModel : BasePageViewModel {
        public override bool IsShowNextButton => true;
        public override bool IsShowBackButton => true;
        public override bool IsShowExecuteButton => false;
        public override bool IsShowCompleteButton => false;

        /// <summary>
        /// A null list is shown as empty, so the binding and FirstOrDefault never see null.
        /// </summary>
        public IEnumerable<MigrationItem> Items => MainModel.Instance.MigrationFiles ?? Enumerable.Empty<MigrationItem>();

        private MigrationItem _SelectedItem;
        public MigrationItem SelectedItem {
            get => _SelectedItem;
            // Each change of selection also re-evaluates whether Next is enabled.
            set => this.RaisePropertyChangedIfSet(ref _SelectedItem, value, nameof(SelectedItem), () => this.RaiseIsEnableNextButtonChanged());
        }

        public RestoreFileSelectPageViewModel(MainViewModel viewModel, Page backPage, Page nextPage) : base(viewModel, backPage, nextPage) {
        }

        public override bool IsEnableNextButton() {
            return this.SelectedItem != null;
        }

        public override void Refresh() {
            this.OnPropertyChanged(nameof(Items));

            // The first item is preselected only when nothing is chosen yet. An empty list leaves
            // the selection null, so Next stays disabled.
            if (this.SelectedItem == null) {
                this.SelectedItem = this.Items.FirstOrDefault();
            }
        }

        public override bool OnNext() {
            MainModel.Instance.SelectedMigrationFile = this.SelectedItem;
            return base.OnNext();
        }
    }
}
