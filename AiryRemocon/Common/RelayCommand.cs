/*
 * ICommand implementation that wraps a parameterless action and an optional predicate, as used for
 * command binding. Both ignore the command parameter, and CanExecuteChanged fires only when
 * RaiseCanExecuteChanged is called, so callers must call it after any state the predicate reads
 * has changed.
 */
using System;
using System.Windows.Input;

namespace AiryRemocon.Common
{
    /// <summary>
    /// コマンドを実行するクラスです。
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// コマンドの実行内容です。
        /// </summary>
        private readonly Action _execute;

        /// <summary>
        /// コマンドを実行できるかどうかの判定です。
        /// </summary>
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// CanExecuteの通知をおこないます。
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Passes a null predicate, so the command is always executable.
        /// </summary>
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// コマンドを実行できるかどうかの取得を行います。
        /// </summary>
        /// <param name="parameter">未使用</param>
        /// <returns>true:実行可能。false:実行不可能。</returns>
        public Boolean CanExecute(Object parameter)
        {
            // A null predicate counts as executable; otherwise the predicate is run anew on every
            // query.
            return this._canExecute == null || this._canExecute();
        }

        /// <summary>
        /// コマンドを実行します。
        /// </summary>
        /// <param name="parameter">未使用</param>
        public void Execute(Object parameter)
        {
            this._execute();
        }

        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
