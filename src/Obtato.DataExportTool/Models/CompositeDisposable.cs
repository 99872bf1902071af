/*
 * Collects IDisposable objects in a list and disposes them together, in the order they were added,
 * when Dispose is called on the collection. Add, Remove, Contains and the other ICollection
 * members pass straight through to the private list. AddTo returns the collection itself so that
 * additions can be chained.
 */
namespace Obtato.DataExportTool.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// 処理に使用したリソースなどの破棄処理を一括で呼ぶためのクラスです
    ///
    /// using でも問題はないですが、あえて作成しています。
    /// </summary>
    internal class CompositeDisposable : ICollection<IDisposable>, IEnumerable<IDisposable>, IEnumerable, IDisposable
    {
        /// <summary>
        /// Duplicates and null are stored as given, and Dispose does not empty the list, so the
        /// items remain in it afterwards.
        /// </summary>
        private readonly IList<IDisposable> _disposables = new List<IDisposable>();

        /// <summary>
        /// 保持している破棄対象の数
        /// </summary>
        public int Count => _disposables.Count;

        /// <summary>
        /// 読み取り専用かどうか
        /// </summary>
        public bool IsReadOnly => false;

        public void Add(IDisposable item) => _disposables.Add(item);

        /// <summary>
        /// 保持しているオブジェクトの削除
        /// </summary>
        public void Clear() => _disposables.Clear();

        /// <summary>
        /// 保持しているオブジェクトが含んでいるか
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(IDisposable item) => _disposables.Contains(item);

        public void CopyTo(IDisposable[] array, int arrayIndex) => _disposables.CopyTo(array, arrayIndex);

        public IEnumerator<IDisposable> GetEnumerator() => _disposables.GetEnumerator();

        /// <summary>
        /// 保持しているオブジェクトから削除
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(IDisposable item) => _disposables.Remove(item);

        IEnumerator IEnumerable.GetEnumerator() => _disposables?.GetEnumerator();

        /// <summary>
        /// 保持しているオブジェクトの破棄処理を実行する
        /// </summary>
        public void Dispose()
        {
            // Items are disposed in insertion order; for example, after AddTo(a).AddTo(b), a is
            // disposed before b.
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// 拡張メソッドのように破棄対象を追加可能にしています
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public CompositeDisposable AddTo(IDisposable item)
        {
            this.Add(item);
            // Returning this lets calls be chained, as in disposables.AddTo(x).AddTo(y), in place
            // of separate Add calls.
            return this;
        }
    }
}
