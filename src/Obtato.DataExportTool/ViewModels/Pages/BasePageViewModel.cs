/*
 * Serves as the base for page view models. It holds the parent MainViewModel, the pages that the
 * back and next buttons lead to, and virtual members that tell which buttons are shown and whether
 * Next is enabled; derived pages override these members and Refresh. When the view sets
 * IsPageLoaded, OnChangeLoaded is passed as a callback. On load it calls Refresh and then asks the
 * parent to focus one button, chosen by the IsFocused flags that derived constructors set.
 */
namespace Obtato.DataExportTool.ViewModels.Pages
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Controls;
    using Obtato.DataExportTool.Interfaces;
    using Obtato.DataExportTool.Logics;
    using Obtato.DataExportTool.Models;

    /// <summary>
    /// 各画面の基底 ViewModel
    /// </summary>
    internal class BasePageViewModel : BindableBase, IRefreshView
    {
        /// <summary>
        /// デフォルトフォルダ
        /// </summary>
        protected string DefaultFolder = CommonUtil.DefaultBackupFolder;

        /// <summary>
        /// 次へボタンで遷移する
        /// </summary>
        private readonly Page _NextPage;

        /// <summary>
        /// 戻るボタンで遷移する
        /// </summary>
        private readonly Page _BackPage;

        /// <summary>
        /// 次へボタンにフォーカスを当てるかどうか
        /// </summary>
        protected bool IsFocusedNext = false;

        /// <summary>
        /// 実行ボタンにフォーカスを当てるかどうか
        /// </summary>
        protected bool IsFocusedExecute = false;

        /// <summary>
        /// 完了ボタンにフォーカスを当てるかどうか
        /// </summary>
        protected bool IsFocusedComplete = false;

        /// <summary>
        /// 親ViewModel
        /// </summary>
        public MainViewModel ParentViewModel { get; }

        /// <summary>
        /// 次へボタンを表示するかどうか
        /// </summary>
        public virtual bool IsShowNextButton => true;

        /// <summary>
        /// 戻るボタンを表示するかどうか
        /// </summary>
        public virtual bool IsShowBackButton => true;

        /// <summary>
        /// 実行ボタンを表示するかどうか
        /// </summary>
        public virtual bool IsShowExecuteButton => false;

        /// <summary>
        /// 完了ボタンを表示するかどうか
        /// </summary>
        public virtual bool IsShowCompleteButton => false;

        /// <summary>
        /// 次へボタンで遷移する
        /// </summary>
        public virtual Page NextPage => _NextPage;

        /// <summary>
        /// 戻るボタンで遷移する
        /// </summary>
        public virtual Page BackPage => _BackPage;

        /// <summary>
        /// ページを遷移した際にどうするかの判定に用いる
        /// </summary>
        private bool _IsPageLoaded = false;

        /// <summary>
        /// 画面がロード時に発行する
        /// </summary>
        public bool IsPageLoaded
        {
            get => _IsPageLoaded;
            // The result of RaisePropertyChangedIfSet is discarded, and OnChangeLoaded is handed
            // over as the follow-up action, so the load and unload logic lives there rather than
            // in this setter.
            set => _ = this.RaisePropertyChangedIfSet(ref _IsPageLoaded, value, nameof(this.IsPageLoaded), this.OnChangeLoaded);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="viewModel">親ViewModel</param>
        /// <param name="backPage">遷移元</param>
        /// <param name="nextPage">遷移先</param>
        public BasePageViewModel(MainViewModel viewModel, Page backPage, Page nextPage = null)
        {
            // nextPage defaults to null, so a page built without one returns null from NextPage
            // unless a subclass overrides it.
            _NextPage = nextPage;
            _BackPage = backPage;
            this.ParentViewModel = viewModel;
        }

        /// <summary>
        /// Excute ボタン押下時の処理
        /// </summary>
        /// <returns></returns>
        public virtual bool OnExecute()
        {
            return true;
        }

        /// <summary>
        /// Next ボタン（完了ボタン）押下時の処理
        /// </summary>
        /// <returns></returns>
        public virtual bool OnNext() => true;

        /// <summary>
        /// 次へボタンを押下できるかどうか
        /// </summary>
        /// <returns>True:押下可能 False:押下不可</returns>
        public virtual bool IsEnableNextButton()
        {
            return true;
        }

        /// <summary>
        /// 再描画処理
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// ページのLoaded/Unloaded切り替えに伴った処理
        /// </summary>
        protected virtual void OnChangeLoaded()
        {
            // Only the switch to loaded does anything; an unload (IsPageLoaded false) leaves focus
            // and view state untouched.
            if (this.IsPageLoaded)
            {
                // Refresh 関数実装している場合は再計算させる
                this.Refresh();

                // The flags are checked in the order Next, Execute, Complete, and the first true
                // one wins, so a page that sets both IsFocusedNext and IsFocusedComplete focuses
                // only Next.
                if (this.IsFocusedNext)
                {
                    // Setting false before true makes the parent flag change even when it was
                    // already true from an earlier page, so anything that reacts to the change
                    // runs again.
                    this.ParentViewModel.IsFocusedNext = false;
                    this.ParentViewModel.IsFocusedNext = true;
                    return;
                }

                if (this.IsFocusedExecute)
                {
                    this.ParentViewModel.IsFocusedExecute = false;
                    this.ParentViewModel.IsFocusedExecute = true;
                    return;
                }

                if (this.IsFocusedComplete)
                {
                    this.ParentViewModel.IsFocusedComplete = false;
                    this.ParentViewModel.IsFocusedComplete = true;
                }
            }
        }

        /// <summary>
        /// 次へボタンの押下可能状態の表示を更新する
        /// </summary>
        protected void RaiseIsEnableNextButtonChanged()
        {
            // Enablement is exposed through the method IsEnableNextButton, so derived pages call
            // this after changing the state it depends on, and the parent then updates the button.
            this.ParentViewModel.RaiseIsEnableNextButton();
        }

        /// <summary>
        /// 対象フォルダに含まれるファイルをすべて取得する
        /// </summary>
        /// <param name="folderes">フォルダ</param>
        /// <returns>対象フォルダに含まれるファイルの一覧</returns>
        protected IEnumerable<FileInfo> GetTargetFiles(IEnumerable<DirectoryInfo> folderes) => CommonUtil.GetTargetFiles(folderes);
    }
}
