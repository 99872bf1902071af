/*
 * Base for observable objects: a derived setter calls RaisePropertyChangedIfSet. That method
 * writes the backing field only when the value differs, then raises PropertyChanged with the
 * caller's property name, and last runs an optional follow-up action.
 */
namespace Obtato.DataExportTool.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// プロパティの変更を通知するクラスの基底クラス
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティの変更時に発行する
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティの変更を通知する
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes this a no-op when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 値が変わった場合に設定して変更を通知する
        /// </summary>
        /// <typeparam name="T">値の型</typeparam>
        /// <param name="source">設定先のフィールド</param>
        /// <param name="value">設定する値</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <param name="onChanged">変更後に呼び出す処理</param>
        /// <returns>True:変更した False:同じ値のため変更していない</returns>
        protected bool RaisePropertyChangedIfSet<T>(ref T source, T value, [CallerMemberName] string propertyName = null, Action onChanged = null)
        {
            // Assigning the current value returns false and raises no event and runs no onChanged,
            // so repeated sets do not produce repeated notifications.
            if (EqualityComparer<T>.Default.Equals(source, value))
            {
                return false;
            }

            // The field is written before the event is raised, so handlers that read the property
            // already see the new value.
            source = value;
            this.OnPropertyChanged(propertyName);
            onChanged?.Invoke();
            return true;
        }
    }
}
