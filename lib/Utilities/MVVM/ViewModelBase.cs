/*
 * Base for view models: raises PropertyChanged by name or by a lambda naming the member, and
 * disposes only once, running ReleaseContent and then OnDispose.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Utilities.MVVM
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private string displayName;

        public virtual string DisplayName
        {
            get { return displayName; }
            protected set
            {
                displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public bool IsDisposed { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the member the expression names (o => o.Name or o => Name).
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T, object>> property)
        {
            OnPropertyChanged(GetMemberName(property));
        }

        public static string GetMemberName(LambdaExpression expression)
        {
            Expression body = expression.Body;
            var unary = body as UnaryExpression;
            // A value-type property returned as object is wrapped in a Convert node, so it is
            // unwrapped first; o => o.Count is Convert(o.Count) and yields "Count".
            if (unary != null && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property: " + expression, "expression");
            return member.Member.Name;
        }

        public void Dispose()
        {
            // IsDisposed is set before the hooks run, so a hook that calls Dispose again returns
            // here instead of running twice.
            if (IsDisposed)
                return;
            IsDisposed = true;
            ReleaseContent();
            OnDispose();
        }

        /// <summary>
        /// Internal hook that runs before OnDispose; MultiViewWorkspace disposes its child
        /// workspace here.
        /// </summary>
        internal virtual void ReleaseContent()
        {
        }

        protected virtual void OnDispose()
        {
        }
    }
}
